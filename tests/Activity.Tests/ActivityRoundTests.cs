/*
 * Checks one game round from start to finish: the challenge level it starts from, the config
 * values each game derives from that level, and the single result it reports. The per-game metric
 * managers are built directly around the Portal and History fakes, which only record each
 * HomeResult they receive. Each test calls the managers in the order a round's controller would:
 * initialise with configs, add elapsed time, count moves, score, compute final metrics and save.
 * It then inspects the one queued result or the metric list. The Engine collection keeps these
 * tests from running alongside the other fixtures that share the engine loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Activity.BallMaze;
using Activity.Configs;
using Activity.Rafting;
using Activity.SlalomEasy;
using General;
using General.Badges;
using General.ChallengeLevel;
using General.Configuration;
using General.Globals;
using General.PlayHistory;
using GlobalBehaviours;
using Jaltador.Serializable;
using Metrics;
using UnityEngine;
using WCF;
using Xunit;

namespace Activity.Tests
{
    /// <summary>
    /// What every game's round rests on: the challenge level the round starts from and the config
    /// values it reads, and the result it reports at the end (once, to the portal queue and the
    /// play history).
    /// </summary>
    [Collection("Engine")]
    public class ActivityRoundTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance of the class for every test, so both fakes start each test
        /// with empty lists.
        /// </summary>
        private readonly Portal _portal = new Portal();
        private readonly History _history = new History();

        public ActivityRoundTests()
        {
            // The reset comes first, so scenes and singletons left by a test in another class are
            // gone before AppSettings is prepared for test use.
            EngineLoop.Reset();
            Singleton<AppSettings>.OneTimeSetupForTest();
        }

        public void Dispose()
        {
            // Resetting again on the way out keeps this test's objects from reaching the next test
            // in the collection.
            EngineLoop.Reset();
        }

        /// <summary>
        /// Every queued result is appended in order, so Assert.Single and Assert.Empty on Queued
        /// tell whether a save reached the portal and how many times.
        /// </summary>
        private sealed class Portal : IPortalServiceValvotix
        {
            public readonly List<HomeResult> Queued = new List<HomeResult>();
            public void QueueResult(HomeResult result) => Queued.Add(result);
        }

        /// <summary>
        /// GetResults hands out the live list, so saves show up at once. Save returns null and
        /// OnNewData drops its subscribers, so a save here never triggers anything else.
        /// </summary>
        private sealed class History : IPlayHistoryManager
        {
            public readonly List<HomeResult> Saved = new List<HomeResult>();
            public List<HomeResult> GetResults() => Saved;
            public string Save(HomeResult value) { Saved.Add(value); return null; }
            public event Action OnNewData { add { } remove { } }
        }

        /// <summary>
        /// Single throws when the metric is absent or appears twice, so every lookup also checks
        /// that the name occurs exactly once.
        /// </summary>
        private static string ValueOf(HomeResult result, MetricID name) =>
            result.Metrics.Single(m => m.Name == name).Value;

        [Fact]
        public void A_finished_round_reports_its_score_configs_and_effort_once()
        {
            // As the controller's ResetActivity, in-game updates and SaveResults drive it.
            var metrics = new BallMazeMetricManager(_portal, _history);
            // Level 5 with five minutes of play; at level 5 BallMaze's TrunkFlexionDifficulty is
            // asserted below as "0.4".
            metrics.InitializeData(ConfigProvider.AtLevel(ModuleType.BallMaze, 5, TimeSpan.FromMinutes(5)), 5);
            // 90 seconds of play, well past the five-second floor that the second test shows
            // applies to partial saves.
            metrics.Update(90f);
            metrics.IncrementTrunkFlexions();
            metrics.IncrementTrunkFlexions();
            metrics.RPE = RPEValue.Hard;
            metrics.SetScore(120, 3.5f);
            // The final metrics are computed before the save, in the controller's order, so the
            // saved result already carries them.
            metrics.CalculateFinalMetrics();
            metrics.SaveResultsIfValid(ResultType.IsFinished, RPEValue.Hard, new List<BadgeProgress>());
            // Leaving after the finish must not queue the result again.
            metrics.SaveResultsIfValid(ResultType.IsFinished, RPEValue.Hard, new List<BadgeProgress>());

            // Assert.Single on the queue shows the repeated save was ignored. Assert.Same then
            // shows that the portal and the history received the very same HomeResult object.
            HomeResult result = Assert.Single(_portal.Queued);
            Assert.Same(result, Assert.Single(_history.Saved));
            Assert.True(result.IsFinished);
            Assert.Equal(ModuleType.BallMaze, result.ModuleType);
            Assert.Equal(5, result.Difficulty);
            Assert.Equal(RPEValue.Hard, result.RPE);
            // Config values are stored as text, so the level-5 value is compared as the string
            // "0.4".
            Assert.Contains(result.Configs, c => c.Type == "TrunkFlexionDifficulty" && c.Value == "0.4");
            Assert.Equal("2", ValueOf(result, MetricID.numTrunkFlexions));
            Assert.Equal("120", ValueOf(result, MetricID.pointScore));
            // Perceived exertion is stored as the enum's integer value written as text.
            Assert.Equal(((int)RPEValue.Hard).ToString(), ValueOf(result, MetricID.ratePerceivedExertionV2));
        }

        [Fact]
        public void A_partial_round_counts_only_after_five_seconds_and_an_unrated_effort_is_left_out()
        {
            var metrics = new BallMazeMetricManager(_portal, _history);

            // Four seconds is below the five-second floor, so this partial save is dropped and
            // nothing is queued.
            metrics.Update(4f);
            metrics.SaveResultsIfValid(ResultType.IsPartial);
            Assert.Empty(_portal.Queued);

            // Update adds to the time already played: 4 + 1 = 5 seconds, and exactly five seconds
            // counts as long enough.
            metrics.Update(1f);
            metrics.SaveResultsIfValid(ResultType.IsPartial);
            HomeResult result = Assert.Single(_portal.Queued);
            Assert.False(result.IsFinished);
            // No RPE was set on this manager, so the exertion metric is left out of the result
            // instead of being saved with a default value.
            Assert.DoesNotContain(result.Metrics, m => m.Name == MetricID.ratePerceivedExertionV2);
        }

        [Fact]
        public void Rafting_reports_raise_and_reach_success_as_shares_of_the_chances()
        {
            var metrics = new RaftingMetricManager(_portal, _history);
            // The arguments add up per call as successes out of chances: arm raises give (1 + 2) /
            // (2 + 2) = 0.75 and 1 + 2 = 3 raises. The lateral reach gives 1 / 5 = 0.2.
            metrics.ReportArmRaise(1, 2);
            metrics.ReportArmRaise(2, 2);
            metrics.ReportLateralExtension(1, 5);

            metrics.CalculateFinalMetrics();

            var all = metrics.GetAllMetrics();
            // Floats are compared to three decimal places.
            Assert.Equal(0.75f, all.Single(m => m.Name == MetricID.armRaiseSuccess).GetValueAsFloat(), 3);
            Assert.Equal(0.2f, all.Single(m => m.Name == MetricID.lateralReachSuccess).GetValueAsFloat(), 3);
            Assert.Equal(3, all.Single(m => m.Name == MetricID.numArmRaises).GetValueAsInt());
        }

        [Fact]
        public void Rafting_reports_no_success_share_as_a_number_when_no_item_came()
        {
            var metrics = new RaftingMetricManager(_portal, _history);

            metrics.CalculateFinalMetrics();

            var all = metrics.GetAllMetrics();
            // With no chances reported, each success share comes out as 0 rather than the NaN that
            // 0 / 0 would give.
            Assert.Equal(0f, all.Single(m => m.Name == MetricID.armRaiseSuccess).GetValueAsFloat());
            Assert.Equal(0f, all.Single(m => m.Name == MetricID.lateralReachSuccess).GetValueAsFloat());
        }

        [Fact]
        public void Slalom_reports_no_weight_shift_share_as_a_number_when_no_shift_came()
        {
            // SlalomMetricManager's constructor is non-public, so the test creates it through
            // reflection, passing the same two fakes.
            var metrics = (SlalomMetricManager)Activator.CreateInstance(typeof(SlalomMetricManager),
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null,
                new object[] { _portal, _history }, null);

            metrics.CalculateFinalMetrics();

            Assert.Equal(0f, metrics.GetAllMetrics().Single(m => m.Name == MetricID.weightShiftSuccess).GetValueAsFloat());
        }

        [Fact]
        public void The_chosen_challenge_level_sets_every_config_the_round_reads()
        {
            // As PrepareActivityLevel joins them: the user's selected challenge level for the
            // module is set on the activity level, and the config provider reads it back.
            var challenge = SingletonC<ChallengeLevelManager>.Instance;
            // The patient's selected level for Temple is set to 7, and the next lines read it back
            // through the module's challenge level.
            challenge.SetLevelAndMax(ModuleType.Temple, 7, UserType.Patient);
            var level = new TempleActivityLevel();

            level.SetDifficultyLevel(challenge.GetChallengeLevelForModule(ModuleType.Temple).GetSelectedDifficulty(UserType.Patient));

            Assert.Equal(7, level.GetDifficultyLevel());
            // Every Temple config except TimeOfPlay carries the level itself as text, so each one
            // reads "7". TimeOfPlay holds the play time instead.
            Assert.All(new TempleConfigProvider(level).GetAllConfigs(TimeSpan.FromMinutes(5)).Where(c => c.Type != "TimeOfPlay"),
                c => Assert.Equal("7", c.Value));
            // Setting 11 directly on the activity level is rejected with
            // ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => level.SetDifficultyLevel(11));
        }

        [Fact]
        public void Each_level_offered_for_a_config_shows_its_own_value()
        {
            // As the customize panel lists them: every level of a config beside the saved one.
            var pickleball = new PickleballActivityLevel();
            pickleball.SetDifficultyLevel(3);
            var temple = new TempleActivityLevel();
            temple.SetDifficultyLevel(3);

            // The display string comes from the level passed in (8), not from the provider's saved
            // level of 3.
            Assert.Equal("8", new PickleballConfigProvider(pickleball).GetConfigValueDisplayString(ConfigName.ExertionDifficulty, 8));
            Assert.Equal("8", new TempleConfigProvider(temple).GetConfigValueDisplayString(ConfigName.PuzzleDifficulty, 8));
        }

        [Theory]
        [InlineData(ModuleType.BallMaze, 5, "TrunkFlexionDifficulty", "0.4")]
        [InlineData(ModuleType.Cycling, 5, "ReactionTime", "3")]
        [InlineData(ModuleType.RockClimb, 10, "ReactionTime", "1")]
        [InlineData(ModuleType.Slalom, 5, "TimeBetweenSquats", "3.5")]
        [InlineData(ModuleType.Slalom, 1, "WeightShiftAmount", "0.1")]
        [InlineData(ModuleType.Rafting, 5, "RangeOfMotion", "0.4")]
        [InlineData(ModuleType.Temple, 12, "PuzzleDifficulty", "10")] // levels past 10 count as 10
        [InlineData(ModuleType.Pickleball_Volley, 1, "ExertionDifficulty", "1")] // a sub-module uses its game's table
        public void Each_game_maps_a_level_to_its_round_config(ModuleType game, int level, string config, string value)
        {
            // Three minutes of play, which every row expects back as TimeOfPlay "3".
            List<LevelConfig> configs = ConfigProvider.AtLevel(game, level, TimeSpan.FromMinutes(3));

            Assert.Equal(value, configs.Single(c => c.Type == config).Value);
            Assert.Equal("3", configs.Single(c => c.Type == "TimeOfPlay").Value);
        }

        [Fact]
        public void Slalom_forgets_the_courses_used_once_their_week_is_over()
        {
            // Slalom's used-path list and its expiry date live in the synced user save that
            // SlalomSaveManager reads.
            var slalom = Global.SyncedUserSaveData.Data.Slalom;
            slalom.AllUsedPaths = new List<string> { "north" };
            slalom.PathExpiryDate = DateTime.Today.AddDays(1);
            var saves = new SlalomSaveManager();

            // While the expiry is still ahead (tomorrow), the used paths come back unchanged.
            Assert.Equal(new[] { "north" }, saves.GetAllUsedPaths());

            // Once the expiry is in the past, reading the paths clears the stored list. It also
            // moves the expiry date to WeekInfo's next expiry, in UTC.
            slalom.PathExpiryDate = DateTime.Today.AddDays(-1);
            Assert.Empty(saves.GetAllUsedPaths());
            Assert.Empty(slalom.AllUsedPaths);
            Assert.Equal(WeekInfo.GetExpiryDate().UtcDateTime, slalom.PathExpiryDate);
        }
    }
}
