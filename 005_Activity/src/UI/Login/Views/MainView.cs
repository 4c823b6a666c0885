/*
 * Drives the first login screen: an email entry, a list of remembered users that can be signed
 * into or forgotten, and Apple, Google and Microsoft SSO buttons. Awake wires the buttons and
 * AuthController events and builds the saved-user list. The first Update then shows that list if
 * it has entries, otherwise the email panel. Continue validates the email locally and asks
 * PortalService which login modes it has. HandleCheckEmailComplete routes the result to sign-up,
 * password login or an SSO hint. SSO results arrive through HandlePortalSsoSignInComplete, which
 * hands success to LoginFlow and keeps a deleted-user failure so it can be resent as a forced
 * sign-up.
 */
using System.Collections.Generic;
using System.Linq;
using Auth;
using General;
using General.Extensions;
using General.JaltadorAnalytics;
using I2.Loc;
using Globals = General.Globals;
using GlobalBehaviours;
using OBTENEX.Portal.Contract.WCFModels;
using OBTENEX.Portal.Lib;
using TMPro;
using UI.Form;
using UI.General;
using UnityEngine;
using UnityEngine.UI;
using WCF;

namespace UI.Login.Views
{
    public class MainView : MonoBehaviour
    {
        [SerializeField] private LoginFlow _loginFlow;
        [SerializeField] private NavCycleController _navCycleController;

        [SerializeField] private GameObject _credentialPanel;
        [SerializeField] private GameObject _savedUsersPanel;
        [SerializeField] private Localize _signInHeader;
        [SerializeField] private LoginStatusMessage _loginStatusMessage;

        // Inputs
        [SerializeField] private Localize _instructions;
        [SerializeField] private TextFormField _emailField;
        [SerializeField] private TelmeViaButton _continueButton;
        [SerializeField] private GameObject _credentialGoBackButtonWrapper;
        [SerializeField] private Button _credentialGoBackButton;

        [SerializeField] private Localize _forgetMeText;
        [SerializeField] private Button _signInDiffAccountButton;
        [SerializeField] private Button _forgetMeButton;
        [SerializeField] private SavedUsersScroller _savedUsersScroller;
        [SerializeField] private GameObject _ssoBlock;
        [SerializeField] private TelmeViaButton _signInWithAppleButton;
        [SerializeField] private TelmeViaButton _signInWithGoogleButton;
        [SerializeField] private TelmeViaButton _signInWithMicrosoftButton;
        [SerializeField] private SignInErrorModal _signInWithAppleError;
        [SerializeField] private SignInErrorModal _signInWithGoogleError;
        [SerializeField] private SignInErrorModal _signInWithMicrosoftError;
        [SerializeField] private SsoUserDisabledErrorModal _ssoUserDisabledError;
        [SerializeField] private UseSsoSignInModal _useSsoSignInModal;

        private const string GettingStartedKey = "Login/GettingStarted";
        private const string SignInHeaderKey = "Login/PasswordLogin/SignInHeader";
        private const string SelectAUserKey = "Login/SavedUsers/SelectAUser";
        private const string ForgetUserHeaderKey = "Login/SavedUsers/ChooseUserTextUserForget";
        private const string ForgetMeKey = "Login/SavedUsers/ForgetMe";
        private const string CancelKey = "Common/Cancel";
        private const string InvalidEmailKey = "Login/Warnings/InvalidEmail";

        /// <summary>
        /// Lower-cased copy of the email field, written by EmailLocalValidation. The CheckEmail
        /// call and its callback read it for routing and logging.
        /// </summary>
        private string _submittedEmail;

        /// <summary>
        /// Becomes true once the first Update has chosen the starting panel.
        /// </summary>
        private bool _isInitiallySetUp = false;

        /// <summary>
        /// Set true by RefreshUserList when saved users exist. Nothing here sets it back to false.
        /// Only the first Update reads it.
        /// </summary>
        public bool HasRememberedUsers { get; private set; } = false;
        /// <summary>
        /// When true, clicking a saved user removes it instead of logging in. It also drives the
        /// labels and visibility in UpdateForgetMeStates.
        /// </summary>
        private bool _isUserListForgetMode;

        /// <summary>
        /// Holds the SSO request that failed with UserDeleted until ForceSsoSignUpAgain resends and
        /// clears it.
        /// </summary>
        private WCFSSOLoginRequest _lastSsoLoginRequest;

        /// <summary>
        /// Looked up from the global singleton on every access.
        /// </summary>
        public Auth.AuthController AuthController => Globals.Singleton<GlobalBehaviours.GlobalBehaviour>.Instance.AuthController;

        private void Awake()
        {
            _emailField.OnValueChanged += ClearValidators;
            _continueButton.onClick.AddListener(ContinueClick);
            _credentialGoBackButton.onClick.AddListener(SwitchToUserList);
            _signInDiffAccountButton.onClick.AddListener(SwitchToCredentials);
            _forgetMeButton.onClick.AddListener(ToggleForgetUserList);

            // Sso
            _signInWithAppleButton.OnClick += AuthController.SignInWithApple;
            _signInWithGoogleButton.OnClick += AuthController.SignInWithGoogle;
            _signInWithMicrosoftButton.OnClick += AuthController.SignInWithMicrosoft;
            // The AuthController belongs to a global singleton, so these three handlers are
            // removed again in OnDestroy.
            AuthController.OnComplete += HandlePortalSsoSignInComplete;
            AuthController.OnError += HandleAuthControllerError;
            AuthController.OnLoading += HandleAuthControllerLoading;
            _ssoUserDisabledError.OnSignUpAgain += ForceSsoSignUpAgain;

            // Must run in Awake, because it sets HasRememberedUsers, which the first Update reads
            // to pick the starting panel.
            RefreshUserList();
            UpdateForgetMeStates();
        }

        private void OnDestroy()
        {
            var instance = Globals.Singleton<GlobalBehaviours.GlobalBehaviour>.Instance;
            // The implicit Unity bool check skips unsubscribing when the singleton object has
            // already been destroyed.
            if (instance && AuthController != null)
            {
                AuthController.OnComplete -= HandlePortalSsoSignInComplete;
                AuthController.OnError -= HandleAuthControllerError;
                AuthController.OnLoading -= HandleAuthControllerLoading;
            }
        }

        private void OnEnable()
        {
            // Each time the view is enabled, navigation cycles between the email input and
            // Continue. SwitchToUserList later replaces this with the scroller's cycle.
            SetCredentialsNavCycle();
        }

        private void Start()
        {
            // Might work in OnEnable but not Awake so we use Start instead
            AuthController.ConsumeStartupUrlForDeepLink();
        }

        private void Update()
        {
            // The panel choice runs once, on the first frame, after Awake has built the user list.
            if (!_isInitiallySetUp)
            {
                if (HasRememberedUsers) SwitchToUserList();
                else SwitchToCredentials();
                _isInitiallySetUp = true;
            }

            // Pressing Enter inside the email field takes the same path as clicking Continue.
            if (InputHelper.IsEnterPressed() && _emailField.IsSelected)
            {
                _continueButton.onClick.Invoke();
            }
        }

        public void ContinueClick()
        {
            // Local validation failed, so no request is sent and focus returns to the field.
            if (!EmailLocalValidation())
            {
                _emailField.Select();
                return;
            }
            // HandleCheckEmailComplete clears this loading state first, whatever the outcome.
            _continueButton.Loading = true;
            // Sends the lower-cased address captured by EmailLocalValidation.
            Globals.Singleton<PortalService>.Instance.CheckEmail(_submittedEmail, HandleCheckEmailComplete);
        }

        #region Email Handling
        private bool EmailLocalValidation()
        {
            var valid = true;
            var validEmailChars =
                new System.Text.RegularExpressions.Regex(@"^([a-zA-Z0-9_\-\.\+]+)@((\[[0-9]{1,3}" +
                    @"\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\" + @".)+))([a-zA-Z0-9]{2,63}|[0-9]{1,3})(\]?)$");

            _submittedEmail = _emailField.Value.ToLowerInvariant();
            // The field's own validators run first, and the regex is only checked when they pass.
            if (!_emailField.Validate())
            {
                valid = false;
                _emailField.Select();
            }
            else if (!validEmailChars.IsMatch(_submittedEmail))
            {
                _emailField.ShowValidator(InvalidEmailKey.GetLocalizedText());
                valid = false;
            }
            else
            {
                _emailField.HideValidator();
            }

            return valid;
        }

        /// <summary>
        /// The checks must run in this order: null response, maintenance, Failure or validation
        /// errors, TransientFailure, then routing by login modes. The null check has to come first,
        /// because every later branch reads members of the response.
        /// </summary>
        void HandleCheckEmailComplete(Status status, WCFCheckEmailResponse response)
        {
            _continueButton.Loading = false;
            _loginStatusMessage.SetVisible(false);

            if (response == null)
            {
                Debug.LogError("CheckEmail failure. Null response: " + _submittedEmail);
                _loginStatusMessage.SetVisible(true);
                _loginStatusMessage.SetText(LoginStatusMessage.Mode.ConnectionError);
                OnboardingFunnel.Failed(OnboardingStep.LoginScreen, OnboardingFailReason.ConnectionError);
                return;
            }

            if (response.IsMaintenance())
            {
                _loginStatusMessage.SetVisible(true);
                _loginStatusMessage.SetText(LoginStatusMessage.Mode.Maintenance);
                OnboardingFunnel.Failed(OnboardingStep.LoginScreen, OnboardingFailReason.ConnectionError);
                return;
            }

            // Validation Errors
            if (status == Status.Failure || response.ValidationErrors != null && response.ValidationErrors.Any())
            {
                _emailField.ShowValidationErrors(response.ValidationErrors, response.ValidationErrorMessages);
                return;
            }

            // Connection Error
            if (status == Status.TransientFailure)
            {
                Debug.Log("Signup connection error");
                _loginStatusMessage.SetVisible(true);
                _loginStatusMessage.SetText(LoginStatusMessage.Mode.ConnectionError);
                OnboardingFunnel.Failed(OnboardingStep.LoginScreen, OnboardingFailReason.ConnectionError);
                return;
            }

            var emailValue = _submittedEmail;

            // Success
            Debug.Log("CheckEmail success: " + _submittedEmail);
            // Routing priority: no modes means sign-up, a password beats any SSO, then Apple,
            // Google and Microsoft in that order. For example, an email with both GoogleSSO and
            // EmailUsernamePassword goes to the password view. Facebook and ApiToken only log an
            // error and leave the screen as it is.
            if (!response.LoginModes.Any())
            {
                // Email not yet registered, send to sign up
                Debug.Log("CheckEmail LoginMode.None");
                _loginFlow.SwitchToSignUpView(emailValue);
            }
            else if (response.LoginModes.Contains(LoginMode.EmailUsernamePassword))
            {
                // Email is registered with a password
                Debug.Log("CheckEmail LoginMode.EmailUsernamePassword");
                _loginFlow.SwitchToLoginPasswordView(emailValue);
            }
            else if (response.LoginModes.Contains(LoginMode.AppleSSO))
            {
                Debug.Log("CheckEmail LoginMode.AppleSSO"); 
                _useSsoSignInModal.Open(LoginMode.AppleSSO);
            }
            else if (response.LoginModes.Contains(LoginMode.GoogleSSO))
            {
                Debug.Log("CheckEmail LoginMode.GoogleSSO");
                _useSsoSignInModal.Open(LoginMode.GoogleSSO);
            }
            else if (response.LoginModes.Contains(LoginMode.MicrosoftSSO))
            {
                Debug.Log("CheckEmail LoginMode.MicrosoftSSO");
                _useSsoSignInModal.Open(LoginMode.MicrosoftSSO);
            }
            else if (response.LoginModes.Contains(LoginMode.FacebookSSO))
            {
                Debug.LogError("CheckEmail LoginMode.FacebookSSO is not supported yet: " + _submittedEmail);
            }
            else if (response.LoginModes.Contains(LoginMode.ApiToken))
            {
                Debug.LogError("CheckEmail LoginMode.ApiToken is not supported yet: " + _submittedEmail);
            }
        }
        #endregion

        #region Remembered Users
        public void ForgetMeClick()
        {
            ToggleForgetUserList();
        }

        /// <summary>
        /// Finds the clicked user by reading the TextMeshPro text under the EventSystem's selected
        /// object and matching it against Username. If nothing matches, user is null and is passed
        /// on as null.
        /// </summary>
        private void SelectRememberedUserClick()
        {
            var go = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
            var username = go.GetComponentInChildren<TextMeshProUGUI>().text;
            var allUsers = UserManager.Users.ToList();
            var user = allUsers.FirstOrDefault(u => u.Username == username);

            // In forget mode, the user is removed and the list written back to UserManager.Users.
            // The scroller is rebuilt and forget mode toggled off. If no users remain, the email
            // panel is shown instead.
            if (_isUserListForgetMode)
            {
                allUsers.Remove(user);
                UserManager.Users = allUsers;
                RefreshUserList();
                ToggleForgetUserList();

                if (!allUsers.Any())
                {
                    SwitchToCredentials();
                    return;
                }
            }
            else
            {
                _loginFlow.LogInToSavedUser(user);
            }
        }

        /// <summary>
        /// Always leaves forget mode, so callers that want forget mode must set it again
        /// afterwards.
        /// </summary>
        private void SwitchToUserList()
        {
            _savedUsersPanel.SetActive(true);
            _credentialPanel.SetActive(false);
            _isUserListForgetMode = false;
            _signInHeader.Term = SignInHeaderKey;
            UpdateForgetMeStates();
            _savedUsersScroller.SelectFirstItem();
            _savedUsersScroller.SetNavCycle();
            // Forces an immediate layout pass so the newly activated panel is laid out without
            // waiting a frame.
            Canvas.ForceUpdateCanvases();
        }

        private void SwitchToCredentials()
        {
            var isLaptop = ApplicationValvotix.IsLaptop;
            _isUserListForgetMode = false;
            UpdateForgetMeStates();
            _savedUsersPanel.SetActive(false);
            _credentialPanel.SetActive(true);
            _signInHeader.Term = GettingStartedKey;
            // Only laptops get the email field focused automatically.
            if (isLaptop) _emailField.Select();
            SetCredentialsNavCycle();
            Canvas.ForceUpdateCanvases();
        }

        private void SetCredentialsNavCycle()
        {
            _navCycleController.SetNavCycleItems(new List<Selectable>() {
                _emailField.Input,
                _continueButton,
            });
        }

        private void RefreshUserList()
        {
            var users = UserManager.Users.ToList();
            // Passes SelectRememberedUserClick as the click handler for every entry.
            _savedUsersScroller.RefreshUserList(users, SelectRememberedUserClick);

            // Show the go back button if we have remembered users
            if (users.Any())
            {
                _credentialGoBackButtonWrapper.gameObject.SetActive(true);
                HasRememberedUsers = true;
            }
            else
            {
                _credentialGoBackButtonWrapper.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// SwitchToUserList resets forget mode to false, so the previous value is saved first and
        /// its inverse applied afterwards. Starting from normal mode, the result is forget mode.
        /// Starting from forget mode, the result is normal mode.
        /// </summary>
        private void ToggleForgetUserList()
        {
            var isForgetMode = _isUserListForgetMode;
            SwitchToUserList();
            _isUserListForgetMode = !isForgetMode;

            UpdateForgetMeStates();
        }

        /// <summary>
        /// Forget mode hides the header, the different-account button and the SSO block, and turns
        /// the forget-me label into Cancel.
        /// </summary>
        private void UpdateForgetMeStates()
        {
            _instructions.Term = _isUserListForgetMode ? ForgetUserHeaderKey : SelectAUserKey;
            _forgetMeText.Term = _isUserListForgetMode ? CancelKey : ForgetMeKey;
            _signInHeader.gameObject.SetActive(!_isUserListForgetMode);
            _signInDiffAccountButton.gameObject.SetActive(!_isUserListForgetMode);
            // Sso
            _ssoBlock.SetActive(!_isUserListForgetMode);
        }
        #endregion

        private void ClearValidators()
        {
            _emailField.HideValidator();
        }

        void SetAppleSignInButtonLoading(bool loading)
        {
            _signInWithAppleButton.Loading = loading;
        }

        void SetGoogleSignInButtonLoading(bool loading)
        {
            _signInWithGoogleButton.Loading = loading;
        }

        void SetMicrosoftSignInButtonLoading(bool loading)
        {
            _signInWithMicrosoftButton.Loading = loading;
        }

        /// <summary>
        /// Every SSO error is recorded in the onboarding funnel. Only Apple, Google and Microsoft
        /// get an error modal; any other auth type is recorded only.
        /// </summary>
        void HandleAuthControllerError(Auth.AuthType authType, string message)
        {
            OnboardingFunnel.Failed(OnboardingStep.LoginScreen, OnboardingFailReason.SsoError);
            if (authType == Auth.AuthType.Apple)
            {
                _signInWithAppleError.Open(message);
            }
            else if (authType == Auth.AuthType.Google)
            {
                _signInWithGoogleError.Open(message);
            }
            else if (authType == Auth.AuthType.Microsoft)
            {
                _signInWithMicrosoftError.Open(message);
            }
        }

        /// <summary>
        /// Routes a loading change to the button of the matching provider and ignores other auth
        /// types.
        /// </summary>
        void HandleAuthControllerLoading(Auth.AuthType authType, bool loading)
        {
            if (authType == Auth.AuthType.Apple)
            {
                SetAppleSignInButtonLoading(loading);
            }
            else if (authType == Auth.AuthType.Google)
            {
                SetGoogleSignInButtonLoading(loading);
            }
            else if (authType == Auth.AuthType.Microsoft)
            {
                SetMicrosoftSignInButtonLoading(loading);
            }
        }

        /// <summary>
        /// Called when a portal SSO result arrives, so whichever provider button is spinning stops.
        /// </summary>
        void SetAllSsoAuthLoading(bool loading)
        {
            SetAppleSignInButtonLoading(loading);
            SetGoogleSignInButtonLoading(loading);
            SetMicrosoftSignInButtonLoading(loading);
        }

        /// <summary>
        /// On success, builds a LoginInfo with no email or password and ShouldRemember false.
        /// IsSignUp is true when the response carries no user data.
        /// </summary>
        void HandlePortalSsoSignInComplete(Status status, WCFLoginResponse response, WCFSSOLoginRequest request)
        {
            if (status == Status.Success)
            {
                Debug.Log("Signed in to Portal using SSO credentials");
                // Stores the SSO login mode in AppSettings before handing off to LoginFlow.
                Globals.Singleton<AppSettings>.Instance.LoginMode = request.LoginMode;
                var loginInfo = new LoginInfo()
                {
                    LoginResponse = response,
                    Email = null,
                    Password = null,
                    ShouldRemember = false,
                    FirstName = request.FirstName,
                    LastName = request.LastName,
                    IsSignUp = response.UserData.Data == null,
                };

                SetAllSsoAuthLoading(false);
                _loginFlow.OnPasswordSuccess(loginInfo);
            }
            else
            {
                Debug.LogWarning($"Failed to sign in to Portal using SSO credentials. {request.LoginMode} | {status}");
                SetAllSsoAuthLoading(false);
                // For a deleted user, the request is kept and its token filled from the echoed
                // request if it is missing. The disabled-user modal is then opened, and its
                // sign-up-again event calls ForceSsoSignUpAgain.
                if (response != null && response.ResponseCode == LoginResponseCodes.UserDeleted)
                {
                    _lastSsoLoginRequest = request;
                    _lastSsoLoginRequest.Token ??= response.Request.Token;
                    _ssoUserDisabledError.Open();
                }
                else
                {
                    // Every other failure, including a null response, opens the provider's error
                    // modal with the response message, or null if there is no response.
                    HandleAuthControllerError(request.LoginMode.ToAuthType(), response?.Message);
                }
            }
        }

        /// <summary>
        /// Resends the kept request as a forced sign-up, with HandlePortalSsoSignInComplete as the
        /// callback, so a second UserDeleted stores the request again. The stored request is
        /// cleared afterwards, so a repeat call with no new failure only logs an error.
        /// </summary>
        void ForceSsoSignUpAgain()
        {
            Debug.Log(nameof(ForceSsoSignUpAgain));
            if (_lastSsoLoginRequest == null)
            {
                Debug.LogError("Cannot force SSO sign up because previous request is missing");
                return;
            }

            Globals.Singleton<PortalService>.Instance.ForceSsoSignUp(_lastSsoLoginRequest, HandlePortalSsoSignInComplete);
            // Turns on the provider's button spinner until the completion handler clears all of
            // them.
            HandleAuthControllerLoading(_lastSsoLoginRequest.LoginMode.ToAuthType(), true);
            _lastSsoLoginRequest = null;
        }
    }
}
