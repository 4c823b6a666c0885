/*
 * A modal form for creating a client. Next copies the form into CreateUserParams, taking the time
 * zone from the logged-in user. AddNewUser then requires non-empty first and last names before
 * sending the create request and showing a loading indicator. On success the callback reports
 * through AdminController, clears and closes the form, and raises NewUserAddedEvent with
 * auto-login set. Failures show a retry screen or per-field validators. Open resets the toggle
 * groups to their defaults and starts an analytics timer that Close stops.
 */
using System;
using General;
using General.Configuration;
using General.Extensions;
using General.Globals;
using SimpleStance = General.Globals.SimpleStance;
using General.JaltadorAnalytics;
using GlobalBehaviours;
using OBTENEX.Portal.Contract.WCFModels;
using OBTENEX.Portal.Lib;
using UI.Form;
using UI.General.Modal;
using UI.Admin.EditAddPatient;
using UnityEngine;
using UnityEngine.UI;
using WCF;
using WCF.Commands;
using Object = UnityEngine.Object;

namespace UI.Admin
{
    public class AdminPatientAddPanel : MonoBehaviour
    {
        [Header("General")]
        [SerializeField] private Modal _modal;
        [SerializeField] private AdminErrorPanel _errorPanel;
        [SerializeField] private AdminController _adminController;
        [SerializeField] private Button _xButton;
        [SerializeField] private Button _nextButton;
        [SerializeField] private GameObject _loadingIndicator;

        [Header("Add A Client")]
        [SerializeField] private TextFormField _firstNameField;
        [SerializeField] private TextFormField _lastNameField;
        [SerializeField] private TextFormField _internalIDField;
        [SerializeField] private LanguageDropdown _languagePreferenceDropdown;
        [SerializeField] private StanceToggleGroup _stanceToggle;
        [SerializeField] private ArmToggleGroup _armToggleGroup;
        [SerializeField] private RomToggleGroup _romToggleGroupLeft;
        [SerializeField] private RomToggleGroup _romToggleGroupRight;
        private const string ErrorKey = "Common/Error";
        
        /// <summary>
        /// Kept as a field so that retries from the error panels resend the parameters captured at
        /// the last Next click without rereading the form.
        /// </summary>
        private CreateUserParams _createUserParams;
        
        /// <summary>
        /// A public delegate field rather than an event; the empty default lets it be invoked with
        /// no subscribers.
        /// </summary>
        public Action<User, bool> NewUserAddedEvent = (User x, bool y) => { };
        
        private void Start()
        {
            _nextButton.onClick.AddListener(ClickNext);
            _xButton.onClick.AddListener(Close);
        }

        private void ClickNext() {
            // Built before validation, so a click with an empty name still replaces the stored
            // parameters, but nothing is sent until both names are filled. A missing ROM group
            // defaults that side to Full, matching Open.
            _createUserParams = new CreateUserParams()
            {
                FirstName = _firstNameField.Value,
                Language = (Culture)_languagePreferenceDropdown.Dropdown.value,
                LastName = _lastNameField.Value,
                InternalId = _internalIDField.Value,
                Stance = _stanceToggle.GetValue(),
                PlayingSide = _armToggleGroup.GetValue(),
                RangeOfMotion = new RangeOfMotionContainer()
                {
                    Left = _romToggleGroupLeft?.GetValue() ?? RangeOfMotion.Full,
                    Right = _romToggleGroupRight?.GetValue() ?? RangeOfMotion.Full
                },
                TimeZone = Global.UserSettings.LoggedInUser.TimeZone
            };
            AddNewUser();
        }

        private void AddClientInfo()
        {
            AddNewUser();
        }
        private void AddNewUser()
        {
            // Only an exactly empty string fails this check; a whitespace-only name passes and
            // goes to the server.
            bool doesFirstNameContainValue = _firstNameField.Value != string.Empty;
            bool doesLastNameContainValue = _lastNameField.Value != string.Empty;
            if (doesFirstNameContainValue && doesLastNameContainValue)
            {
                Singleton<PortalService>.Instance.CreateUser(_createUserParams, CreatedNewUser);

                // The indicator is raised after the request is issued; CreatedNewUser hides it on
                // every status.
                _loadingIndicator.gameObject.SetActive(true);
            }
            else
            {
                // Each empty field is flagged separately, so both validators show when both names
                // are missing.
                if (_firstNameField.Value == string.Empty)
                {
                    _firstNameField.ShowValidator(StringExtensions.GetLocalizedText("Admin/FieldRequired"));
                }

                if (_lastNameField.Value == string.Empty)
                {
                    _lastNameField.ShowValidator(StringExtensions.GetLocalizedText("Admin/FieldRequired"));
                }
            }
        }
        
        private void CreatedNewUser(Status status, WCFCreateEditUserResponse response)
        {
            _loadingIndicator.SetActive(false);

            if (status == Status.Success)
            {
                // The success steps run in a fixed order. The message and panel go first, then the
                // form is cleared and closed, and then the event is raised with autoLogin true.
                // That makes AdminController select the new user and leave the scene at once.
                _adminController.SetTextForSuccessPanel(response.Message);
                _adminController.ShowSuccessPanel();
                CleanFields();
                Close();
                NewUserAddedEvent(UserConvertor.ConvertToUser(response.CreatedUser), true);
            }
            else if(status == Status.TransientFailure)
            {
                // The retry reruns AddNewUser, which resends the stored _createUserParams.
                _errorPanel.ShowConnectionErrorScreen(AddNewUser);
            }
            else if (status == Status.Failure)
            {
                //errors
                if (response != null)
                {
                    // On a failure, only the first message of each error list is shown under its
                    // field, prefixed with the localized error text. A null response shows nothing
                    // and leaves the form open.
                    if (response.FirstNameErrorMessages != null && response.FirstNameErrorMessages.Length != 0)
                    {
                        _firstNameField.ShowValidator($"{StringExtensions.GetLocalizedText(ErrorKey)}: {response.FirstNameErrorMessages[0]}");
                    }

                    if (response.LastNameErrorMessages != null && response.LastNameErrorMessages.Length != 0)
                    {
                        _lastNameField.ShowValidator($"{StringExtensions.GetLocalizedText(ErrorKey)}: {response.LastNameErrorMessages[0]}");
                    }

                    // Assessment frequency and language errors are only logged, never shown on the
                    // form.
                    if (response.AssessmentFrequencyErrorMessages != null && response.AssessmentFrequencyErrorMessages.Length != 0)
                    {
                        Debug.LogError($"{StringExtensions.GetLocalizedText(ErrorKey)}: {response.AssessmentFrequencyErrorMessages[0]}");
                    }

                    if (response.InternalIdErrorMessages != null && response.InternalIdErrorMessages.Length != 0)
                    {
                        _internalIDField.ShowValidator($"{StringExtensions.GetLocalizedText(ErrorKey)}: {response.InternalIdErrorMessages[0]}");
                    }

                    if (response.UserLanguageErrorMessages != null && response.UserLanguageErrorMessages.Length != 0)
                    {
                        Debug.LogError($"{StringExtensions.GetLocalizedText(ErrorKey)}: {response.UserLanguageErrorMessages[0]}");
                    }
                }
            }
            else
            {
                // Any other status shows the generic error screen, whose retry resends the stored
                // parameters.
                string message = StringExtensions.GetLocalizedText("Admin/UnExpectedError");
                _errorPanel.ShowGenericErrorScreen(StringExtensions.GetLocalizedText(ErrorKey), message, AddNewUser);
            }
        }

        private void CleanFields()
        {
            // Only the text fields are cleared here; the dropdown and toggle groups are reset in
            // Open instead.
            _firstNameField.Value = string.Empty;
            _lastNameField.Value = string.Empty;
            _internalIDField.Value = string.Empty;
        }

        public void Open()
        {
            _modal.Open();
            // The toggles are reset on every open, so a reopened form starts at Standing, Both and
            // Full rather than at the last choices.
            _stanceToggle.Initialize(SimpleStance.Standing);
            _armToggleGroup.Initialize(Side.Both);

            // Should match defaults of the global settings
            _romToggleGroupLeft?.Initialize(RangeOfMotion.Full);
            _romToggleGroupRight?.Initialize(RangeOfMotion.Full);
            Singleton<AnalyticsManager>.Instance.StartTimer("Add Client (Client List)");
        }

        public void Close()
        {
            // Also runs from AdminController.Start before first use, so the panel starts hidden
            // and empty. Closing with the X button discards whatever was typed.
            _firstNameField.HideValidator();
            _lastNameField.HideValidator();
            CleanFields();
            Singleton<AnalyticsManager>.Instance.StopTimer("Add Client (Client List)");
            gameObject.SetActive(false);
        }
    }
}
