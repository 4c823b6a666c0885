/*
 * Runs the sign-in screen. A button click clears the previous user and starts SSO sign-in through
 * the shared AuthController, and that controller's completion, error and loading events come back
 * into this component. A successful portal reply must carry an acceptable product version. It is
 * then stored in AppSettings with a new session ID and led through the exercise-preference prompt
 * and terms of service before the activity select screen opens. A reply saying the user was
 * deleted keeps the request so the disabled-user modal can resend it as a forced sign-up.
 * Controller and prompt events are subscribed in OnEnable and removed in OnDisable.
 */
using General;
using General.Debugging;
using General.JaltadorAnalytics;
using GlobalBehaviours;
using OBTENEX.Portal.Contract.WCFModels;
using OBTENEX.Portal.Lib;

using SceneControllers;
using UI.ActivitySelection;
using UI.ActivitySelection.UserPanel;
using UI.General;
using UI.General.Modal;
using UnityEngine;
using Auth;
using Modal = UI.General.Modal.Modal;
using Globals = General.Globals;

namespace UI.Login
{
    public class LoginFlowSyrivio : ValvotixMonoBehaviour
    {
        [SerializeField] private SimpleLoadingButton _loginButton;
        [SerializeField] private SignInErrorModal _signInWithSyrivioError;
        [SerializeField] private UpdateRequiredModal _updateRequiredModal;
        [SerializeField] private ExercisePreferencePrompt _exercisePreferencePrompt;
        [SerializeField] private ExercisePreferencePrompt _exercisePreferencePromptLowRom;
        [SerializeField] private TermsOfService _termsOfService;
        [SerializeField] private SsoUserDisabledErrorModal _ssoUserDisabledError;
        [SerializeField] private Modal _timedOutModal;
        [SerializeField] private DebugSkipLoginButton _debugLogin;
        [SerializeField] private GameObject _firstStartMobileRoot;

        /// <summary>
        /// Uses the low ROM prompt only when the debug flag is on and that prompt is assigned in
        /// the inspector; otherwise it uses the regular prompt.
        /// </summary>
        private ExercisePreferencePrompt ExercisePreferencePrompt => DebugUtils.LowRomEnabled && _exercisePreferencePromptLowRom != null ? _exercisePreferencePromptLowRom : _exercisePreferencePrompt;
        private AuthController AuthController => Globals.Singleton<GlobalBehaviour>.Instance.AuthController;

        /// <summary>
        /// Set only when the portal reports the user as deleted. ForceSsoSignUpAgain reads it and
        /// then clears it, so each stored request can be resent once.
        /// </summary>
        private WCFSSOLoginRequest _lastSsoLoginRequest;

        private void OnEnable()
        {
            _loginButton.OnClick += ManualLogin;

            // The AuthController lives on the global singleton, so these handlers stay attached to
            // it until OnDisable removes them.
            AuthController.OnComplete += HandlePortalSsoSignInComplete;
            AuthController.OnError += HandleAuthControllerError;
            AuthController.OnLoading += HandleAuthControllerLoading;

            ExercisePreferencePrompt.OnComplete += OnExercisePromptComplete;
            _termsOfService.OnTermsOfServiceAccepted += OnAcceptTermsOfServiceAfterLogin;
            _ssoUserDisabledError.OnSignUpAgain += ForceSsoSignUpAgain;
        }

        private void OnDisable()
        {
            _loginButton.OnClick -= ManualLogin;

            var globalBehaviour = Globals.Singleton<GlobalBehaviour>.Instance;
            // Unity's bool check is false for a null or destroyed object, so unsubscribing from
            // the controller is skipped once the global behaviour is gone.
            if (globalBehaviour)
            {
                AuthController.OnComplete -= HandlePortalSsoSignInComplete;
                AuthController.OnError -= HandleAuthControllerError;
                AuthController.OnLoading -= HandleAuthControllerLoading;
            }

            ExercisePreferencePrompt.OnComplete -= OnExercisePromptComplete;
            _termsOfService.OnTermsOfServiceAccepted -= OnAcceptTermsOfServiceAfterLogin;
            _ssoUserDisabledError.OnSignUpAgain -= ForceSsoSignUpAgain;
        }

        protected override void Start()
        {
            base.Start();

            // Lets the AuthController act on any deep link the app was launched with, as soon as
            // the login screen starts.
            AuthController.ConsumeStartupUrlForDeepLink();

            // Opens the timed-out notice when the shared idle timer reports a timeout.
            if (Globals.Singleton<GlobalBehaviour>.Instance.IdleTimer.ConsumeTimedOut())
            {
                _timedOutModal.Open();
            }

            // Add EDITOR hook to skip login
            if (Application.isEditor)
            {
                // The debug skip-login button is activated only when running in the Unity editor.
                _debugLogin.gameObject.SetActive(true);
            }

            // Needs to run at start so the first-start message reflects whether the device is
            // mobile.
            UpdateMobileOtherDeviceMessageVisibility();

            OnboardingFunnel.Shown(OnboardingStep.LoginScreen);
        }

        private void ManualLogin()
        {
            // Clears the previous user's state before starting a new SSO sign-in, so stale data
            // does not mix with the new login.
            SignOut.ClearUser(false);
            AuthController.SignInWithSyrivio();
        }

        private void HandleAuthControllerError(Auth.AuthType authType, string message)
        {
            // Only BraleRix errors reach the user, as a funnel failure plus the error modal with
            // the message; any other auth type is only logged.
            switch (authType)
            {
                case AuthType.BraleRix:
                    OnboardingFunnel.Failed(OnboardingStep.LoginScreen, OnboardingFailReason.SsoError);
                    _signInWithSyrivioError.Open(message);
                    break;
                default:
                    Debug.LogErrorFormat("Auth failed with unexpected authtype. Expected {0} | Received {1}", AuthType.BraleRix, authType);
                    break;
            }
        }

        private void HandleAuthControllerLoading(Auth.AuthType authType, bool loading)
        {
            switch (authType)
            {
                case AuthType.BraleRix:
                    // Loading events of other auth types are logged and never change the button.
                    SetSsoAuthLoading(loading);
                    break;
                default:
                    Debug.LogErrorFormat("Auth loading with unexpected authtype. Expected {0} | Received {1}", AuthType.BraleRix, authType);
                    break;
            }
        }

        private void SetSsoAuthLoading(bool loading)
        {
            _loginButton.Loading = loading;
        }

        private void UpdateMobileOtherDeviceMessageVisibility()
        {
            if (_firstStartMobileRoot != null) // null if not the first time
            {
                _firstStartMobileRoot.SetActive(ApplicationValvotix.IsMobile);
            }
        }

        private void HandlePortalSsoSignInComplete(WCF.Status status, WCFLoginResponse response, WCFSSOLoginRequest request)
        {
            // Any status other than Success ends the flow here and clears the button's loading
            // state.
            if (status != WCF.Status.Success)
            {
                Debug.LogWarning($"Failed to sign in to Portal using SSO credentials. {request.LoginMode} | {status}");
                SetSsoAuthLoading(false);
                // A deleted user is not shown as an error. The request is kept instead so the
                // disabled-user modal can offer a fresh sign-up.
                if (response != null && response.ResponseCode == LoginResponseCodes.UserDeleted)
                {
                    _lastSsoLoginRequest = request;
                    // Fills the token from the response's copy of the request only when the
                    // returned request has none, so the resend carries a token.
                    _lastSsoLoginRequest.Token ??= response.Request.Token;

                    _ssoUserDisabledError.Open();
                    return;
                }
                // Maps the request's login mode to an auth type, so only modes that map to
                // BraleRix open the error modal. response may be null here, in which case a null
                // message is passed.
                HandleAuthControllerError(request.LoginMode.ToAuthType(), response?.Message);
                return;
            }

            Debug.Log($"Signed in to Portal using SSO credentials");
            // Remembers which login mode succeeded before the rest of the success path runs.
            Globals.Singleton<AppSettings>.Instance.LoginMode = request.LoginMode;

            // SSO logins carry no email or password. IsSignUp is true when the response has no
            // stored user data, which marks a first sign-in.
            var info = new LoginInfo
            {
                LoginResponse = response,
                Email = null,
                Password = null,
                ShouldRemember = false,
                FirstName = request.FirstName,
                LastName = request.LastName,
                IsSignUp = response.UserData.Data == null,
            };

            SetSsoAuthLoading(false);
            OnAuthSuccess(info);
        }

        private void OnAuthSuccess(LoginInfo info)
        {
            // An unsupported version stops here; no session is created and the update modal is
            // left open.
            if (!VerifyValidVersion(info.LoginResponse))
            {
                return;
            }

            // Settings and the session are stored first, so the funnel events and the next-step
            // checks that follow see the new login.
            SetNewLoginInfoAndGenerateSessionID(info);
            OnboardingFunnel.Passed(OnboardingStep.LoginScreen, OnboardingOutcome.Completed);
            OnboardingFunnel.AccountFound(Global.UserSettings.LoggedInUser,
                OnboardingSignInMethod.SyrivioSso, info.IsSignUp);
            CheckRequirementsToGoToNextStep(info);
        }

        private bool VerifyValidVersion(WCFLoginResponse response)
        {
            // Both Valid and ValidButMoreRecentExists let login continue; any other status flags a
            // new version, records an UpdateRequired failure and opens the update modal.
            bool isValidVersion = response.ProductVersionStatus == ProductVersionStatus.Valid ||
                                  response.ProductVersionStatus == ProductVersionStatus.ValidButMoreRecentExists;
            if (!isValidVersion)
            {
                Globals.Singleton<AppSettings>.Instance.NewVersionAvailable = true;
                OnboardingFunnel.Failed(OnboardingStep.LoginScreen, OnboardingFailReason.UpdateRequired);
                _updateRequiredModal.Open();
                return false;
            }

            return true;
        }

        private void OnExercisePromptComplete(LoginInfo info)
        {
            // Passing true tells the check that the exercise preference was just chosen, so it
            // moves on to terms of service instead of showing the prompt again.
            CheckRequirementsToGoToNextStep(info, true);
        }

        private void OnAcceptTermsOfServiceAfterLogin(LoginInfo info)
        {
            // Re-runs the same check, which now proceeds only if the user in this info has
            // AgreedToTermsOfService set.
            CheckRequirementsToGoToNextStep(info);
        }

        private void SetNewLoginInfoAndGenerateSessionID(LoginInfo info)
        {
            // On the SSO path Email is null, so CurrentUsername is stored as null here.
            Globals.Singleton<AppSettings>.Instance.CurrentUsername = info.Email;
            Globals.Singleton<AppSettings>.Instance.ApiToken = info.LoginResponse.Token;
            Globals.Singleton<AppSettings>.Instance.ProcessValidatedToken(info.LoginResponse, info.IsSignUp);
            Globals.Singleton<AppSettings>.Instance.NewVersionAvailable = false;
            Globals.Singleton<AppSettings>.Instance.UserDisabled = false;
            Globals.Singleton<AppSettings>.Instance.GenerateNewSessionID();
        }

        private void CheckRequirementsToGoToNextStep(LoginInfo info, bool stanceJustSelected = false)
        {
            bool shouldShowTos = !info.LoginResponse.User.AgreedToTermsOfService;
            OnboardingFunnel.Bypass(OnboardingStep.Welcome, OnboardingStep.Name);
            // Order with ToS not yet accepted: first pass shows the exercise prompt, its
            // completion comes back with stanceJustSelected true and shows ToS, and ToS acceptance
            // calls back in again. Users who already accepted go straight to the success actions.
            if (shouldShowTos && !stanceJustSelected)
            {
                ExercisePreferencePrompt.Show(info);
            }
            else if (shouldShowTos)
            {
                _termsOfService.Show(info);
                Globals.Singleton<AnalyticsManager>.Instance.StopTimer(AnalyticsManager.ScreenName.SignUp.ToString());
            }
            else
            {
                DoSuccessfulLoginActions();
            }
        }

        private void DoSuccessfulLoginActions()
        {

            // Scene navigation is requested first; system specs are logged afterwards, and only on
            // laptops.
            GoToSceneAfterLogin();
            if (ApplicationValvotix.IsLaptop)
            {
                string username = Globals.Singleton<AppSettings>.Instance.CurrentUsername;
                Globals.Singleton<GlobalBehaviour>.Instance.DebugHelper.LogSystemSpecs(username);
            }
        }

        private void GoToSceneAfterLogin()
        {
            Globals.Singleton<AnalyticsManager>.Instance.StopTimer(AnalyticsManager.ScreenName.Login);
            Globals.Singleton<SceneFlowManager>.Instance.GoToActivitySelectScreen(ActivitySelectMenuState.HomeScreen);
        }

        private void ForceSsoSignUpAgain()
        {
            Debug.Log($"ForceSsoSignUpAgain");

            // Without a stored deleted-user request there is nothing to resend, so the call only
            // logs an error.
            if (_lastSsoLoginRequest == null)
            {
                Debug.LogError($"Cannot force SSO sign up because previous request is missing");
                return;
            }

            // The portal reply goes to the same completion handler, so a forced sign-up follows
            // the normal success and failure paths.
            Globals.Singleton<WCF.PortalService>.Instance.ForceSsoSignUp(_lastSsoLoginRequest, HandlePortalSsoSignInComplete);
            // Puts the login button into its loading state while the forced sign-up is pending.
            HandleAuthControllerLoading(_lastSsoLoginRequest.LoginMode.ToAuthType(), true);
            // Cleared after sending, so a second click does nothing until another deleted-user
            // reply stores a new request.
            _lastSsoLoginRequest = null;
        }
    }
}
