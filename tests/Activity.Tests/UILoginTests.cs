using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using OBTENEX.Portal.Contract.WCFModels;
using OBTENEX.Portal.Lib;
using TMPro;
using UI.Form;
using UI.General;
using UI.General.Modal;
using UI.Login;
using UI.Login.Views;
using UnityEngine;
using UnityEngine.UI;
using WCF;
using WCF.Commands;
using Xunit;
using GeneralSingletonPortal = General.Globals.Singleton<WCF.PortalService>;

namespace Activity.Tests
{
    /// <summary>
    /// The login screens: the password step's checks, the request it sends and what it shows for each reply,
    /// password visibility. The portal's reply is handed to the command the screen queued, as the queue does
    /// when the call returns; the queue's threads are never started, so nothing leaves the machine.
    /// </summary>
    [Collection("Engine")]
    public class UILoginTests : IDisposable
    {
        public UILoginTests()
        {
            UIRig.Reset();
            UIRig.HoldPortalQueues();
        }

        public void Dispose()
        {
            UIRig.Reset();
        }

        private sealed class PasswordStep
        {
            public PasswordLogin View;
            public TextFormField Email, Password;
            public CheckboxFormField Remember;
            public TMP_Text EmailValidator, PasswordValidator, FormMessage;
            public Button Continue;
            public readonly List<bool> Loading = new List<bool>();
            public readonly List<LoginInfo> Successes = new List<LoginInfo>();
        }

        private static PasswordStep BuildPasswordStep()
        {
            var step = new PasswordStep { View = UIRig.Build<PasswordLogin>(null, "_loginFlow") };
            step.Email = UIRig.Get<TextFormField>(step.View, "_emailField");
            step.Password = UIRig.Get<TextFormField>(step.View, "_passwordField");
            step.Remember = UIRig.Get<CheckboxFormField>(step.View, "_rememberMeField");
            step.Continue = UIRig.Get<Button>(step.View, "_continueButton");
            step.EmailValidator = UIRig.Get<TMP_Text>(step.Email, "Validator");
            step.PasswordValidator = UIRig.Get<TMP_Text>(step.Password, "Validator");
            step.FormMessage = UIRig.Get<TMP_Text>(step.Remember, "Validator");
            step.Email.IsRequired = true;
            step.Password.IsRequired = true;
            step.View.OnLoading += step.Loading.Add;
            step.View.OnLoginSuccess += step.Successes.Add;
            EngineLoop.RunFrames(2);
            return step;
        }

        /// <summary>The login command the screen queued, taken off the portal's online queue (null when none).</summary>
        private static LoginCommand TakeQueuedLogin()
        {
            var queue = UIRig.Get<PortalOnlineOnlyQueue>(GeneralSingletonPortal.Instance, "_onlineOnlyQueue");
            var commands = UIRig.Get<ConcurrentQueue<WebCommandBase>>(queue, "_commands");
            return commands.TryDequeue(out var cmd) ? (LoginCommand)cmd : null;
        }

        // ---- jobs ----

        [Fact]
        public void Continue_sends_the_lowercased_email_and_a_good_reply_becomes_a_login_success()
        {
            var step = BuildPasswordStep();
            step.Email.Value = "Ann@Example.COM";
            step.Password.Value = "Secret1";
            step.Remember.Checked = false;

            step.Continue.onClick.Invoke();
            LoginCommand sent = TakeQueuedLogin();

            var request = UIRig.Get<WCFLoginRequest>(sent, "Request");
            Assert.Equal(("ann@example.com", "Secret1"), (request.UsernameOrEmail, request.Password));
            Assert.Equal(new[] { true }, step.Loading);

            var reply = new WCFLoginResponse { Success = true, Token = "t" };
            sent.OnComplete(Status.Success, reply);

            LoginInfo info = Assert.Single(step.Successes);
            Assert.Equal(("ann@example.com", "Secret1", false), (info.Email, info.Password, info.ShouldRemember));
            Assert.Same(reply, info.LoginResponse);
            Assert.Equal(new[] { true, false }, step.Loading);
        }

        [Fact]
        public void An_email_with_a_capital_I_is_checked_and_sent_lowercased_on_a_turkish_device()
        {
            UIRig.StartGlobals();
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("tr-TR");
            try
            {
                var main = UIRig.Build<MainView>(null, "_loginFlow");
                var email = UIRig.Get<TextFormField>(main, "_emailField");
                email.Value = "IVAN@Example.com";

                main.ContinueClick();

                var sent = UIScreensTests.TakeQueued<CheckEmailCommand>();
                Assert.NotNull(sent);
                Assert.Equal("ivan@example.com", UIRig.Get<WCFCheckEmailRequest>(sent, "Request").Email);
            }
            finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
        }

        [Fact]
        public void Password_visibility_switches_the_field_between_plain_and_masked_text()
        {
            var visibility = UIRig.Build<PasswordVisiblityToggle>(go =>
                new GameObject("Toggle").AddComponent<Toggle>().transform.SetParent(go.transform));
            var field = UIRig.Get<TMP_InputField>(visibility, "_passwordField");

            visibility.Toggle.isOn = true;
            Assert.Equal(TMP_InputField.ContentType.Standard, field.contentType);

            visibility.Toggle.isOn = false;
            Assert.Equal(TMP_InputField.ContentType.Password, field.contentType);
        }

        // ---- rules and error paths ----

        [Fact]
        public void A_missing_password_is_marked_and_nothing_is_sent()
        {
            var step = BuildPasswordStep();
            step.Email.Value = "ann@example.com";
            step.Password.Value = "   ";

            step.Continue.onClick.Invoke();

            Assert.Null(TakeQueuedLogin());
            Assert.Empty(step.Loading);
            Assert.Equal("This field is required", step.PasswordValidator.text);
            Assert.Equal("", step.EmailValidator.text);
        }

        public static IEnumerable<object[]> FailedReplies => new[]
        {
            // maintenance wins over any status; its own message, else the maintenance text
            new object[] { Status.Success, new WCFLoginResponse { ResponseCode = LoginResponseCodes.Maintenance, Message = "Back at noon" }, "Back at noon", false },
            new object[] { Status.Failure, new WCFLoginResponse { ErrorCode = WCFResponse.ErrorCodes.MAINTENANCE }, "The service is down for maintenance. Please try again later.", false },
            // no connection, or no reply at all
            new object[] { Status.TransientFailure, new WCFLoginResponse { Message = "ignored" }, "No internet connection. Check your network and try again.", false },
            new object[] { Status.Failure, null, "No internet connection. Check your network and try again.", false },
            // wrong email or password: both fields marked, the server's words shown once for the form
            new object[] { Status.Success, new WCFLoginResponse { ResponseCode = LoginResponseCodes.InvalidUsernamePassword, Message = "Wrong email or password" }, "Wrong email or password", true },
            new object[] { Status.Success, new WCFLoginResponse { ResponseCode = LoginResponseCodes.UserDeleted, Message = "Account closed" }, "Account closed", false },
        };

        [Theory]
        [MemberData(nameof(FailedReplies))]
        public void A_failed_login_shows_the_message_for_its_reply_and_ends_loading(Status status, WCFLoginResponse reply, string shown, bool fieldsMarked)
        {
            var step = BuildPasswordStep();
            step.Email.Value = "ann@example.com";
            step.Password.Value = "Secret1";
            step.Continue.onClick.Invoke();

            TakeQueuedLogin().OnComplete(status, reply);

            Assert.Equal(shown, step.FormMessage.text);
            Assert.Empty(step.Successes);
            Assert.Equal(new[] { true, false }, step.Loading);
            Image emailBackground = (Image)step.Email.Input.targetGraphic;
            Assert.Equal(fieldsMarked, emailBackground.color != Color.white);
            Assert.Equal(fieldsMarked, ((Image)step.Password.Input.targetGraphic).color != Color.white);
        }

        [Fact]
        public void Typing_a_new_password_clears_the_form_message_and_the_field_marks()
        {
            var step = BuildPasswordStep();
            step.Email.Value = "ann@example.com";
            step.Password.Value = "Secret1";
            step.Continue.onClick.Invoke();
            TakeQueuedLogin().OnComplete(Status.Success,
                new WCFLoginResponse { ResponseCode = LoginResponseCodes.InvalidUsernamePassword, Message = "Wrong" });

            step.Password.Value = "Secret2";

            Assert.Equal("", step.FormMessage.text);
            Assert.Equal(Color.white, ((Image)step.Email.Input.targetGraphic).color);
        }

        [Fact]
        public void A_saved_user_with_a_stored_password_logs_in_at_once_with_the_password_locked()
        {
            var step = BuildPasswordStep();
            var edit = UIRig.Get<Button>(step.View, "_editPasswordButton");
            var visibility = UIRig.Get<PasswordVisiblityToggle>(step.View, "_passwordVisiblityToggle");

            step.View.LogInToSavedUser(new global::General.SavedUser { Username = "bob@example.com", Password = "pw" });

            var request = UIRig.Get<WCFLoginRequest>(TakeQueuedLogin(), "Request");
            Assert.Equal(("bob@example.com", "pw"), (request.UsernameOrEmail, request.Password));
            Assert.False(step.Password.Interactable);
            Assert.True(edit.gameObject.activeSelf);
            Assert.False(visibility.gameObject.activeSelf);

            // Editing unlocks an empty field; a saved user without a password sends nothing.
            edit.onClick.Invoke();
            Assert.Equal(("", true, false), (step.Password.Value, step.Password.Interactable, edit.gameObject.activeSelf));
            step.View.LogInToSavedUser(new global::General.SavedUser { Username = "cy@example.com", Password = "" });
            Assert.Null(TakeQueuedLogin());
        }

        [Fact]
        public void A_name_form_failing_with_no_reply_can_be_sent_again()
        {
            var prompt = UIRig.Build<NameRequestPrompt>();
            prompt.OnLoading += _ => { };
            EngineLoop.RunFrames(2);
            UIRig.Get<TextFormField>(prompt, "_firstNameField").Value = "Ann";
            UIRig.Get<TextFormField>(prompt, "_lastNameField").Value = "Lee";
            var proceed = UIRig.Get<Button>(prompt, "_continueButton");

            proceed.onClick.Invoke();
            Assert.False(proceed.interactable);
            UIScreensTests.TakeQueued<SetNameCommand>().OnComplete(Status.Failure, null);

            Assert.True(proceed.interactable);
            proceed.onClick.Invoke();
            Assert.NotNull(UIScreensTests.TakeQueued<SetNameCommand>());
        }

        [Theory]
        [InlineData(LoginStatusMessage.Mode.ConnectionError, "Login/Warnings/NoInternet")]
        [InlineData(LoginStatusMessage.Mode.UserDisabled, "Login/Warnings/UserDisabled")]
        [InlineData(LoginStatusMessage.Mode.SessionExpired, "Login/Warnings/SessionExpired")]
        [InlineData(LoginStatusMessage.Mode.Maintenance, "Login/Warnings/Maintenance")]
        public void Each_login_status_shows_its_own_warning(LoginStatusMessage.Mode mode, string term)
        {
            var step = BuildPasswordStep();
            var status = UIRig.Get<LoginStatusMessage>(step.View, "_loginStatusMessage");

            step.View.ShowLoginStatusMessage(mode);

            Assert.True(status.gameObject.activeSelf);
            Assert.Equal(term, UIRig.Get<I2.Loc.Localize>(status, "_textLocalizer").Term);
            step.View.HideLoginStatusMessage();
            Assert.False(status.gameObject.activeSelf);
        }

        [Fact]
        public void A_failed_google_or_partner_sign_in_shows_its_error_and_leaves_the_button_ready_again()
        {
            UIRig.StartGlobals();
            var warnings = new List<string>();
            Application.LogCallback keep = (message, _, type) => { if (type == LogType.Warning) warnings.Add(message); };
            Application.logMessageReceived += keep;
            try
            {
                var main = UIRig.Build<MainView>(null, "_loginFlow");
                var google = UIRig.Get<TelmeViaButton>(main, "_signInWithGoogleButton");
                var googleError = UIRig.Get<Modal>(UIRig.Get<SignInErrorModal>(main, "_signInWithGoogleError"), "_modal");
                googleError.gameObject.SetActive(false);
                google.onClick.Invoke();
                Assert.True(google.Loading);
                EngineLoop.RunFrames(2);
                Assert.True(googleError.gameObject.activeSelf);
                Assert.Contains("Google sign in failed: Google sign-in is not available here", warnings);
                Assert.True(!google.Loading && google.interactable);

                var partner = UIRig.Build<LoginFlowSyrivio>();
                var login = UIRig.Get<SimpleLoadingButton>(partner, "_loginButton");
                var partnerError = UIRig.Get<SignInErrorModal>(partner, "_signInWithSyrivioError");
                UIRig.Get<Button>(login, "_button").onClick.Invoke();
                Assert.True(login.Loading);
                EngineLoop.RunFrames(2);
                Assert.Equal("Partner sign-in is not available here", UIRig.Get<TMP_Text>(partnerError, "_description").text);
                Assert.False(login.Loading);
            }
            finally { Application.logMessageReceived -= keep; }
        }
    }

    /// <summary>
    /// The launcher's ends of the game's two pipes, listening for the whole test process as the launcher does for its
    /// game: a connection is taken, what the game writes is read and dropped, and the game is sent nothing. With no
    /// pipe to connect to, a pipe client here retries its connect every millisecond, and one whose game has stopped
    /// (its connect can't be called off) retries for good. A test that plays the launcher itself pauses these first.
    /// </summary>
    internal static class LauncherPipes
    {
        private static CancellationTokenSource _stop;
        private static Task[] _ends;

        internal static void Start()
        {
            _stop = new CancellationTokenSource();
            _ends = new[] { Listen("TelmeViaCommunicatorIncomingPipe", PipeDirection.In, _stop.Token), Listen("TelmeViaCommunicatorOutgoingPipe", PipeDirection.Out, _stop.Token) };
        }

        /// <summary>Both ends close until the returned object is disposed.</summary>
        internal static IDisposable Pause()
        {
            _stop.Cancel();
            Task.WaitAll(_ends);
            return new Paused();
        }

        private sealed class Paused : IDisposable
        {
            public void Dispose() => Start();
        }

        private static async Task Listen(string name, PipeDirection direction, CancellationToken stop)
        {
            while (!stop.IsCancellationRequested)
                using (var pipe = new NamedPipeServerStream(name, direction, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                {
                    try
                    {
                        await pipe.WaitForConnectionAsync(stop).ConfigureAwait(false);
                        if (direction == PipeDirection.In) await pipe.CopyToAsync(Stream.Null, stop).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException) { }
                    catch (IOException) { }
                }
        }
    }

    /// <summary>
    /// Builds a screen component the way a scene would hand it over: the engine stand-in's placeholder fills every
    /// serialized reference it holds, then the object is switched on so Awake/OnEnable run.
    /// </summary>
    internal static class UIRig
    {
        public static void Reset()
        {
            EngineLoop.Reset();
            Time.timeScale = 1f;
            // Singletons destroyed by the reset may be made again, as in a new play session.
            foreach (var type in typeof(WCF.PortalService).Assembly.GetTypes())
            {
                if (type.IsAbstract || type.ContainsGenericParameters) continue;
                for (var b = type.BaseType; b != null; b = b.BaseType)
                {
                    if (!b.IsGenericType || b.GetGenericTypeDefinition() != typeof(global::General.Globals.Singleton<>)) continue;
                    // One made off the main thread while the objects went (by a queue thread of the last session) is
                    // not kept either.
                    b.GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
                    b.GetMethod("OneTimeSetupForTest").Invoke(null, null);
                    break;
                }
            }
            // A first start: no sign-in kept by an earlier test.
            global::General.Save.SaveData.GetSystemSaveData().DeleteFileForKeyGroup("AppSettings");
            // The game's resources in the player's data folder, and its term table loaded as the game's start loads it.
            Example.GameStart.InstallResources();
            I2.Loc.LocalizationManager.Sources.Clear();
            typeof(global::General.Localization.LanguageSaveData).GetField("_isInitialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            global::General.Localization.LanguageSaveData.InitializeLocalization();
        }

        /// <summary>The portal service's queues hold what the screens queue: their threads never start (the service's Start
        /// is not run), so the test answers each command itself and nothing leaves the machine.</summary>
        public static void HoldPortalQueues() => global::General.Globals.Singleton<WCF.PortalService>.Instance.enabled = false;

        /// <summary>Starts the game's global object as the first scene does.</summary>
        public static GlobalBehaviours.GlobalBehaviour StartGlobals() => global::General.Globals.Singleton<GlobalBehaviours.GlobalBehaviour>.Instance;

        public static T Build<T>(Action<GameObject> before = null, params string[] leaveOut) where T : Component
        {
            var go = new GameObject(typeof(T).Name);
            go.SetActive(false);
            before?.Invoke(go);
            var component = go.AddComponent<T>();
            Placeholder.Fill(component, leaveOut);
            go.SetActive(true);
            return component;
        }

        public static T Get<T>(object target, string name) => (T)Field(target.GetType(), name).GetValue(target);

        public static void Set(object target, string name, object value) => Field(target.GetType(), name).SetValue(target, value);

        private static FieldInfo Field(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (field != null) return field;
            }

            throw new MissingFieldException(name);
        }
    }
}
