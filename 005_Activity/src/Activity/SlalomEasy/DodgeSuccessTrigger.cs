using UnityEngine;

namespace Activity.SlalomEasy
{
    public class DodgeSuccessTrigger : MonoBehaviour
    {
        private Obstacle _attachedObstacle;
        private bool _hasTriggered;
        public void SetAttachedObstacle(Obstacle obstacle)
        {
            _attachedObstacle = obstacle;
        }
        private void OnTriggerEnter(Collider coll)
        {
            // Once a dodge result is reported, later enters are ignored until Reset.
            if (_hasTriggered)
            {
                return;
            }
            if (!_attachedObstacle)
            {
                return;
            }
            // Only the player counts for a dodge result.
            if (!coll.GetComponentInParent<PlayerControl>())
            {
                return;
            }
            // If the obstacle was already hit, the player's entry reports a failed dodge once.
            if (!_attachedObstacle.CanBeHit)
            {
                FindAnyObjectByType<RoundController>().ReportDodgeResult(false);
                _hasTriggered = true;
                return;
            }
            FindAnyObjectByType<RoundController>().ReportDodgeResult(true);
            _hasTriggered = true;
            FindAnyObjectByType<StarPopupManager>().CreateStarPopup(_attachedObstacle.transform.position);
        }
        public void Reset()
        {
            _hasTriggered = false;
        }
    }
}
