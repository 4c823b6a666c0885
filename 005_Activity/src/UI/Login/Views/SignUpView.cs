/*
 * Handles the final sign-up step for an email that is already entered: the user types a password
 * twice, local checks run, and the portal service's SignUp is called. OnSignUpComplete maps the
 * reply to per-field validation errors, to connection or maintenance messages under remember me,
 * or to an OnSignupSuccess event whose LoginInfo is flagged as a sign-up. The
 * _signupInFlightOrComplete flag blocks a second submission while a request is pending or after
 * success, and it is reset whenever the view is enabled. OnLoading is raised with true before the
 * request and false after a handled reply.
 */
using General;
using General.Extensions;
using General.JaltadorAnalytics;
using OBTENEX.Portal.Contract.WCFModels;
using System;
using System.Collections.Generic;
using UI.Form;
using UI.General;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using WCF;
using WCFResponse = OBTENEX.Portal.Contract.WCFModels.WCFResponse;
using LoginResponseCodes = OBTENEX.Portal.Lib.LoginResponseCodes;
using Globals = General.Globals;

namespace UI.Login.Views
{
    public class SignUpView : ValvotixMonoBehaviour
    {
        private const string PasswordAndConfirmDoNotMatchKey = "Login/PasswordLogin/PasswordAndConfirmDontMatch";
        private const string PasswordTooShortKey = "Login/PasswordLogin/PasswordTooShort";
        private const string PasswordTooLongKey = "Login/PasswordLogin/PasswordTooLong";
        private const string NoInternetErrorKey = "Login/Warnings/NoInternetError";
        private const string MaintenanceKey = "Login/Warnings/Maintenance";
        private const string InvitationCancelledKey = "Login/Warnings/InvitationCancelled";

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
        private TextFormField _passwordConfirmField;

        [SerializeField]
        private CheckboxFormField _rememberMeField;

        [SerializeField]
        private TelmeViaButton _continueButton;

        [SerializeField]
        private NameRequestPrompt _nameRequestPrompt;

        [SerializeField]
        private Button _goBackButton;

        /// <summary>
        /// Field values snapshotted by PerformLocalValidation. The request and the success
        /// LoginInfo use these snapshots instead of the live fields, so later edits or the clearing
        /// in OnDisable don't change what was sent.
        /// </summary>
        private string _submittedEmail;
        private string _submittedPassword;
        private string _submittedPasswordConfirm;

        /// <summary>
        /// Set when a request starts and cleared when any reply arrives. It is set again on success
        /// so a finished sign-up can't be resubmitted, and OnEnable resets it.
        /// </summary>
        private bool _signupInFlightOrComplete;

        public event Action<bool> OnLoading;

        public event Action<LoginInfo> OnSignupSuccess;

        protected override void Awake()
        {
            base.Awake();

            _rememberMeField.Checked = true;
            // Typing in either password field clears all four validators.
            _passwordField.OnValueChanged += ClearValidators;
            _passwordConfirmField.OnValueChanged += ClearValidators;

            _editEmailButton.onClick.AddListener(_loginFlow.SwitchToMainView);
            _continueButton.OnClick += HandleContinue;
            _goBackButton.onClick.AddListener(_loginFlow.SwitchToMainView);
        }

        private void OnEnable()
        {
            _signupInFlightOrComplete = false;
            _navCycleController.SetNavCycleItems(new List<Selectable>
            {
                _passwordField.Input,
                _passwordConfirmField.Input,
                _continueButton
            });
        }

        private void OnDisable()
        {
            _passwordField.Value = "";
            // Both password fields are wiped when the view is disabled.
            _passwordConfirmField.Value = "";
        }

        private void Update()
        {
            // Enter is ignored while the name prompt is showing, so keystrokes there don't submit
            // this form.
            if (!_nameRequestPrompt.IsVisible())
            {
                CheckForEnterKey();
            }
        }

        private void CheckForEnterKey()
        {
            if (InputHelper.IsEnterPressed())
            {
                if (_passwordField.IsSelected || _passwordConfirmField.IsSelected)
                {
                    // Enter in either password field invokes the continue button's onClick, as
                    // though the button were pressed.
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

        private void HandleContinue()
        {
            if (_signupInFlightOrComplete)
            {
                return;
            }

            ClearValidators();
            // Validation also captures the submitted values, so it must run before SignUp reads
            // them.
            if (PerformLocalValidation())
            {
                _signupInFlightOrComplete = true;
                OnLoading.Invoke(true);
                Globals.Singleton<PortalService>.Instance.SignUp(_submittedEmail, _submittedPassword,
                    _submittedPasswordConfirm, OnSignUpComplete);
            }
        }

        private bool PerformLocalValidation()
        {
            var valid = true;
            // Only the email is lowercased; passwords are kept exactly as typed.
            _submittedEmail = _emailField.Value.ToLowerInvariant();
            _submittedPassword = _passwordField.Value;
            _submittedPasswordConfirm = _passwordConfirmField.Value;
            
            // The field's own Validate runs first, and the length rule applies only if it passes.
            // Accepted lengths are 4 to 127 characters: "abc" is too short, and a 128-character
            // password is too long.
            if (!_passwordField.Validate())
            {
                valid = false;
            }
            else if (_submittedPassword.Length < 4)
            {
                _passwordField.ShowValidator(PasswordTooShortKey.GetLocalizedText());
                valid = false;
            }
            else if (_submittedPassword.Length >= 128)
            {
                _passwordField.ShowValidator(PasswordTooLongKey.GetLocalizedText());
                valid = false;
            }
            else
            {
                _passwordField.HideValidator();
            }

            // The confirmation is checked even when the password failed, so both errors can show
            // together. An empty confirmation always fails.
            if (string.IsNullOrEmpty(_submittedPasswordConfirm) ||
                _submittedPasswordConfirm != _submittedPassword)
            {
                _passwordConfirmField.ShowValidator(PasswordAndConfirmDoNotMatchKey.GetLocalizedText());
                valid = false;
            }
            else
            {
                _passwordConfirmField.HideValidator();
            }

            return valid;
        }

        private void OnSignUpComplete(Status result, WCFFullSignUpResponse response)
        {
            // The flag is cleared first so that any failure lets the user try again; only the
            // Success case sets it back.
            _signupInFlightOrComplete = false;

            // Maintenance is handled before the status switch, whatever the status, and returns
            // early after raising OnLoading with false itself.
            if (response != null && response.IsMaintenance())
            {
                Debug.Log("SignUp: server in maintenance mode");
                var maintenanceMessage = !string.IsNullOrEmpty(response.Message)
                    ? response.Message
                    : MaintenanceKey.GetLocalizedText();
                _rememberMeField.ShowValidator(maintenanceMessage);
                OnboardingFunnel.Failed(OnboardingStep.LoginScreen, OnboardingFailReason.ConnectionError);
                OnLoading.Invoke(false);
                return;
            }

            switch (result)
            {
                case Status.Success:
                {
                    _signupInFlightOrComplete = true;
                    // CheckLoginSuccess asserts that the embedded login response is a clean
                    // success before it is passed on.
                    CheckLoginSuccess(response.LoginResponse);
                    var logInfo = new LoginInfo
                    {
                        Email = _submittedEmail,
                        LoginResponse = response.LoginResponse,
                        Password = _submittedPassword,
                        ShouldRemember = _rememberMeField.Checked,
                        IsSignUp = true
                    };
                    OnSignupSuccess.Invoke(logInfo);
                    break;
                }
                case Status.Failure:
                {
                    if (response == null)
                    {
                        // this scenario can happen if they take too long to fill out signup form
                        Debug.LogError("SignUp Failure. Null response: " + _submittedEmail);
                        _rememberMeField.ShowValidator(NoInternetErrorKey.GetLocalizedText());
                        OnboardingFunnel.Failed(OnboardingStep.LoginScreen, OnboardingFailReason.ConnectionError);
                    }
                    else
                    {
                        // Each field shows the server's errors for that field, and general sign-up
                        // errors go under remember me.
                        _emailField.ShowValidationErrors(response.EmailErrors, response.EmailErrorMessages);
                        _passwordField.ShowValidationErrors(response.PasswordErrors, response.PasswordErrorMessages);
                        _passwordConfirmField.ShowValidationErrors(response.ConfirmationPasswordErrors,
                            response.ConfirmationPasswordErrorMessages);
                        _rememberMeField.ShowValidationErrors(response.SignUpErrors, response.SignUpErrorMessages);

                        // A validation error code with no listed field errors gets a message of
                        // its own. The server's text is preferred over the localized
                        // invitation-cancelled text.
                        if (!HasAnyErrors(response) &&
                            response.ErrorCode == WCFResponse.ErrorCodes.VAILDATION_ERROR)
                        {
                            // this scenario can happen if they exit the app, then leave the window open until the invitation expires
                            var errorMessage = !string.IsNullOrEmpty(response.Message)
                                ? response.Message
                                : InvitationCancelledKey.GetLocalizedText();
                            Debug.LogError("SignUp Failure: " + errorMessage);
                            _rememberMeField.ShowValidator(errorMessage);
                        }
                    }

                    break;
                }
                case Status.TransientFailure:
                    Debug.Log("Signup connection error");
                    // A transient failure shows the same no-internet message as a failure with a
                    // null response.
                    _rememberMeField.ShowValidator(NoInternetErrorKey.GetLocalizedText());
                    OnboardingFunnel.Failed(OnboardingStep.LoginScreen, OnboardingFailReason.ConnectionError);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(result), result, null);
            }

            OnLoading.Invoke(false);
        }

        /// <summary>
        /// Null arrays count as empty, because a null Length compares false against 0.
        /// </summary>
        private static bool HasAnyErrors(WCFFullSignUpResponse response)
        {
            return response.EmailErrors?.Length > 0 ||
                response.PasswordErrors?.Length > 0 ||
                response.ConfirmationPasswordErrors?.Length > 0 ||
                response.SignUpErrors?.Length > 0;
        }

        /// <summary>
        /// Hides all four validators, including the remember-me one that carries server and
        /// connection messages.
        /// </summary>
        private void ClearValidators()
        {
            _emailField.HideValidator();
            _passwordField.HideValidator();
            _passwordConfirmField.HideValidator();
            _rememberMeField.HideValidator();
        }

        /// <summary>
        /// Runs Unity assertions on the embedded login response: the success flag, the success
        /// code, a non-null user and no error code.
        /// </summary>
        private void CheckLoginSuccess(WCFLoginResponse response)
        {
            Assert.IsTrue(response.Success);
            Assert.IsTrue(response.ResponseCode == LoginResponseCodes.Success);
            Assert.IsNotNull(response.User);
            Assert.IsTrue(response.ErrorCode == WCFResponse.ErrorCodes.NONE);
        }
    }
}
