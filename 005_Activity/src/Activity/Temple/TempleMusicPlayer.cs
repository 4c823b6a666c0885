/*
 * Switches the background music to the escape clip once. It fades the current volume to zero over
 * fadeTime, waits delay seconds, restores the earlier volume, swaps the clip and plays it.
 */
using System.Collections;
using Activity.General;
using UnityEngine;

namespace Activity.Temple
{
    public class TempleMusicPlayer : MusicPlayer
    {
        [SerializeField]
        private AudioClip _escapeMusic;
        private bool _swapped;

        public void SwapToEscapeMusic(float fadeTime, float delay)
        {
            if (_swapped)
            {
                return;
            }
            _swapped = true;
            StartCoroutine(SwapToEscapeMusicCoroutine(fadeTime, delay));
        }

        private IEnumerator SwapToEscapeMusicCoroutine(float fadeTime, float delay)
        {
            // The volume is captured before the fade, so the escape clip starts at the level the
            // old music had, not at zero.
            var musicVolume = Volume;
            AdjustVolume(0f, fadeTime);
            yield return new WaitForSeconds(delay);
            AdjustVolume(musicVolume);
            SetClip(_escapeMusic);
            PlayMusic();
        }
    }
}
