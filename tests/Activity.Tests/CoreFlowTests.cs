using System;
using System.Linq;
using General;
using General.Configuration;
using General.Globals;
using General.PlayHistory;
using GlobalBehaviours;
using Jaltador.Serializable;
using Metrics;
using SceneControllers;
using UI.Agenda.Loading;
using UnityEngine;
using UnityEngine.SceneManagement;
using WCF;
using Xunit;
using static Activity.Tests.CoreSaveTests;

namespace Activity.Tests
{
    /// <summary>
    /// The game's flow under the screens: moving between scenes, the login step, and a finished activity kept in the
    /// player's history.
    /// </summary>
    [Collection("Engine")]
    public class CoreFlowTests : IDisposable
    {
        /// <summary>
        /// Each test begins from rebuilt singletons, so no logged-in user or history carries over
        /// from an earlier test.
        /// </summary>
        public CoreFlowTests() => Restart();

        public void Dispose() => EngineLoop.Reset();

        /// <summary>
        /// Each registered scene makes one object named after it, so GameObject.Find shows which
        /// scene is loaded.
        /// </summary>
        private static void RegisterScenes(params string[] names)
        {
            foreach (var name in names)
                EngineLoop.RegisterScene(name, () => new GameObject(name + " object"));
        }

        [Fact]
        public void Moving_between_scenes_replaces_the_scenes_objects_and_keeps_the_game_wide_ones()
        {
            RegisterScenes(SceneList.StartupScene, SceneList.AdminScene);
            SceneFlowManager flow = Singleton<SceneFlowManager>.Instance;
            AppSettings settings = AppSettings.Instance;
            flow.GoToStartupScene();
            EngineLoop.Tick();
            // The reference is kept so the test can later check that this object was destroyed by
            // the scene change.
            GameObject startupObject = GameObject.Find("StartupScene object");

            flow.GoToAdminScreen();
            EngineLoop.Tick();

            Assert.Equal(SceneList.AdminScene, flow.GetCurrentSceneName());
            // Unity's bool conversion is false for a destroyed object, so this proves the startup
            // scene's object went away.
            Assert.False(startupObject);
            GameObject adminObject = GameObject.Find("AdminScene object");
            Assert.True(adminObject);
            // The singletons are not tied to a scene, so both survive the change.
            Assert.True(flow && settings);

            // Refreshing reloads the same scene: its old object is destroyed and a new one is
            // made.
            flow.RefreshScene(showBlockersOnReload: true);
            EngineLoop.Tick();
            Assert.Equal(SceneList.AdminScene, flow.GetCurrentSceneName());
            Assert.False(adminObject);
            Assert.True(GameObject.Find("AdminScene object"));
            // Reading BlockScreenAfterReload returns true once and then false, so the flag is
            // cleared by the read that uses it.
            Assert.True(flow.BlockScreenAfterReload);
            Assert.False(flow.BlockScreenAfterReload);

            // A refresh request followed by a move to another scene before the tick leaves the
            // flag unset.
            flow.RefreshScene(showBlockersOnReload: true);
            flow.GoToScene(SceneList.StartupScene);
            EngineLoop.Tick();
            Assert.False(flow.BlockScreenAfterReload);
        }

        [Theory]
        [InlineData(true, "Patient", true, false, true, true)]
        [InlineData(false, "Patient", true, false, true, false)]
        [InlineData(true, "Clinician", true, false, true, false)]
        [InlineData(true, "Patient", false, false, true, false)]
        [InlineData(true, "Patient", true, true, true, false)]
        [InlineData(true, "Patient", true, false, false, false)]
        public void The_login_is_skipped_only_for_a_signed_in_player_with_nothing_left_to_do(
            bool validToken, string type, bool agreedToTerms, bool cameraBasicsPending, bool allowSkip, bool skips)
        {
            RegisterScenes(SceneList.LoginScene, SceneList.ActivitySelect);
            // A random ID keeps this user from matching a save left by another test in the same
            // run.
            User user = PortalUser(new System.Random().Next(1000, 1000000), type: type);
            user.AgreedToTermsOfService = agreedToTerms;
            LogIn(user);
            AppSettings.Instance.ApiToken = "token";
            // The token expires an hour from now or expired an hour ago, which is what decides
            // whether it counts as valid.
            AppSettings.Instance.ApiTokenExpiry = validToken ? DateTime.UtcNow.AddHours(1) : DateTime.UtcNow.AddHours(-1);
            Global.UserSettings.CameraBasicsPending = cameraBasicsPending;

            Singleton<SceneFlowManager>.Instance.GoToLoginScene(allowSkip);
            EngineLoop.Tick();

            // When the login is skipped the active scene is not the login scene, and a loading
            // screen exists; otherwise neither holds.
            Assert.Equal(!skips, SceneManager.GetActiveScene().name == SceneList.LoginScene);
            Assert.Equal(skips, LoadingScreenController.Instance);
        }

        [Fact]
        public void Starting_an_activity_without_one_chosen_is_refused()
        {
            // Without an activity chosen, GoToActivity throws a plain Exception.
            Assert.Throws<Exception>(() => Singleton<SceneFlowManager>.Instance.GoToActivity());
        }

        [Fact]
        public void A_finished_activity_is_kept_in_its_players_history_over_a_restart_and_not_shown_to_another()
        {
            User user = LogIn();
            var metrics = new MetricManager(ModuleType.BallMaze);
            // 42 seconds of play, which reappears below as the timeToSuccess metric.
            metrics.Update(42f);

            metrics.SaveResultsIfValid(ResultType.IsFinished);

            // The restart drops everything in memory, so finding the result afterwards proves it
            // was read back from disk.
            Restart();
            HomeResult result = Singleton<PlayHistoryManager>.Instance.GetResults().Single();
            Assert.Equal(ModuleType.BallMaze, result.ModuleType);
            Assert.True(result.IsFinished);
            Assert.Equal(42, result.Metrics.Single(m => m.Name == MetricID.timeToSuccess).GetValueAsInt());

            // A new random user sees an empty history. Logging in again with the first ID, through
            // a fresh User object, shows the saved result again.
            LogIn();
            Assert.Empty(Singleton<PlayHistoryManager>.Instance.GetResults());
            LogIn(PortalUser(user.ID));
            Assert.Single(Singleton<PlayHistoryManager>.Instance.GetResults());
        }

        [Theory]
        [InlineData(ResultType.IsFinished, 0f, true)]
        [InlineData(ResultType.IsPartial, 4.9f, false)]
        [InlineData(ResultType.IsPartial, 5f, true)]
        public void A_round_is_kept_once_when_finished_or_after_five_seconds_of_play(ResultType type, float seconds, bool kept)
        {
            LogIn();
            var metrics = new MetricManager(ModuleType.Slalom);
            metrics.Update(seconds);

            metrics.SaveResultsIfValid(type);
            // The second save is ignored, so the count is never 2.
            metrics.SaveResultsIfValid(type);

            Assert.Equal(kept ? 1 : 0, Singleton<PlayHistoryManager>.Instance.NumResults);
            // Incomplete is not a saveable result type and throws.
            Assert.Throws<ArgumentOutOfRangeException>(() => metrics.SaveResultsIfValid(ResultType.Incomplete));
        }

        [Fact]
        public void A_session_synced_from_the_portal_replaces_the_local_copy_of_it()
        {
            LogIn();
            PlayHistoryManager history = Singleton<PlayHistoryManager>.Instance;
            var metrics = new MetricManager(ModuleType.Temple);
            // A finished round is kept with no time played, which gives the history one local
            // result to sync against.
            metrics.SaveResultsIfValid(ResultType.IsFinished);
            HomeResult local = history.GetResults().Single();

            // The portal returns the same session, with the same Id, as a remote record.
            history.OnRemoteData(new[] { local.ToWCF() });

            Assert.Equal(local.Id, history.GetResults().Single().Id);
            // Exactly one file named after the session Id exists anywhere under the save folder,
            // so the remote copy replaced the local one instead of adding a second.
            Assert.Single(System.IO.Directory.GetFiles(history.SaveDir, local.Id + ".es3", System.IO.SearchOption.AllDirectories));
        }

        [Fact]
        public void A_session_synced_from_the_portal_without_metrics_is_kept()
        {
            LogIn();
            PlayHistoryManager history = Singleton<PlayHistoryManager>.Instance;
            // A session with null Metrics must still convert and be stored.
            var session = new HomeResult { ModuleType = ModuleType.Temple, Metrics = null };

            history.OnRemoteData(new[] { session.ToWCF() });

            Assert.Equal(session.Id, history.GetResults().Single().Id);
        }
    }
}
