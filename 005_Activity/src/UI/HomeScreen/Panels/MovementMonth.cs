using System;
using System.Collections.Generic;
using General.PlayHistory;
using Metrics;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// What a Movement amounts to today, this month and before, in the unit it is kept in.
    ///
    /// <para>The term is handed in by the caller, already in the reader's language.</para>
    /// </summary>
    public readonly struct MovementMonth
    {
        public MetricID Movement { get; }

        /// <summary>The movement's name, in the reader's language.</summary>
        public string Term { get; }

        /// <summary>What it amounts to today, in the unit it is kept in.</summary>
        public double Today { get; }

        /// <summary>What it amounts to this month so far.</summary>
        public double ThisMonth { get; }

        /// <summary>
        /// The most a single day before today has amounted to, in the same unit.
        /// </summary>
        public double BestEarlierDay { get; }

        /// <summary>How many days have had any activity.</summary>
        public int ActiveDays { get; }

        /// <summary>
        /// This month's average day.
        /// </summary>
        public double DailyAverage { get; }

        /// <summary>Whether there has been anything for <see cref="DailyAverage"/> to be the average of.</summary>
        public bool HasDailyAverage { get; }

        /// <summary>
        /// The average day since the start of last month.
        /// </summary>
        public double LastMonthAverage { get; }

        /// <summary>Whether there was anything for <see cref="LastMonthAverage"/> to be the average of.</summary>
        public bool HasLastMonthAverage { get; }

        /// <summary>
        /// The most a single earlier month has amounted to.
        /// </summary>
        public double BestEarlierMonth { get; }

        /// <summary>How many earlier months have any of this movement in them.</summary>
        public int EarlierMonths { get; }

        /// <summary>When this movement was last done.</summary>
        public DateTime LastDone { get; }

        public MovementMonth(MetricID movement, string term, double today, double thisMonth,
            double bestEarlierDay, int activeDays, double dailyAverage, bool hasDailyAverage,
            double lastMonthAverage, bool hasLastMonthAverage,
            double bestEarlierMonth, int earlierMonths, DateTime lastDone)
        {
            Movement = movement;
            Term = term;
            Today = today;
            ThisMonth = thisMonth;
            BestEarlierDay = bestEarlierDay;
            ActiveDays = activeDays;
            DailyAverage = dailyAverage;
            HasDailyAverage = hasDailyAverage;
            LastMonthAverage = lastMonthAverage;
            HasLastMonthAverage = hasLastMonthAverage;
            BestEarlierMonth = bestEarlierMonth;
            EarlierMonths = earlierMonths;
            LastDone = lastDone;
        }

        /// <summary>
        /// Works out what <paramref name="movement"/> amounts to, from <paramref name="results"/> -
        /// which should be <b>every</b> saved result, since earlier months are read from them too.
        /// </summary>
        public static MovementMonth Read(DateTime today, IReadOnlyList<Jaltador.Serializable.HomeResult> results,
            MetricID movement, MetricUnit unit, string term)
        {
            // Only today's single day is read here, so the day loop below sees at most one bucket
            // and BestEarlierDay cannot exceed zero from it.
            PlayBuckets days = PlayBuckets.MovementOver(today, today, movement, unit, results, PlayBucketSize.Day);
            // Runs from the first of last month through today, so this average spans last month
            // and the current month together.
            PlayBuckets lastMonth = PlayBuckets.MovementOver(new DateTime(today.Year, today.Month, 1).AddMonths(-1), today,
                movement, unit, results, PlayBucketSize.Day);

            double asOfToday = 0;
            double total = 0;
            double bestEarlier = 0;
            int activeDays = 0;
            foreach (PlayBucket day in days.Buckets)
            {
                total += day.Value;
                if (day.HasActivity)
                    activeDays++;

                if (day.Start.Date == today.Date)
                    asOfToday = day.Value;
                else if (day.Start.Date < today.Date && day.Value > bestEarlier)
                    bestEarlier = day.Value;
            }

            Dictionary<int, double> earlier = new Dictionary<int, double>();
            // Months are counted as year times twelve plus month, so December 2023 and January
            // 2024 sit one apart and compare in order.
            int currentMonth = today.Year * 12 + today.Month;
            DateTime lastDone = DateTime.MinValue;
            if (results != null)
            {
                foreach (Jaltador.Serializable.HomeResult result in results)
                {
                    if (result == null)
                        continue;

                    double value = PlayBuckets.MovementOf(result, movement, unit);
                    // Results with none of this movement neither move LastDone nor count as an
                    // earlier month.
                    if (value <= 0)
                        continue;

                    DateTime day = result.LocalResultDate;
                    if (day > lastDone)
                        lastDone = day;

                    int month = day.Year * 12 + day.Month;
                    // The current month and any later one are left out, so only months before this
                    // one compete for the record.
                    if (month >= currentMonth)
                        continue;

                    // TryGetValue leaves had at zero for a month not seen yet, so the first result
                    // starts the sum.
                    earlier.TryGetValue(month, out double had);
                    earlier[month] = had + value;
                }
            }

            double bestEarlierMonth = 0;
            foreach (double amount in earlier.Values)
            {
                if (amount > bestEarlierMonth)
                    bestEarlierMonth = amount;
            }

            // EarlierMonths is the number of distinct earlier months with any of this movement,
            // not a count of results.
            return new MovementMonth(movement, term, asOfToday, total, bestEarlier, activeDays,
                days.Average, days.HasAverage, lastMonth.Average, lastMonth.HasAverage,
                bestEarlierMonth, earlier.Count, lastDone);
        }
    }
}
