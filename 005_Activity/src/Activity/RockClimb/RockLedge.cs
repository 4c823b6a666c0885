/*
 * A box-shaped ledge that maps between world positions and progress along its top edge. The edge
 * runs along the object's right axis, centred on its position, with its length taken from the
 * collider's world scale. Progress is measured on world x only and may fall outside 0..1 until
 * ClampPositionToLedge clamps it. An editor command moves scale from the root onto the collider so
 * the root ends at unit scale.
 */
using UnityEngine;

namespace Activity.RockClimb
{
    [SelectionBase]
    public class RockLedge : Ledge
    {
        [SerializeField]
        private BoxCollider _ledgeCollder;
        [SerializeField]
        private Transform _visualLedge;

        public override Vector3 GetClosestPoint(Vector3 toPoint)
        {
            // Uses the first BoxCollider found on this object or its children, not the serialized
            // collider field.
            return GetComponentInChildren<BoxCollider>().ClosestPoint(toPoint);
        }

        public override Vector3 GetLocalScale() {
            return _ledgeCollder.transform.lossyScale;
        }

        public override float GetAngle() {
            return transform.rotation.eulerAngles.z;
        }

        /// <summary>
        /// Progress is clamped, so a position beyond either end maps to that end of the edge.
        /// </summary>
        public override Vector3 ClampPositionToLedge(Vector3 pos) {
            return GetPositionAlongEdge(Mathf.Clamp(GetProgressAlongEdge(pos), 0, 1));
        }

        public override Vector3 GetPositionAlongEdge(float percent) {
            Vector3 scaleAlongAngle = GetLocalScale();

            Vector3 leftPoint = transform.position - transform.right * (scaleAlongAngle.x / 2);
            Vector3 rightPoint = transform.position + transform.right * (scaleAlongAngle.x / 2);
            
            float percentOffLedgeForSiding = .5f;
            // Both end points move toward negative world z by half the collider's world depth;
            // e.g. depth 0.4 shifts them 0.2.
            leftPoint.z -= scaleAlongAngle.z * percentOffLedgeForSiding;
            rightPoint.z -= scaleAlongAngle.z * percentOffLedgeForSiding;
            
            leftPoint.y += _ledgeCollder.transform.localScale.y; // Offset it to the ledge's top plane
            rightPoint.y += _ledgeCollder.transform.localScale.y; // Offset it to the ledge's top plane

            return Vector3.Lerp(leftPoint, rightPoint, percent);
        }

        public override float GetProgressAlongEdge(Vector3 pos) {
            Vector3 scaleAlongAngle = GetLocalScale();

            Vector3 leftPoint = transform.position - transform.right * (scaleAlongAngle.x / 2);
            Vector3 rightPoint = transform.position + transform.right * (scaleAlongAngle.x / 2);

            float x = leftPoint.x;
            float x1 = rightPoint.x;
            // Not clamped here; ClampPositionToLedge applies the 0..1 limit.
            return UnclampedInverseLerp(x, x1, pos.x);
        }
        
        [ContextMenu("Apply Scale")]
        public void ApplyScaleToColliderAndResetLedge() {
            Vector3 pos = _ledgeCollder.transform.position;
            Vector3 originalScale = _ledgeCollder.transform.lossyScale;
            _ledgeCollder.transform.localScale = transform.localScale;

            // The visual child, when present, gets the same treatment so it keeps its world size
            // and position.
            if (_visualLedge != null) {
                Vector3 visualScale = _visualLedge.lossyScale;
                Vector3 visualPos = _visualLedge.position;
                transform.localScale = Vector3.one;
                _visualLedge.transform.localScale = visualScale;
                _visualLedge.transform.localPosition = transform.InverseTransformPoint(visualPos);
            }
            
            transform.localScale = Vector3.one;

            _ledgeCollder.transform.localPosition = transform.InverseTransformPoint(pos);
            _ledgeCollder.transform.localScale = originalScale;
        }
    }
}
