/*
 * Silences the sound-effect group's mixer while game time is paused and restores it on resume. It
 * does this by setting the exposed Volume parameter to -80 or 0.
 */
using General;
using General.Globals;
using UnityEngine;
using UnityEngine.Audio;

namespace Activity.General.Sound
{
    public class AudioController : MonoBehaviour
    {
        [SerializeField] private AudioMixerGroup _sfxGroup;
        private const string SfxVolumeParameter = "Volume";
        private const int MinMixerVolume = -80;
        private const int DefaultMixerVolume = 0;

        // Exposing the mixer allows for the control of the volume of the sfx and narrator
        public AudioMixer Mixer => _sfxGroup != null ? _sfxGroup.audioMixer : null;

        private void OnEnable()
        {
            Singleton<GameTimeHelper>.Instance.OnPause += OnPause;
            Singleton<GameTimeHelper>.Instance.OnResume += OnResume;
        }

        private void OnDisable()
        {
            if (Singleton<GameTimeHelper>.Instance != null)
            {
                Singleton<GameTimeHelper>.Instance.OnPause -= OnPause;
                Singleton<GameTimeHelper>.Instance.OnResume -= OnResume;
            }
            
            // Resetting on disable keeps the mixer from staying silent if this object is disabled
            // during a pause.
            OnResume();
        }

        private void OnPause()
        {
            // The exposed parameter belongs to the whole mixer, not only to this group.
            _sfxGroup.audioMixer.SetFloat(SfxVolumeParameter, MinMixerVolume);
        }

        private void OnResume()
        {
            _sfxGroup.audioMixer.SetFloat(SfxVolumeParameter, DefaultMixerVolume);
        }
    }
}
