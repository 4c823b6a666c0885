/*
 * Tests the pickleball scoring and ranking rules, the starting level worked out from the
 * assessment answers, and the level change after a rated exertion. Finished LeaderboardScorer runs
 * are copied into CompetitionPlay records by PlayOf, and LeaderboardRanker then ranks them on a
 * two-day competition for the Overall or Today board at a given time. All times are built from the
 * fixed UTC days below, so which play falls on which day never depends on the clock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Activity.Configs;
using Activity.Pickleball.Leaderboard;
using Activity.Pickleball.Leaderboard.Model;
using Xunit;

namespace Activity.Tests
{
    /// <summary>
    /// The games' own rules: the pickleball leaderboard (a run scored volley by volley, then ranked on the daily and
    /// overall boards) and the difficulty rules every activity starts from and adjusts by.
    /// </summary>
    public class ActivityTests
    {
        /// <summary>
        /// A fixed UTC midnight, so the Today board's day windows stay the same on every run.
        /// </summary>
        private static readonly DateTime Day1 = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private static readonly DateTime Day2 = Day1.AddDays(1);

        /// <summary>
        /// The id 7 matches the CompetitionId set by PlayOf. The day starts split the window into
        /// two boards, so a Today board shows plays from one of the two days only.
        /// </summary>
        private static Competition TwoDayCompetition() => new Competition
        {
            CompetitionId = 7,
            StartUtc = Day1,
            EndUtc = Day1.AddDays(2),
            DayStartsUtc = new List<DateTime> { Day1, Day2 }
        };

        /// <summary>
        /// Copies only the run's totals (score, best streak and successful volleys) into a
        /// three-minute play. The ranker works from these totals, not from the scorer.
        /// </summary>
        private static CompetitionPlay PlayOf(string participant, LeaderboardScorer run, DateTime start) => new CompetitionPlay
        {
            CompetitionId = 7,
            ParticipantId = participant,
            StartUtc = start,
            EndUtc = start.AddMinutes(3),
            Score = run.Score,
            BestVolleyStreak = run.BestVolleyStreak,
            SuccessfulVolleys = run.SuccessfulVolleys
        };

        [Fact]
        public void A_scored_run_is_ranked_on_the_daily_and_overall_boards()
        {
            var first = new LeaderboardScorer();
            for (int i = 0; i < 5; i++)
                first.OnSuccessfulVolley(0f); // four at x1.0, the fifth reaches the x1.05 tier
            // Per the assertions in the next test, a volley at difficulty d is worth 100 + 40·d
            // before the streak bonus. So this run scores 140, the miss ends the streak, and the
            // next volley scores 110, for a total of 250.
            var second = new LeaderboardScorer();
            second.OnSuccessfulVolley(1f);
            second.OnMiss();
            second.OnSuccessfulVolley(0.25f);

            Assert.Equal(505, first.Score);
            Assert.Equal(250, second.Score);

            var participants = new[]
            {
                new CompetitionParticipant { ParticipantId = "ann", DisplayName = "Ann" },
                new CompetitionParticipant { ParticipantId = "bob", DisplayName = "Bob" },
                new CompetitionParticipant { ParticipantId = "eve", DisplayName = "Eve", IsHidden = true }
            };
            // This run scores 140, which would top bob's 250 on neither board but beat nothing. It
            // is used only to show that a hidden participant is left off both boards.
            var hiddenRun = new LeaderboardScorer();
            hiddenRun.OnSuccessfulVolley(1f);
            var plays = new[]
            {
                PlayOf("ann", first, Day1.AddHours(10)),
                PlayOf("bob", second, Day2.AddHours(9)),
                PlayOf("eve", hiddenRun, Day2.AddHours(9))
            };
            // Noon on the second day, so Today covers only the second day. That leaves out ann's
            // day-one play and keeps bob's.
            var now = Day2.AddHours(12);

            var overall = LeaderboardRanker.Rank(participants, plays, LeaderboardPeriod.Overall, TwoDayCompetition(), now);
            var today = LeaderboardRanker.Rank(participants, plays, LeaderboardPeriod.Today, TwoDayCompetition(), now);

            // Ranks start at 1, and the board is ordered by score, highest first.
            Assert.Equal(new[] { ("ann", 1, 505), ("bob", 2, 250) },
                overall.Select(e => (e.Participant.ParticipantId, e.Rank, e.Score)));
            Assert.Equal(new[] { "bob" }, today.Select(e => e.Participant.ParticipantId));
        }

        [Fact]
        public void Scoring_rules_streak_tiers_difficulty_and_misses()
        {
            var scorer = new LeaderboardScorer();

            Assert.Equal(140, scorer.CalculatePoints(1f, 1));
            Assert.Equal(140, scorer.CalculatePoints(3f, 1)); // difficulty is clamped to 1
            Assert.Equal(110, scorer.CalculatePoints(0f, 12));
            // Here (100 + 40·0.5) × 1.1 = 132. Streaks of 10 and 12 both fall in the ×1.1 tier.
            Assert.Equal(132, scorer.CalculatePoints(0.5f, 10));

            int resets = 0;
            scorer.OnStreakReset += _ => resets++;
            // A miss with no streak running must not raise OnStreakReset. That is why resets ends
            // at 1, not 2.
            scorer.OnMiss(); // no streak yet: nothing to reset
            scorer.OnSuccessfulVolley(0f);
            scorer.OnSuccessfulVolley(0f);
            scorer.OnMiss();

            Assert.Equal(1, resets);
            Assert.Equal(0, scorer.CurrentStreak);
            // The best streak survives the reset that zeroes the current one.
            Assert.Equal(2, scorer.BestVolleyStreak);
        }

        [Fact]
        public void Ranking_rules_daily_board_window_and_ties()
        {
            var participants = new[]
            {
                new CompetitionParticipant { ParticipantId = "ann" },
                new CompetitionParticipant { ParticipantId = "bob" }
            };
            // Both first plays total 300. Bob's play ends at the hour it starts, an hour before
            // ann's, which is what breaks the tie in his favour.
            var plays = new List<CompetitionPlay>
            {
                new CompetitionPlay { ParticipantId = "ann", StartUtc = Day1.AddHours(1), EndUtc = Day1.AddHours(2), Score = 300 },
                new CompetitionPlay { ParticipantId = "bob", StartUtc = Day1.AddHours(1), EndUtc = Day1.AddHours(1), Score = 300 },
                // outside the competition, and withdrawn: neither counts
                new CompetitionPlay { ParticipantId = "ann", StartUtc = Day1.AddDays(5), Score = 1000 },
                new CompetitionPlay { ParticipantId = "bob", StartUtc = Day1.AddHours(3), Score = 1000, IsActive = false }
            };

            // An hour before the competition starts, no day window holds the time, so the Today
            // board is empty even though plays exist.
            var beforeStart = LeaderboardRanker.Rank(participants, plays, LeaderboardPeriod.Today, TwoDayCompetition(), Day1.AddHours(-1));
            var overall = LeaderboardRanker.Rank(participants, plays, LeaderboardPeriod.Overall, TwoDayCompetition(), Day2);

            Assert.Empty(beforeStart);
            // Equal totals: the one who reached the score first ranks higher.
            Assert.Equal(new[] { ("bob", 1, 300), ("ann", 2, 300) },
                overall.Select(e => (e.Participant.ParticipantId, e.Rank, e.Score)));
        }

        [Fact]
        public void Starting_level_comes_from_the_assessment_answers()
        {
            var calculator = new StartingActivityLevelCalculator();

            // 70 of the best 153 points: 4.6 of 10.
            Assert.Equal(5, calculator.CalculateStartingLevel(7, WalkFrequency.Sometimes, WalkAmountPerDay.OneToTwoHours,
                HowTheyGetUpFromChair.WithMyHands));
        }

        [Fact]
        public void Starting_level_rules_clamped_answers_cap_and_floor()
        {
            var calculator = new StartingActivityLevelCalculator();

            // The best answers score 10, capped at 8; sit-to-stands above 15 count as 15.
            Assert.Equal(8, calculator.CalculateStartingLevel(15, WalkFrequency.Often, WalkAmountPerDay.MoreThanFourHours,
                HowTheyGetUpFromChair.IndependentWithoutHands));
            // Forty stands clamp to fifteen, so this gives the same capped level as the line
            // above.
            Assert.Equal(8, calculator.CalculateStartingLevel(40, WalkFrequency.Often, WalkAmountPerDay.MoreThanFourHours,
                HowTheyGetUpFromChair.IndependentWithoutHands));
            // Nothing at all still starts at level 1, and a negative count counts as none.
            Assert.Equal(1, calculator.CalculateStartingLevel(-3, WalkFrequency.Never, WalkAmountPerDay.LessThanOneHour,
                HowTheyGetUpFromChair.WithHelpFromAnotherPerson));
        }

        /// <summary>
        /// Easier ratings raise the level by up to 2, and harder ones lower it by up to 2. Neither
        /// of the two non-rating values moves the level.
        /// </summary>
        [Theory]
        [InlineData(RPEValue.VeryEasy, 2)]
        [InlineData(RPEValue.Easy, 1)]
        [InlineData(RPEValue.JustRight, 0)]
        [InlineData(RPEValue.Hard, -1)]
        [InlineData(RPEValue.VeryHard, -2)]
        [InlineData(RPEValue.InvalidRPE, 0)]
        [InlineData(RPEValue.Unintialized, 0)]
        public void Rated_exertion_moves_the_level(RPEValue rating, int change)
        {
            // Each case uses a fresh instance, so no state carries over between ratings.
            Assert.Equal(change, new ActivityLevelAdjustmentAlgorithm().GetLevelAdjustment(rating));
        }
    }
}
