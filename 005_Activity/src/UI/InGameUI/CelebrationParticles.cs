/*
 * Plays a celebration burst of particles with a cheer, and while the system runs it adds a random
 * fireworks sound on each frame where the particle count grows. Starting a celebration restores
 * the volume captured in Awake, because stopping fades the shared audio source to zero.
 */
using DG.Tweening;
using UnityEngine;

namespace UI.InGameUI
{

    public class CelebrationParticles : MonoBehaviour
    {
        [SerializeField]
        private ParticleSystem _rootParticleSystem;

        [SerializeField]
        private AudioSource _audioSource;

        [SerializeField]
        private AudioClip[] _fireworksSounds;

        [SerializeField]
        private AudioClip _cheerSound;

        /// <summary>
        /// Particle count seen on the previous frame. It is reset to 0 when the system stops, so
        /// the first particles of the next burst count as growth.
        /// </summary>
        private int _numParticles = 0;

        private float _defaultVolume;

        private void Awake()
        {
            _defaultVolume = _audioSource.volume;
        }

        public void PlayCelebration()
        {
            _audioSource.volume = _defaultVolume;
            if (_rootParticleSystem.isPlaying)
            {
                _rootParticleSystem.Stop();
            }
            // Stopping first makes a celebration that is already running restart from the
            // beginning.
            _rootParticleSystem.Play();
            _audioSource.PlayOneShot(_cheerSound);
        }

        private void Update()
        {
            if (!_rootParticleSystem.isPlaying)
            {
                _numParticles = 0;
                return;
            }
            if (_rootParticleSystem.particleCount > _numParticles)
            {
                _audioSource.PlayOneShot(_fireworksSounds[Random.Range(0, _fireworksSounds.Length)]);
            }
            _numParticles = _rootParticleSystem.particleCount;
        }

        public void StopCelebration(float fadeTime = 0f)
        {
            _rootParticleSystem.Stop();
            _audioSource.DOFade(0f, fadeTime).SetUpdate(true);
        }
    }
}
