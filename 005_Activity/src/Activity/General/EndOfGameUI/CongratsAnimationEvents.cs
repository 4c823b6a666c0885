/*
 * Relays a call on this object, such as one from an animation event, to the referenced celebration
 * particles.
 */
using UI.InGameUI;
using UnityEngine;

namespace Activity.General.EndOfGameUI
{
    public class CongratsAnimationEvents : MonoBehaviour
    {
        [SerializeField] private CelebrationParticles _celebrationParticles;

        public void PlayCelebration()
        {
            _celebrationParticles.PlayCelebration();
        }
    }
}
