/*
 * Builds plain-English text naming the figures a stage shows, for an AI agent's turn. Panel,
 * Exercises and Calendar each pass an ordered array of fragments to
 * StageDescriptionText.Sentences: a fixed caption first, then data-driven parts. The private
 * helpers return string.Empty instead of null when their input is null or empty.
 */
using System;
using System.Collections.Generic;
using System.Text;
using General.PlayHistory;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// The deterministic description of what a stage is showing, so the AI agent's turn carries
    /// the minutes, sessions and names on screen.
    /// </summary>
    public static class ActivityStageDescription
    {
        /// <summary>
        /// Carries the calendar page's range label, its count of played days and the minutes played
        /// across that range.
        /// </summary>
        public readonly struct CalendarSpan
        {
            public string Range { get; }
            public int DaysPlayed { get; }
            public int Minutes { get; }

            public CalendarSpan(string range, int daysPlayed, int minutes)
            {
                Range = range;
                DaysPlayed = daysPlayed;
                Minutes = minutes;
            }
        }

        /// <summary>
        /// Fragments are passed in a fixed order: caption, week, standing figures, exercise
        /// history.
        /// </summary>
        public static string Panel(WeekActivity week, ActivityTotals totals,
            PlayStreaks streak, IReadOnlyList<string> mostPlayed) =>
            StageDescriptionText.Sentences(new[]
            {
                "Showing the user's week day by day, four standing figures beside it, and the last few sessions they played",
                Week(week, totals),
                Figures(totals, streak),
                MostPlayed(mostPlayed),
            });

        /// <summary>
        /// Any count of zero or below selects the "nothing played" wording, so a negative count
        /// never reaches the pluralised phrase.
        /// </summary>
        public static string Exercises(int activitiesPlayed, IReadOnlyList<string> mostPlayed) =>
            StageDescriptionText.Sentences(new[]
            {
                "Showing the full exercise list behind the panel: every activity with the minutes, the sessions and when it was last played",
                activitiesPlayed <= 0
                    ? "Nothing has been played yet, so every row is empty"
                    : "The user has played " + StageDescriptionText.Count(activitiesPlayed, "activity", "activities"),
                MostPlayed(mostPlayed),
            });

        /// <summary>
        /// With no played days, the minutes total is left out entirely. Otherwise the fragment is
        /// the day count, then " played in ", the range, then the minutes total.
        /// </summary>
        public static string Calendar(CalendarSpan span) =>
            StageDescriptionText.Sentences(new[]
            {
                "Showing the calendar page: a grid of the days played over " + span.Range,
                span.DaysPlayed <= 0
                    ? "Nothing was played in " + span.Range
                    : StageDescriptionText.Count(span.DaysPlayed, "day", "days") + " played in " + span.Range
                        + ", " + StageDescriptionText.Minutes(span.Minutes) + " in total",
            });

        /// <summary>
        /// Sorts each day into exactly one bucket: today, still ahead, or played earlier. Past days
        /// with no play are dropped. For a week with Monday played, Tuesday empty, Wednesday today
        /// and the rest future, the text reads: Monday's minutes; the today clause; the remaining
        /// days "still ahead"; then the week total.
        /// </summary>
        private static string Week(WeekActivity week, ActivityTotals totals)
        {
            if (week == null)
            {
                return string.Empty;
            }
            var played = new List<string>();
            var ahead = new List<string>();
            string today = string.Empty;
            foreach (var day in week.Days)
            {
                string name = StageDescriptionText.Day(day.Date);
                // IsToday is tested before IsFuture, so a day flagged both is described as today
                // and never listed as ahead. If several days are flagged today, only the last
                // one's clause is kept.
                if (day.IsToday)
                {
                    today = day.HasPlayed
                        ? "today is " + name + " with " + StageDescriptionText.Minutes(day.Minutes) + " so far"
                        : "today is " + name + " with nothing yet";
                }
                else if (day.IsFuture)
                {
                    ahead.Add(name);
                }
                else if (day.HasPlayed)
                {
                    played.Add(name + " " + StageDescriptionText.Minutes(day.Minutes));
                }
            }
            var text = new StringBuilder("This week: ");
            text.Append(played.Count == 0 ? "nothing before today" : StageDescriptionText.List(played));
            // The today clause stays empty when no day is flagged IsToday, and is then omitted.
            if (today.Length > 0)
            {
                text.Append("; ").Append(today);
            }
            if (ahead.Count > 0)
            {
                text.Append("; ").Append(StageDescriptionText.List(ahead)).Append(" still ahead");
            }
            // A null totals falls back to the default value instead of throwing. The "usual"
            // clause then depends only on whether AverageMinutes has a value.
            var compared = totals?.Week ?? default;
            text.Append(". ")
                .Append(StageDescriptionText.Minutes(week.TotalMinutes))
                .Append(" over ")
                .Append(StageDescriptionText.Count(week.DaysActive, "day", "days"))
                .Append(" so far");
            if (compared.AverageMinutes.HasValue)
            {
                text.Append(", against a usual ")
                    .Append(StageDescriptionText.Minutes(compared.AverageMinutes.Value))
                    .Append(" (their own average, not a goal - this panel sets none)");
            }
            return text.ToString();
        }

        /// <summary>
        /// Month minutes always come first. Next comes either the all-time active days with
        /// lifetime time, or "no days played yet". Day and week runs are appended only when long
        /// enough.
        /// </summary>
        private static string Figures(ActivityTotals totals, PlayStreaks streaks)
        {
            if (totals == null)
            {
                return string.Empty;
            }
            var figures = new List<string>();
            figures.Add(StageDescriptionText.Minutes(totals.Month.Minutes) + " this month");
            figures.Add(totals.ActiveDays > 0
                ? StageDescriptionText.Count(totals.ActiveDays, "day", "days") + " active all time ("
                    + StageDescriptionText.TotalTime(totals.LifetimeMinutes) + " in total)"
                : "no days played yet");
            Run(figures, streaks.Days, "day", "days");
            Run(figures, streaks.Weeks, "week", "weeks");
            return StageDescriptionText.List(figures);
        }

        private static void Run(List<string> figures, PlayStreak run, string singular, string plural)
        {
            // Runs shorter than two are skipped, so one day never reads as "in a row". For
            // example, Running 4 with IsRecord gives the count phrase followed by " in a row,
            // their best yet".
            if (run.Running < 2)
            {
                return;
            }
            figures.Add(StageDescriptionText.Count(run.Running, singular, plural)
                + " in a row" + (run.IsRecord ? ", their best yet" : ""));
        }

        /// <summary>
        /// The list is joined in the order given and labelled newest first; this method does no
        /// sorting.
        /// </summary>
        private static string MostPlayed(IReadOnlyList<string> mostPlayed) =>
            mostPlayed != null && mostPlayed.Count > 0
                ? "Exercise history, newest first: " + StageDescriptionText.List(mostPlayed)
                : string.Empty;
    }
}
