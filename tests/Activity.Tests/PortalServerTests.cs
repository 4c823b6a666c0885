using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using BrowserApp;
using General;
using General.Globals;
using General.PlayHistory;
using General.Save;
using GlobalBehaviours;
using OBTENEX.Portal.Contract.WCFModels;
using PortalServer;
using TMPro;
using UI.ActivitySelection.UserPanel;
using UI.Admin;
using UI.Form;
using UI.General;
using UI.Login.Views;
using UnityEngine;
using UnityEngine.UI;
using WCF;
using Xunit;
using static Activity.Tests.PortalStandInForTests;

namespace Activity.Tests
{
    /// <summary>
    /// The portal stand-in runs on loopback for the whole test process, and the game is pointed at it as the
    /// launcher points it, by the portal URL of its startup arguments. The game reads that URL once, so it is
    /// handed over when this assembly loads, before any test can reach the portal.
    /// </summary>
    internal static class PortalStandInForTests
    {
        internal static StandInPortal Portal { get; set; }

        [ModuleInitializer]
        internal static void Start()
        {
            // The game's files go in the test run's own folder before anything reads the folder.
            CoreSaveTests.UseFreshStandInFolder();
            LauncherPipes.Start();
            // The game's pipe clients hold pool threads for good (more with each start of its global object); replies must
            // not wait behind them.
            ThreadPool.GetMinThreads(out var workers, out var ports);
            ThreadPool.SetMinThreads(Math.Max(workers, 512), ports);
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Portal = new StandInPortal(port).Start();

            // The parser reads "-portalurl=" from the process's own command line, which a test host can't be given.
            typeof(StartupArgsParser).GetProperty(nameof(StartupArgsParser.PortalEnvironmentURL))
                .SetValue(BrowserAppCommunicator.StartupArgsParser, Portal.Url);
            typeof(StartupArgsParser).GetProperty(nameof(StartupArgsParser.MissingPortalUrl))
                .SetValue(BrowserAppCommunicator.StartupArgsParser, false);
        }

        /// <summary>
        /// The game starts again with its portal service: every object goes, the singletons the portal calls use are
        /// made anew.
        /// </summary>
        internal static void StartGame()
        {
            EngineLoop.Reset();
            Singleton<PortalService>.OneTimeSetupForTest();
            Singleton<MainThreadTaskQueue>.OneTimeSetupForTest();
            Singleton<AppSettings>.OneTimeSetupForTest();
            Singleton<PlayHistoryManager>.OneTimeSetupForTest();
            Singleton<BrowserAppCommunicator>.OneTimeSetupForTest();
        }

        /// <summary>Runs frames until the command's answer comes back on the main thread.</summary>
        internal static (Status status, T response) Call<T>(Action<Action<Status, T>> send)
        {
            Status? status = null;
            T response = default;
            send((s, r) => (status, response) = (s, r));
            Assert.True(RunUntil(() => status != null), "no answer from the portal");
            return (status.Value, response);
        }

        internal static bool RunUntil(Func<bool> done)
        {
            var clock = Stopwatch.StartNew();
            while (!done() && clock.Elapsed < TimeSpan.FromSeconds(30))
            {
                EngineLoop.Tick();
                Thread.Sleep(2);
            }
            return done();
        }
    }

    /// <summary>
    /// The game's portal calls, made through PortalService as the game makes them, against the portal stand-in.
    /// </summary>
    [Collection("Engine")]
    public class PortalServerTests : IDisposable
    {

        public PortalServerTests()
        {
            EngineLoop.Reset();
            // Items other tests left queued (for tokens this portal never gave) would hold up the file queue.
            var queued = new PortalFileManager();
            queued.Initialize();
            if (Directory.Exists(queued.FileQueueDir)) Directory.Delete(queued.FileQueueDir, true);
            StartGame();
        }

        public void Dispose()
        {
            Singleton<AppSettings>.Instance.ClearLoggedInUser();
            EngineLoop.Reset();
        }

        private static string NewUser(string password)
        {
            var email = $"user-{Guid.NewGuid():N}@example.test";
            Portal.Accounts.Add(email, password);
            return email;
        }

        /// <summary>What the game's login flow does with a successful sign-in.</summary>
        private static WCFLoginResponse SignIn(string email, string password)
        {
            var (status, login) = Call<WCFLoginResponse>(done => Singleton<PortalService>.Instance.Login(email, password, done));
            Assert.Equal(Status.Success, status);
            Assert.True(login.Success);
            var settings = Singleton<AppSettings>.Instance;
            settings.CurrentUsername = email;
            settings.ApiToken = login.Token;
            settings.ProcessValidatedToken(login);
            return login;
        }

        [Fact]
        public void Signing_in_the_game_saves_user_data_and_reads_it_back_and_logs_a_pain_rating()
        {
            var email = NewUser("s3cret-pass");
            var login = SignIn(email, "s3cret-pass");
            Assert.Equal(email, Global.UserSettings.LoggedInUser.Email);
            Assert.Equal(login.User.Id, Global.UserSettings.PlayingUser.ID);

            var portal = Singleton<PortalService>.Instance;
            var saved = new UserSaveData { SaveId = Guid.NewGuid().ToString() };
            // Newer than the game's local save, so the game's own sync keeps it.
            var modified = DateTime.UtcNow;
            var (saveStatus, saveAnswer) = Call<WCFPingResponse>(done => portal.SaveUserDataCommand(saved, modified, done));
            Assert.Equal(Status.Success, saveStatus);
            Assert.Equal(modified, saveAnswer.PlayingUser.LastUserDataSync.ToUniversalTime(), TimeSpan.FromMilliseconds(1));

            var (loadStatus, loaded) = Call<WCFUserDataResponse>(done => portal.LoadUserDataCommand(done));
            Assert.Equal(Status.Success, loadStatus);
            var back = ES3.Deserialize<UserSaveData>(Encoding.ASCII.GetBytes(loaded.UserData.Data));
            Assert.Equal(saved.SaveId, back.SaveId);
            Assert.Equal(saved.SaveId, loaded.PlayingUser.LastUserDataSyncSaveId);

            // Pain ratings go through the file queue, which sends them in the background.
            var sentence = "my knee hurts " + Guid.NewGuid();
            portal.LogPainData(6, "knee", modified, sentence);
            WCFPainData logged = null;
            Assert.True(RunUntil(() =>
            {
                var (status, pain) = Call<WCFPainDataResponse>(done => portal.GetPainData(done));
                logged = status == Status.Success ? pain.Data.FirstOrDefault(p => p.SpokenSentence == sentence) : null;
                return logged != null;
            }), "the pain rating never reached the portal");
            Assert.Equal(6, logged.PainLevel);
            Assert.Equal("knee", logged.PainArea);
        }

        [Fact]
        public void A_name_changed_on_the_account_form_becomes_the_playing_users_name()
        {
            var email = NewUser("edit-pass");
            SignIn(email, "edit-pass");
            var form = UIRig.Build<AccountSettingsForm>();
            EngineLoop.RunFrames(2);

            UIRig.Get<TextFormField>(form, "_firstNameField").Value = "Renamed";
            UIRig.Get<CallbackButton>(form, "_callbackButton").Button.onClick.Invoke();

            Assert.True(RunUntil(() => Global.UserSettings.PlayingUser.FirstName == "Renamed"), "the new name never reached the game's user");
        }

        [Fact]
        public void A_refused_password_change_and_a_refused_sign_up_show_the_portals_messages()
        {
            // A clinician changes a client's password on the client's menu.
            var email = $"admin-{Guid.NewGuid():N}@example.test";
            var admin = Portal.Accounts.Add(email, "admin-pass", "Clinician", "Ada", "Admin");
            var client = Portal.Accounts.Add($"client-{Guid.NewGuid():N}@example.test", "old-pass", "Patient", "Ann", "Lee");
            client.OwnerId = admin.User.Id;
            SignIn(email, "admin-pass");
            var access = UIRig.Build<EditUserAccessSettings>();
            var row = UIRig.Build<AdminPatientButton>();
            row.SetPatientData(new global::General.Configuration.User(client.User));
            UIRig.Get<UserMenu>(access, "_userMenu").SetUserForMenu(row);
            EngineLoop.RunFrames(2);
            var confirm = UIRig.Get<TextFormField>(access, "_confirmPassword");
            UIRig.Get<TextFormField>(access, "_password").Value = "new-pass";
            confirm.Value = "other-pass";
            UIRig.Get<Button>(access, "_saveButton").onClick.Invoke();
            Assert.True(RunUntil(() => UIRig.Get<TMP_Text>(confirm, "Validator").text == "The passwords do not match."), "the refusal's message is not shown");

            // A new user signs up with an e-mail that is taken; the login screen follows the form's loading state.
            // The form alone: the login panel that owns it stays switched off.
            var owner = new GameObject("LoginFlow");
            owner.SetActive(false);
            var form = new GameObject("SignUp");
            form.SetActive(false);
            var signUp = form.AddComponent<SignUpView>();
            UIRig.Set(signUp, "_loginFlow", owner.AddComponent<UI.Login.LoginFlow>());
            Placeholder.Fill(signUp);
            form.SetActive(true);
            signUp.OnLoading += loading => { };
            EngineLoop.RunFrames(2);
            var emailField = UIRig.Get<TextFormField>(signUp, "_emailField");
            emailField.Value = email;
            UIRig.Get<TextFormField>(signUp, "_passwordField").Value = "Secret1";
            UIRig.Get<TextFormField>(signUp, "_passwordConfirmField").Value = "Secret1";
            UIRig.Get<TelmeViaButton>(signUp, "_continueButton").onClick.Invoke();
            Assert.True(RunUntil(() => UIRig.Get<TMP_Text>(emailField, "Validator").text == "An account with this email already exists."), "the refusal's message is not shown");
        }

        [Fact]
        public void Pain_logs_made_while_the_portal_is_down_all_arrive_once_it_is_back()
        {
            var email = NewUser("queue-pass");
            SignIn(email, "queue-pass");
            var portal = Singleton<PortalService>.Instance;
            // What the queue's watcher sees: an item must be whole once it has its name in the queue folder.
            var queue = new PortalFileManager();
            queue.Initialize();
            var seenEmpty = 0;
            using var watcher = new FileSystemWatcher(queue.FileQueueDir) { EnableRaisingEvents = true };
            watcher.Created += (_, e) => { if (new FileInfo(e.FullPath) is { Exists: true, Length: 0 }) Interlocked.Increment(ref seenEmpty); };

            var accounts = Portal.Accounts;
            Portal.Dispose();
            var sentences = Enumerable.Range(1, 10).Select(i => $"pain {i} {Guid.NewGuid()}").ToList();
            foreach (var sentence in sentences)
                portal.LogPainData(4, "back", DateTime.UtcNow, sentence);
            Thread.Sleep(1000);
            Assert.Equal(0, seenEmpty);

            // Back on the same address; the queue sends what it holds when the player's next item is queued.
            Portal = new StandInPortal(Portal.Port, accounts).Start();
            portal.LogPainData(4, "back", DateTime.UtcNow, "next");
            Assert.True(RunUntil(() =>
            {
                var (status, pain) = Call<WCFPainDataResponse>(done => portal.GetPainData(done));
                return status == Status.Success && sentences.All(s => pain.Data.Any(p => p.SpokenSentence == s));
            }), "a pain log made while the portal was down never arrived");
        }
    }
}
