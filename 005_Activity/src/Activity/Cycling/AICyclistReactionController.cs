/*
 * Plays the configured sound effect set for an AI cyclist when it is bumped or passed, with each
 * public method triggering only its own SoundEffectController.
 */
using General;
using Activity.General;
using UnityEngine;

namespace Activity.Cycling
{
    public class AICyclistReactionController : ValvotixMonoBehaviour
    {
        [SerializeField] private SoundEffectController _passSoundEffects;
        [SerializeField] private SoundEffectController _bumpSoundEffects;

        public void BumpCyclist()
        {
            _bumpSoundEffects.Play();
        }

        public void PassCyclist()
        {
            _passSoundEffects.Play();

        }
    }
}
