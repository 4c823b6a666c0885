using System;
using Metrics;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// What a stats page is asked about: which measure it is drawn over, over which range, and for the
    /// movements measure, which movement.
    /// </summary>
    public readonly struct BadgeStatsSelection : IEquatable<BadgeStatsSelection>
    {
        /// <summary>What the page is drawn over.</summary>
        public BadgeStatMeasure Measure { get; }

        /// <summary>
        /// The movement that is asked about. Meaningful only over the movements; over the other measures
        /// it is <see cref="MetricID.None"/>.
        /// </summary>
        public MetricID Movement { get; }

        /// <summary>The range being asked about.</summary>
        public BadgeStatRange Range { get; }

        private BadgeStatsSelection(BadgeStatMeasure measure, MetricID movement, BadgeStatRange range)
        {
            Measure = measure;
            Movement = movement;
            Range = range;
        }

        /// <summary>
        /// A measure over a range, with no particular movement.
        /// </summary>
        public static BadgeStatsSelection Of(BadgeStatMeasure measure, BadgeStatRange range) =>
            new BadgeStatsSelection(measure, MetricID.None, range);

        /// <summary>
        /// One movement's record over <paramref name="range"/>.
        ///
        /// <see cref="MetricID.None"/> names no movement, so it falls back onto the time measure over the
        /// same range.
        /// </summary>
        public static BadgeStatsSelection OfMovement(MetricID movement, BadgeStatRange range)
        {
            // A selection over the movements measure never carries MetricID.None, so a page can
            // rely on a real movement whenever Measure is Movement.
            return movement == MetricID.None
                ? Of(BadgeStatMeasure.Time, range)
                : new BadgeStatsSelection(BadgeStatMeasure.Movement, movement, range);
        }

        /// <summary>
        /// Movement is compared even for non-movement measures; Of always sets it to None, so those
        /// still compare equal by measure and range.
        /// </summary>
        public bool Equals(BadgeStatsSelection other) =>
            Measure == other.Measure && Movement == other.Movement && Range == other.Range;

        public override bool Equals(object obj) => obj is BadgeStatsSelection other && Equals(other);

        /// <summary>
        /// Hashes the same three fields Equals compares, so equal selections hash alike.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine((int)Measure, (int)Movement, (int)Range);

        public static bool operator ==(BadgeStatsSelection left, BadgeStatsSelection right) =>
            left.Equals(right);

        public static bool operator !=(BadgeStatsSelection left, BadgeStatsSelection right) =>
            !left.Equals(right);

        public override string ToString()
        {
            // A movement selection is named by its movement, the rest by their measure, as in
            // "Time/" followed by the range.
            string subject = Measure == BadgeStatMeasure.Movement
                ? Movement.ToString()
                : Measure.ToString();

            return $"{subject}/{Range}";
        }
    }
}
