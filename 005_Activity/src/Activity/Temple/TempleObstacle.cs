/*
 * Obstacle trigger that raises OnCollide on every entry until it is marked hit, and then, if
 * TriggerPlayerCollision is on, reports the collision to the player's collision manager, which
 * calls Hit.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Activity.Temple
{
    [RequireComponent(typeof(Collider))]
    public class TempleObstacle : BaseTempleObstacle, ISelfValidator
    {
        [SerializeField] private Collider _collider;
        [SerializeField] private Transform _pivot;
        /// <summary>
        /// Not serialized, so it starts true on every load; TempleSquatObstacle turns it off to
        /// handle the collision itself.
        /// </summary>
        [NonSerialized] public bool TriggerPlayerCollision = true;
        
        private bool _wasHit;
        
        public event Action OnCollide;
        public Collider Collider => _collider;
        public Transform Pivot => _pivot;
        public override bool WasHit => _wasHit;

        private void OnTriggerEnter(Collider other)
        {
            if (WasHit)
            {
                return;
            }
            
            // Fires for any entering collider, before the player check.
            OnCollide?.Invoke();
            
            if (!TriggerPlayerCollision)
            {
                return;
            }
            
            var playerCollisionManager = other.GetComponent<TemplePlayerCollisionManager>();
            if (playerCollisionManager)
            {
                playerCollisionManager.HandleObstacleCollision(this);
            }
        }

        public void Hit()
        {
            _wasHit = true;
        }

        public void Validate(SelfValidationResult result)
        {
            // Editor check for the inspector validator: a sphere collider needs a pivot assigned.
            if (_collider is SphereCollider && _pivot == null)
            {
                result.AddError("Pivot is required if collider is a SphereCollider");
            }
        }
    }
}
