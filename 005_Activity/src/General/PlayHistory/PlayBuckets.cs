using System;
using System.Collections.Generic;
using System.Linq;
using General.Badges;
using Jaltador.Serializable;
using Metrics;

namespace General.PlayHistory
{
    /// <summary>
    /// One column in a "this is how much you've played" graph: when its span of time
    /// starts, how many units (minutes, or distance of movement) to draw in it, and how
    /// many sessions made that up.
    /// </summary>
    public readonly struct PlayBucket
    {
        public DateTime Start { get; }
        public double Value { get; }

        /// <summary>
        /// Sessions in the column that lasted at least <see cref="PlayHistoryData.ValidResultTime"/>.
        /// </summary>
        public int Sessions { get; }
        public bool HasActivity => Sessions > 0;

        public PlayBucket(DateTime start, double value, int sessions = 0)
        {
            Start = start;
            Value = value;
            Sessions = sessions;
        }
    }

    /// <summary>
    /// A bar chart of how much you've played: the shown period broken into columns, each
    /// a day / month / year, each scaled against the busiest of them.
    /// </summary>
    public class PlayBuckets
    {
        /// <summary>Fewest active columns there must be to be told an average.</summary>
        public const int MinimumColumnsForAverage = 2;

        public IReadOnlyList<PlayBucket> Buckets { get; }

        /// <summary>The busiest column, in whatever units the buckets carry.</summary>
        public double Max { get; }

        /// <summary>Whether the shown period holds any play at all.</summary>
        public bool HasValues => Max > 0;

        /// <summary>
        /// The mean value over the columns with activity. Zero when there is no average;
        /// see <see cref="HasAverage"/>.
        /// </summary>
        public double Average { get; }

        /// <summary>
        /// Whether at least <see cref="MinimumColumnsForAverage"/> columns have activity.
        /// </summary>
        public bool HasAverage { get; }

        private PlayBuckets(IReadOnlyList<PlayBucket> buckets, double max)
        {
            Buckets = buckets;
            Max = max;

            // The typical column: over those with activity.
            int active = 0;
            double sum = 0;
            foreach (var bucket in buckets)
            {
                // Idle columns are left out, so a month with play on 3 days averages over 3, not
                // over 30 or 31.
                if (!bucket.HasActivity)
                    continue;

                active++;
                sum += bucket.Value;
            }

            // Needs two active columns before an average means anything; with one, Average stays 0
            // rather than echoing that single column's value.
            HasAverage = active >= MinimumColumnsForAverage;
            Average = HasAverage ? sum / active : 0;
        }

        /// <summary>
        /// The minutes played in each day, month or year of the period shown, right now.
        /// </summary>
        /// <param name="category">Count only the play earned in this category.</param>
        /// <param name="results">The sessions to count, in any order.</param>
        /// <param name="size">Whether one column is a day, a month or a year.</param>
        public static PlayBuckets Minutes(BadgeCategory category,
            IReadOnlyList<HomeResult> results, PlayBucketSize size)
        {
            return MinutesAsOf(TimeProvider.LocalNow, category, results, size);
        }

        /// <summary>
        /// The minutes played in each column of the period that holds <paramref name="localNow"/>.
        /// </summary>
        public static PlayBuckets MinutesAsOf(DateTime localNow,
            BadgeCategory category, IReadOnlyList<HomeResult> results, PlayBucketSize size)
        {
            return MinutesOver(localNow, localNow, category, results, size);
        }

        /// <summary>
        /// The minutes played in each column of the period that holds <paramref name="shown"/>,
        /// with <paramref name="today"/> as the present.
        /// </summary>
        public static PlayBuckets MinutesOver(DateTime shown, DateTime today,
            BadgeCategory category, IReadOnlyList<HomeResult> results, PlayBucketSize size)
        {
            return Build(shown, today, results, size,
                result => MinutesOf(result, category));
        }

        /// <summary>
        /// The amount of <paramref name="movement"/> covered in each day, month or year of
        /// the period shown, right now.
        /// </summary>
        /// <param name="unit">What to report it in.</param>
        /// <param name="size">Whether one column is a day, a month or a year.</param>
        public static PlayBuckets Movement(MetricID movement, MetricUnit unit,
            IReadOnlyList<HomeResult> results, PlayBucketSize size)
        {
            return MovementAsOf(TimeProvider.LocalNow, movement, unit, results, size);
        }

        /// <summary>
        /// The amount of <paramref name="movement"/> covered in each column of the period
        /// that holds <paramref name="localNow"/>.
        /// </summary>
        public static PlayBuckets MovementAsOf(DateTime localNow, MetricID movement,
            MetricUnit unit, IReadOnlyList<HomeResult> results, PlayBucketSize size)
        {
            return MovementOver(localNow, localNow, movement, unit, results, size);
        }

        /// <summary>
        /// The amount of <paramref name="movement"/> covered in each column of the period
        /// that holds <paramref name="shown"/>, with <paramref name="today"/> as the present.
        /// </summary>
        public static PlayBuckets MovementOver(DateTime shown, DateTime today,
            MetricID movement, MetricUnit unit, IReadOnlyList<HomeResult> results, PlayBucketSize size)
        {
            return Build(shown, today, results, size,
                result => MovementOf(result, movement, unit));
        }

        /// <summary>Minutes one session earned in one category.</summary>
        private static double MinutesOf(HomeResult result, BadgeCategory category)
        {
            // A session without badge progress earns no minutes; null entries inside the list are
            // skipped too.
            var progresses = result.GetBadgeProgressOrFallback();
            if (progresses == null)
                return 0;

            double minutes = 0;
            foreach (var progress in progresses)
            {
                if (progress == null)
                    continue;

                if (progress.Category == category)
                    minutes += progress.TimeEarned.TotalMinutes;
            }

            return minutes;
        }

        /// <summary>
        /// The amount of <paramref name="movement"/> covered in <paramref name="result"/>, in
        /// <paramref name="unit"/>.
        /// </summary>
        /// <remarks>
        /// Only what the session recorded under that name - 0 when there is none.
        /// </remarks>
        public static double MovementOf(HomeResult result, MetricID movement, MetricUnit unit)
        {
            var metrics = result.Metrics;
            if (metrics == null)
                return 0;

            double metres = 0;
            foreach (var metric in metrics)
            {
                // Only metrics whose name matches are summed, each converted to the display unit
                // before adding, so several entries of one name add up.
                if (metric == null || metric.Name != movement)
                    continue;

                var value = MetricTools.GetValueAsFloat(metric);
                metres += MetricTools.ToDisplayUnits(value, unit);
            }

            return metres;
        }

        private static PlayBuckets Build(DateTime shown, DateTime today,
            IReadOnlyList<HomeResult> results, PlayBucketSize size,
            Func<HomeResult, double> valueOf)
        {
            // The first column decides both how many columns there are and where each session
            // lands, so it must be worked out before CountFor and IndexOf.
            var first = FirstStart(shown, today, results, size);
            var count = CountFor(today, first, size);
            // Guards the column arrays against a zero length; returns an empty chart with Max 0,
            // so HasValues is false.
            if (count <= 0)
                return new PlayBuckets(None, 0);

            var units = new double[count];
            var valid = new int[count];

            if (results != null)
            {
                foreach (var result in results)
                {
                    if (result == null)
                        continue;

                    // Columns are named by the local date on which the session was played.
                    var index = IndexOf(result.LocalResultDate, first, size, count);
                    if (index < 0)
                        continue; // not in the period shown

                    // Every session adds its value; only sessions of at least
                    // ValidResultTime count as sessions.
                    units[index] += valueOf(result);

                    // Short sessions still add their minutes or movement to the column but never
                    // make it count as active, so a column can hold value while HasActivity is
                    // false.
                    if (result.TimeToSuccess >= PlayHistoryData.ValidResultTime)
                        valid[index]++;
                }
            }

            var columns = new PlayBucket[count];
            double max = 0;
            for (var i = 0; i < count; i++)
            {
                columns[i] = new PlayBucket(StartOf(first, i, size), units[i], valid[i]);
                // Max starts at 0, so an all-idle period keeps Max 0 even though the columns
                // exist.
                if (units[i] > max)
                    max = units[i];
            }

            return new PlayBuckets(columns, max);
        }

        /// <summary>
        /// The earliest column: the first day of the shown month, the first month of the
        /// shown year, or - for year columns - the first day of the earliest session's year
        /// (or of today's year, if no session is earlier).
        /// </summary>
        private static DateTime FirstStart(DateTime shown, DateTime today,
            IReadOnlyList<HomeResult> results, PlayBucketSize size)
        {
            switch (size)
            {
                case PlayBucketSize.Day:
                    return new DateTime(shown.Year, shown.Month, 1);

                case PlayBucketSize.Month:
                    return new DateTime(shown.Year, 1, 1);

                case PlayBucketSize.Year:
                {
                    // Year charts run from the earliest session's year up to today's year; a
                    // session dated after today does not extend them.
                    var first = today.Year;
                    if (results != null)
                    {
                        foreach (var result in results)
                        {
                            if (result != null && result.LocalResultDate.Year < first)
                                first = result.LocalResultDate.Year;
                        }
                    }

                    return new DateTime(first, 1, 1);
                }

                default:
                    throw new ArgumentOutOfRangeException(nameof(size), size, null);
            }
        }

        /// <summary>How many columns the period starting at <paramref name="first"/> holds.</summary>
        private static int CountFor(DateTime today, DateTime first, PlayBucketSize size)
        {
            switch (size)
            {
                case PlayBucketSize.Day:
                    // Columns follow the shown month's real length, so February gives 28 or 29 and
                    // one column per calendar day.
                    return DateTime.DaysInMonth(first.Year, first.Month);

                case PlayBucketSize.Month:
                    return 12;

                case PlayBucketSize.Year:
                    // With first never later than today's year this is at least 1; the floor of 1
                    // covers a first year past today, e.g. 2 sessions in a year ahead giving one
                    // column.
                    return Math.Max(today.Year - first.Year + 1, 1);

                default:
                    throw new ArgumentOutOfRangeException(nameof(size), size, null);
            }
        }

        private static DateTime StartOf(DateTime first, int bucket, PlayBucketSize size)
        {
            switch (size)
            {
                case PlayBucketSize.Day:
                    return first.AddDays(bucket);

                case PlayBucketSize.Month:
                    return first.AddMonths(bucket);

                case PlayBucketSize.Year:
                    return first.AddYears(bucket);

                default:
                    throw new ArgumentOutOfRangeException(nameof(size), size, null);
            }
        }

        /// <summary>Which column a result belongs in, or <c>-1</c> if it is outside the period.</summary>
        private static int IndexOf(DateTime date, DateTime first, PlayBucketSize size, int count)
        {
            int index;
            switch (size)
            {
                case PlayBucketSize.Day:
                    if (date.Year != first.Year || date.Month != first.Month)
                        return -1;

                    index = date.Day - 1;
                    break;

                case PlayBucketSize.Month:
                    if (date.Year != first.Year)
                        return -1;

                    index = date.Month - 1;
                    break;

                case PlayBucketSize.Year:
                    // Year indices are not filtered here; a year before first or past today is
                    // dropped by the range check below.
                    index = date.Year - first.Year;
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(size), size, null);
            }

            // Anything outside 0 to count-1 maps to -1, which Build treats as not shown.
            return index < 0 || index >= count ? -1 : index;
        }

        private static readonly PlayBucket[] None = Array.Empty<PlayBucket>();
    }
}
