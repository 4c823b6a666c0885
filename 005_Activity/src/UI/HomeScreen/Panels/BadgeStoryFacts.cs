using System;
using System.Collections.Generic;
using General.Badges;
using Metrics;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// One movement's personal best, read at the moment its badge was earned: the caption's term
    /// and the number it reads.
    /// </summary>
    public readonly struct MovementMilestoneReached
    {
        /// <summary>The caption's localization term.</summary>
        public string Term { get; }
        /// <summary>
        /// Zero or less counts as no number; see HasValue.
        /// </summary>
        public double Amount { get; }

        public MovementMilestoneReached(string term, double amount)
        {
            Term = term;
            Amount = amount;
        }

        /// <summary>
        /// Whether this record carries a caption and a number worth quoting.
        /// </summary>
        public bool HasValue => IsKnown && Amount > 0;

        /// <summary>
        /// True whenever a term is present, even when the amount is not worth quoting.
        /// </summary>
        public bool IsKnown => !string.IsNullOrEmpty(Term);
    }

    /// <summary>
    /// The facts a badge's story is told from. The default carries none.
    /// </summary>
    public readonly struct BadgeStoryFacts
    {
        public int ActiveDaysWithout { get; }

        /// <summary>
        /// Null in the default struct. The property turns it into an empty list, so readers never
        /// see null.
        /// </summary>
        private readonly IReadOnlyList<MovementMilestoneReached> _milestones;

        /// <summary>
        /// The personal records the story tells, each read at the moment the badge was earned.
        /// Empty when there are none.
        /// </summary>
        public IReadOnlyList<MovementMilestoneReached> Milestones => _milestones ?? Array.Empty<MovementMilestoneReached>();

        /// <summary>
        /// The term of the comparison line that moved, if any.
        /// </summary>
        public string AboveAverageTerm { get; }

        /// <summary>
        /// The measurement <see cref="AboveAverageTerm"/> compares.
        /// </summary>
        public MetricID AboveAverageMovement { get; }

        private readonly IReadOnlyList<MovementNews> _movementNews;

        /// <summary>
        /// Empty when none were given.
        /// </summary>
        public IReadOnlyList<MovementNews> MovementNews => _movementNews ?? Array.Empty<MovementNews>();

        /// <summary>
        /// Every argument is optional, so a caller sets only the facts it has. With none given,
        /// this equals None.
        /// </summary>
        public BadgeStoryFacts(
            int activeDaysWithout = 0,
            IReadOnlyList<MovementMilestoneReached> milestones = null,
            string aboveAverageTerm = null,
            IReadOnlyList<MovementNews> movementNews = null,
            MetricID aboveAverageMovement = MetricID.None)
        {
            ActiveDaysWithout = activeDaysWithout;
            _milestones = milestones;
            AboveAverageTerm = aboveAverageTerm;
            _movementNews = movementNews;
            AboveAverageMovement = aboveAverageMovement;
        }

        /// <summary>
        /// The same as a parameterless construction: zero days, no terms, empty lists and
        /// MetricID.None.
        /// </summary>
        public static BadgeStoryFacts None => default;
    }
}
