/*
 * Tracks a per-frame velocity in LateUpdate from the movement of a reference transform, or this
 * object when none is set. When an overlap collision is reported, that velocity is applied to the
 * other rigidbody as an instant velocity change at the hit point. TriggerHit separately slows the
 * CyclistController and plays the hit effects.
 */
using Activity.General;
using General;
using General.Attributes;
using SyveNo.Extensions;
using UnityEngine;

namespace Activity.Cycling
{
    public class CyclistCollisionResponder : ValvotixMonoBehaviour
    {

        [SerializeField] private Transform velocityReferenceTransform;

        private Vector3 _lastPosition = Vector3.zero;
        private Vector3 _lastVelocity = Vector3.zero;
        private bool _hasLastPosition = false;

        [SerializeField] private SoundEffectController _hitEffects;

        [GetComponent]
        private CyclistController _cyclist;

        protected override void Awake()
        {
            base.Awake();
        }


        /*************** Cyclist actor collision ***************/

        private void OnOverlapCollisionEntered(OverlapCollision oc)
        {
            // Skipped for colliders without a rigidbody and when the stored velocity is NaN, which
            // dividing a zero offset by a zero deltaTime would produce.
            if (oc.collider.attachedRigidbody != null && !_lastVelocity.IsNaN())
            {
                oc.collider.attachedRigidbody.AddForceAtPosition(_lastVelocity, oc.hitPoint, ForceMode.VelocityChange);
            }
        }

        private void LateUpdate()
        {
            CalculateVelocity();
        }

        private void CalculateVelocity()
        {
            Vector3 currentPosition = velocityReferenceTransform == null ?
                        transform.position : velocityReferenceTransform.position;

            if (!_hasLastPosition)
            {
                _lastPosition = currentPosition;
                _hasLastPosition = true;
            }

            Vector3 currentOffset = currentPosition - _lastPosition;

            // On the first frame the last position is the current position, so the first velocity
            // is zero.
            _lastVelocity = currentOffset / Time.deltaTime;

            _lastPosition = currentPosition;
        }

        public void TriggerHit(float velocityReduction)
        {
            // The reduced speed is kept within 0..MaxVelocity: at velocity 5 and reduction 8 the
            // result is 0, never negative.
            _cyclist.Velocity = Mathf.Clamp(_cyclist.Velocity - velocityReduction, 0, _cyclist.MaxVelocity);

            _hitEffects.Play();
        }
    }
}
