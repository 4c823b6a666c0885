using System.Collections.Generic;
using Jaltador.Serializable;
using UnityEngine;

namespace General.Badges
{
    /// <summary>
    /// One rung of the ladder, with the time it takes to reach it measured up from the start.
    /// </summary>
    public readonly struct BadgeRung
    {
        /// <summary>
        /// Numbered from Bronze at one, matching the enum values the ladder loop builds.
        /// </summary>
        public BadgeType Badge { get; }

        /// <summary>
        /// Everything up to and including the earned rung.
        /// </summary>
        public bool IsEarned { get; }

        /// <summary>
        /// The next rung along, if there is one.
        /// </summary>
        public bool IsTarget { get; }

        public int TotalMinutes { get; }

        public BadgeRung(BadgeType badge, bool isEarned, bool isTarget, int totalMinutes)
        {
            Badge = badge;
            IsEarned = isEarned;
            IsTarget = isTarget;
            TotalMinutes = totalMinutes;
        }
    }

    /// <summary>
    /// Where the achievement page draws one category's effort. Built from the badge snapshot the
    /// card was shown with, so the ladder always agrees with the rank read off the card beside it.
    ///
    /// The bar's own position is the time into the next medal, while the total is measured
    /// from the start.
    /// </summary>
    public readonly struct BadgeLadder
    {
        /// <summary>
        /// The rungs from Bronze to Diamond.
        /// </summary>
        public const int RungCount = 5;

        public IReadOnlyList<BadgeRung> Rungs { get; }

        /// <summary>
        /// Everything the ladder has been earned up to.
        /// </summary>
        public BadgeType Earned { get; }

        /// <summary>
        /// False once somebody is Diamond - there is nothing further along to reach.
        /// </summary>
        public bool HasTarget { get; }

        /// <summary>
        /// Which rung the target dot sits on, counting from Bronze; -1 when there is no target.
        /// </summary>
        public int TargetIndex { get; }

        /// <summary>
        /// The time somebody has put into the medal they are working towards. The number the
        /// target bar shows.
        /// </summary>
        public int MinutesIntoTarget { get; }

        public int MinutesForTarget { get; }

        public float Progress { get; }

        /// <summary>
        /// Where along the line the total sits - the number under the top bar.
        /// </summary>
        public int TotalMinutes { get; }

        BadgeLadder(IReadOnlyList<BadgeRung> rungs, BadgeType earned, bool hasTarget,
                    int targetIndex, int minutesIntoTarget, int minutesForTarget, float progress, int totalMinutes)
        {
            Rungs = rungs;
            Earned = earned;
            HasTarget = hasTarget;
            TargetIndex = targetIndex;
            MinutesIntoTarget = minutesIntoTarget;
            MinutesForTarget = minutesForTarget;
            Progress = progress;
            TotalMinutes = totalMinutes;
        }

        public static BadgeLadder For(BadgeInfoContainer badge)
        {
            BadgeType earned = badge.BadgeType;
            // With five rungs, only Diamond (value 5) has no target; New through Platinum do.
            bool hasTarget = (int) earned < RungCount;

            BadgeType target = hasTarget
                ? (BadgeType) ((int) earned + 1)
                : earned;

            // New needs 10 minutes to upgrade, every rung after it 20.
            int minutesForTarget = hasTarget
                ? (int) BadgeVariables.TimeRequiredToUpgradeBadge(earned).TotalMinutes
                : 0;

            // The remainder is asked for rather than read out of the accumulator.
            int minutesRemaining = hasTarget ? MinutesRemaining(badge, earned) : 0;

            // Clamped to the rung, so the page agrees with the card.
            int minutesIntoTarget = hasTarget
                ? Mathf.Clamp(minutesForTarget - minutesRemaining, 0, minutesForTarget)
                : 0;

            var rungs = new BadgeRung[RungCount];

            for (int i = 0; i < RungCount; i++)
            {
                // Rung values run 1 to 5, skipping New at 0.
                var rung = (BadgeType) (1 + i);

                rungs[i] = new BadgeRung(
                    badge: rung,
                    isEarned: (int) rung <= (int) earned,
                    isTarget: hasTarget && rung == target,
                    totalMinutes: TotalMinutesFor(rung));
            }

            // A Diamond ladder shows a full bar.
            float progress = hasTarget ? Mathf.Clamp01(badge.PercentCompletion) : 1f;

            return new BadgeLadder(
                rungs: rungs,
                earned: earned,
                hasTarget: hasTarget,
                targetIndex: hasTarget ? (int) target - 1 : -1,
                minutesIntoTarget: minutesIntoTarget,
                minutesForTarget: minutesForTarget,
                progress: progress,
                totalMinutes: Mathf.FloorToInt((float) badge.TotalTime.TotalMinutes));
        }

        /// <summary>
        /// Everything earned to reach a medal, counted from the start line rather than from the
        /// rung below - the sum of the medal times below it.
        /// </summary>
        public static int TotalMinutesFor(BadgeType badge)
        {
            int minutes = 0;

            // Example: Gold sums New 10, Bronze 20 and Silver 20, giving 50 minutes.
            for (BadgeType rung = BadgeType.New; rung < badge; rung++)
            {
                minutes += (int) BadgeVariables.TimeRequiredToUpgradeBadge(rung).TotalMinutes;
            }

            return minutes;
        }

        /// <summary>
        /// Time still owed to the next medal, rounded up and never less than a minute.
        /// </summary>
        private static int MinutesRemaining(BadgeInfoContainer badge, BadgeType earned)
        {
            System.TimeSpan remaining =
                BadgeVariables.TimeRequiredToUpgradeBadge(earned) - badge.TimeAccumulatedThisLevel;

            // Rounded up so a partial minute still shows; never below one so a not-yet-upgraded
            // rung never reads zero.
            return Mathf.Max(1, Mathf.CeilToInt((float) remaining.TotalMinutes));
        }
    }
}
