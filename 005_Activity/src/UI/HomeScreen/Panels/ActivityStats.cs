using General.PlayHistory;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// Turns play history into what the hero shows — one figure, a unit, and optionally a subtitle
    /// that compares it on. Kept apart from <see cref="ActivityTileStory"/>, which picks the single
    /// sentence worth telling: this class has no opinion on what matters most, only on what a number
    /// and a unit are.
    /// </summary>
    public static class ActivityStats
    {
        private const string TermRoot = "HomeScreen/ActivityStage/Stat/";

        /// <summary>
        /// The shortest run worth showing.
        /// </summary>
        public const int MinimumRunShown = 2;

        private const string MinutesUnit = "HomeScreen/ActivityStage/Unit/Minutes";
        private const string HoursUnit = "HomeScreen/ActivityStage/Unit/Hours";
        private const string DaysUnit = "HomeScreen/ActivityStage/Unit/Days";
        private const string MinutesShortUnit = "HomeScreen/ActivityStage/Unit/MinutesShort";

        /// <summary>
        /// Past this on both runs, the other run is named in the subtitle beside the shown one.
        /// </summary>
        public const int BothWorthNaming = 3;
        private const string WeeksUnit = "HomeScreen/ActivityStage/Unit/Weeks";

        /// <summary>
        /// One stat for the Activity tile, by its kind.
        /// </summary>
        public static ActivityStat For(ActivityStatKind kind, ActivityTotals totals, PlayStreaks streaks)
        {
            // Any kind not listed, ThisWeek included, falls to the week stat. A null totals gives
            // default periods and zero lifetime figures instead of throwing.
            switch (kind)
            {
                case ActivityStatKind.ThisMonth:
                    return ThisMonth(totals?.Month ?? default);
                case ActivityStatKind.Lifetime:
                    return Lifetime(totals?.ActiveDays ?? 0, totals?.LifetimeMinutes ?? 0);
                case ActivityStatKind.Streak:
                    return Streak(streaks);
                default:
                    return ThisWeek(totals?.Week ?? default);
            }
        }

        public static ActivityStat ThisWeek(PeriodActivity week) =>
            Period(week, "HomeScreen/ActivityStage/Stat/ThisWeek", "HomeScreen/ActivityStage/Stat/FirstWeek", "HomeScreen/ActivityStage/Stat/LastWeek");

        public static ActivityStat ThisMonth(PeriodActivity month) =>
            Period(month, "HomeScreen/ActivityStage/Stat/ThisMonth", "HomeScreen/ActivityStage/Stat/FirstMonth", "HomeScreen/ActivityStage/Stat/LastMonth");

        public static ActivityStat Lifetime(int activeDays, int totalMinutes)
        {
            // Zero or negative active days shows no figure rather than "0 days".
            int? figure = activeDays <= 0 ? null : activeDays;
            var total = DurationFigure.Of(totalMinutes, "HomeScreen/ActivityStage/Stat/Total");

            // When DurationFigure.Of has no value for the lifetime minutes, the subtitle is left
            // out and only the day count shows.
            if (!total.HasValue)
            {
                return new("HomeScreen/ActivityStage/Stat/Lifetime", figure, DaysUnit);
            }
            return new("HomeScreen/ActivityStage/Stat/Lifetime", figure, DaysUnit, subtitleTerm: total.Term, subtitleArgs: total.Args);
        }

        /// <summary>
        /// The shown run as the figure. The subtitle names the other run when both are long,
        /// otherwise says the shown run is the record or names the best run.
        /// </summary>
        public static ActivityStat Streak(PlayStreaks streaks)
        {
            var shown = streaks.Shown;
            var other = streaks.Other;
            string unit = UnitFor(shown.Unit);
            // A run of 0 or 1 shows no figure. A run of 2 or more shows its length.
            int? running = shown.Running >= MinimumRunShown ? shown.Running : null;

            // The test is strictly greater, so with BothWorthNaming at 3 both runs need 4 or more
            // before the other run is named. It comes before the record and best checks, so when
            // it holds it wins over them.
            if (shown.Running > BothWorthNaming && other.Running > BothWorthNaming)
            {
                return new("HomeScreen/ActivityStage/Stat/InARow", running, unit,
                    TermRoot + AlsoTerm(other.Unit), new object[] { other.Running });
            }

            // A best run under 2 gives nothing worth comparing, so there is no subtitle.
            if (shown.Best < MinimumRunShown)
            {
                return new("HomeScreen/ActivityStage/Stat/InARow", running, unit);
            }

            // The run is called a record only when the running figure itself is shown. A record
            // run of 1 falls through to the best-run subtitle.
            if (running.HasValue && shown.IsRecord)
            {
                return new("HomeScreen/ActivityStage/Stat/InARow", running, unit,
                    TermRoot + "RunningRecord");
            }

            return new("HomeScreen/ActivityStage/Stat/InARow", running, unit,
                TermRoot + BestTerm(shown.Unit), new object[] { shown.Best });
        }

        public static string UnitFor(StreakUnit unit) => unit == StreakUnit.Weeks ? WeeksUnit : DaysUnit;

        static string BestTerm(StreakUnit unit) => unit == StreakUnit.Weeks ? "BestStreakWeeks" : "BestStreakDays";

        static string AlsoTerm(StreakUnit unit) => unit == StreakUnit.Weeks ? "AlsoWeeks" : "AlsoDays";

        /// <summary>
        /// The number of earlier periods played picks the subtitle. 0 calls this the first period,
        /// 1 gives the previous period's minutes, and 2 or more gives the usual minutes.
        /// </summary>
        static ActivityStat Period(PeriodActivity period, string titleTerm, string firstTerm, string previousTerm)
        {
            // No earlier period played: the subtitle says this is the first one.
            if (period.PriorPlayedCount == 0)
            {
                return Figure(titleTerm, period.Minutes, firstTerm);
            }
            if (period.PriorPlayedCount == 1)
            {
                // With one earlier period but no minutes recorded for it, there is no subtitle at
                // all.
                if (!period.PreviousMinutes.HasValue)
                {
                    return Figure(titleTerm, period.Minutes);
                }
                var previous = DurationFigure.Of(period.PreviousMinutes.Value, previousTerm);
                return Figure(titleTerm, period.Minutes, subtitleTerm: previous.Term, subtitleArgs: previous.Args);
            }
            // A missing average is treated as zero minutes.
            var average = DurationFigure.Of(period.AverageMinutes ?? 0, "HomeScreen/ActivityStage/Stat/Usually");
            return Figure(titleTerm, period.Minutes, subtitleTerm: average.Term, subtitleArgs: average.Args);
        }

        static ActivityStat Figure(string titleTerm, int minutes, string subtitleTerm = null, object[] subtitleArgs = null)
        {
            // When Split has no value, no figure is shown, but the minutes unit and subtitle are
            // still kept.
            var figure = DurationFigure.Split(minutes);
            if (!figure.HasValue)
            {
                return new(titleTerm, null, MinutesUnit, subtitleTerm, subtitleArgs);
            }
            // If Split gives 1 hour and 35 minutes, the figure is 1 in hours plus 35 in short
            // minutes. 2 hours and 0 minutes shows the hours alone, and 0 hours and 40 minutes
            // shows 40 in minutes.
            if (figure.Hours == 0)
            {
                return new(titleTerm, figure.Minutes, MinutesUnit, subtitleTerm, subtitleArgs);
            }
            bool short2 = figure.Minutes > 0;
            return new(titleTerm, figure.Hours, HoursUnit, subtitleTerm, subtitleArgs,
                secondValue: short2 ? figure.Minutes : null, secondUnitTerm: short2 ? MinutesShortUnit : null);
        }
    }
}
