/*
 * Tests for the activity selection menu and the daily program. ActivitySorter decides which tiles
 * are offered and in what order, from the user's stance, side, debug mode and subscription, and
 * DailyProgramManager builds, keeps or replaces the day's plan. Every test starts from the engine
 * rig with the play history folder wiped, so the user has no history unless the test saves
 * sessions with Played. The last two tests build real UI controllers through the rig: one checks
 * the optional assessment prompt and one checks sign-out after an account is deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using General;
using General.Configuration;
using General.Globals;
using General.PlayHistory;
using GlobalBehaviours;
using Jaltador.Serializable;
using Metrics;
using UI.ActivitySelection;
using UI.ActivitySelection.ActivityProgram;
using UnityEngine;
using Xunit;

namespace Activity.Tests
{
    /// <summary>
    /// The activity selection: which tiles a user is offered for their stance, side and subscription, and the
    /// day's plan of three activities picked from the least-practised badge categories.
    /// </summary>
    [Collection("Engine")]
    public class UIActivitySelectionTests : IDisposable
    {
        public UIActivitySelectionTests()
        {
            // The rig is reset before the globals start, so no singleton from an earlier test
            // carries over.
            UIRig.Reset();
            UIRig.StartGlobals();
            // A user with no history yet (the history is kept in files between sessions).
            var history = Singleton<PlayHistoryManager>.Instance;
            // Wiping the folder alone is not enough: UserChanged makes the history manager reload
            // for the current user, now empty.
            if (System.IO.Directory.Exists(history.SaveDir)) System.IO.Directory.Delete(history.SaveDir, true);
            history.UserChanged();
        }

        public void Dispose()
        {
            UIRig.Reset();
        }

        private static ActivityTileData Tile(ModuleType type, bool free = true, bool sitting = true,
            ActivityTileData.ActivitySingleArmState singleArm = ActivityTileData.ActivitySingleArmState.Available, bool debugOnly = false)
        {
            // The type, seated and one-arm flags live in private serialized fields, so the rig
            // sets them by name.
            var tile = ScriptableObject.CreateInstance<ActivityTileData>();
            UIRig.Set(tile, "_type", type);
            UIRig.Set(tile, "_availableInSitting", sitting);
            UIRig.Set(tile, "_availableInSingleArm", singleArm);
            tile.IsFreeToPlay = free;
            tile.DebugModeOnly = debugOnly;
            return tile;
        }

        private static ActivityDataList DataList(params ActivityTileData[] tiles)
        {
            var list = ScriptableObject.CreateInstance<ActivityDataList>();
            list.TileDataList = tiles.ToList();
            return list;
        }

        /// <summary>A user who has played before: one finished session in the history.</summary>
        private static void PlayedOnce() => Played(ModuleType.Temple, DateTime.Now.AddDays(-2));

        private static void Played(ModuleType type, DateTime start)
        {
            // A session needs a start, an end and a time metric to count as finished in the
            // history.
            Singleton<PlayHistoryManager>.Instance.Save(new HomeResult
            {
                ModuleType = type,
                StartTime = start,
                EndTime = start.AddMinutes(5),
                Metrics = new List<IMetric> { new TimeMetric(MetricID.timeToSuccess) { ValueAsTimeSpan = TimeSpan.FromMinutes(5) } },
            });
        }

        // ---- jobs ----

        [Theory]
        [InlineData(SimpleStance.Standing, new[] { ModuleType.Cycling, ModuleType.Rafting, ModuleType.BallMaze })]
        [InlineData(SimpleStance.Sitting, new[] { ModuleType.Rafting, ModuleType.BallMaze })]
        public void The_days_plan_takes_one_activity_per_category_that_the_stance_allows(SimpleStance stance, ModuleType[] expected)
        {
            // With a played session the user counts as returning, so the plan is built from the
            // tiles instead of the starter plan.
            PlayedOnce();
            var data = DataList(Tile(ModuleType.Cycling, sitting: false), Tile(ModuleType.Rafting), Tile(ModuleType.BallMaze),
                Tile(ModuleType.Temple, sitting: false));

            // Standing, Temple is left out though it is offered, while Cycling, Rafting and
            // BallMaze each fill a slot. Sitting, the two standing-only tiles drop out, so the
            // plan has only two activities.
            List<ModuleType> plan = new DailyProgramManager(data, stance).GetAllActivitiesForToday();

            Assert.Equal(expected.OrderBy(m => m), plan.OrderBy(m => m));
            // The plan is saved together with the stance it was made for.
            Assert.Equal(stance, Global.SyncedUserSaveData.Data.DailyProgram.Stance);
        }

        [Fact]
        public void The_tiles_offered_are_sorted_free_first_then_seated_first_for_a_sitting_user()
        {
            var data = DataList(Tile(ModuleType.Cycling, free: false, sitting: false), Tile(ModuleType.Rafting, free: false),
                Tile(ModuleType.Temple, sitting: false), Tile(ModuleType.BallMaze));

            // Sitting: seated tiles come first, then free before paid within each group, giving
            // BallMaze, Rafting, Temple, Cycling.
            var sitting = new ActivitySorter(data, SimpleStance.Sitting, Side.Both, false, false).GetTilesToGenerate();
            // Standing without a subscription: free tiles come before paid ones, each group in
            // list order.
            var standing = new ActivitySorter(data, SimpleStance.Standing, Side.Both, false, false).GetTilesToGenerate();
            // A subscriber gets the list's own order, since every tile is playable.
            var subscriber = new ActivitySorter(data, SimpleStance.Standing, Side.Both, false, true).GetTilesToGenerate();

            Assert.Equal(new[] { ModuleType.BallMaze, ModuleType.Rafting, ModuleType.Temple, ModuleType.Cycling }, sitting.Select(t => t.Type));
            Assert.Equal(new[] { ModuleType.Temple, ModuleType.BallMaze, ModuleType.Cycling, ModuleType.Rafting }, standing.Select(t => t.Type));
            Assert.Equal(new[] { ModuleType.Cycling, ModuleType.Rafting, ModuleType.Temple, ModuleType.BallMaze }, subscriber.Select(t => t.Type));
        }

        // ---- rules ----

        [Fact]
        public void Tiles_hidden_from_the_menu_debug_only_or_without_one_arm_play_are_left_out()
        {
            var hidden = Tile(ModuleType.Diving);
            // A tile not marked for the menu is never offered, whatever the mode.
            hidden.AutoAddToUI = false;
            var data = DataList(hidden, Tile(ModuleType.Temple, debugOnly: true),
                Tile(ModuleType.Rafting, singleArm: ActivityTileData.ActivitySingleArmState.Unavailable),
                Tile(ModuleType.BallMaze, singleArm: ActivityTileData.ActivitySingleArmState.NotApplicable));

            IEnumerable<ModuleType> Offered(Side side, bool debug) =>
                new ActivitySorter(data, SimpleStance.Standing, side, debug, true).GetTilesToGenerate().Select(t => t.Type);

            // Rafting cannot be played with one arm, so it is offered only when both sides are in
            // play. BallMaze has no one-arm rule and is offered on every side.
            Assert.Equal(new[] { ModuleType.Rafting, ModuleType.BallMaze }, Offered(Side.Both, false));
            Assert.Equal(new[] { ModuleType.BallMaze }, Offered(Side.Left, false));
            // Debug mode brings back the debug-only Temple but still leaves out Rafting for a
            // one-sided user.
            Assert.Equal(new[] { ModuleType.Temple, ModuleType.BallMaze }, Offered(Side.Right, true));
        }

        [Theory]
        [InlineData(true, false, true)]
        [InlineData(false, true, true)]
        [InlineData(false, false, false)]
        public void A_tile_is_playable_when_free_or_subscribed(bool free, bool subscribed, bool playable)
        {
            Assert.Equal(playable, Tile(ModuleType.Slalom, free: free).IsPlayable(subscribed));
        }

        [Fact]
        public void A_locked_tile_never_enters_the_plan_and_a_new_user_gets_the_starter_plan()
        {
            var data = DataList(Tile(ModuleType.Cycling, free: false), Tile(ModuleType.Rafting), Tile(ModuleType.BallMaze));

            // With no history the starter plan comes back as is. It is not built from the tiles
            // given, so it names activities the list does not even hold.
            Assert.Equal(new[] { ModuleType.Slalom, ModuleType.Rafting, ModuleType.Temple },
                new DailyProgramManager(data, SimpleStance.Standing).GetNewDailyProgram().Activities);

            PlayedOnce();
            // Cycling is the only tile that is not free, and it is left out of a returning user's
            // plan.
            Assert.DoesNotContain(ModuleType.Cycling, new DailyProgramManager(data, SimpleStance.Standing).GetNewDailyProgram().Activities);
        }

        [Fact]
        public void Todays_plan_is_kept_until_the_stance_changes()
        {
            PlayedOnce();
            var data = DataList(Tile(ModuleType.Cycling), Tile(ModuleType.RockClimb), Tile(ModuleType.Rafting),
                Tile(ModuleType.Pickleball), Tile(ModuleType.BallMaze), Tile(ModuleType.Temple));
            var saved = new DailyProgram(new List<ModuleType> { ModuleType.Diving }, SimpleStance.Standing);
            Global.SyncedUserSaveData.Data.DailyProgram = saved;

            // A saved plan for the same stance is returned unchanged, even though Diving is not
            // among the tiles.
            Assert.Equal(new[] { ModuleType.Diving }, new DailyProgramManager(data, SimpleStance.Standing).GetAllActivitiesForToday());

            // A different stance replaces the saved plan with a new one of three and saves the new
            // stance.
            List<ModuleType> seated = new DailyProgramManager(data, SimpleStance.Sitting).GetAllActivitiesForToday();
            Assert.Equal(3, seated.Count);
            Assert.Equal(SimpleStance.Sitting, Global.SyncedUserSaveData.Data.DailyProgram.Stance);
            // What was played today (a round that ended at midnight, so today whatever the hour) drops out of what remains.
            Played(seated[0], DateTime.Today.AddMinutes(-5));
            Assert.Equal(seated.Skip(1), new DailyProgramManager(data, SimpleStance.Sitting).GetRemainingActivitiesForToday());
        }

        [Fact]
        public void A_user_starting_a_game_while_the_optional_assessment_is_due_is_asked_first()
        {
            // A standing patient, the assessment not yet done and not required.
            Global.UserSettings.SetLoggedInAndPlayingUser(new User(new OBTENEX.Portal.Contract.WCFModels.WCFUser { Id = 8, Type = "Patient", Stance = OBTENEX.Portal.Lib.SimpleStance.Standing }));
            var controller = UIRig.Build<ActivitySelectController>();
            var prompt = UIRig.Get<AssessmentPrompt>(controller, "_assessmentPrompt");
            // The menu closes the prompt as it starts.
            Assert.True(EngineLoop.RunUntil(() => !prompt.gameObject.activeSelf, 60));

            // For a standing patient whose assessment is due but not required, starting a game
            // shows the prompt instead of going straight to the activity.
            controller.GoToActivityAndCheckForAssessmentPrompt();

            Assert.True(prompt.gameObject.activeSelf);
        }

        [Fact]
        public void An_admin_who_deletes_their_own_account_is_signed_out_on_the_way_to_login()
        {
            Global.UserSettings.SetLoggedInAndPlayingUser(new User(new OBTENEX.Portal.Contract.WCFModels.WCFUser { Id = 7 }));
            // A token with an expiry an hour away counts as valid, so the later check can only
            // pass if the deletion clears it.
            AppSettings.Instance.ApiToken = "token";
            AppSettings.Instance.ApiTokenExpiry = DateTime.UtcNow.AddHours(1);
            var modal = UIRig.Build<UI.ActivitySelection.UserPanel.DeleteAccountModal>();
            // One frame lets the modal run its startup before its completion handler is called.
            EngineLoop.RunFrames(1);

            // The portal's reply that the account is gone.
            typeof(UI.ActivitySelection.UserPanel.DeleteAccountModal).GetMethod("OnDeleteComplete", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(modal, new object[] { WCF.Status.Success, null });

            Assert.False(AppSettings.Instance.HasValidApiToken);
            // Both the logged-in user and the playing user must be replaced, not only the one
            // signed in.
            Assert.NotEqual(7, Global.UserSettings.LoggedInUser.ID);
            Assert.NotEqual(7, Global.UserSettings.PlayingUser.ID);
        }
    }
}
