/*
 * Handles the login step where the email is already set and the user enters a password. Login
 * validates both fields, lowercases the email and sends the credentials to the portal service.
 * HandleLoginComplete turns the reply into field errors, an onboarding-funnel failure, or an
 * OnLoginSuccess event carrying the credentials and the remember-me choice. OnLoading is raised
 * with true before the request and false after the reply. Saved users can be logged in directly,
 * with the password field locked until the user chooses to edit it. Server and connection messages
 * are shown on the remember-me field's validator.
 */
using General;
using General.Extensions;
using General.Globals;
using General.JaltadorAnalytics;
using General.Utilities;
using OBTENEX.Portal.Contract.WCFModels;
using OBTENEX.Portal.Lib;
using System;
using System.Collections.Generic;
using UI.Form;
using UI.General;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using WCF;
using Globals = General.Globals;

namespace UI.Login.Views
{
    public class PasswordLogin : MonoBehaviour
    {
        private const string ChooseUserTextUserListKey = "Login/SavedUsers/ChooseAccount";
        private const string ChooseUserTextUserForgetKey = "Login/SavedUsers/ChooseUserTextUserForget";
        private const string NoInternetErrorKey = "Login/Warnings/NoInternetError";
        private const string MaintenanceKey = "Login/Warnings/Maintenance";

        [SerializeField]
        private LoginFlow _loginFlow;

        [SerializeField]
        private NavCycleController _navCycleController;

        [SerializeField]
        private TextFormField _emailField;

        [SerializeField]
        private Button _editEmailButton;

        [SerializeField]
        private TextFormField _passwordField;

        [SerializeField]
        private PasswordVisiblityToggle _passwordVisiblityToggle;

        [SerializeField]
        private Button _editPasswordButton;

        [SerializeField]
        private CheckboxFormField _rememberMeField;

        [SerializeField]
        private LoginStatusMessage _loginStatusMessage;

        [SerializeField]
        private Button _continueButton;

        [SerializeField]
        private Button _goBackButton;

        public event Action<bool> OnLoading;

        public event Action<LoginInfo> OnLoginSuccess;

        public void Awake()
        {
            // Remember me defaults to checked. Typing a password clears every validator, including
            // server messages under remember me.
            _rememberMeField.Checked = true;
            _passwordField.OnValueChanged += OnFormChanged;

            _continueButton.onClick.AddListener(Login);
            _editEmailButton.onClick.AddListener(HandleEditEmail);
            _editPasswordButton.onClick.AddListener(HandleEditPassword);
            _goBackButton.onClick.AddListener(HandleBack);
        }

        private void OnEnable()
        {
            // On laptops the password field gets focus at once. The nav cycle is limited to the
            // password input and the continue button, in that order.
            if (ApplicationValvotix.IsLaptop)
            {
                _passwordField.Select();
            }

            _navCycleController.SetNavCycleItems(new List<Selectable>
            {
                _passwordField.Input,
                _continueButton
            });
        }

        private void OnDisable()
        {
            // The password is wiped whenever the view is disabled.
            _passwordField.Value = "";
        }

        private void Update()
        {
            if (InputHelper.IsEnterPressed())
            {
                // Enter submits only while the password field is selected. It invokes the continue
                // button's click, which runs Login through the listener added in Awake.
                if (_passwordField.IsSelected)
                {
                    _continueButton.onClick.Invoke();
                }
            }
        }

        public void SetActive(bool active)
        {
            gameObject.SetActive(active);
        }

        public void SetEmail(string email)
        {
            _emailField.Value = email;
        }

        /// <summary>
        /// Shows the login status message
        /// </summary>
        public void ShowLoginStatusMessage(LoginStatusMessage.Mode mode)
        {
            _loginStatusMessage.SetText(mode);
            _loginStatusMessage.SetVisible(true);
        }

        /// <summary>
        /// Hides the login status message
        /// </summary>
        public void HideLoginStatusMessage()
        {
            _loginStatusMessage.SetVisible(false);
        }

        private void Login()
        {
            ClearValidators();
            _loginStatusMessage.SetVisible(false);

            var validEmail = _emailField.Validate();
            // Both fields are validated on separate lines, so each one shows its own error even
            // when the other fails.
            var validPassword = _passwordField.Validate();
            // The email is lowercased before sending and is captured together with the password so
            // the callback can build LoginInfo.
            var email = _emailField.Value.ToLowerInvariant();
            var pass = _passwordField.Value;

            if (validEmail && validPassword)
            {
                OnLoading.Invoke(true);
                Globals.Singleton<PortalService>.Instance.Login(
                    email,
                    pass,
                    (result, response) =>
                    {
                        HandleLoginComplete(result, response, email, pass);
                    });
            }
        }

        private void HandleLoginComplete(Status result, WCFLoginResponse response, string email, string pass)
        {
            // Maintenance is checked first, so a maintenance reply is reported as maintenance
            // whatever the status. The server's message is preferred, and the localized text is
            // used only when that message is empty.
            if (response != null && response.IsMaintenance())
            {
                Debug.Log("Login: server in maintenance mode");
                var maintenanceMessage = !string.IsNullOrEmpty(response.Message)
                    ? response.Message
                    : MaintenanceKey.GetLocalizedText();
                _rememberMeField.ShowValidator(maintenanceMessage);
                OnboardingFunnel.Failed(OnboardingStep.LoginScreen, OnboardingFailReason.ConnectionError);
            }
            else if (result == Status.TransientFailure)
            {
                Debug.Log("Login connection error");
                _rememberMeField.ShowValidator(NoInternetErrorKey.GetLocalizedText());
                OnboardingFunnel.Failed(OnboardingStep.LoginScreen, OnboardingFailReason.ConnectionError);
            }
            else if (response == null)
            {
                Debug.Log("Login connection error - no response");
                _rememberMeField.ShowValidator(NoInternetErrorKey.GetLocalizedText());
                OnboardingFunnel.Failed(OnboardingStep.LoginScreen, OnboardingFailReason.ConnectionError);
            }
            else if (response.Success)
            {
                var logInfo = new LoginInfo
                {
                    Email = email,
                    LoginResponse = response,
                    Password = pass,
                    ShouldRemember = _rememberMeField.Checked
                };
                OnLoginSuccess.Invoke(logInfo);
            }
            else
            {
                Debug.Log("Login error: " + response.ResponseCode);

                if (response.ResponseCode == LoginResponseCodes.InvalidUsernamePassword)
                {
                    // mark both fields as invalid if the server error is just "the specified email and password are incorrect".
                    // This avoids exposing whether the email specified is a valid email.
                    _emailField.ShowValidator(null);
                    _passwordField.ShowValidator(null);
                }

                // The server message appears under remember me for every failure code.
                _rememberMeField.ShowValidator(response.Message);
            }

            // This is reached after every branch, so the loading state set in Login is cleared
            // once a reply arrives.
            OnLoading.Invoke(false);
        }

        public void ForgotPasswordClick()
        {
            BrowserOpener.OpenUrl("Account/ResetPasswordRequest", true);
        }

        private void OnFormChanged()
        {
            _emailField.HideValidator();
            _passwordField.HideValidator();
            // Unlike ClearValidators, this also hides the remember-me validator, which holds
            // server and connection messages.
            _rememberMeField.HideValidator();
        }

        private void ClearValidators()
        {
            _emailField.HideValidator();
            _passwordField.HideValidator();
        }

        /// <summary>
        /// Fills in a saved account and forces remember me on. With a stored password it locks the
        /// field and logs in at once; otherwise it focuses the password field for typing.
        /// </summary>
        public void LogInToSavedUser(SavedUser user)
        {
            if (user == null)
            {
                Debug.LogError("LogInToSaved user called with null user");
                return;
            }

            Debug.Log("Logging in to saved user: " + user.Username);
            _emailField.Value = user.Username;
            _rememberMeField.Checked = true;

            if (!string.IsNullOrEmpty(user.Password))
            {
                _passwordField.Value = user.Password;
                SetPasswordInteractable(false);
                Login();
            }
            else
            {
                _passwordField.Select();
            }
        }

        private void HandleEditEmail()
        {
            // Editing the email returns to the login flow's main view, the same as going back.
            HandleBack();
        }

        private void HandleEditPassword()
        {
            // Editing discards the saved password in the locked field and unlocks it.
            _passwordField.Value = "";
            SetPasswordInteractable(true);
            _passwordField.Select();
        }

        private void SetPasswordInteractable(bool interactable)
        {
            _passwordField.Interactable = interactable;

            // The locked and editable states are exclusive: the edit button shows only while the
            // field is locked, and the visibility toggle only while it is editable.
            _editPasswordButton.gameObject.SetActive(!interactable);
            _passwordVisiblityToggle.gameObject.SetActive(interactable);
        }
        
        private void HandleBack()
        {
            _loginFlow.SwitchToMainView();
        }
    }
}
