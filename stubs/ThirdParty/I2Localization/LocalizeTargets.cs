// Stand-in for I2 Localization's localize targets: where a Localize writes what it looked up — the text
// of its object's TextMeshPro or UI text, or, on an object with an AudioSource, the clip for its term.
using System;
using UnityEngine;

namespace I2.Loc
{
    public class LocalizeTarget_UnityStandard_AudioSource
    {
        /// <summary>Gives the clip for a term; without it an AudioSource gets no clip.</summary>
        public static Func<string, AudioClip> AudioClipOverride;
    }

    internal static class LocalizeTargets
    {
        internal static void Write(Localize localize, string text)
        {
            var tmp = localize.GetComponent<TMPro.TMP_Text>();
            if (tmp != null)
            {
                tmp.text = text;
                return;
            }
            var uiText = localize.GetComponent<UnityEngine.UI.Text>();
            if (uiText != null) uiText.text = text;
        }

        /// <summary>On an object with an AudioSource (and no text), sets the clip for the term; true when it did.</summary>
        internal static bool WriteAudio(Localize localize)
        {
            if (localize.GetComponent<TMPro.TMP_Text>() != null || localize.GetComponent<UnityEngine.UI.Text>() != null) return false;
            var source = localize.GetComponent<AudioSource>();
            if (source == null) return false;
            source.clip = LocalizeTarget_UnityStandard_AudioSource.AudioClipOverride?.Invoke(localize.mTerm);
            return true;
        }
    }
}
