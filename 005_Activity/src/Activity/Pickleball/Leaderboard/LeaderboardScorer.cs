using System;

namespace Activity.Pickleball.Leaderboard
{
    /// <summary>
    /// Tracks one player's run: score, streak and difficulty average. Not reset by itself; a new
    /// run needs a new instance.
    /// </summary>
    public class LeaderboardScorer
    {
        private readonly LeaderboardScoringRules _rules;
        private float _hitDifficultySum;

        public int Score { get; private set; }
        public int CurrentStreak { get; private set; }
        public int BestVolleyStreak { get; private set; }
        public int SuccessfulVolleys { get; private set; }

        public float AverageHitDifficulty => SuccessfulVolleys == 0 ? 0f : _hitDifficultySum / SuccessfulVolleys;

        /// <summary>
        /// Preview of the multiplier the next volley would get, hence the +1: the streak is raised
        /// before points are computed.
        /// </summary>
        public float CurrentStreakMultiplier => _rules.GetStreakMultiplier(CurrentStreak + 1);

        /// <summary>Fired when a volley lands and points are awarded. Args: scorer, points awarded.</summary>
        public event Action<LeaderboardScorer, int> OnVolleyScored;

        /// <summary>Fired when a miss breaks a non-zero streak.</summary>
        public event Action<LeaderboardScorer> OnStreakReset;

        public LeaderboardScorer(LeaderboardScoringRules rules = null)
        {
            _rules = rules ?? new LeaderboardScoringRules();
        }

        /// <summary>
        /// Call when the player hits a volley that stays in play.
        /// hitDifficulty: 0-1. Returns points awarded for this volley.
        /// </summary>
        public int OnSuccessfulVolley(float hitDifficulty)
        {
            // Streak is raised before scoring, so the first volley scores at streak 1, the lowest
            // tier.
            CurrentStreak++;
            BestVolleyStreak = Math.Max(BestVolleyStreak, CurrentStreak);
            SuccessfulVolleys++;
            // Only the average uses the clamped value; CalculatePoints clamps on its own in
            // GetDifficultyMultiplier.
            _hitDifficultySum += Math.Clamp(hitDifficulty, 0f, 1f);

            var points = CalculatePoints(hitDifficulty, CurrentStreak);
            Score += points;
            OnVolleyScored?.Invoke(this, points);
            return points;
        }

        /// <summary>Call when the player misses. Ends streak, no penalty.</summary>
        public void OnMiss()
        {
            // A miss with no streak fires no event, so OnStreakReset only reports a streak
            // actually lost.
            if (CurrentStreak == 0) return;
            CurrentStreak = 0;
            OnStreakReset?.Invoke(this);
        }

        public int CalculatePoints(float hitDifficulty, int streak)
        {
            var diffMult = _rules.GetDifficultyMultiplier(hitDifficulty);
            var streakMult = _rules.GetStreakMultiplier(streak);
            // With defaults, difficulty 0.5 at streak 10 gives 100 × 1.2 × 1.1 = 132; midpoints
            // round away from zero, so 12.5 becomes 13.
            return (int)Math.Round(_rules.BasePoints * diffMult * streakMult, MidpointRounding.AwayFromZero);
        }
    }
}
