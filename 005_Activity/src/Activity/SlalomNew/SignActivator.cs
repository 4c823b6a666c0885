/*
 * When the player enters this trigger, the linked Signage picks a new random sign layout.
 */
using UnityEngine;

namespace Activity.SlalomNew
{
    public class SignActivator : MonoBehaviour
    {
        [SerializeField]
        private Signage _sign;

        private void OnTriggerEnter(Collider coll)
        {
            if (coll.GetComponentInParent<PlayerControl>())
            {
                _sign.SetSigns();
            }
        }
    }
}
