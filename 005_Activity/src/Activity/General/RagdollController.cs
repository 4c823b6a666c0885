/*
 * Toggles a ragdoll piece by piece: the animator, every child collider and the kinematic flag of
 * every child rigidbody are switched by separate calls, so callers combine them as needed. Awake
 * records the parent and the local pose so that ReAttach can restore them after Detach.
 */
using UnityEngine;

namespace Activity.General
{
    public class RagdollController : MonoBehaviour
    {
        [SerializeField] private Animator _animator;

        private Transform _originalParent;
        private Vector3 _originalLocalPos;
        private Quaternion _originalLocalRot;


        private void Awake()
        {
            _originalParent = transform.parent;
            _originalLocalPos = transform.localPosition;
            _originalLocalRot = transform.localRotation;
        }

        private void SetRagdollColliderState(bool state)
        {
            // GetComponentsInChildren includes this object and skips inactive children, so only
            // active parts are switched.
            var components = GetComponentsInChildren<Collider>();
            foreach (var component in components)
            {
                component.enabled = state;
            }
        }

        private void SetRagdollKinematicState(bool state)
        {
            var components = GetComponentsInChildren<Rigidbody>();
            foreach (var rb in components)
            {
                rb.isKinematic = state;
            }
        }

        public void ActivateRagdoll()
        {
            _animator.enabled = false;
        }

        public void DeActivateRagdoll()
        {
            _animator.enabled = true;
        }

        public void ActivateColliders()
        {
            SetRagdollColliderState(true);
        }

        public void DeActivateColliders()
        {
            SetRagdollColliderState(false);
        }

        public void ActivateKinematic()
        {
            SetRagdollKinematicState(true);
        }

        public void DeActivateKinematic()
        {
            SetRagdollKinematicState(false);
        }

        public void Detach()
        {
            // Unparenting keeps the world pose, so the body stays where it is.
            transform.parent = null;
        }

        public void ReAttach()
        {
            transform.parent = _originalParent;
            transform.localPosition = _originalLocalPos;
            transform.localRotation = _originalLocalRot;
        }

        public void AddForce(Vector3 startVelocity, Vector3 force, Vector3 point, float affectRadius = 1f, ForceMode mode = ForceMode.Impulse)
        {
            var components = GetComponentsInChildren<Rigidbody>();
            foreach (var rb in components)
            {
                Vector3 disp = rb.position - point;
                // Every body gets startVelocity, even outside the radius, so all bodies move
                // together apart from the local push.
                rb.linearVelocity = startVelocity;
                // Only bodies closer than affectRadius to point are pushed: with radius 1, a body
                // 0.8 away gets the force and one 1.5 away does not.
                if (disp.sqrMagnitude < affectRadius * affectRadius)
                {
                    rb.AddForceAtPosition(force, point, mode);
                }
            }
        }
    }
}
