/*
 * Polls a box or sphere overlap around this transform every frame and reports each hit on every
 * frame it lasts, not only on entry. The box is the unit cube scaled, rotated and placed by the
 * transform, and the sphere's radius is the largest world scale axis; the gizmo draws the same
 * shapes. For each hit the code finds the point on the shape closest to the hit's transform
 * position. It sends OnOverlapCollisionEntered upward from both this object and the hit object.
 * After the loop it raises OnCollisionsTriggeredEvent with the shared buffer and the hit count.
 */
using System;
using UnityEngine;

namespace Activity.General
{
    public class OverlapCollider : MonoBehaviour
    {
        public enum ColliderType
        {
            Box,
            Sphere
        }

        [SerializeField] private int _maxCollisions = 20;
        [SerializeField] private LayerMask _collisionMask;
        [SerializeField] private QueryTriggerInteraction _queryTriggers;
        [SerializeField] private ColliderType _colliderType;

        /// <summary>
        /// Reused each frame; the non-alloc queries fill at most its length, so hits beyond
        /// MaxCollisions are dropped.
        /// </summary>
        private Collider[] collisionBuffer;


        public int MaxCollisions
        {
            set
            {
                // Setting the value reallocates the buffer, and Awake relies on this to create the
                // buffer from the serialized count.
                _maxCollisions = value;
                collisionBuffer = new Collider[_maxCollisions];
            }

            get => _maxCollisions;
        }

        private void Awake()
        {
            MaxCollisions = _maxCollisions;
        }

        private void Update()
        {
            ProcessCollisions();
        }

        private void ProcessCollisions()
        {
            var hitCount = 0;
            if (_colliderType == ColliderType.Box)
            {
                // Half extents are half the world scale, which matches the unit cube the gizmo
                // draws.
                hitCount = Physics.OverlapBoxNonAlloc(transform.position, transform.lossyScale / 2f, collisionBuffer,
                    transform.rotation, _collisionMask.value, _queryTriggers);
            }
            else if (_colliderType == ColliderType.Sphere)
            {
                hitCount = Physics.OverlapSphereNonAlloc(transform.position, GetRadius(), collisionBuffer,
                    _collisionMask.value, _queryTriggers);
            }

            if (hitCount > 0)
            {
                for (int i = 0; i < hitCount; i++)
                {
                    var currHit = collisionBuffer[i];
                    Vector3 hitPoint = ClosestPoint(currHit.transform.position);

                    OverlapCollision occ = default(OverlapCollision);
                    occ.collider = currHit;
                    occ.sender = gameObject;
                    occ.hitPoint = hitPoint;

                    SendMessageUpwards("OnOverlapCollisionEntered", occ, SendMessageOptions.DontRequireReceiver);
                    currHit.gameObject.SendMessageUpwards("OnOverlapCollisionEntered", occ,
                        SendMessageOptions.DontRequireReceiver);
                }

                // Only the first hitCount entries come from this frame; later entries may still
                // hold colliders from earlier frames.
                OnCollisionsTriggeredEvent?.Invoke(this, collisionBuffer, hitCount);
            }
        }

        private void OnDrawGizmos()
        {
            Gizmos.color = Color.white;
            if (_colliderType == ColliderType.Box)
            {
                Gizmos.matrix = transform.localToWorldMatrix;
                Gizmos.DrawWireCube(Vector3.zero, Vector3.one);
            }
            else if (_colliderType == ColliderType.Sphere)
            {
                float radius = GetRadius();
                Gizmos.DrawWireSphere(transform.position, radius);
            }
        }

        private float GetRadius()
        {
            // Largest world scale component: a scale of (1, 2, 0.5) gives radius 2.
            return Mathf.Max(Mathf.Max(transform.lossyScale.x, transform.lossyScale.y), transform.lossyScale.z);
        }

        public Action<OverlapCollider, Collider[], int> OnCollisionsTriggeredEvent = (x, y, z) => { };

        public Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 hitPoint = position;
            if (_colliderType == ColliderType.Box)
            {
                // The point is clamped to the unit cube in local space, so rotation and the full
                // world scale of the box are taken into account.
                Vector3 local = transform.InverseTransformPoint(position);
                // For example, local (1, 0.2, 0) clamps to (0.5, 0.2, 0), a point on the face.
                local = new Vector3(Mathf.Clamp(local.x, -0.5f, 0.5f), Mathf.Clamp(local.y, -0.5f, 0.5f),
                    Mathf.Clamp(local.z, -0.5f, 0.5f));
                hitPoint = transform.TransformPoint(local);
            }
            else if (_colliderType == ColliderType.Sphere)
            {
                float radius = GetRadius();
                Vector3 disp = position - transform.position;
                // Points inside the sphere are returned unchanged and outside points move to the
                // surface: with radius 2 at the origin, (4, 0, 0) becomes (2, 0, 0).
                if (disp.sqrMagnitude > radius * radius)
                {
                    hitPoint = transform.position + disp.normalized * radius;
                }
            }

            return hitPoint;
        }
    }
}
