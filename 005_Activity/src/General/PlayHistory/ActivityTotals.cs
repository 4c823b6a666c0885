/*
 * Rolls the per-day minutes in PlayDays up into week, month and year totals, plus all-time
 * figures. AsOf builds one dictionary per kind of period with TotalsBy, keyed by the start date
 * that the given function returns for each played date. Summarize then reads from it the current
 * period, the one just before it, and the average of all earlier periods. Current only supplies
 * the local time from TimeProvider.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace General.PlayHistory
{
    /// <summary>
    /// Figures for one week or month. Minutes is the current period's total and PriorPlayedCount is
    /// the number of earlier periods with any play. Both nullable values are null when there is
    /// nothing to compare against.
    /// </summary>
    public readonly struct PeriodActivity
    {
        public int Minutes { get; }
        public int PriorPlayedCount { get; }
        public int? AverageMinutes { get; }
        public int? PreviousMinutes { get; }

        public PeriodActivity(int minutes, int priorPlayedCount, int? averageMinutes, int? previousMinutes)
        {
            Minutes = minutes;
            PriorPlayedCount = priorPlayedCount;
            AverageMinutes = averageMinutes;
            PreviousMinutes = previousMinutes;
        }
    }

    /// <summary>
    /// The Activity screen's numbers for the week, the month, the year and all time.
    /// </summary>
    public class ActivityTotals
    {
        public PeriodActivity Week { get; }
        public PeriodActivity Month { get; }
        public int YearMinutes { get; }
        public int LifetimeMinutes { get; }

        /// <summary>
        /// Distinct days played, all time.
        /// </summary>
        public int ActiveDays { get; }

        private ActivityTotals(PeriodActivity week, PeriodActivity month, int yearMinutes, int lifetimeMinutes, int activeDays)
        {
            Week = week;
            Month = month;
            YearMinutes = yearMinutes;
            LifetimeMinutes = lifetimeMinutes;
            ActiveDays = activeDays;
        }

        public static ActivityTotals Current(PlayDays days)
        {
            return AsOf(TimeProvider.LocalNow, days);
        }

        public static ActivityTotals AsOf(DateTime localNow, PlayDays days)
        {
            var weekStart = WeekActivity.WeekStartFor(localNow);
            var monthStart = MonthStartFor(localNow);

            return new ActivityTotals(
                Summarize(TotalsBy(days, WeekActivity.WeekStartFor), weekStart, weekStart.AddDays(-7)),
                Summarize(TotalsBy(days, MonthStartFor), monthStart, monthStart.AddMonths(-1)),
                MinutesIn(TotalsBy(days, YearStartFor), YearStartFor(localNow)),
                days?.TotalMinutes ?? 0,
                days?.PlayedDates.Count ?? 0);
        }

        public static DateTime MonthStartFor(DateTime localDate)
        {
            return new DateTime(localDate.Year, localDate.Month, 1);
        }

        public static DateTime YearStartFor(DateTime localDate)
        {
            return new DateTime(localDate.Year, 1, 1);
        }

        private static int MinutesIn(Dictionary<DateTime, int> totals, DateTime periodStart)
        {
            // A year with no played dates reads back 0.
            totals.TryGetValue(periodStart, out var minutes);
            return minutes;
        }

        /// <summary>
        /// Keyed by each period's first calendar day, so the current period and the one before it are
        /// a single dictionary lookup apiece.
        /// </summary>
        private static Dictionary<DateTime, int> TotalsBy(PlayDays days, Func<DateTime, DateTime> startOf)
        {
            var totals = new Dictionary<DateTime, int>();
            if (days == null)
            {
                return totals;
            }

            foreach (var date in days.PlayedDates)
            {
                var periodStart = startOf(date);
                totals.TryGetValue(periodStart, out var minutes);
                // For example, with MonthStartFor, a played date of 3 March with 20 minutes and
                // one of 17 March with 15 minutes both key to 1 March, giving 35.
                totals[periodStart] = minutes + days.MinutesOn(date);
            }
            return totals;
        }

        /// <summary>
        /// The average baseline excludes the current period. Averaging it in would pull the figure
        /// down and invent a slower pace than the one actually recorded.
        /// </summary>
        private static PeriodActivity Summarize(Dictionary<DateTime, int> totals, DateTime currentStart, DateTime previousStart)
        {
            totals.TryGetValue(currentStart, out var current);
            // Only periods that hold a played date appear in the dictionary, so periods without
            // play are not averaged in as zero. Periods after the current one are left out as
            // well.
            var prior = totals
                .Where(entry => entry.Key < currentStart)
                .Select(entry => entry.Value)
                .ToList();
            // For example, earlier months of 30 and 45 minutes average 37.5, which rounds away
            // from zero to 38.
            int? average = prior.Count > 0 ? (int?)Math.Round(prior.Average(), MidpointRounding.AwayFromZero) : null;
            // A previous period with no entry, or with 0 minutes, gives null rather than 0.
            int? previous = totals.TryGetValue(previousStart, out var before) && before > 0 ? before : null;
            return new PeriodActivity(current, prior.Count, average, previous);
        }
    }
}
