using System;
using System.Collections.Generic;
using System.Globalization;
using General.Localization;
using I2.Loc;
using UnityEngine;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// The one I2 lookup every selectable statement is titled and descriptioned through.
    /// </summary>
    /// <remarks>
    /// <para>Never an empty string on a miss: a missing translation is written as its key, and a
    /// warning is logged once per message.</para>
    /// </remarks>
    public static class PanelStoryText
    {
        /// <summary>
        /// The culture the reader chose, asked for each time rather than cached, since the reader
        /// can switch language at runtime.
        /// </summary>
        static CultureInfo Culture => LanguageSaveData.CultureInfoFromLanguage;

        public static string Format(IPanelStory story) =>
            story == null ? string.Empty : Format(story.TermKey, story.FormatArgs);

        /// <summary>
        /// Every <see cref="StoryTerm"/> among <paramref name="args"/>, replaced by its own
        /// translation - or by its key where there is none - before it is written into another
        /// sentence.
        /// </summary>
        static object[] Resolved(object[] args)
        {
            if (args == null)
                return null;

            object[] copy = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (!(args[i] is StoryTerm term))
                    continue;

                if (copy == null)
                    copy = (object[])args.Clone();

                string translated = LocalizationManager.GetTranslation(term.Term, true, 0, true, false, null, null, true, false);
                copy[i] = string.IsNullOrEmpty(translated) ? term.Term : translated;

                if (string.IsNullOrEmpty(translated))
                {
                    Warn($"No translation for {term.Term}, named inside another sentence.");
                }
            }

            return copy ?? args;
        }

        public static string Format(string termKey, params object[] args)
        {
            // Nested terms are resolved before the key check, so their missing translations warn
            // even when this key is empty.
            args = Resolved(args);

            if (string.IsNullOrEmpty(termKey))
                return string.Empty;

            string translated = LocalizationManager.GetTranslation(termKey, true, 0, true, false, null, null, true, false);
            if (string.IsNullOrEmpty(translated))
            {
                Warn($"No translation for {termKey}. Run the panel's Add Terms menu item.");
                return termKey;
            }

            if (args == null || args.Length == 0)
                return translated;

            try
            {
                // The reader's culture decides number and date formatting inside the sentence.
                return string.Format(Culture, translated, args);
            }
            catch (FormatException)
            {
                Warn($"'{translated}' ({termKey}) does not fit the {args.Length} value(s) given to it.");
                // A sentence whose placeholders don't match the args is shown unformatted, braces
                // and all, rather than throwing.
                return translated;
            }
        }

        static void Warn(string message)
        {
            // Each message warns once per run; Warned is never cleared.
            if (!Warned.Add(message))
                return;

            Debug.LogWarning($"[PanelStoryText] {message}");
        }

        static readonly HashSet<string> Warned = new HashSet<string>();
    }
}
