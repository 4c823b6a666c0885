using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Example;
using GlobalBehaviours;
using Newtonsoft.Json;
using Assessment.FirstTimeAssessment.Screens;
using UI.ActivitySelection;
using UI.Admin;
using UI.ActivitySelection.PlayScreen;
using UI.Form;
using UI.Login;
using UI.Login.Views;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Activity.BallMaze;
using Activity.BaseActivityControllerStates;
using Assessment.FirstTimeAssessment;
using General;
using General.Configuration;
using General.Globals;
using General.ProgramLoader;
using InputValvotix;
using UI.PreActivity;
using UnityEngine;
using Xunit;

namespace Activity.Tests
{
    /// <summary>
    /// The game's start as the README runs it (the host example): the first scene, the startup scene, the login step,
    /// and on from sign-in to the home scene and an activity.
    /// </summary>
    [Collection("Engine")]
    public class StartTests : IDisposable
    {
        public void Dispose() => UIRig.Reset();

        [Fact]
        public void The_start_with_the_launcher_arguments_reaches_the_login_step()
        {
            var output = RunExample($"-portalurl=http://localhost:{FreePort()}/ -version=1.0.0");

            var loaded = output.Where(l => l.StartsWith("[host] Scene loaded: ")).Select(l => l.Substring(21)).ToArray();
            Assert.Equal(new[] { SceneList.EntryPoint, SceneList.StartupScene, SceneList.LoginScene }, loaded);
            Assert.Contains("[host] Stopped in scene: " + SceneList.LoginScene, output);
        }

        [Fact]
        public void A_user_signing_in_on_the_login_panel_reaches_the_home_scene_and_its_controller_runs()
        {
            // A patient of the portal stand-in's own user list, known to the portal this test process runs.
            var user = JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "users.json")))
                .First(u => u["Type"] == "Patient");
            PortalStandInForTests.Portal.Accounts.Add(user["Email"], user["Password"], user["Type"], user["FirstName"], user["LastName"]);
            UIRig.Reset();

            Assert.Equal(new[] { SceneList.EntryPoint, SceneList.StartupScene, SceneList.LoginScene }, GameStart.Run());

            SignIn(user["Email"], user["Password"]);

            // A new patient then chooses how to exercise, accepts the terms and skips the camera tutorial.
            Click(Shown<ExercisePreferencePrompt>(p => UIRig.Get<LoginInfo>(p, "_info") != null), "_continueButton");
            var terms = Shown<TermsOfService>(t => UIRig.Get<LoginInfo>(t, "_info") != null);
            UIRig.Get<Toggle>(UIRig.Get<TermsOfServiceScrollView>(terms, "_scrollView"), "_acceptCheckbox").isOn = true;
            Click(terms, "_continueButton");
            var camera = Shown<CameraTutorialScreen>(c => c.gameObject.activeInHierarchy);
            camera.SkipButton.onClick.Invoke();

            Assert.True(GameStart.RunFrames(() => SceneManager.GetActiveScene().name == SceneList.ActivitySelect, 600), "still in " + SceneManager.GetActiveScene().name);
            Assert.True(GameStart.RunFrames(() => HomeAndExitButton.SceneGoHome != null, 60), "the home scene's controller never ran");
        }

        [Fact]
        public void A_clinician_signing_in_reaches_the_admin_scene_whose_client_list_shows_their_patient_from_the_portal()
        {
            // A returning clinician of the portal (terms agreed), and a patient of theirs.
            var email = $"cli-{Guid.NewGuid():N}@example.test";
            var clinician = PortalStandInForTests.Portal.Accounts.Add(email, "clinician-password", "Clinician", "Cli", "Nic").User;
            clinician.AgreedToTermsOfService = true;
            var patient = PortalStandInForTests.Portal.Accounts.Add($"pat-{Guid.NewGuid():N}@example.test", null, "Patient", "Pat", "Client");
            patient.OwnerId = clinician.Id;
            UIRig.Reset();
            GameStart.Run();
            SignIn(email, "clinician-password");
            Assert.True(GameStart.RunFrames(() => Scene == SceneList.AdminScene, 600), "still in " + Scene);

            // The admin panel asks the portal for the clinician's clients and lists each, its name partly hidden.
            var list = Shown<AdminPatientList>();
            AdminPatientButton row = null;
            Assert.True(GameStart.RunFrames(() => (row = UIRig.Get<RectTransform>(list, "_content").GetComponentInChildren<AdminPatientButton>()) != null, 600), "no client listed");
            Assert.Equal(patient.User.Email, row.User.Email);
            Assert.Equal("Cl****, Pat ", UIRig.Get<TMPro.TextMeshProUGUI>(row, "_patientText").text);
        }

        [Fact]
        public void A_standing_user_who_did_the_assessment_starts_an_activity_through_the_loading_screen_to_where_it_waits_for_a_player()
        {
            // A returning patient of the portal: registered, terms agreed, exercising standing.
            var email = $"stan-{Guid.NewGuid():N}@example.test";
            var user = PortalStandInForTests.Portal.Accounts.Add(email, "s3cret-pass", "Patient", "Stan", "Ding").User;
            (user.AgreedToTermsOfService, user.Stance) = (true, OBTENEX.Portal.Lib.SimpleStance.Standing);
            UIRig.Reset();
            GameStart.Run();
            SignIn(email, "s3cret-pass");
            Assert.True(GameStart.RunFrames(() => Scene == SceneList.ActivitySelect, 600), "still in " + Scene);
            // The assessment, done before, as its end saves it.
            new AssessmentSaveData().SetAssessmentComplete(10);

            // BallMaze's tile, free to play (the user is unpaid), shown on the play screen's info panel once the home
            // scene's controller has started; its play button, which opens only an unlocked tile, and the start pressed.
            var tile = ScriptableObject.CreateInstance<ActivityTileData>();
            UIRig.Set(tile, "_type", ModuleType.BallMaze);
            UIRig.Set(tile, "_activityScene", SceneList.BallMazeScene);
            tile.IsFreeToPlay = true;
            var popup = Shown<PreActivityPopup>();
            Shown<ActivitySelectController>(c => UIRig.Get<AssessmentSaveData>(c, "_assessmentSaveData") != null);
            var info = UIRig.Build<GameInfoDisplay>();
            info.SetContent(tile);
            Click(UIRig.Get<PlayScreenPlayButton>(info, "_playButton"), "_button");
            Assert.True(GameStart.RunFrames(() => UIRig.Get<ActivityTileData>(popup, "_selectedActivity") == tile, 60));
            Click(popup, "_startButton");

            // The loading screen waits for the camera, then loads the scene: the round's intro, its tutorial open, the
            // camera on and no player in view.
            Assert.True(GameStart.RunFrames(() => Scene == SceneList.BallMazeScene, 600), "still in " + Scene);
            Assert.Equal(SimpleStance.Standing, ProgramManager.Instance.CurrentModule.Stance);
            var game = Shown<BallMazeActivityController>(g => g.StateMachine.CurrentState is IntroState);
            Assert.True(game.TutorialVideoDisplay.gameObject.activeInHierarchy);
            var sensor = Singleton<InputManager>.Instance.Sensor;
            Assert.True(sensor.IsConnected);
            Assert.False(sensor.HasActivePose);
        }

        private static string Scene => SceneManager.GetActiveScene().name;

        // The e-mail step, then the password step, typed and clicked as a user does.
        private static void SignIn(string email, string password)
        {
            UIRig.Get<TextFormField>(Shown<MainView>(), "_emailField").Input.text = email;
            Click(Shown<MainView>(), "_continueButton");
            var step = Shown<PasswordLogin>(p => p.gameObject.activeInHierarchy);
            UIRig.Get<TextFormField>(step, "_passwordField").Input.text = password;
            Click(step, "_continueButton");
        }

        // The login scene's screen once it is shown.
        private static T Shown<T>(Func<T, bool> shown = null) where T : UnityEngine.Object
        {
            T screen = null;
            Assert.True(GameStart.RunFrames(() => (screen = UnityEngine.Object.FindObjectOfType<T>()) != null && (shown == null || shown(screen)), 600),
                typeof(T).Name + " never shown");
            return screen;
        }

        private static void Click(object screen, string button)
        {
            var press = UIRig.Get<Button>(screen, button);
            Assert.True(GameStart.RunFrames(() => press.interactable, 60), button + " never enabled");
            press.onClick.Invoke();
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // The game reads the process's own arguments, so the example runs as a program of its own, with its own
        // stand-in folder so that no saved user carries over.
        private static string[] RunExample(string arguments)
        {
            var root = Path.Combine(Path.GetTempPath(), "start-test-" + Guid.NewGuid().ToString("N"));
            var start = new ProcessStartInfo("dotnet", $"\"{typeof(GameStart).Assembly.Location}\" {arguments}")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            start.Environment["UNITY_STANDIN_ROOT"] = root;
            try
            {
                using var process = Process.Start(start);
                process.ErrorDataReceived += (_, _) => { };
                process.BeginErrorReadLine();
                var output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(120000), "the example did not end");
                return output.Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
            }
            finally
            {
                if (Directory.Exists(root)) Directory.Delete(root, true);
            }
        }
    }
}
