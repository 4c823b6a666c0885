/*
 * String helpers for case-insensitive comparison, vowel checks and lookups through I2
 * Localization's LocalizationManager. For AudioClip lookups, narrator audio is tried first.
 */
using I2.Loc;
using UnityEngine;

namespace General.Extensions
{
    public static class StringExtensions
    {
        public static bool EqualsIgnoreCase(this string source, string toCheck)
        {
            return source.Equals(toCheck, System.StringComparison.OrdinalIgnoreCase);
        }

        // https://www.c-sharpcorner.com/article/check-if-a-string-starts-with-vowel-in-c-sharp/
        public static bool StartsWithVowel(this string source)
        {
            // Throws on an empty string, and also on a null source, before any vowel test runs.
            char firstLetter = source[0];
            return "aeiouAEIOU".IndexOf(firstLetter) >= 0;
        }
        
        public static string GetLocalizedText(this string source)
        {
            return LocalizationManager.GetTermTranslation(source);
        }
        public static T GetLocalizedObject<T>(this string source) where T : Object
        {
            if (typeof(T) == typeof(AudioClip))
            {
                AudioClip clip = AIAgent.NarratorAudio.GetClip(source); 
                // A null clip falls through to the localization lookup below, so narrator audio
                // only takes over when it finds a clip.
                if (clip != null)
                {
                    return clip as T;
                }
            }
                
            return LocalizationManager.GetTranslatedObjectByTermName<T>(source);
        }
    }
}
