/*
 * Scores a dodge once, when the player's collision object enters this trigger and the attached
 * obstacle was not hit. It then tells the activity controller, its message manager and any OnDodge
 * listener.
 */
using System;
using General.Attributes;
using UnityEngine;

namespace Activity.Temple
{
    public class DodgeTrigger : global::General.ValvotixMonoBehaviour
    {
        [SerializeField]
        private int _points = 1;

        [FindInScene]
        private TempleActivityController _activityController;

        private BaseTempleObstacle _attachedObstacle;
        private bool               _hasTriggered;
        public  Action             OnDodge;

        public void SetAttachedObstacle(BaseTempleObstacle obstacle)
        {
            _attachedObstacle = obstacle;
        }

        private void OnTriggerEnter(Collider other)
        {
            // Nothing scores until the generator attaches an obstacle, and the flag keeps a second
            // entry from scoring again.
            if (_hasTriggered || _attachedObstacle == null)
            {
                return;
            }

            if (_attachedObstacle.WasHit)
            {
                return;
            }

            if (!other.GetComponent<TemplePlayerCollisionManager>())
            {
                return;
            }

            _hasTriggered = true;
            _activityController.OnDodgeObstacle(_points, _attachedObstacle.transform.position);
            _activityController.MessageManager.RegisterDodgeResult(true);
            OnDodge?.Invoke();
        }
    }
}
