/*
 * Tests of what the global behaviour does once it is running: scene time sessions are queued as
 * portal files, idle time is cut from them, the launcher is told the game is alive, the
 * subscription decides premium access and where a purchase request goes, and the startup language
 * is chosen. Every test works on a fresh globals object: the constructor resets the rig before
 * starting one, and Dispose resets it again. Session tests list the queue folder before acting and
 * compare it afterwards, so files from earlier tests are never counted. Signing in uses LogIn from
 * CoreSaveTests, brought in by the static using.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using General;
using General.Configuration;
using General.Debugging;
using General.Globals;
using General.Localization;
using GlobalBehaviours;
using InAppPurchase;
using OBTENEX.Portal.Lib;
using UnityEngine;
using SceneControllers;
using WCF;
using WCF.QueueItems;
using Xunit;
using static Activity.Tests.CoreSaveTests;

namespace Activity.Tests
{
    /// <summary>
    /// The jobs the game's global object starts when the first scene loads: time spent in each scene kept for the
    /// portal, the launcher told the game is alive, the subscription check behind premium activities, and the
    /// language chosen at startup.
    /// </summary>
    [Collection("Engine")]
    public class CoreGlobalsTests : IDisposable
    {
        /// <summary>
        /// Created by the constructor for each test; the tests reach the session tracker, idle
        /// timer, purchase manager and sign-in controller through it.
        /// </summary>
        private readonly GlobalBehaviour _globals;

        public CoreGlobalsTests()
        {
            // Clears any globals and objects left by a previous test, so StartGlobals builds the
            // only instance.
            UIRig.Reset();
            _globals = UIRig.StartGlobals();
        }

        public void Dispose() => UIRig.Reset();

        /// <summary>
        /// Initializes a file manager only to learn the queue folder path. It then creates the
        /// folder, so listing it does not throw before any session has been written.
        /// </summary>
        private static string QueueDir()
        {
            var files = new PortalFileManager();
            files.Initialize();
            Directory.CreateDirectory(files.FileQueueDir);
            return files.FileQueueDir;
        }

        /// <summary>
        /// Only files with the time-session extension are listed, so other kinds of queued item are
        /// left out of every comparison.
        /// </summary>
        private static string[] QueuedSessions() => Directory.GetFiles(QueueDir(), "*" + PortalFileManager.TimeSessionFileExtension);

        /// <summary>
        /// Loads synchronously and casts, so a queued file of another item type throws instead of
        /// being read.
        /// </summary>
        private static WCFTimeSessionQueueItem Read(string file) => (WCFTimeSessionQueueItem)new PortalFileManager().LoadFromFile_blocking(file);

        /// <summary>
        /// Registers a scene whose only content is one empty object, then asks the flow manager to
        /// go there. One tick lets the load and the scene-change handlers run, which is when the
        /// tracker closes and opens sessions.
        /// </summary>
        private void Enter(string scene)
        {
            EngineLoop.RegisterScene(scene, () => new GameObject(scene + " object"));
            Singleton<SceneFlowManager>.Instance.GoToScene(scene);
            EngineLoop.Tick();
        }

        /// <summary>The session in the current scene began this long ago.</summary>
        private void StartedAgo(TimeSpan ago)
        {
            // The private start time is only backdated when a session is open. A null value is
            // left as it is, so a scene that opened no session still queues nothing. Setting it to
            // now minus ago makes the next close measure about that length without waiting.
            if (UIRig.Get<DateTime?>(_globals.TimeSessionTracker, "_startTime") != null)
                UIRig.Set(_globals.TimeSessionTracker, "_startTime", (DateTime?)DateTime.UtcNow - ago);
        }

        [Fact]
        public void Time_spent_in_a_scene_is_queued_for_the_portal_when_the_player_moves_on()
        {
            User user = LogIn();
            Enter(SceneList.ActivitySelect);
            StartedAgo(TimeSpan.FromMinutes(5));
            var before = QueuedSessions();

            Enter(SceneList.AdminScene);

            // Single on the difference demands exactly one new session file: none, or a duplicate,
            // fails the test.
            var item = Read(Assert.Single(QueuedSessions().Except(before)));
            Assert.Equal(user.ID, item.LoggedInUserId);
            Assert.Equal(SceneList.ActivitySelect, item.TimeSession.Scene);
            // Backdated by five minutes, the closed session must span 4.9 to 5.1 minutes, which
            // leaves room for the time the test itself takes.
            Assert.InRange((item.TimeSession.EndTime - item.TimeSession.StartTime).TotalMinutes, 4.9, 5.1);
        }

        [Theory]
        [InlineData(SceneList.LoginScene, 300)]       // the login and startup scenes are not counted
        [InlineData(SceneList.ActivitySelect, 2)]     // under 3 seconds is skipped
        public void No_session_is_queued_for_an_ignored_scene_or_a_short_visit(string scene, int seconds)
        {
            LogIn();
            Enter(scene);
            StartedAgo(TimeSpan.FromSeconds(seconds));
            var before = QueuedSessions();

            Enter(SceneList.AdminScene);

            Assert.Empty(QueuedSessions().Except(before));
        }

        /// <summary>
        /// Worked case: the session began 5 minutes ago and the last activity was 90 seconds ago,
        /// so the queued idle session spans 5 − 1.5 = 3.5 minutes (checked as 3.4 to 3.6).
        /// </summary>
        [Fact]
        public void Idle_time_is_cut_off_the_session_and_activity_starts_a_new_one_in_the_same_scene()
        {
            LogIn();
            Enter(SceneList.ActivitySelect);
            StartedAgo(TimeSpan.FromMinutes(5));
            // Sets the idle timer's private last-activity time 90 seconds back, so the next tick
            // finds the player idle.
            UIRig.Set(_globals.IdleTimer, "_lastKick", (DateTime?)DateTime.UtcNow.AddSeconds(-90));
            var before = QueuedSessions();

            // A single tick is enough for the idle check to close the session and queue it.
            EngineLoop.Tick();
            var idle = Read(Assert.Single(QueuedSessions().Except(before)));
            Assert.InRange((idle.TimeSession.EndTime - idle.TimeSession.StartTime).TotalMinutes, 3.4, 3.6);

            // Activity after the idle cut opens a new session in the same scene. It is backdated
            // one minute, so leaving the scene queues a session of about one minute for
            // ActivitySelect.
            _globals.IdleTimer.Kick();
            StartedAgo(TimeSpan.FromMinutes(1));
            before = QueuedSessions();
            Enter(SceneList.AdminScene);
            var resumed = Read(Assert.Single(QueuedSessions().Except(before)));
            Assert.Equal(SceneList.ActivitySelect, resumed.TimeSession.Scene);
            Assert.InRange((resumed.TimeSession.EndTime - resumed.TimeSession.StartTime).TotalMinutes, 0.9, 1.1);
        }

        [Fact]
        public void Cancelling_the_shutdown_warning_stops_its_countdown()
        {
            // The builder's callback adds a Button to the warning's object; clicking that button
            // is how the countdown is cancelled here.
            var warning = UIRig.Build<WarningDisplay>(go => go.AddComponent<UnityEngine.UI.Button>());
            bool completed = false, cancelled = false;
            warning.OnCountDownComplete += () => completed = true;
            warning.OnCountdownCancel += () => cancelled = true;
            // A one-second countdown with both handlers attached. The frames after the click keep
            // running, so a countdown that went on would set completed.
            warning.StartCountdown(1f);
            EngineLoop.RunFrames(10);

            warning.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            EngineLoop.RunFrames(120);

            Assert.True(cancelled);
            Assert.False(completed);
        }

        [Fact]
        public void Switching_player_closes_the_session_under_the_one_who_played_it()
        {
            User first = LogIn();
            Enter(SceneList.ActivitySelect);
            StartedAgo(TimeSpan.FromMinutes(2));
            var before = QueuedSessions();

            // Signing in a second random user closes the open session. Its file must still carry
            // the first user's id.
            LogIn();

            Assert.Equal(first.ID, Read(Assert.Single(QueuedSessions().Except(before))).LoggedInUserId);
        }

        [Fact]
        public void The_launcher_hears_the_game_is_running_a_second_after_startup()
        {
            using var paused = LauncherPipes.Pause();
            // The test acts as the launcher: an inbound named pipe server with the name the game
            // connects to. It waits asynchronously so the engine frames can run meanwhile.
            using var launcher = new NamedPipeServerStream("TelmeViaCommunicatorIncomingPipe", PipeDirection.In);
            var connected = launcher.WaitForConnectionAsync();
            EngineLoop.RunFrames(70);
            // The ten-second bound makes a game that never connects fail the test instead of
            // hanging it.
            Assert.True(connected.Wait(TimeSpan.FromSeconds(10)), "the game never connected");
            // Only the first line written to the pipe is read; it must contain the alive message.
            string line = new StreamReader(launcher).ReadLine();

            Assert.Contains("UnityIsActive", line);
        }

        [Fact]
        public void Premium_activities_open_only_once_the_portal_reports_a_paid_subscription()
        {
            IAPManager iap = _globals.IAPManager;
            // The Default subscription is set before the handler is attached, so only the later
            // Paid change is counted.
            AppSettings.Instance.SubscriptionDetails = new SubscriptionDetails { Type = ActiveSubscriptionType.Default };
            int changes = 0;
            iap.OnSubscriptionDetailsChange += () => changes++;

            Assert.False(iap.IsPremium);
            // With a Default subscription the store holds no subscription details at all.
            Assert.Null(iap.Store.SubscriptionDetails);

            // Switching to a Paid subscription must make IsPremium true and raise the change event
            // exactly once.
            AppSettings.Instance.SubscriptionDetails = new SubscriptionDetails { Type = ActiveSubscriptionType.Paid, Store = PaidSubscriptionStore.Stripe };
            Assert.True(iap.IsPremium);
            Assert.Equal(1, changes);
        }

        [Fact]
        public void An_unpaid_player_asking_to_subscribe_is_sent_to_the_stores_page_and_a_paid_one_to_the_subscription_panel()
        {
            AppSettings.Instance.SubscriptionDetails = new SubscriptionDetails { Type = ActiveSubscriptionType.Default };
            var browser = _globals.IAPManager.GetComponentInChildren<BrowserUI>(true).Browser;
            var panel = UIRig.Build<SubscriptionPanel>();
            // The panel is closed first, so its later active state shows only what the purchase
            // flow did.
            panel.Close();

            _globals.IAPManager.StartPurchaseFlow();

            // Runs up to 600 frames until the store browser's URL holds the subscription path with
            // an installation id; on failure the URL is shown in the message.
            Assert.True(Example.GameStart.RunFrames(() => browser.Url.Contains("/subscription?installationId="), 600), browser.Url);
            Assert.StartsWith(DebugUtils.PortalUrl, browser.Url);
            Assert.False(panel.gameObject.activeSelf);

            AppSettings.Instance.SubscriptionDetails = new SubscriptionDetails { Type = ActiveSubscriptionType.Paid, Store = PaidSubscriptionStore.Stripe };
            // With a Paid subscription the same call opens the subscription panel instead of the
            // store page.
            _globals.IAPManager.StartPurchaseFlow();
            Assert.True(panel.gameObject.activeSelf);
        }

        [Fact]
        public void Closing_the_store_page_while_it_loads_takes_the_loading_overlay_away_and_resumes_the_game()
        {
            var store = _globals.IAPManager.GetComponentInChildren<BrowserUI>(true);
            store.LoadURL(DebugUtils.PortalUrl + "subscription");
            // Loading a page pauses game time at once, before any frame runs.
            Assert.True(Singleton<GameTimeHelper>.Instance.Paused);

            store.Close();
            // Five frames let the close finish; after them the store object is inactive and game
            // time runs again.
            EngineLoop.RunFrames(5);

            Assert.False(store.gameObject.activeSelf);
            Assert.False(Singleton<GameTimeHelper>.Instance.Paused);
        }

        [Fact]
        public void The_language_saved_on_this_machine_is_chosen_at_startup()
        {
            var saved = new LanguageSaveData();
            // The calls that pass false must not change the saved choice, so French stays the
            // language that startup has to pick.
            saved.SetLanguage(Language.English, false);
            saved.SetLanguage(Language.French);
            saved.SetLanguage(Language.English, false);
            UIRig.Reset();
            // Clears the private static initialized flag by reflection, so the next start reads
            // the saved language again instead of keeping the one already loaded.
            typeof(LanguageSaveData).GetField("_isInitialized", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
            try
            {
                UIRig.StartGlobals();

                Assert.Equal(Language.French, LanguageSaveData.CurrentLanguage);
                Assert.Equal("fr", I2.Loc.LocalizationManager.CurrentLanguageCode);
            }
            finally
            {
                // Saves English again so that later tests start in English.
                saved.SetLanguage(Language.English);
            }
        }

        [Fact]
        public void Choosing_French_in_the_language_field_changes_the_games_texts_and_English_changes_them_back()
        {
            // The field as a settings form holds it: the dropdown and its localizer on one object.
            var go = new GameObject("Language");
            // The object stays inactive while its fields are set by reflection, so the components
            // only enable once the dropdown and localizer are in place.
            go.SetActive(false);
            var dropdown = go.AddComponent<TMPro.TMP_Dropdown>();
            var field = go.AddComponent<LanguageSelect>();
            UIRig.Set(field, "_languageDropdown", dropdown);
            UIRig.Set(field, "_dropdownLocalizer", go.AddComponent<I2.Loc.LocalizeDropdown>());
            Placeholder.Fill(field);
            go.SetActive(true);
            var label = new GameObject("Continue").AddComponent<TMPro.TextMeshProUGUI>();
            // A label localized by term; its text shows whether switching the language reaches the
            // game's texts.
            label.gameObject.AddComponent<I2.Loc.Localize>().Term = "Common/Continue";
            // One frame lets the localizers fill the label and the dropdown options.
            EngineLoop.RunFrames(1);
            Assert.Equal(new[] { "English", "French" }, dropdown.options.Select(o => o.text));
            try
            {
                // The enum value is used as the option index, which relies on the options listing
                // the languages in enum order.
                dropdown.value = (int)Language.French;
                Assert.Equal((Language.French, "Continuer", "Erreur"), (LanguageSaveData.CurrentLanguage, label.text, I2.Loc.ScriptLocalization.Common.Error));
                Assert.Equal(new[] { "Anglais", "Français" }, dropdown.options.Select(o => o.text));

                dropdown.value = (int)Language.English;
                Assert.Equal((Language.English, "Continue", "Error"), (LanguageSaveData.CurrentLanguage, label.text, I2.Loc.ScriptLocalization.Common.Error));
                Assert.Equal(new[] { "English", "French" }, dropdown.options.Select(o => o.text));
            }
            finally
            {
                // The finally block saves English even when an assertion fails, so the language
                // does not leak into later tests.
                new LanguageSaveData().SetLanguage(Language.English);
            }
        }

        [Fact]
        public void The_start_loads_the_sign_in_settings_and_the_agent_configuration_from_the_data_folder()
        {
            // The Microsoft sign-in is made from the settings file; without it the controller is never made or wired.
            var loading = new System.Collections.Generic.List<Auth.AuthType>();
            // Records the auth type of every loading event; exactly one event is expected, for the
            // one sign-in started.
            _globals.AuthController.OnLoading += (type, isLoading) => loading.Add(type);
            _globals.AuthController.SignInWithMicrosoft();
            Assert.Equal(new[] { Auth.AuthType.Microsoft }, loading);
            // The class leaves its voices empty outside the editor: this one comes from the data folder's file.
            Assert.Equal("21m00Tcm4TlvDq8ikWAM", Singleton<AIAgent.AIAgentManager>.Instance.PromptConfigs?.ElevenLabs_FemaleVoice?.VoiceId);
        }
    }
}
