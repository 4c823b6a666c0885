using UnityEngine;

namespace AIAgent
{
    /// <summary>
    /// Registers the prebuilt Sample_AI voice library with I2 Localization.
    ///
    /// I2 performs the translation lookup. This small boundary supplies the
    /// matching clip for a localized term.
    /// </summary>
    public static class NarratorAudio
    {
        private const string ResourcePath = "NarratorAudioLibrary";

        private static NarratorAudioLibrary _library;

        /// <summary>
        /// Runs after the first scene loads, so I2 clip lookups go through GetClip from then on.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void RegisterI2AudioOverride()
        {
            I2.Loc.LocalizeTarget_UnityStandard_AudioSource.AudioClipOverride = GetClip;
        }

        public static NarratorAudioLibrary Library
        {
            get
            {
                // A failed load stays null and is tried again on the next access; every lookup
                // then returns null.
                if (_library == null)
                    _library = Resources.Load<NarratorAudioLibrary>(ResourcePath);
                return _library;
            }
        }

        public static AudioClip GetClip(string key)
        {
            return Library != null ? Library.GetClip(key) : null;
        }

        public static string GetTranscript(string key)
        {
            return Library != null ? Library.GetTranscript(key) : null;
        }
    }
}
