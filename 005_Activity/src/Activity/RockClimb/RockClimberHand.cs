/*
 * Trigger on a climber hand: when it enters a collider on one of the interact layers, it sends
 * that object a HandInteracted message with the hand as argument, and objects without a receiver
 * are ignored.
 */
using General;
using General.Extensions;
using UnityEngine;

namespace Activity.RockClimb
{
    public class RockClimberHand : ValvotixMonoBehaviour
    {
        [SerializeField]
        private LayerMask _interactMask;
        private void OnTriggerEnter(Collider c) {
            if (_interactMask.Contains(c.gameObject.layer)) {
                c.SendMessage("HandInteracted", this, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
