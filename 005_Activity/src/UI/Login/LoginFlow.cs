/*
 * Runs the login scene. After the first frame it checks stored settings and either resumes a saved
 * session, shows the main view, or retries login when a stored token has expired. A password, SSO
 * or sign-up success enters CheckRequirementsToGoToNextStep, which shows the first onboarding step
 * still unmet and returns. Each prompt's completion handler, wired in Awake, calls it again, so
 * the chain moves one step per callback until the scene changes. Only one of three views is active
 * at a time, and SwitchMode moves the analytics screen timers with them. The steps share
 * _coachIntroShown, _afterCameraBasics and the global CameraBasicsPending flag.
 */
using System;
using System.Collections;
using System.Linq;
using General;
using General.Configuration;
using General.Debugging;
using General.JaltadorAnalytics;
using GlobalBehaviours;
using OBTENEX.Portal.Lib;
using SceneControllers;
using UI.ActivitySelection;
using UI.ActivitySelection.UserPanel;
using UI.General.Modal;
using UI.Loading;
using UI.Login.Views;
using UnityEngine;
using UnityEngine.EventSystems;
using Globals = General.Globals;
using JaltadorAnalytics = General.JaltadorAnalytics;

namespace UI.Login
{
    public class LoginFlow : ValvotixMonoBehaviour
    {
        /// <summary>
        /// The three panels are mutually exclusive. ModeToAnalyticsScreen throws for any value it
        /// has no case for, so a new member needs a case there.
        /// </summary>
        public enum View
        {
            Main,
            PasswordLogin,
            SignUp,
        }

        [SerializeField] private SkipLoginButton _skipLoginButton;
        [SerializeField] private LoadingOverlayController _loadingOverlay;
        [SerializeField] private TermsOfService _termsOfService;
        [SerializeField] private CoachIntroPrompt _coachIntroPrompt;
        [SerializeField] private NameRequestPrompt _nameRequestPrompt;
        [SerializeField] private ExercisePreferencePrompt _exercisePreferencePrompt;
        /// <summary>
        /// Used in place of _exercisePreferencePrompt only when the low-ROM debug flag is on and
        /// this field is assigned.
        /// </summary>
        [SerializeField] private ExercisePreferencePrompt _exercisePreferencePromptLowRom;
        [SerializeField] private CameraBasicsStep _cameraBasicsStep;
        [SerializeField] private UpdateRequiredModal _updateRequiredModal;
        [SerializeField] private Modal _timedOutModal;
        [SerializeField] private GameObject _firstStartMobileRoot;
        [SerializeField] private MainView _mainView;
        [SerializeField] private PasswordLogin _passwordLogin;
        [SerializeField] private SignUpView _signUpView;

        /// <summary>
        /// Set once the coach intro completes, so later passes through
        /// CheckRequirementsToGoToNextStep on this component skip it.
        /// </summary>
        private bool _coachIntroShown;
        /// <summary>
        /// Continuation stored by ShowCameraBasics and run by OnCameraBasicsComplete. Only the most
        /// recent one is kept.
        /// </summary>
        private Action _afterCameraBasics;

        /// <summary>
        /// The choice is evaluated on every access, both when subscribing in Awake and when showing
        /// in CheckRequirementsToGoToNextStep.
        /// </summary>
        private ExercisePreferencePrompt ExercisePreferencePrompt =>
            DebugUtils.LowRomEnabled && _exercisePreferencePromptLowRom != null
                ? _exercisePreferencePromptLowRom
                : _exercisePreferencePrompt;

        /// <summary>
        /// Starts as Main, which is why Awake has to force its first SwitchMode.
        /// </summary>
        private View CurrentView { get; set; } = View.Main;
        /// <summary>
        /// Raised by DoSuccessfulLoginActions after the scene change is requested. Because the
        /// event is static, listeners need no reference to this instance.
        /// </summary>
        public static event Action OnSuccessfulLogin;

        protected override void Awake()
        {
            base.Awake();
            // All three loading events feed one handler that drives the shared overlay.
            _passwordLogin.OnLoading += OnLoadingChanged;
            _signUpView.OnLoading += OnLoadingChanged;
            _nameRequestPrompt.OnLoading += OnLoadingChanged;
            _passwordLogin.OnLoginSuccess += OnPasswordSuccess;
            _signUpView.OnSignupSuccess += OnPasswordSuccess;
            _skipLoginButton.OnClick += OnSkipLogin;
            _termsOfService.OnTermsOfServiceAccepted += OnAcceptTermsOfServiceAfterLogin;
            _coachIntroPrompt.OnComplete += OnCoachIntroComplete;
            _nameRequestPrompt.OnSetNameComplete += OnSetNameComplete;
            // The property is resolved once here, so the subscription is made on whichever prompt
            // is chosen at Awake time.
            ExercisePreferencePrompt.OnComplete += OnExercisePromptComplete;
            _cameraBasicsStep.OnComplete += OnCameraBasicsComplete;
            _coachIntroPrompt.WarmUpGreeting();

            _loadingOverlay.gameObject.SetActive(true);
            // force is required because CurrentView already equals Main. Without it SwitchMode
            // would return early, leaving the view objects' active states and the Main analytics
            // timer unset.
            SwitchMode(View.Main, true);
        }

        protected override void Start()
        {
            base.Start();
            // The login decision runs after the end of the first frame instead of inside Start.
            StartCoroutine(StartAfterOneFrame());

            // This check runs right away in Start, before the deferred InitLoginFlow, so the
            // timed-out modal opens independently of the login path taken.
            if (Globals.Singleton<GlobalBehaviour>.Instance.IdleTimer.ConsumeTimedOut())
            {
                _timedOutModal.Open();
            }
        }

        private IEnumerator StartAfterOneFrame()
        {
            yield return new WaitForEndOfFrame();
            InitLoginFlow();
        }

        private void InitLoginFlow()
        {
            //Check login state
            bool userDisabled = Globals.Singleton<AppSettings>.Instance.UserDisabled;
            string apiToken = Globals.Singleton<AppSettings>.Instance.ApiToken;
            DateTime apiTokenExpiry = Globals.Singleton<AppSettings>.Instance.ApiTokenExpiry;
            bool hasValidApiToken = Globals.Singleton<AppSettings>.Instance.HasValidApiToken;

            // True only when a token is stored but is no longer valid. For example, token "abc"
            // with HasValidApiToken false gives true, while an empty token gives false and is
            // treated as never logged in.
            bool hasInvalidApiToken = !string.IsNullOrEmpty(apiToken) && !hasValidApiToken;

            if (Globals.Singleton<GlobalBehaviour>.Instance.DebugHelper.EnableInfoMode)
            {
                var data = new System.Collections.Generic.List<string>();
                data.Add($"userDisabled: {userDisabled}");
                // Only records whether a token exists, never its value.
                data.Add($"apiToken: {(string.IsNullOrEmpty(apiToken) ? "none" : "set")}");
                data.Add($"apiTokenExpiry: {apiTokenExpiry}");
                data.Add($"hasInvalidApiToken: {hasInvalidApiToken}");
                data.Add($"loginMode: {Globals.Singleton<AppSettings>.Instance.LoginMode}");
                string output = String.Join(" | ", data);
                Debug.Log(output);
            }

            // if already logged in, skip log in
            if (Global.UserSettings.MaySkipLogin())
            {
                Debug.Log("LoginFlow: Already logged in");
                DoAlreadyLoggedInActions();
                return;
            }
            // if user is not logged in
            else
            {
                // if user was logged in and got marked as token invalid, sign out to have cleared user model,
                // still goes into login flow
                SignOut.ClearUser(hasInvalidApiToken);

                // The disabled check comes before the token check, so a disabled user sees
                // UserDisabled even when the token is also invalid.
                if (userDisabled)
                {
                    Debug.Log("LoginFlow: User disabled");
                    _passwordLogin.ShowLoginStatusMessage(LoginStatusMessage.Mode.UserDisabled);
                    SwitchMode(View.Main);
                }
                else if (hasInvalidApiToken)
                {
                    Debug.Log("LoginFlow: Invalid Api Token");
                    // log into current user if session expired
                    _passwordLogin.ShowLoginStatusMessage(LoginStatusMessage.Mode.SessionExpired);
                    // Retries with the stored login mode; see LogInToCurrentUser.
                    LogInToCurrentUser();
                }
                else if (_mainView.HasRememberedUsers)
                {
                    Debug.Log("LoginFlow: Has remembered users");
                    _passwordLogin.HideLoginStatusMessage();
                    SwitchMode(View.Main);
                }
                // User hasn't logged in yet
                else
                {
                    Debug.Log("LoginFlow: Go to sign up");
                    _passwordLogin.HideLoginStatusMessage();
                    SwitchMode(View.Main);
                }
            }

            OnboardingFunnel.Shown(OnboardingStep.LoginScreen);

            UpdateMobileOtherDeviceMessageVisibility();
        }

        private void UpdateMobileOtherDeviceMessageVisibility()
        {
            // The field is optional, so the mobile message is only toggled when it is assigned.
            if (_firstStartMobileRoot != null)
            {
                _firstStartMobileRoot.SetActive(ApplicationValvotix.IsMobile);
            }
        }

        public void SwitchMode(View view, bool force = false)
        {
            // Repeating the current view is a no-op unless forced. Otherwise the old view's
            // analytics timer is stopped and the new one's started.
            if (CurrentView == view && !force) return;

            Globals.Singleton<JaltadorAnalytics.AnalyticsManager>.Instance.StopTimer(ModeToAnalyticsScreen(CurrentView));
            Globals.Singleton<JaltadorAnalytics.AnalyticsManager>.Instance.StartTimer(ModeToAnalyticsScreen(view));

            _mainView.gameObject.SetActive(view == View.Main);
            _passwordLogin.gameObject.SetActive(view == View.PasswordLogin);
            _signUpView.gameObject.SetActive(view == View.SignUp);
            // Clears UI focus so a control in a now-hidden view does not stay selected.
            EventSystem.current.SetSelectedGameObject(null);
            CurrentView = view;
        }

        public void SwitchToLoginPasswordView(string email)
        {
            // The view is activated before its email is set, so SetEmail runs on an active object.
            SwitchMode(View.PasswordLogin);
            _passwordLogin.SetEmail(email);
        }

        public void SwitchToSignUpView(string email)
        {
            SwitchMode(View.SignUp);
            _signUpView.SetEmail(email);
        }

        public void SwitchToMainView()
        {
            SwitchMode(View.Main);
        }

        private JaltadorAnalytics.AnalyticsManager.ScreenName ModeToAnalyticsScreen(View view)
        {
            switch (view)
            {
                case View.Main:
                    return JaltadorAnalytics.AnalyticsManager.ScreenName.LoginMainView;
                case View.PasswordLogin:
                    return JaltadorAnalytics.AnalyticsManager.ScreenName.Login;
                case View.SignUp:
                    return JaltadorAnalytics.AnalyticsManager.ScreenName.SignUp;
                default:
                    throw new ArgumentOutOfRangeException(nameof(view), view, null);
            }
        }

        public void LogInToSavedUser(SavedUser user)
        {
            SwitchMode(View.PasswordLogin);
            _passwordLogin.LogInToSavedUser(user);
        }

        /// <summary>
        /// Resumes the saved session and reports the account as found but not a sign-up. It then
        /// runs camera basics if pending, or goes straight to the scene. Onboarding prompts and
        /// OnSuccessfulLogin are not reached from here.
        /// </summary>
        private void DoAlreadyLoggedInActions()
        {
            Global.UserSettings.ResumeSavedSession();
            OnboardingFunnel.AccountFound(
                Global.UserSettings.LoggedInUser,
                ToOnboardingSignInMethod(Globals.Singleton<AppSettings>.Instance.LoginMode),
                false
            );
            if (ShouldShowCameraBasics())
            {
                ShowCameraBasics(GoToSceneAfterLogin);
            }
            else
            {
                GoToSceneAfterLogin();
            }
        }

        /// <summary>
        /// Shared by password login and sign-up. A failed version check returns before any settings
        /// are written. Otherwise the token and session are stored, funnel events sent, the user
        /// remembered, and the prompt chain entered.
        /// </summary>
        public void OnPasswordSuccess(LoginInfo info)
        {
            if (!VerifyValidVersion(info.LoginResponse)) return;

            // log in
            SetNewLoginInfoAndGenerateSessionID(info);
            OnboardingFunnel.Passed(OnboardingStep.LoginScreen, OnboardingOutcome.Completed);
            OnboardingFunnel.AccountFound(
                Global.UserSettings.LoggedInUser,
                ToOnboardingSignInMethod(info),
                info.IsSignUp
            );

            // remember username and password
            RememberUser(info);

            CheckRequirementsToGoToNextStep(info);
        }

        private bool VerifyValidVersion(OBTENEX.Portal.Contract.WCFModels.WCFLoginResponse response)
        {
            // Both Valid and ValidButMoreRecentExists let login proceed; any other status opens
            // the update modal and blocks.
            if (response.ProductVersionStatus == ProductVersionStatus.Valid ||
                response.ProductVersionStatus == ProductVersionStatus.ValidButMoreRecentExists)
                return true;

            Globals.Singleton<AppSettings>.Instance.NewVersionAvailable = true;
            OnboardingFunnel.Failed(OnboardingStep.LoginScreen, OnboardingFailReason.UpdateRequired);
            _updateRequiredModal.Open();
            return false;
        }

        private static OnboardingSignInMethod ToOnboardingSignInMethod(LoginInfo info)
        {
            // A non-null email means an email login; a null email falls back to the stored login
            // mode.
            return info.Email != null
                ? OnboardingSignInMethod.Email
                : ToOnboardingSignInMethod(Globals.Singleton<AppSettings>.Instance.LoginMode);
        }

        private static OnboardingSignInMethod ToOnboardingSignInMethod(LoginMode loginMode)
        {
            // Any mode without its own case, including the default, is reported as Email.
            switch (loginMode)
            {
                case LoginMode.AppleSSO:
                    return OnboardingSignInMethod.Apple;
                case LoginMode.GoogleSSO:
                    return OnboardingSignInMethod.Google;
                case LoginMode.MicrosoftSSO:
                    return OnboardingSignInMethod.Microsoft;
                default:
                    return OnboardingSignInMethod.Email;
            }
        }

        /// <summary>
        /// Checks the steps in fixed order: coach intro, name, exercise preference, terms, camera
        /// basics, then success. Each branch shows one step and returns. For example, a new sign-up
        /// with incomplete registration first sees the coach intro; OnCoachIntroComplete sets the
        /// flag and re-enters, which then reaches the name prompt.
        /// </summary>
        private void CheckRequirementsToGoToNextStep(LoginInfo info, bool stanceJustSelected = false)
        {
            var serverUser = info.LoginResponse.User;
            bool isRegistrationComplete = serverUser.IsRegistrationComplete;
            bool agreedToTermsOfService = serverUser.AgreedToTermsOfService;
            // coach intro also plays on the first login after sign up
            bool showCoachIntro = !isRegistrationComplete || CurrentView == View.SignUp;
            bool showCoachIntroPrompt = showCoachIntro && !_coachIntroShown;
            // When the intro is not shown, the funnel records the welcome and name steps as
            // bypassed where applicable.
            if (!showCoachIntroPrompt)
            {
                if (!showCoachIntro)
                    OnboardingFunnel.Bypass(OnboardingStep.Welcome, OnboardingStep.Welcome);
                if (isRegistrationComplete)
                    OnboardingFunnel.Bypass(OnboardingStep.Name, OnboardingStep.Name);
            }

            // Check if we need to show the coach intro prompt
            if (showCoachIntroPrompt)
            {
                _coachIntroPrompt.Show(info);
                return;
            }

            // Check if we need to show the name request prompt
            if (!isRegistrationComplete)
            {
                _nameRequestPrompt.Show(info);
                return;
            }

            //check if we need to show the new exercise prompt
            if (!agreedToTermsOfService && !stanceJustSelected)
            {
                ExercisePreferencePrompt.Show(info);
                return;
            }

            // Check if we need to show the terms of service
            if (!agreedToTermsOfService)
            {
                _termsOfService.Show(info);

                // Stops the Login timer when the password view is current, otherwise the SignUp
                // timer, including when Main is current, such as after SSO. Here the name is
                // passed as a string rather than the enum.
                var analyticsModeType = CurrentView == View.PasswordLogin
                    ? JaltadorAnalytics.AnalyticsManager.ScreenName.Login
                    : JaltadorAnalytics.AnalyticsManager.ScreenName.SignUp;
                Globals.Singleton<JaltadorAnalytics.AnalyticsManager>.Instance.StopTimer(analyticsModeType.ToString());
                return;
            }

            // Before doing the successful login actions should we show players the camera basics screen.
            if (ShouldShowCameraBasics())
            {
                // OnAcceptTermsOfServiceAfterLogin sets CameraBasicsPending for non-clinicians.
                // OnCameraBasicsComplete clears it before calling this continuation, so re-entry
                // does not show camera basics again.
                ShowCameraBasics(() =>
                    // once dismissed, run itself again to go through the rest of the login steps
                    // (camera basics were set as pending in the OnAcceptTermsOfServiceAfterLogin method)
                    CheckRequirementsToGoToNextStep(info, false));
                return;
            }

            // Do success action
            DoSuccessfulLoginActions();
        }

        /// <summary>
        /// Clinicians never see camera basics, even if the pending flag is set.
        /// </summary>
        private static bool ShouldShowCameraBasics()
        {
            return Global.UserSettings.CameraBasicsPending &&
                   !(Global.UserSettings.LoggedInUser.Type == UserType.Clinician);
        }

        private void ShowCameraBasics(Action thenContinue)
        {
            // The continuation is stored before showing, so it is in place when the step's
            // completion event fires.
            _afterCameraBasics = thenContinue;
            _cameraBasicsStep.Show();
        }

        private void OnCoachIntroComplete(LoginInfo info)
        {
            _coachIntroShown = true;
            CheckRequirementsToGoToNextStep(info);
        }

        private void OnSetNameComplete(LoginInfo info)
        {
            CheckRequirementsToGoToNextStep(info);
        }

        private void OnExercisePromptComplete(LoginInfo info)
        {
            CheckRequirementsToGoToNextStep(info, true);
        }

        private void OnAcceptTermsOfServiceAfterLogin(LoginInfo info)
        {
            // Only non-clinicians are queued for camera basics after accepting terms.
            if (Global.UserSettings.LoggedInUser.Type != UserType.Clinician)
            {
                Global.UserSettings.CameraBasicsPending = true;
            }
            CheckRequirementsToGoToNextStep(info);
        }

        private void OnCameraBasicsComplete()
        {
            // Clearing before invoking matters because the continuation may re-enter
            // CheckRequirementsToGoToNextStep, which checks this flag.
            Global.UserSettings.CameraBasicsPending = false;
            _afterCameraBasics?.Invoke();
        }

        private void SetNewLoginInfoAndGenerateSessionID(LoginInfo info)
        {
            var settings = Globals.Singleton<AppSettings>.Instance;
            settings.CurrentUsername = info.Email;
            // The token is stored before ProcessValidatedToken runs. The update and disabled flags
            // are cleared because the version check and login just succeeded.
            settings.ApiToken = info.LoginResponse.Token;
            settings.ProcessValidatedToken(info.LoginResponse, info.IsSignUp);
            settings.NewVersionAvailable = false;
            settings.UserDisabled = false;
            settings.GenerateNewSessionID();
        }

        /// <summary>
        /// Matches saved entries to the login email by exact string equality. When remembering, an
        /// existing entry's password is replaced only for Patient accounts, and a new entry is
        /// added with the password only for Patient accounts, otherwise empty. When not
        /// remembering, any existing entry is removed. UserManager.Users is written only when the
        /// list changed.
        /// </summary>
        private void RememberUser(LoginInfo info)
        {
            var users = UserManager.Users.ToList();
            var existingUser = users.FirstOrDefault(u => u.Username == info.Email);

            if (info.ShouldRemember)
            {
                if (existingUser != null)
                {
                    if (info.LoginResponse.User.Type == "Patient" && existingUser.Password != info.Password)
                    {
                        // Removing and re-adding moves the updated entry to the end of the list.
                        users.Remove(existingUser);
                        existingUser.Password = info.Password;
                        users.Add(existingUser);
                        UserManager.Users = users;
                    }
                }
                else if (users.All(u => u.Username != info.Email))
                {
                    string password = info.LoginResponse.User.Type == "Patient" ? info.Password : string.Empty;
                    var user = new SavedUser
                    {
                        Username = info.Email,
                        Password = password,
                    };
                    users.Add(user);
                    UserManager.Users = users;
                }
            }
            else if (existingUser != null)
            {
                users.Remove(existingUser);
                UserManager.Users = users;
            }
        }
        /// <summary>
        /// The scene change is requested before OnSuccessfulLogin fires. System specs are logged
        /// only on laptops.
        /// </summary>
        private void DoSuccessfulLoginActions()
        {
            GoToSceneAfterLogin();
            OnSuccessfulLogin?.Invoke();

            if (ApplicationValvotix.IsLaptop)
            {
                string username = Globals.Singleton<AppSettings>.Instance.CurrentUsername;
                Globals.Singleton<GlobalBehaviours.GlobalBehaviour>.Instance.DebugHelper.LogSystemSpecs(username);
            }
        }

        private void GoToSceneAfterLogin()
        {
            JaltadorAnalytics.AnalyticsManager analytics = Globals.Singleton<JaltadorAnalytics.AnalyticsManager>.Instance;
            // Clinicians go to the admin screen; every other user type goes to the activity select
            // home screen.
            analytics.StopTimer(JaltadorAnalytics.AnalyticsManager.ScreenName.Login);

            if (Global.UserSettings.LoggedInUser.Type == UserType.Clinician)
            {
                Globals.Singleton<SceneFlowManager>.Instance.GoToAdminScreen(false);
            }
            else
            {
                Globals.Singleton<SceneFlowManager>.Instance.GoToActivitySelectScreen(ActivitySelectMenuState.HomeScreen);
            }
        }

        private void OnSkipLogin()
        {
            // Builds a placeholder patient with terms agreed and no token, then leaves directly.
            // This skips the prompts, the funnel events and OnSuccessfulLogin.
            Globals.Singleton<AppSettings>.Instance.CurrentUsername = "skippedLogin";
            Globals.Singleton<AppSettings>.Instance.ApiToken = string.Empty;
            Global.UserSettings.LoggedInUser.FirstName = "SkipLogin";
            Global.UserSettings.LoggedInUser.LastName = "User";
            Global.UserSettings.LoggedInUser.AgreedToTermsOfService = true;
            Global.UserSettings.LoggedInUser.Type = UserType.Patient;

            GoToSceneAfterLogin();
        }

        private void OnLoadingChanged(bool showLoading)
        {
            if (showLoading)
            {
                // Both directions go through the single overlay, so the last loading event
                // received wins.
                _loadingOverlay.ShowLoading(false);
            }
            else
            {
                _loadingOverlay.HideLoading();
            }
        }

        private void LogInToCurrentUser()
        {
            // Apple and Google sessions are retried through the main view's auth controller. Every
            // other mode, Microsoft included, uses the password view with the saved user whose
            // username matches CurrentUsername.
            if (Globals.Singleton<AppSettings>.Instance.LoginMode == LoginMode.AppleSSO)
            {
                SwitchMode(View.Main);
                _mainView.AuthController.SignInWithApple();
                return;
            }

            if (Globals.Singleton<AppSettings>.Instance.LoginMode == LoginMode.GoogleSSO)
            {
                SwitchMode(View.Main);
                _mainView.AuthController.SignInWithGoogle();
                return;
            }

            SwitchMode(View.PasswordLogin);
            SavedUser savedUser = UserManager.Users.FirstOrDefault(
                (user) => user.Username == Globals.Singleton<AppSettings>.Instance.CurrentUsername);
            // With no matching saved user, the user is cleared without the token-invalid flag and
            // the password view stays open for manual entry.
            if (savedUser == null)
            {
                Debug.Log("No user found matching username " + Globals.Singleton<AppSettings>.Instance.CurrentUsername);
                SignOut.ClearUser(false);
                return;
            }

            _passwordLogin.LogInToSavedUser(savedUser);
        }
    }
}
