/*
 * These tests drive the login sign-up form, the pause button and overlay, the gesture continue
 * button, the admin add-client panel and the pre-activity arm selector through their real
 * components, built by UIRig, with frames advanced by EngineLoop. Screens that call the portal
 * queue a command on the portal singleton's online-only queue. TakeQueued pulls that command out
 * by reflection, and the test then calls its OnComplete with a hand-made reply, so the reply is
 * handled straight away inside the test. Each builder returns a small holder with the fields a
 * test touches and lists that record the events raised.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using General;
using OBTENEX.Portal.Contract.WCFModels;
using OBTENEX.Portal.Lib;
using TMPro;
using UI.Form;
using UI.General;
using UI.Login;
using UI.Login.Views;
using UI.Pause;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using WCF;
using WCF.Commands;
using Xunit;
using GeneralSingletonPortal = General.Globals.Singleton<WCF.PortalService>;

namespace Activity.Tests
{
    /// <summary>
    /// The sign-up form, the pause button and overlay, the gesture indicator, the admin, agenda and pre-activity
    /// screens. Portal replies are handed to the command the screen queued, as the queue does when the call returns;
    /// the queue's threads are never started, so nothing leaves the machine.
    /// </summary>
    [Collection("Engine")]
    public class UIScreensTests : IDisposable
    {
        public UIScreensTests()
        {
            // Reset comes first so nothing left in the rig by an earlier test in the collection is
            // visible here, and the queues are held before any screen exists to queue a command.
            UIRig.Reset();
            UIRig.HoldPortalQueues();
        }

        public void Dispose()
        {
            // Resetting again on the way out keeps whatever this test left in the rig from
            // reaching the next test.
            UIRig.Reset();
        }

        /// <summary>The first queued command of this kind, taken off the portal's online queue (others, e.g. a sync after sign-in, dropped).</summary>
        internal static T TakeQueued<T>() where T : WebCommandBase
        {
            // Both the queue and its command list are private fields read by name, so renaming
            // either field breaks every test that inspects sent commands.
            var queue = UIRig.Get<PortalOnlineOnlyQueue>(GeneralSingletonPortal.Instance, "_onlineOnlyQueue");
            var commands = UIRig.Get<ConcurrentQueue<WebCommandBase>>(queue, "_commands");
            // Commands of other kinds that sit ahead of the wanted one are dequeued and lost. On
            // an empty queue the method returns null, which the tests use to assert that nothing
            // was sent; a second call returns the next match, if any.
            while (commands.TryDequeue(out var cmd))
                if (cmd is T wanted) return wanted;
            return null;
        }

        // ---- sign-up form ----

        private sealed class SignUpForm
        {
            /// <summary>
            /// Holder for the sign-up view and the parts of it that the tests read or press.
            /// </summary>
            public SignUpView View;
            public TextFormField Email, Password, Confirm;
            public CheckboxFormField Remember;
            public TelmeViaButton Continue;
            /// <summary>
            /// Each OnLoading value is recorded in order, so a submit followed by a reply should
            /// leave exactly true, then false.
            /// </summary>
            public readonly List<bool> Loading = new List<bool>();
            public readonly List<LoginInfo> Successes = new List<LoginInfo>();

            /// <summary>
            /// Reads the private "Validator" text under a field; an empty string means the field
            /// shows no message.
            /// </summary>
            public string Shown(FormField field) => UIRig.Get<TMP_Text>(field, "Validator").text;

            /// <summary>
            /// All three values are set before the click, so validation sees the whole form at
            /// once, as it would after a user typed it.
            /// </summary>
            public void Submit(string email, string password, string confirm)
            {
                Email.Value = email;
                Password.Value = password;
                Confirm.Value = confirm;
                Continue.onClick.Invoke();
            }
        }

        private static SignUpForm BuildSignUp()
        {
            // The form as the login scene shows it: the sign-up view of the login panel.
            var flow = UIRig.Build<LoginFlow>(go => go.AddComponent<UnityEngine.EventSystems.EventSystem>());
            // Two frames are run before the switch, so the flow's start-up work has finished
            // before the sign-up view is asked for.
            EngineLoop.RunFrames(2);
            flow.SwitchToSignUpView("");
            var form = new SignUpForm { View = UIRig.Get<SignUpView>(flow, "_signUpView") };
            form.Email = UIRig.Get<TextFormField>(form.View, "_emailField");
            form.Password = UIRig.Get<TextFormField>(form.View, "_passwordField");
            form.Confirm = UIRig.Get<TextFormField>(form.View, "_passwordConfirmField");
            form.Remember = UIRig.Get<CheckboxFormField>(form.View, "_rememberMeField");
            form.Continue = UIRig.Get<TelmeViaButton>(form.View, "_continueButton");
            // The method groups subscribe List.Add directly, so every raised value is kept in
            // order.
            form.View.OnLoading += form.Loading.Add;
            form.View.OnSignupSuccess += form.Successes.Add;
            // More frames are run after subscribing, so the view settles before the test types
            // into it.
            EngineLoop.RunFrames(2);
            return form;
        }

        [Fact]
        public void Sign_up_sends_the_lowercased_email_with_both_passwords_and_a_good_reply_signs_in_once()
        {
            var form = BuildSignUp();
            form.Submit("New@Example.COM", "Secret1", "Secret1");

            // The request is read from the command's "Request" member; the email arrives
            // lowercased, while both passwords are sent exactly as typed.
            SignUpCommand sent = TakeQueued<SignUpCommand>();
            var request = UIRig.Get<WCFFullSignUpRequest>(sent, "Request");
            Assert.Equal(("new@example.com", "Secret1", "Secret1"), (request.Email, request.Password, request.ConfirmationPassword));
            Assert.Equal(new[] { true }, form.Loading);

            var login = new WCFLoginResponse { Success = true, ResponseCode = LoginResponseCodes.Success, User = new WCFUser() };
            // The reply is passed straight to the queued command, just as the queue would pass it
            // when the call returns.
            sent.OnComplete(Status.Success, new WCFFullSignUpResponse { LoginResponse = login });

            LoginInfo info = Assert.Single(form.Successes);
            // Remember is never touched, so ShouldRemember being true is what the form reports for
            // the checkbox as built. IsSignUp marks this sign-in as coming from sign-up.
            Assert.Equal(("new@example.com", "Secret1", true, true), (info.Email, info.Password, info.ShouldRemember, info.IsSignUp));
            Assert.Same(login, info.LoginResponse);
            Assert.Equal(new[] { true, false }, form.Loading);

            // Success is final: Continue sends nothing more.
            form.Continue.onClick.Invoke();
            Assert.Null(TakeQueued<SignUpCommand>());
        }

        /// <summary>
        /// Worked cases: "abc" has 3 characters and is too short, while "abcd" has 4 and is sent,
        /// so 4 is the shortest password accepted here. The third case shows both messages at once,
        /// so both checks run before the form stops. A null in the third column means the form
        /// should send.
        /// </summary>
        [Theory]
        [InlineData("abc", "abc", "The password is too short", "")]
        [InlineData("abcd", "abcd", null, "")]
        [InlineData("abc", "abd", "The password is too short", "The passwords don't match")]
        [InlineData("Secret1", "Secret2", "", "The passwords don't match")]
        public void Sign_up_checks_the_password_length_and_the_confirmation_before_sending(string password, string confirm, string passwordShown, string confirmShown)
        {
            var form = BuildSignUp();
            form.Submit("a@b.c", password, confirm);

            SignUpCommand sent = TakeQueued<SignUpCommand>();
            // A null expected message doubles as "the command was sent"; in that case the password
            // field must show an empty string.
            Assert.Equal(passwordShown == null, sent != null);
            Assert.Equal(passwordShown ?? "", form.Shown(form.Password));
            Assert.Equal(confirmShown, form.Shown(form.Confirm));
        }

        [Fact]
        public void A_password_of_128_characters_is_too_long()
        {
            var form = BuildSignUp();
            // 128 characters is refused; these cases do not show the longest password that is
            // accepted.
            var password = new string('x', 128);
            form.Submit("a@b.c", password, password);

            Assert.Null(TakeQueued<SignUpCommand>());
            Assert.Equal("The password is too long", form.Shown(form.Password));
        }

        /// <summary>
        /// Each row gives the reply status, the reply, the text expected under the email field and
        /// the form-wide text, which the form shows under the Remember checkbox. The second row
        /// shows that a maintenance code inside the login response, with no message, gives the
        /// default text. In the fifth row the top-level Message is ignored because field errors are
        /// present. In the sixth, an error code with no message text shows plain "Error".
        /// </summary>
        public static IEnumerable<object[]> FailedSignUps => new[]
        {
            // maintenance, whatever the status: the server's words, else the maintenance text
            new object[] { Status.Success, new WCFFullSignUpResponse { ErrorCode = WCFResponse.ErrorCodes.MAINTENANCE, Message = "Back at noon" }, "", "Back at noon" },
            new object[] { Status.Failure, new WCFFullSignUpResponse { LoginResponse = new WCFLoginResponse { ResponseCode = LoginResponseCodes.Maintenance } }, "", "The service is down for maintenance. Please try again later." },
            // no reply, or no connection
            new object[] { Status.Failure, null, "", "No internet connection. Check your network and try again." },
            new object[] { Status.TransientFailure, new WCFFullSignUpResponse(), "", "No internet connection. Check your network and try again." },
            // each field shows the first of its own server errors
            new object[] { Status.Failure, new WCFFullSignUpResponse { EmailErrors = new[] { FormValidationErrorCodes.EmailInUse, FormValidationErrorCodes.WrongEmailFormat },
                EmailErrorMessages = new[] { "Email in use", "Bad format" }, ErrorCode = WCFResponse.ErrorCodes.VAILDATION_ERROR, Message = "unused" }, "Email in use", "" },
            new object[] { Status.Failure, new WCFFullSignUpResponse { EmailErrors = new[] { FormValidationErrorCodes.InvalidInput } }, "Error", "" },
            // a validation error with no field errors: the server's words, else the invitation text
            new object[] { Status.Failure, new WCFFullSignUpResponse { ErrorCode = WCFResponse.ErrorCodes.VAILDATION_ERROR, Message = "Invite expired" }, "", "Invite expired" },
            new object[] { Status.Failure, new WCFFullSignUpResponse { ErrorCode = WCFResponse.ErrorCodes.VAILDATION_ERROR, EmailErrors = new FormValidationErrorCodes[0] }, "", "This invitation was cancelled" },
        };

        [Theory]
        [MemberData(nameof(FailedSignUps))]
        public void A_failed_sign_up_shows_its_message_ends_loading_and_can_be_sent_again(Status status, WCFFullSignUpResponse reply, string emailShown, string formShown)
        {
            var form = BuildSignUp();
            form.Submit("a@b.c", "Secret1", "Secret1");
            TakeQueued<SignUpCommand>().OnComplete(status, reply);

            // The form-wide message is read from the Remember field's validator, since that is
            // where the form places it.
            Assert.Equal((emailShown, formShown), (form.Shown(form.Email), form.Shown(form.Remember)));
            Assert.Empty(form.Successes);
            // Loading is ended on failure as well, so the view never stays in its loading state
            // after any reply.
            Assert.Equal(new[] { true, false }, form.Loading);

            // Editing the password clears every message; Continue sends again.
            form.Password.Value = "Secret2";
            // Changing only the password clears both the email message and the form-wide message.
            Assert.Equal(("", ""), (form.Shown(form.Email), form.Shown(form.Remember)));
            form.Submit("a@b.c", "Secret2", "Secret2");
            Assert.NotNull(TakeQueued<SignUpCommand>());
        }

        [Fact]
        public void A_second_continue_while_the_request_is_out_sends_nothing()
        {
            var form = BuildSignUp();
            form.Submit("a@b.c", "Secret1", "Secret1");
            // The second click comes before any reply, while the first request is still out.
            form.Continue.onClick.Invoke();

            // The first call takes the single queued command; the second finds no other, so only
            // one was sent.
            Assert.NotNull(TakeQueued<SignUpCommand>());
            Assert.Null(TakeQueued<SignUpCommand>());
        }

        // ---- pause button and overlay ----

        private sealed class PauseScene
        {
            /// <summary>
            /// Counters for the button's OnPause and OnResume events, registered when the scene is
            /// built.
            /// </summary>
            public PauseButtonController Button;
            public PauseScreenController Screen;
            public int Paused, Resumed;
        }

        /// <summary>The activity scene as loaded: the pause button (with its canvas group) and, if asked, the overlay.</summary>
        private static PauseScene LoadPauseScene(bool withOverlay)
        {
            // The registered builder runs when the scene loads. Building the overlay first means
            // it already exists when the button is created. The button's game object is given an
            // Image, a Button and a CanvasGroup, which the tests then read.
            var scene = new PauseScene();
            EngineLoop.RegisterScene("PauseScene", () =>
            {
                if (withOverlay) scene.Screen = UIRig.Build<PauseScreenController>();
                scene.Button = UIRig.Build<PauseButtonController>(go =>
                {
                    go.AddComponent<Image>();
                    go.AddComponent<Button>();
                    go.AddComponent<CanvasGroup>();
                });
                scene.Button.OnPause += () => scene.Paused++;
                scene.Button.OnResume += () => scene.Resumed++;
            });
            SceneManager.LoadScene("PauseScene");
            // Two frames are run so the scene's objects have started before the test looks at
            // them.
            EngineLoop.RunFrames(2);
            return scene;
        }

        /// <summary>
        /// The overlay counts as shown when its private background image's game object is active.
        /// </summary>
        private static bool OverlayShown(PauseScene scene) => UIRig.Get<Image>(scene.Screen, "_background").gameObject.activeSelf;

        [Fact]
        public void The_pause_button_stops_game_time_shows_the_overlay_and_a_second_press_resumes()
        {
            var scene = LoadPauseScene(true);
            Assert.False(OverlayShown(scene));

            scene.Button.DoPause();
            // The first press sets Time.timeScale to 0, shows the overlay and raises OnPause once;
            // the second press below reverses all three and raises OnResume once.
            Assert.Equal((0f, true, 1, true), (Time.timeScale, OverlayShown(scene), scene.Paused, scene.Button.IsPaused()));

            scene.Button.DoPause();
            Assert.Equal((1f, false, 1, false), (Time.timeScale, OverlayShown(scene), scene.Resumed, scene.Button.IsPaused()));
        }

        [Fact]
        public void Game_time_stays_stopped_while_another_source_still_holds_a_pause()
        {
            var scene = LoadPauseScene(true);
            // This is the same time singleton the button uses, so a pause held here is seen by the
            // button and the overlay.
            var time = global::General.Globals.Singleton<GameTimeHelper>.Instance;

            // The overlay follows any pause hold, but IsPaused stays false, because the button
            // reports only its own hold.
            time.Pause("Tutorial");
            Assert.True(OverlayShown(scene));
            Assert.False(scene.Button.IsPaused());

            // The button pauses and resumes its own hold only; the other hold keeps time stopped.
            scene.Button.DoPause();
            // A scale set while paused does not take effect at once: Time.timeScale stays 0 until
            // the last hold is released.
            time.GameTimeScale = 0.5f;
            scene.Button.DoPause();
            // After the button's own resume, OnResume has been raised once, yet time stays at 0
            // and the overlay stays up, because the "Tutorial" hold remains.
            Assert.Equal((0f, true, 1, 1), (Time.timeScale, OverlayShown(scene), scene.Paused, scene.Resumed));
            // With the button no longer paused, ResumeActivity raises no second OnResume.
            scene.Button.ResumeActivity();
            Assert.Equal(1, scene.Resumed);

            // The last hold released: time runs at the scale asked for while paused.
            time.Resume("Tutorial");
            // The 0.5 set earlier is applied once the "Tutorial" hold is released.
            Assert.Equal((0.5f, false), (Time.timeScale, OverlayShown(scene)));
        }

        [Fact]
        public void Without_a_pause_overlay_in_the_scene_the_button_is_hidden_and_off()
        {
            var scene = LoadPauseScene(false);
            var group = scene.Button.GetComponent<CanvasGroup>();

            // With no overlay in the scene, the button is disabled, fully transparent and not
            // interactable.
            Assert.Equal((false, 0f, false), (scene.Button.GetComponent<Button>().enabled, group.alpha, group.interactable));
        }

        [Fact]
        public void A_pause_button_made_after_its_scene_loaded_finds_the_overlay_and_is_shown()
        {
            // The loaded scene's objects stay alive for the late button to find.
            LoadPauseScene(true);
            var late = UIRig.Build<PauseButtonController>(go => { go.AddComponent<Image>(); go.AddComponent<Button>(); go.AddComponent<CanvasGroup>(); });
            var group = late.GetComponent<CanvasGroup>();

            // A button built after the load still finds the overlay and comes up enabled, opaque
            // and interactable.
            Assert.Equal((true, 1f, true), (late.GetComponent<Button>().enabled, group.alpha, group.interactable));
        }
        // ---- gesture indicator ----

        private sealed class GestureButton
        {
            /// <summary>
            /// Holder for the gesture continue button, the pose source that feeds it, and a count
            /// of presses.
            /// </summary>
            public UI.GestureIndicator.ContinueButton Button;
            public PoseCamera Camera;
            public int Pressed;
            /// <summary>
            /// Reads the private progress bar's fillAmount, which runs from 0 (empty) to 1 (full).
            /// </summary>
            public float Fill => UIRig.Get<Image>(Button, "_progressBarImage").fillAmount;

            public void Hold(Dictionary<global::InputValvotix.MoveNet.BodyPart, Vector2> body, int frames)
            {
                // Each Frame call feeds one pose. The tests measure time in frames: 120 frames of
                // a raised hand leave the bar about half full.
                for (var i = 0; i < frames; i++) Camera.Frame(body);
            }
        }

        private static GestureButton BuildGestureButton(global::General.Globals.Side side)
        {
            var gesture = new GestureButton { Button = UIRig.Build<UI.GestureIndicator.ContinueButton>(), Camera = new PoseCamera() };
            // The button reads this global setting to decide which hand counts.
            global::GlobalBehaviours.Global.UserSettings.ActivePlayingSide = side;
            // The bar starts empty, as the prefab sets it.
            UIRig.Get<Image>(gesture.Button, "_progressBarImage").fillAmount = 0f;
            // A fresh UnityEvent is assigned, so Pressed counts only the presses made in this
            // test.
            gesture.Button.onButtonPressedAction = new UnityEngine.Events.UnityEvent();
            gesture.Button.onButtonPressedAction.AddListener(() => gesture.Pressed++);
            return gesture;
        }

        /// <summary>The seated body with its left hand raised above the head, the wrist out past the shoulder or not.</summary>
        private static Dictionary<global::InputValvotix.MoveNet.BodyPart, Vector2> LeftHandUp(float wristX = -0.3f)
        {
            // Only the left elbow and wrist are moved from the seated body. A wrist x of -0.3 is
            // the raised hand that counts; -0.1 is used as the hand held inward.
            var body = PoseCamera.Body();
            body[global::InputValvotix.MoveNet.BodyPart.ElbowLeft] = new Vector2(-0.3f, 0.35f);
            body[global::InputValvotix.MoveNet.BodyPart.WristLeft] = new Vector2(wristX, 0.7f);
            return body;
        }

        [Fact]
        public void Holding_a_raised_hand_for_four_seconds_presses_continue_once_and_the_bar_starts_over()
        {
            var gesture = BuildGestureButton(global::General.Globals.Side.Both);

            // 120 frames bring the bar to about 0.5, half of what is needed.
            gesture.Hold(LeftHandUp(), 120);
            Assert.Equal(0, gesture.Pressed);
            Assert.InRange(gesture.Fill, 0.45f, 0.55f);

            // That makes 245 frames in all. The bar fills at 240, fires once and starts over, so
            // the 5 frames left leave it at or below 0.05.
            gesture.Hold(LeftHandUp(), 125);
            Assert.Equal(1, gesture.Pressed);
            Assert.InRange(gesture.Fill, 0f, 0.05f);

            // A click presses it too.
            gesture.Button.GetComponentInChildren<Button>().onClick.Invoke();
            // A click raises the same pressed event as the gesture.
            Assert.Equal(2, gesture.Pressed);
        }

        [Fact]
        public void The_bar_fills_only_for_the_playing_side_and_drains_when_the_hand_drops()
        {
            var gesture = BuildGestureButton(global::General.Globals.Side.Right);
            gesture.Hold(LeftHandUp(), 60);
            // With the playing side set to Right, a raised left hand adds nothing to the bar.
            Assert.Equal(0f, gesture.Fill);

            global::GlobalBehaviours.Global.UserSettings.ActivePlayingSide = global::General.Globals.Side.Left;
            // The same 120 frames now count, bringing the bar to about 0.5.
            gesture.Hold(LeftHandUp(), 120);
            // Sixty frames with the hand down drain about 0.25, leaving roughly 0.25, so the bar
            // drains at about the rate it fills.
            gesture.Hold(PoseCamera.Body(), 60);
            Assert.InRange(gesture.Fill, 0.2f, 0.3f);
        }

        [Fact]
        public void Reduced_emphasis_an_inward_hand_when_outside_is_asked_or_a_disabled_button_fill_nothing()
        {
            var gesture = BuildGestureButton(global::General.Globals.Side.Both);
            // With this flag set, a wrist that is not out past the shoulder does not count as
            // raised.
            gesture.Button.CheckHandRaiseIsOutsideShoulder = true;
            gesture.Hold(LeftHandUp(wristX: -0.1f), 60);
            Assert.Equal(0f, gesture.Fill);
            gesture.Hold(LeftHandUp(), 60);
            // The wrist at -0.3 does count: 60 frames give about 0.25.
            Assert.True(gesture.Fill > 0.2f);

            gesture.Button.SetDisplayState(UI.GestureIndicator.ContinueButton.DisplayState.ReducedEmphasis);
            gesture.Hold(LeftHandUp(), 30);
            // In reduced emphasis the raised hand adds nothing: 30 frames drain about 0.125 from
            // roughly 0.25, landing between 0.1 and 0.2.
            Assert.InRange(gesture.Fill, 0.1f, 0.2f);

            gesture.Button.SetDisplayState(UI.GestureIndicator.ContinueButton.DisplayState.Default);
            // Disabling with a reset empties the bar, and later frames neither refill it nor
            // press.
            gesture.Button.SetEnabledAndReset(false, fade: false);
            gesture.Hold(LeftHandUp(), 30);
            Assert.Equal((0f, 0), (gesture.Fill, gesture.Pressed));
        }
        // ---- admin: adding a client ----

        private sealed class AddClientForm
        {
            /// <summary>
            /// Holder for the add-client panel, its fields, the Next button, the success message
            /// text and each NewUserAddedEvent received.
            /// </summary>
            public UI.Admin.AdminPatientAddPanel Panel;
            public TextFormField First, Last, InternalId;
            public Button Next;
            public TextMeshProUGUI SuccessText;
            public readonly List<(global::General.Configuration.User user, bool autoLogin)> Added = new List<(global::General.Configuration.User, bool)>();
            public string Shown(FormField field) => UIRig.Get<TMP_Text>(field, "Validator").text;
        }

        /// <summary>The toggles of a choice group, in the order the scene lists them, each with its rounded image.</summary>
        internal static void GiveToggles(Component group, int count)
        {
            // Toggles are created as children of the group in index order, each with a
            // ProceduralImage. The array is then written into the private "_toggles" field, so the
            // indexes the tests use are the scene's order.
            var toggles = new Toggle[count];
            for (var i = 0; i < count; i++)
            {
                toggles[i] = new GameObject("Toggle" + i).AddComponent<Toggle>();
                toggles[i].transform.SetParent(group.transform);
                toggles[i].gameObject.AddComponent<UnityEngine.UI.ProceduralImage.ProceduralImage>();
            }

            UIRig.Set(group, "_toggles", toggles);
        }

        private static AddClientForm OpenAddClient()
        {
            // The logged-in user's time zone is what the create request carries (see the assertion
            // on TimeZone below).
            global::GlobalBehaviours.Global.UserSettings.SetLoggedInAndPlayingUser(new global::General.Configuration.User(new WCFUser { Id = 7, TimeZone = "Europe/Paris" }));
            var form = new AddClientForm { Panel = UIRig.Build<UI.Admin.AdminPatientAddPanel>() };
            // Stance has two choices, arm three, and range of motion two on each side; the tests
            // pick stance 1 and arm 2.
            GiveToggles(UIRig.Get<Component>(form.Panel, "_stanceToggle"), 2);
            GiveToggles(UIRig.Get<Component>(form.Panel, "_armToggleGroup"), 3);
            GiveToggles(UIRig.Get<Component>(form.Panel, "_romToggleGroupLeft"), 2);
            GiveToggles(UIRig.Get<Component>(form.Panel, "_romToggleGroupRight"), 2);
            form.First = UIRig.Get<TextFormField>(form.Panel, "_firstNameField");
            form.Last = UIRig.Get<TextFormField>(form.Panel, "_lastNameField");
            form.InternalId = UIRig.Get<TextFormField>(form.Panel, "_internalIDField");
            form.Next = UIRig.Get<Button>(form.Panel, "_nextButton");
            // The success panel's message text, as in the scene.
            var success = UIRig.Get<SuccessPanel>(UIRig.Get<UI.Admin.AdminController>(form.Panel, "_adminController"), "_successPanel");
            form.SuccessText = new GameObject("Message").AddComponent<TextMeshProUGUI>();
            form.SuccessText.transform.SetParent(success.transform);
            form.Panel.NewUserAddedEvent += (user, autoLogin) => form.Added.Add((user, autoLogin));
            EngineLoop.RunFrames(2);
            // Its controller (a blank one, under the panel here) hides the panel as the scene starts; the scene shows it.
            form.Panel.gameObject.SetActive(true);
            form.Panel.Open();
            return form;
        }

        [Fact]
        public void Adding_a_client_sends_the_names_and_choices_and_the_new_client_is_handed_on()
        {
            var form = OpenAddClient();
            form.First.Value = "Ann";
            form.Last.Value = "Lee";
            // The player picks sitting and the right arm.
            UIRig.Get<Toggle[]>(UIRig.Get<Component>(form.Panel, "_stanceToggle"), "_toggles")[1].isOn = true;
            UIRig.Get<Toggle[]>(UIRig.Get<Component>(form.Panel, "_armToggleGroup"), "_toggles")[2].isOn = true;

            form.Next.onClick.Invoke();
            GetCreateUserCommand sent = TakeQueued<GetCreateUserCommand>();
            var request = UIRig.Get<WCFCreateEditUserRequestV3>(sent, "Request");
            Assert.Equal(("Ann", "Lee", SimpleStance.Sitting, SimpleSide.Right, "Europe/Paris"),
                (request.FirstName, request.LastName, request.Stance, request.PlayingSide, request.TimeZone));
            // The loading indicator stays on while the create request is out.
            Assert.True(UIRig.Get<GameObject>(form.Panel, "_loadingIndicator").activeSelf);

            sent.OnComplete(Status.Success, new WCFCreateEditUserResponse { Message = "Added", CreatedUser = new WCFUser { Id = 42, FirstName = "Ann" } });

            var (user, autoLogin) = Assert.Single(form.Added);
            // The created user is passed on with ID 42 and autoLogin true, and the reply's Message
            // becomes the success text.
            Assert.Equal((42, true, "Added"), (user.ID, autoLogin, form.SuccessText.text));
            // On success the first name is cleared and the panel hides itself.
            Assert.Equal(("", false), (form.First.Value, form.Panel.gameObject.activeSelf));
            Assert.False(UIRig.Get<GameObject>(form.Panel, "_loadingIndicator").activeSelf);
        }

        [Fact]
        public void Adding_a_client_sends_the_internal_id_typed_in()
        {
            var form = OpenAddClient();
            form.First.Value = "Ann";
            form.Last.Value = "Lee";
            form.InternalId.Value = "C-0042";

            form.Next.onClick.Invoke();
            var request = UIRig.Get<WCFCreateEditUserRequestV3>(TakeQueued<GetCreateUserCommand>(), "Request");
            // The internal ID typed in is sent unchanged.
            Assert.Equal("C-0042", request.InternalId);
        }

        [Fact]
        public void A_client_needs_both_names_and_the_portal_field_errors_are_shown_by_their_fields()
        {
            var form = OpenAddClient();
            form.First.Value = "Ann";
            // With the last name empty, no command is queued; only that field shows "This field is
            // required".
            form.Next.onClick.Invoke();
            Assert.Null(TakeQueued<GetCreateUserCommand>());
            Assert.Equal(("", "This field is required"), (form.Shown(form.First), form.Shown(form.Last)));

            form.Last.Value = "Lee";
            form.Next.onClick.Invoke();
            TakeQueued<GetCreateUserCommand>().OnComplete(Status.Failure, new WCFCreateEditUserResponse
            {
                LastNameErrorMessages = new[] { "Too long", "Bad" }, InternalIdErrorMessages = new[] { "Taken" }
            });
            // Each field shows only the first of its server messages, prefixed with "Error: ", so
            // "Bad" is never shown.
            Assert.Equal(("Error: Too long", "Error: Taken"), (form.Shown(form.Last), form.Shown(form.InternalId)));
            Assert.Empty(form.Added);
            // On failure no client is handed on and the panel stays open, so the user can correct
            // the form and send again.
            Assert.True(form.Panel.gameObject.activeSelf);
        }
        // ---- pre-activity: the arm choice ----

        [Fact]
        public void The_arm_choice_starts_at_the_players_saved_side_and_reports_each_new_pick_once()
        {
            var user = new global::General.Configuration.User(new WCFUser { Id = 7 });
            global::GlobalBehaviours.Global.UserSettings.SetLoggedInAndPlayingUser(user);
            // The saved side is set on the very object registered as the playing user, and the
            // selector reads it during PrepareSideSelectors.
            user.SavedPlayingSide = global::General.Globals.Side.Left;
            var selector = UIRig.Build<UI.PreActivity.PreActivityPopupPlayingSideSelector>();
            // A shared ToggleGroup keeps only one arm choice on at a time.
            var group = selector.gameObject.AddComponent<ToggleGroup>();
            var (both, left, right) = (UIRig.Get<Toggle>(selector, "_bothArmsToggle"), UIRig.Get<Toggle>(selector, "_leftOnlyToggle"),
                UIRig.Get<Toggle>(selector, "_rightOnlyToggle"));
            // All three toggles are joined to the group before preparing, so setting the saved
            // side turns the others off.
            foreach (var toggle in new[] { both, left, right }) toggle.group = group;
            var picked = new List<global::General.Globals.Side>();

            selector.PrepareSideSelectors();
            // Subscribing after the prepare step keeps the starting Left choice out of the picked
            // list.
            selector.OnChange += picked.Add;
            Assert.Equal((false, true, false), (both.isOn, left.isOn, right.isOn));
            Assert.Equal(global::General.Globals.Side.Left, selector.GetSelectedPlaySide());

            // Turning Right on makes the group switch Left off, yet only Right is reported, once.
            right.isOn = true;
            Assert.Equal(new[] { global::General.Globals.Side.Right }, picked);
            Assert.Equal((global::General.Globals.Side.Right, false), (selector.GetSelectedPlaySide(), left.isOn));

            // Nothing picked counts as both arms.
            group.allowSwitchOff = true;
            // allowSwitchOff must be on for the group to let its last active toggle go off.
            right.isOn = false;
            Assert.Equal(global::General.Globals.Side.Both, selector.GetSelectedPlaySide());
        }
    }
}
