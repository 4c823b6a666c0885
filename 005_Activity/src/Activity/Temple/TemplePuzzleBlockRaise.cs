/*
 * Plays the source's own clip once at volume scale 2 together with particles. Stopping halts the
 * particles and fades the source's volume to 0 over 0.25 s.
 */
using DG.Tweening;
using UnityEngine;

namespace Activity.Temple
{
    public class TemplePuzzleBlockRaise : MonoBehaviour
    {
        [SerializeField]
        private ParticleSystem _raiseBlockParticles;

        [SerializeField]
        private AudioSource _raiseBlockAudio;

        public void PlayRaiseEffect()
        {
            _raiseBlockAudio.PlayOneShot(_raiseBlockAudio.clip, 2.0f);
            _raiseBlockParticles.Play();
        }

        public void StopRaiseEffect()
        {
            _raiseBlockParticles.Stop();
            _raiseBlockAudio.DOFade(0, 0.25f);
        }
    }
}
