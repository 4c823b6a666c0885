using System.Collections;
using UnityEngine;

namespace Activity.General
{
    /// <summary>
    /// Plays an activity's background music on the AudioSource of its object. Volume fades run as
    /// coroutines; a new fade stops the one before it. SoundPlayer leaves sources carrying a
    /// MusicPlayer playing when it stops all sounds except music.
    /// </summary>
    [RequireComponent(typeof(AudioSource))]
    public class MusicPlayer : MonoBehaviour
    {
        private AudioSource _audioSource;
        private Coroutine _fadeCoroutine;

        protected AudioSource Source => _audioSource != null ? _audioSource : _audioSource = GetComponent<AudioSource>();

        public float Volume => Source.volume;

        public void SetClip(AudioClip clip)
        {
            Source.clip = clip;
        }

        public void PlayMusic()
        {
            Source.Play();
        }

        /// <summary>
        /// Moves the volume to the target over fadeTime seconds; with no fade time the volume is set
        /// at once.
        /// </summary>
        public void AdjustVolume(float volume, float fadeTime = 0f)
        {
            if (_fadeCoroutine != null)
            {
                StopCoroutine(_fadeCoroutine);
                _fadeCoroutine = null;
            }

            if (fadeTime <= 0f)
            {
                Source.volume = volume;
                return;
            }

            _fadeCoroutine = StartCoroutine(FadeVolume(volume, fadeTime));
        }

        private IEnumerator FadeVolume(float volume, float fadeTime)
        {
            float start = Source.volume;
            for (float t = 0f; t < fadeTime; t += Time.deltaTime)
            {
                Source.volume = Mathf.Lerp(start, volume, t / fadeTime);
                yield return null;
            }

            Source.volume = volume;
            _fadeCoroutine = null;
        }
    }
}
