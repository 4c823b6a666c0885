/*
 * Builds short pieces of English panel text. Durations come out as "h" and "min", counts take a
 * singular or plural word, and day and month names use the invariant culture. Lists are joined
 * with commas and "and", and sentences with full stops and spaces. Only the "nothing recorded"
 * phrase goes through localization, and it falls back to fixed English when the term is missing or
 * blank.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using I2.Loc;

namespace UI.HomeScreen.Panels
{
    public static class StageDescriptionText
    {
        public const string NothingTerm = "HomeScreen/Assistant/NothingRecorded";
        private const string NothingInEnglish = "nothing recorded";

        public static string Minutes(int minutes)
        {
            // Zero or negative minutes give the nothing phrase rather than "0 min".
            return minutes > 0 ? TotalTime(minutes) : Nothing();
        }

        public static string Nothing()
        {
            // A failed lookup and a blank translation are both treated as missing, so this never
            // returns an empty string.
            if (!LocalizationManager.TryGetTranslation(NothingTerm, out string translation, true, 0, true, false, null, null, true, true)
                || string.IsNullOrWhiteSpace(translation))
            {
                return NothingInEnglish;
            }

            return translation;
        }

        /// <summary>
        /// With the hours and minutes from DurationFigure.Split, zero hours gives "45 min", whole
        /// hours with no minutes give "2 h", and anything else gives "1 h 30 min".
        /// </summary>
        public static string TotalTime(int minutes)
        {
            DurationFigure figure = DurationFigure.Split(minutes);

            if (figure.Hours == 0)
            {
                return figure.Minutes + " min";
            }

            if (figure.Minutes <= 0)
            {
                return figure.Hours + " h";
            }

            return figure.Hours + " h " + figure.Minutes + " min";
        }

        public static string Count(int value, string singular, string plural)
        {
            // Only exactly 1 takes the singular word, so Count(0, "day", "days") gives "0 days".
            return value + " " + (value == 1 ? singular : plural);
        }

        public static string Day(DateTime date)
        {
            // The invariant culture keeps these English whatever the device language. DayOfWeek
            // counts Sunday as 0, which matches the array's order.
            return CultureInfo.InvariantCulture.DateTimeFormat.AbbreviatedDayNames[(int)date.DayOfWeek];
        }

        public static string Month(DateTime date)
        {
            return date.ToString("MMMM yyyy", CultureInfo.InvariantCulture);
        }

        public static string List(IReadOnlyList<string> items)
        {
            // A null or empty list gives an empty string, not an exception.
            if (items == null || items.Count == 0)
            {
                return string.Empty;
            }

            if (items.Count == 1)
            {
                return items[0];
            }

            StringBuilder builder = new StringBuilder();

            for (int i = 0; i < items.Count; i++)
            {
                if (i > 0)
                {
                    // "and" goes only before the last item, with no comma ahead of it: ["a", "b",
                    // "c"] gives "a, b and c", and two items give "a and b".
                    builder.Append(i == items.Count - 1 ? " and " : ", ");
                }

                builder.Append(items[i]);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Blank parts are skipped, and each kept part is trimmed and followed by a full stop
        /// unless it already ends in one. ("Played", "", "Well done.") gives "Played. Well done."
        /// </summary>
        public static string Sentences(params string[] parts)
        {
            StringBuilder builder = new StringBuilder();

            foreach (string part in parts)
            {
                if (string.IsNullOrWhiteSpace(part))
                {
                    continue;
                }

                if (builder.Length > 0)
                {
                    builder.Append(' ');
                }

                builder.Append(part.Trim());

                if (!part.TrimEnd().EndsWith(".", StringComparison.Ordinal))
                {
                    builder.Append('.');
                }
            }

            return builder.ToString();
        }
    }
}
