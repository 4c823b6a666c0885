/*
 * An edit form for the user held by the UserMenu. OnEnable copies that user's fields into the
 * form. The save button packs the form into EditUserParams and sends them to PortalService along
 * with the client ID. The reply either refreshes the row and clears the form, offers a retry, or
 * shows the server's per-field errors. Open shows the modal and starts an analytics timer that the
 * modal's close handler stops, and a loading blocker covers the panel while a request is pending.
 */
using General.Debugging;
using General.Extensions;
using General.Globals;
using General.JaltadorAnalytics;
using I2.Loc;
using OBTENEX.Portal.Contract.WCFModels;
using OBTENEX.Portal.Lib;
using UI.Form;
using UnityEngine;
using UnityEngine.UI;
using WCF;
using WCF.Commands;

namespace UI.Admin
{
    public class EditUserPanel : MonoBehaviour
    {
        [SerializeField] private UI.General.Modal.Modal _modal;
        [SerializeField] private AdminErrorPanel _errorPanel;
        [SerializeField] private Button _saveButton;
        [SerializeField] private UserMenu _userMenu;
        [SerializeField] private TextFormField _clientIdField;
        [SerializeField] private TextFormField _firstNameField;
        [SerializeField] private TextFormField _lastNameField;
        [SerializeField] private TextFormField _emailField;
        [SerializeField] private TextFormField _internalIDField;
        [SerializeField] private AssessmentFrequencyDropdown _assessmentFrequencyDropdown;
        [SerializeField] private LanguageDropdown _languagePreferenceDropdown;
        [SerializeField] private TimeZoneDropdown _timeZoneDropdown;
        [SerializeField] private EditAddPatient.BooleanToggleGroup _initialAssessmentRequired;

        [SerializeField] private EditAddPatient.StanceToggleGroup _stanceToggle;
        [SerializeField] private EditAddPatient.ArmToggleGroup _armToggleGroup;
        [SerializeField] private EditAddPatient.RomToggleGroup _romToggleLeft;
        [SerializeField] private EditAddPatient.RomToggleGroup _romToggleRight;

        [SerializeField] private GameObject _loadingBlocker;

        [SerializeField] private AdminController _adminController;

        private void Start()
        {
            _saveButton.onClick.AddListener(EditUser);

            // Registered once in Start, so the timer stops however the modal closes.
            _modal.OnClose += () =>
                              {
                                  AnalyticsManager.Instance.StopTimer("Edit Client (Client List)");
                              };
        }

        private void OnEnable()
        {
            // TimeZoneDropdown reads this key in its Start to choose the selected option.
            _timeZoneDropdown.TimeZone = _userMenu.User.TimeZone;

            // The ID is kept as text and parsed back in EditUser; it is the only source of the ID
            // sent with the request.
            _clientIdField.Value = _userMenu.User.ID.ToString();

            _firstNameField.Value = _userMenu.User.FirstName;
            _lastNameField.Value = _userMenu.User.LastName;
            _internalIDField.Value = _userMenu.User.InternalID;

            // The email field is shown only for email/username/password logins. It is required
            // only when shown and the user already has credentials.
            bool showEmail = _userMenu.User.LoginMode == LoginMode.EmailUsernamePassword;
            _emailField.gameObject.SetActive(showEmail);
            _emailField.IsRequired = _userMenu.User.HasCredentials && showEmail;

            _emailField.Value = _userMenu.User.Email;

            // Enum values serve directly as dropdown indices, matching the option order built by
            // AssessmentFrequencyDropdown and LanguageDropdown.
            _assessmentFrequencyDropdown.Dropdown.value = (int) _userMenu.User.AssessmentFrequency;
            _languagePreferenceDropdown.Dropdown.value = (int) _userMenu.User.Language;
            _initialAssessmentRequired.Initialize(_userMenu.User.InitialAssessmentRequired);

            _stanceToggle.Initialize(_userMenu.User.SavedStance);
            _armToggleGroup.Initialize(_userMenu.User.SavedPlayingSide);

            // Each ROM toggle group may be left unassigned. A missing one is skipped here, and
            // Full is sent for that side on save.
            RangeOfMotionContainer rom = _userMenu.User.SavedRoM;
            _romToggleLeft?.Initialize(rom.Left);
            _romToggleRight?.Initialize(rom.Right);
        }

        private void EditUser()
        {
            EditUserParams editUserParams = new EditUserParams();
            editUserParams.AssessmentFrequency = _assessmentFrequencyDropdown.Dropdown.value;
            editUserParams.Email = _emailField.Value;
            editUserParams.FirstName = _firstNameField.Value;
            editUserParams.InitialAssessmentRequired = _initialAssessmentRequired.GetValue();
            editUserParams.Language = (Culture) _languagePreferenceDropdown.Dropdown.value;
            editUserParams.LastName = _lastNameField.Value;
            // Gender and birth date have no fields on the form, so the stored values are sent back
            // unchanged.
            editUserParams.Gender = _userMenu.User.Gender;
            editUserParams.DateOfBirth = _userMenu.User.Birthdate;
            editUserParams.InternalId = _internalIDField.Value;
            editUserParams.Stance = _stanceToggle.GetValue();
            editUserParams.PlayingSide = _armToggleGroup.GetValue();
            editUserParams.RoM = new RangeOfMotionContainer()
                                 {
                                     Left = _romToggleLeft?.GetValue() ?? RangeOfMotion.Full,
                                     Right = _romToggleRight?.GetValue() ?? RangeOfMotion.Full
                                 };
            // The dropdown holds display texts, so the selected text is mapped back to a time-zone
            // key.
            string selectedTimezoneString = _timeZoneDropdown.Dropdown.options[_timeZoneDropdown.Dropdown.value].text;
            editUserParams.TimeZone = _timeZoneDropdown.TimeZoneListProvider.GetTimeZoneKeyFromValue(selectedTimezoneString);

            _loadingBlocker.gameObject.SetActive(true);

            int userId;
            // If the ID field doesn't parse as an integer, -1 is sent as the user ID.
            PortalService.Instance.EditUser(editUserParams,
                                            EditedUserComplete,
                                            int.TryParse(_clientIdField.Value, out userId) ? userId : -1);
        }

        private void EditedUserComplete(WCF.Status status, WCFCreateEditUserResponse response)
        {
            // Hidden for every status before branching, so a retry or error screen is not covered
            // by the blocker.
            _loadingBlocker.SetActive(false);
            if (status == WCF.Status.Success)
            {
                _adminController.SetTextForSuccessPanel(response.Message);
                _adminController.ShowSuccessPanel();

                _modal.Close();
                // Rebuilding the row from the server's modified user also redraws its name and
                // recomputes its status tag.
                _userMenu.AdminPatientButton.SetPatientData(new global::General.Configuration.User(response.ModifiedUser));

                CleanFields();
            }
            else if (WCF.Status.TransientFailure == status)
            {
                // A transient failure offers a retry, which re-reads the form and sends the
                // request again.
                _errorPanel.ShowConnectionErrorScreen(EditUser);
            }
            else if (WCF.Status.Failure == status)
            {
                // Each field shows the first message of its list. Frequency, time-zone and
                // language errors have no field and are only logged. A null response shows
                // nothing.
                if (response != null)
                {
                    if (response.EmailErrors.Length > 0)
                    {
                        _emailField.ShowValidator($"{ScriptLocalization.Common.Error}: {response.EmailErrorMessages[0]}");
                    }

                    if (response.FirstNameErrorMessages.Length > 0)
                    {
                        _firstNameField.ShowValidator(
                                                      $"{ScriptLocalization.Common.Error}: {response.FirstNameErrorMessages[0]}");
                    }

                    if (response.LastNameErrorMessages.Length > 0)
                    {
                        _lastNameField.ShowValidator(
                                                     $"{ScriptLocalization.Common.Error}: {response.LastNameErrorMessages[0]}");
                    }

                    if (response.AssessmentFrequencyErrorMessages.Length > 0)
                    {
                        Debug.LogError(
                                       $"{ScriptLocalization.Common.Error}: " +
                                       $"{response.AssessmentFrequencyErrorMessages[0]}");
                    }

                    if (response.InternalIdErrorMessages.Length > 0)
                    {
                        _internalIDField.ShowValidator(
                                                       $"{ScriptLocalization.Common.Error}: {response.InternalIdErrorMessages[0]}");
                    }

                    if (response.TimeZoneErrorMessages.Length > 0)
                    {
                        Debug.LogError($"{ScriptLocalization.Common.Error}: {response.TimeZoneErrorMessages[0]}");
                    }

                    if (response.UserLanguageErrorMessages.Length > 0)
                    {
                        Debug.LogError(
                                       $"{ScriptLocalization.Common.Error}: {response.UserLanguageErrorMessages[0]}");
                    }
                }
            }
            else
            {
                // Any other status shows a generic error that offers to run the same save again.
                string message = "Admin/UnExpectedError".GetLocalizedText();
                _errorPanel.ShowGenericErrorScreen(ScriptLocalization.Common.Error, message, EditUser);
            }
        }

        /// <summary>
        /// Only the text fields and their validators are reset; OnEnable reloads the dropdowns and
        /// toggles the next time the panel opens.
        /// </summary>
        private void CleanFields()
        {
            _firstNameField.Value = string.Empty;
            _lastNameField.Value = string.Empty;
            _internalIDField.Value = string.Empty;
            _emailField.Value = string.Empty;

            _firstNameField.HideValidator();
            _lastNameField.HideValidator();
            _emailField.HideValidator();
            _internalIDField.HideValidator();
        }

        public void Open()
        {
            _modal.Open();
            AnalyticsManager.Instance.StartTimer("Edit Client (Client List)");
        }
    }
}
