using System;
using System.Collections.Generic;

namespace Activity.Pickleball.Leaderboard
{
    /// <summary>
    /// Tunable scoring config. Change defaults here (or swap the instance at runtime) to rebalance.
    /// </summary>
    [Serializable]
    public class LeaderboardScoringRules
    {
        /// <summary>
        /// Version of the scoring formula. Bump it whenever the formula (points, multipliers, tiers) changes.
        /// </summary>
        public const int ScoreVersion = 1;

        /// <summary>Base points for any successful volley (multiplied by difficulty + streak).</summary>
        public int BasePoints = 100;

        /// <summary>Min difficulty multiplier (calm/center shot).</summary>
        public float MinDifficultyMultiplier = 1.0f;

        /// <summary>Max difficulty multiplier (fast / wide / hard shot).</summary>
        public float MaxDifficultyMultiplier = 1.4f;

        /// <summary>
        /// Streak tiers, ordered ascending by min streak.
        /// e.g. streak 1-4: ×1.0, 5-9: ×1.05, 10-19: ×1.1, 20+: ×1.15
        /// </summary>
        public List<StreakTier> StreakTiers = new List<StreakTier>
        {
            new StreakTier(1, 1.00f),
            new StreakTier(5, 1.05f),
            new StreakTier(10, 1.10f),
            new StreakTier(20, 1.15f)
        };

        /// <summary>
        /// Linear between the two multipliers; with defaults 0.25 gives 1.0 + 0.4 × 0.25 = 1.1.
        /// Out-of-range input is clamped, not rejected.
        /// </summary>
        public float GetDifficultyMultiplier(float difficulty01)
        {
            difficulty01 = Math.Clamp(difficulty01, 0f, 1f);
            return MinDifficultyMultiplier + (MaxDifficultyMultiplier - MinDifficultyMultiplier) * difficulty01;
        }

        /// <summary>
        /// Takes the last tier whose MinStreak the streak reaches; the early break relies on
        /// StreakTiers staying sorted ascending. A streak below every tier, or an empty list, gives
        /// 1.
        /// </summary>
        public float GetStreakMultiplier(int streak)
        {
            float mult = 1f;
            foreach (var tier in StreakTiers)
            {
                // Example with defaults: streak 12 passes tiers 1, 5 and 10, stops at 20, giving
                // 1.10.
                if (streak >= tier.MinStreak) mult = tier.Multiplier;
                else break;
            }
            return mult;
        }
    }

    [Serializable]
    public class StreakTier
    {
        public int MinStreak;
        public float Multiplier;

        public StreakTier(int minStreak, float multiplier)
        {
            MinStreak = minStreak;
            Multiplier = multiplier;
        }
    }
}
