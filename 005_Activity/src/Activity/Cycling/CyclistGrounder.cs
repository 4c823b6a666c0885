/*
 * Keeps a cyclist's visual root on the ground in LateUpdate: it raycasts down from the visual's
 * position against _groundMask and moves only the root's local height to the hit, removing roll.
 * CyclistController also uses GetGroundCastPosition to ground its wheel points.
 */
using General;
using General.Attributes;
using UnityEngine;

namespace Activity.Cycling
{
    public class CyclistGrounder : ValvotixMonoBehaviour
    {
        [SerializeField] private bool _attachToGround = true;
        [SerializeField] private LayerMask _groundMask;

        [GetComponent] private CyclistController _cyclistController;
        
        public bool AttachToGround
        {
            get => _attachToGround;
            set => _attachToGround = value;
        }
        
        private void LateUpdate()
        {
            if (!_attachToGround)
                return;
            
            AttachToGroundPlane();
        }
        
        private void AttachToGroundPlane()
        {
            Transform cyclistRoot = _cyclistController.CyclistRoot;
            // Resetting the root's local offset first measures the visual position without last
            // frame's height correction.
            cyclistRoot.transform.localPosition = Vector3.zero;

            Vector3 point = _cyclistController.CyclistVisual.position;
            Vector3 position = GetGroundCastPosition(point);
            cyclistRoot.position = position;
            // Only local y is kept, so grounding never shifts the rider sideways or along the
            // track.
            var localPos = cyclistRoot.localPosition;
            localPos.x = 0;
            localPos.z = 0;
            cyclistRoot.localPosition = localPos;
            
            // Remove Z position to avoid rollover
            Vector3 rot = cyclistRoot.transform.rotation.eulerAngles;
            rot.z = 0;
            cyclistRoot.transform.rotation = Quaternion.Euler(rot);
        }

        public Vector3 GetGroundCastPosition(Vector3 point, float verticalRayDisplacement = 3f, float rayDistance = 300)
        {
            Vector3 position = point;
            
            // The ray starts 3 above the point and reaches 300, covering ground from 3 above down
            // to 297 below; triggers are ignored, and a miss returns the point unchanged.
            if (Physics.Raycast(point + Vector3.up * verticalRayDisplacement, Vector3.down, out RaycastHit hit, rayDistance, _groundMask, QueryTriggerInteraction.Ignore))
            {
                position = hit.point;
            }

            return position;
        }
    }
}
