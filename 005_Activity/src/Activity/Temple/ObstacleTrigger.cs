/*
 * A one-shot sphere trigger that fires OnTriggered the first time the player's collision object
 * enters, until Reset re-arms it.
 */
using System;
using UnityEngine;

namespace Activity.Temple
{
    [RequireComponent(typeof(SphereCollider))]
    public class ObstacleTrigger : MonoBehaviour
    {
        [SerializeField]
        private SphereCollider _collider;

        /// <summary>
        /// NonSerialized keeps Unity from serializing the delegate; listeners such as
        /// FallingObstacleManager subscribe in code.
        /// </summary>
        [NonSerialized]
        public Action OnTriggered;

        private bool _triggered;

        public void Reset()
        {
            _triggered = false;
        }

        public void SetColliderRadius(float radius)
        {
            _collider.radius = radius;
        }

        private void OnTriggerEnter(Collider other)
        {
            if (_triggered)
            {
                return;
            }

            if (other.GetComponent<TemplePlayerCollisionManager>())
            {
                _triggered = true;
                OnTriggered?.Invoke();
            }
        }
    }
}
