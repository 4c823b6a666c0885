/*
 * Converts between the Language enum and the two-letter codes the localization manager uses.
 * English and French are the only values mapped in either direction.
 */
using System;
using UnityEngine;

namespace General.Localization
{
    public static class LanguageExtensions
    {
        public static string GetLanguageCode(this Language language)
        {
            // Any other enum value throws, so a new Language member needs its own case here before
            // callers can use it.
            return language switch
            {
                Language.English => "en",
                Language.French => "fr",
                _ => throw new ArgumentOutOfRangeException($"No language code for: {language}")
            };
        }
        
        public static Language GetLanguageFromCode(string languageCode)
        {
            switch (languageCode)
            {
                case "en":
                    return Language.English;
                case "fr":
                    return Language.French;
                // Unknown or null codes log an error and fall back to English, so this method
                // never throws.
                default:
                    Debug.LogError("Invalid language code: " + languageCode);
                    return Language.English;
            }
        }
    }
}
