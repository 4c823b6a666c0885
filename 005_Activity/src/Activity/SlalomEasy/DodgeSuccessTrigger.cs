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
            // Once a dodge succeeds, later enters are ignored until Reset.
            if (_hasTriggered)
            {
                return;
            }
            if (!_attachedObstacle)
            {
                return;
            }
            // If the obstacle was already hit, any collider entering, not only the player, reports
            // a failed dodge, and this can repeat because _hasTriggered stays false.
            if (!_attachedObstacle.CanBeHit)
            {
                FindAnyObjectByType<RoundController>().ReportDodgeResult(false);
                return;
            }
            // Only the player counts as a successful dodge.
            if (!coll.GetComponentInParent<PlayerControl>())
            {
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
