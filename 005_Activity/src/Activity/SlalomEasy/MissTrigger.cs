/*
 * Reports a miss or failure to its linked Reward each time a collider belonging to a PlayerControl
 * enters its trigger.
 */
using UnityEngine;

namespace Activity.SlalomEasy
{
    public class MissTrigger : MonoBehaviour
    {
        [SerializeField]
        private Reward _connectedReward;
        private void OnTriggerEnter(Collider coll)
        {
            if (!coll.GetComponentInParent<PlayerControl>())
            {
                return;
            }
            _connectedReward.ReportMissOrFailure();
        }
    }
}
