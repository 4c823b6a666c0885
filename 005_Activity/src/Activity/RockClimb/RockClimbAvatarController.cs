/*
 * Holds the avatar's falling and wobbling sound effect controllers, set in the inspector, and
 * exposes them read-only so other climbing code can play them.
 */
using Activity.General;
using General;
using UnityEngine;

namespace Activity.RockClimb
{
    public class RockClimbAvatarController : ValvotixMonoBehaviour
    {
        [SerializeField]
        private SoundEffectController _fallingSoundEffect;
        public SoundEffectController FallingSound => _fallingSoundEffect;
        
        [SerializeField]
        private SoundEffectController _wobbleSoundEffect;
        public SoundEffectController WobblingSound => _wobbleSoundEffect;
    }
}
