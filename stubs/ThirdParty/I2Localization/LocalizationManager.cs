// Stand-in for I2 Localization's term lookup (I2.Loc.LocalizationManager, LanguageSourceData, TermData):
// terms are read from the term tables that the game adds to Sources (its own I2Languages asset).
// A missing term gives null, as the callers expect.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace I2.Loc
{
    public class LanguageData
    {
        public string Name;
        public string Code;
    }

    public class TermData
    {
        public string Term;
        /// <summary>One translation per language of the source, in the same order.</summary>
        public string[] Languages = Array.Empty<string>();
    }

    public class LanguageSourceData
    {
        public List<LanguageData> mLanguages = new List<LanguageData>();
        public List<TermData> mTerms = new List<TermData>();

        internal int GetLanguageIndexFromCode(string code)
        {
            for (var i = 0; i < mLanguages.Count; i++)
            {
                if (string.Equals(mLanguages[i].Code, code, StringComparison.OrdinalIgnoreCase)) return i;
            }
            return -1;
        }

        internal TermData GetTermData(string term)
        {
            foreach (var data in mTerms)
            {
                if (data.Term == term) return data;
            }
            return null;
        }
    }

    public delegate void OnLocalizeCallback();

    public static class LocalizationManager
    {
        private static readonly List<LanguageSourceData> _sources = new List<LanguageSourceData>();
        private static string _currentLanguageCode = "en";

        internal static readonly List<RegisterGlobalParameters> ParamManagers = new List<RegisterGlobalParameters>();

        public static event OnLocalizeCallback OnLocalizeEvent;

        public static List<LanguageSourceData> Sources => _sources;

        /// <summary>Setting a new code relocalizes: every listener of OnLocalizeEvent is called.</summary>
        public static string CurrentLanguageCode
        {
            get => _currentLanguageCode;
            set
            {
                if (_currentLanguageCode == value) return;
                _currentLanguageCode = value;
                LocalizeAll();
            }
        }

        private static void LocalizeAll()
        {
            OnLocalizeEvent?.Invoke();
        }

        public static TermData GetTermData(string term)
        {
            if (string.IsNullOrEmpty(term)) return null;
            foreach (var source in Sources)
            {
                var data = source.GetTermData(term);
                if (data != null) return data;
            }
            return null;
        }

        /// <summary>
        /// This stub looks only at Term, applyParameters and overrideLanguage, and ignores every
        /// other argument. The real library also fixes right-to-left text when FixForRTL is set and
        /// the language is right-to-left, and it takes local parameters from localParametersRoot
        /// when applying parameters. Here a translation comes back unchanged apart from the global
        /// {[NAME]} parameters.
        /// </summary>
        public static bool TryGetTranslation(string Term, out string Translation, bool FixForRTL = true, int maxLineLengthForRTL = 0,
            bool ignoreRTLnumbers = true, bool applyParameters = false, UnityEngine.GameObject localParametersRoot = null,
            string overrideLanguage = null, bool allowLocalizedParameters = true, bool skipDisabled = false)
        {
            Translation = null;
            if (string.IsNullOrEmpty(Term)) return false;
            var code = overrideLanguage ?? CurrentLanguageCode;
            foreach (var source in Sources)
            {
                var data = source.GetTermData(Term);
                if (data == null) continue;
                var index = source.GetLanguageIndexFromCode(code);
                if (index < 0 || index >= data.Languages.Length || data.Languages[index] == null) continue;
                Translation = data.Languages[index];
                if (applyParameters) Translation = ApplyGlobalParameters(Translation);
                return true;
            }
            return false;
        }

        public static string GetTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0,
            bool ignoreRTLnumbers = true, bool applyParameters = false, UnityEngine.GameObject localParametersRoot = null,
            string overrideLanguage = null, bool allowLocalizedParameters = true, bool skipDisabled = false)
        {
            return TryGetTranslation(Term, out var translation, FixForRTL, maxLineLengthForRTL, ignoreRTLnumbers,
                applyParameters, localParametersRoot, overrideLanguage, allowLocalizedParameters, skipDisabled)
                ? translation
                : null;
        }

        public static string GetTermTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0)
        {
            return GetTranslation(Term, FixForRTL, maxLineLengthForRTL);
        }

        /// <summary>The asset the term's translation names: an audio clip through the AudioSource target's
        /// override, anything else loaded from the resources by that name; null for a missing term.</summary>
        public static T GetTranslatedObjectByTermName<T>(string Term) where T : UnityEngine.Object
        {
            if (typeof(T) == typeof(UnityEngine.AudioClip) && LocalizeTarget_UnityStandard_AudioSource.AudioClipOverride != null)
                return LocalizeTarget_UnityStandard_AudioSource.AudioClipOverride(Term) as T;
            var translation = GetTranslation(Term);
            return string.IsNullOrEmpty(translation) ? null : UnityEngine.Resources.Load<T>(translation);
        }

        /// <summary>Replaces each {[NAME]} that a parameter source knows; with no source for a name it stays.</summary>
        internal static string ApplyParameters(string text, Func<string, string> lookup)
        {
            if (string.IsNullOrEmpty(text)) return text;
            return Regex.Replace(text, @"\{\[([^\]]+)\]\}", m => lookup(m.Groups[1].Value) ?? m.Value);
        }

        internal static string ApplyGlobalParameters(string text)
        {
            return ApplyParameters(text, name =>
            {
                foreach (var manager in ParamManagers)
                {
                    var value = manager.GetParameterValue(name);
                    if (value != null) return value;
                }
                return null;
            });
        }
    }
}
