/*
 * Exposes an inspector-set Side for a hand object as a read-only value.
 */
using General.Globals;
using UnityEngine;

namespace Activity.Rafting
{
    public class AvatarHand : MonoBehaviour
    {
        [SerializeField] private Side _side;

        public Side Side => _side;
    }
}
