using System;
using System.Collections.Generic;
using Jaltador.Serializable;
using Metrics;

namespace General.PlayHistory
{
    /// <summary>
    /// A tracked movement's amount over the periods a player's portal reports on: the current day, the
    /// current week, the month, the year, and everything recorded so far, in the quantity's own units.
    /// </summary>
    public readonly struct MovementTotal
    {
        public double Today { get; }
        public double Week { get; }
        public double Month { get; }
        public double Year { get; }
        public double Lifetime { get; }

        public MovementTotal(double today, double week, double month, double year, double lifetime)
        {
            Today = today;
            Week = week;
            Month = month;
            Year = year;
            Lifetime = lifetime;
        }
    }

    /// <summary>
    /// Movement read as period totals: today, the current week, the month, the year, and all time.
    ///
    /// Built in one pass over the play history rather than one scan per period.
    /// </summary>
    public class MovementTotals
    {
        /// <summary>What a quantity with nothing recorded reads as, in all its periods.</summary>
        private static readonly MovementTotal Nothing = new MovementTotal(0, 0, 0, 0, 0);

        private readonly Dictionary<MetricID, MovementTotal> _byMovement;

        private MovementTotals(Dictionary<MetricID, MovementTotal> byMovement)
        {
            _byMovement = byMovement;
        }

        /// <summary>
        /// The periods reported for a movement; a quantity with nothing recorded reads as nothing in
        /// all of them.
        /// </summary>
        public MovementTotal For(MetricID movement)
        {
            return _byMovement.TryGetValue(movement, out MovementTotal total) ? total : Nothing;
        }

        /// <summary>
        /// Each tracked movement's totals over the player's recorded history, as of now.
        /// </summary>
        public static MovementTotals Current(IReadOnlyList<HomeResult> results, IEnumerable<MetricID> movements)
        {
            // The live clock sets which day, week, month and year are counted as current.
            return AsOf(TimeProvider.LocalNow, results, movements);
        }

        /// <summary>
        /// The same totals as of a chosen local moment, reading the weeks and months around it
        /// rather than the ones around the live clock.
        /// </summary>
        public static MovementTotals AsOf(DateTime localNow, IReadOnlyList<HomeResult> results, IEnumerable<MetricID> movements)
        {
            Dictionary<MetricID, Running> totals = new Dictionary<MetricID, Running>();
            if (movements != null)
            {
                foreach (MetricID movement in movements)
                {
                    totals[movement] = new Running();
                }
            }

            DateTime today = localNow.Date;
            // The week follows WeekActivity's week start, so it matches the week rows in the month
            // view.
            DateTime week = WeekActivity.WeekStartFor(today);
            DateTime weekEnd = week.AddDays(7);

            if (results != null && totals.Count > 0)
            {
                foreach (HomeResult result in results)
                {
                    if (result?.Metrics == null)
                    {
                        continue;
                    }

                    DateTime day = result.LocalResultDate;
                    bool isToday = day == today;
                    bool isThisWeek = day >= week && day < weekEnd;
                    // Month and year are calendar ones, not the last 30 or 365 days.
                    bool isThisMonth = day.Year == today.Year && day.Month == today.Month;
                    bool isThisYear = day.Year == today.Year;

                    foreach (IMetric metric in result.Metrics)
                    {
                        // Only metrics of the movements asked for are added up; all others are
                        // skipped.
                        if (metric is null || !totals.TryGetValue(metric.Name, out Running running))
                        {
                            continue;
                        }

                        // Every amount found is added as it is, including any that are negative.
                        float value = metric.GetValueAsFloat();
                        // Every result counts toward lifetime, including ones dated after
                        // localNow.
                        running.Lifetime += value;
                        if (isToday) running.Today += value;
                        if (isThisWeek) running.Week += value;
                        if (isThisMonth) running.Month += value;
                        if (isThisYear) running.Year += value;
                    }
                }
            }

            Dictionary<MetricID, MovementTotal> frozen = new Dictionary<MetricID, MovementTotal>();
            foreach (KeyValuePair<MetricID, Running> entry in totals)
            {
                // The totals are copied into read-only structs so the result does not change after
                // it is returned.
                frozen[entry.Key] = entry.Value.Frozen();
            }
            return new MovementTotals(frozen);
        }

        private class Running
        {
            public double Today;
            public double Week;
            public double Month;
            public double Year;
            public double Lifetime;

            public MovementTotal Frozen() => new MovementTotal(Today, Week, Month, Year, Lifetime);
        }
    }
}
