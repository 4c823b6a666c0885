/*
 * When a collider belonging to a PlayerControl enters this trigger, the linked squat obstacle's
 * instructions fade in over 0.5 s, which also plays its audio prompt.
 */
using UnityEngine;

namespace Activity.SlalomEasy
{
    public class SquatInstructionTrigger : MonoBehaviour
    {
        [SerializeField] private SquatObstacle _obstacle;

        #region Unity Callbacks
        
        private void OnTriggerEnter(Collider coll)
        {
            if (coll.GetComponentInParent<PlayerControl>())
            {
                _obstacle.SetInstructionsVisible(true, 0.5f);
            }
        }
        
        #endregion
    }
}
