/*
 * Shows the playing user's profile in an editable form and sends the edits to the portal service
 * when the callback button is pressed. Each time the form is enabled it fills every field from the
 * playing user. After that, user-data change events only overwrite a field whose stored value has
 * changed since it was last shown. Save checks every field, builds an EditUserParams from the
 * playing user plus the form values, and sends it. EditUserComplete then either applies those
 * params to the local user and saves them, or shows server field errors or an error modal with
 * retry.
 */
using General.Configuration;
using General.Extensions;
using General.Globals;
using GlobalBehaviours;
using OBTENEX.Portal.Contract.WCFModels;
using System;
using System.Collections.Generic;
using UI.ActivitySelection.UserPanel.AccountInfo;
using UI.Admin;
using UI.Form;
using UnityEngine;
using WCF;
using WCF.Commands;
using Culture = OBTENEX.Portal.Lib.Culture;

namespace UI.ActivitySelection.UserPanel
{
    public class AccountSettingsForm : MonoBehaviour
    {
        [SerializeField] private TextFormField _firstNameField;
        [SerializeField] private TextFormField _lastNameField;
        [SerializeField] private TextFormField _emailField;
        /// <summary>
        /// Hiding the container rather than just the field keeps the email row out of the layout
        /// for accounts that are not email/username/password logins.
        /// </summary>
        [SerializeField] private GameObject _emailFieldContainer;
        [SerializeField] private GenderToggles _genderToggles;
        [SerializeField] private DateInput _dateOfBirthInput;
        [SerializeField] private global::General.Localization.LanguageSelect _languageField;
        [SerializeField] private CallbackButton _callbackButton;
        [SerializeField] private AdminErrorPanel _errorModal;

        /// <summary>
        /// Awake wires the callback button's completion handler to this event, and EditUserComplete
        /// raises it with the overall success flag after handling each server reply.
        /// </summary>
        private event Action<bool> OnEditComplete;

        /// <summary>
        /// The fields Save validates before sending. Save checks all of them, so the order does not
        /// matter.
        /// </summary>
        private List<FormField> _allFields;
        // Store last sent params (used to to update save-data)
        // Keep this object separate from the user (as the server may have different restrictions)
        private EditUserParams _lastSentParams;

        /// <summary>
        /// Used with the _lastPopulated values below so that PopulateInfo writes a field only on
        /// the first populate after enabling, or when the user's stored value differs from what was
        /// last written into that field.
        /// </summary>
        private bool _isFirstPopulate;
        private string _lastPopulatedFirstName;
        private string _lastPopulatedLastName;
        private string _lastPopulatedEmail;
        private OBTENEX.Portal.Lib.GenderV2? _lastPopulatedGender;
        private DateTime? _lastPopulatedBirthdate;

        private void Awake()
        {
            _callbackButton.Button.onClick.AddListener(Save);
            _allFields = new List<FormField>
            {
                _firstNameField,
                _lastNameField,
                _languageField,
                _emailField,
                _genderToggles,
                _dateOfBirthInput
            };

            // Lets the button leave its waiting state when a reply arrives; EditUserComplete
            // raises this event at its end.
            OnEditComplete += _callbackButton.OnOperationComplete;
        }

        private void OnEnable()
        {
            HideValidators();

            // Setting this before PopulateInfo makes every field take the user's current values,
            // which discards edits left from the last time the form was shown.
            _isFirstPopulate = true;
            // Makes sure that it populates as if nothing has changed
            PopulateInfo();
            // Subscribed only after the first populate, so later data changes go through the
            // compare-and-overwrite path.
            GlobalBehaviours.Global.UserSettings.PlayingUserDataChangedEvent += PopulateInfo;
        }

        private void OnDisable()
        {
            // Unsubscribes only when the global user settings still exist, so nothing is read from
            // UserSettings when they are gone.
            if(Global.HasUserSettings)
            {
                GlobalBehaviours.Global.UserSettings.PlayingUserDataChangedEvent -= PopulateInfo;
            }
        }

        private void PopulateInfo()
        {
            var user = Global.UserSettings.PlayingUser;

            var isEmailPasswordAccount = user.LoginMode == OBTENEX.Portal.Lib.LoginMode.EmailUsernamePassword;
            // Email is mandatory only when the account has credentials and logs in with
            // email/username/password; for other login modes the container below is hidden.
            _emailField.IsRequired = user.HasCredentials && isEmailPasswordAccount;
            _emailFieldContainer.gameObject.SetActive(isEmailPasswordAccount);

            // Example: the user is editing the last name when a data change updates the first
            // name; only the first-name field is overwritten, and the typed last name stays.
            if (_isFirstPopulate || user.FirstName != _lastPopulatedFirstName)
            {
                _firstNameField.Value = user.FirstName;
                _lastPopulatedFirstName = user.FirstName;

            }
            if (_isFirstPopulate || user.LastName != _lastPopulatedLastName)
            {
                _lastNameField.Value = user.LastName;
                _lastPopulatedLastName = user.LastName;
            }
            if (_isFirstPopulate || user.Email != _lastPopulatedEmail)
            {
                _emailField.Value = user.Email;
                _lastPopulatedEmail = user.Email;
            }
            if (_isFirstPopulate || user.Gender != _lastPopulatedGender)
            {
                _genderToggles.Value = user.Gender;
                _lastPopulatedGender = user.Gender;
            }
            if (_isFirstPopulate || user.Birthdate != _lastPopulatedBirthdate)
            {
                _dateOfBirthInput.Value = user.Birthdate;
                _lastPopulatedBirthdate = user.Birthdate;
            }
            
            // Later calls from the data-changed event compare against the _lastPopulated values
            // instead of overwriting everything.
            _isFirstPopulate = false;
        }

        private void Save()
        {
            HideValidators();
            // Check validity
            var validated = true;
            // The loop does not stop at the first failure, so Validate runs on every field before
            // Save gives up.
            foreach (var entry in _allFields)
            {
                if (!entry.Validate())
                {
                    validated = false;
                }
            }
            if (!validated) return;

            // Starting from the current playing user keeps any EditUserParams values that this
            // form does not edit at their stored values.
            var userParams = new EditUserParams(Global.UserSettings.PlayingUser);

            userParams.Email = _emailField.Value;
            userParams.FirstName = _firstNameField.Value;
            userParams.LastName = _lastNameField.Value;
            // The language selector's value is cast to the portal Culture type expected by the
            // edit request.
            userParams.Language = (Culture)_languageField.Value;
            userParams.Gender = _genderToggles.Value;
            userParams.DateOfBirth = _dateOfBirthInput.Value;

            Singleton<PortalService>.Instance.EditUser(userParams, EditUserComplete, GlobalBehaviours.Global.UserSettings.PlayingUser.ID);
            // Applied to the local user only after the server reports success in EditUserComplete.
            _lastSentParams = userParams;
        }

        private void EditUserComplete(Status status, WCFCreateEditUserResponse response)
        {
            // Success needs both a successful transport status and a successful response. A failed
            // transport status, or a response with Success false, takes one of the error branches
            // below.
            var success = status == Status.Success && response.Success;

            _callbackButton.OnOperationComplete(success);

            if (success)
            {
                if (_lastSentParams == null)
                {
                    Debug.LogError("_lastSentParams is null");
                }
                else
                {
                    // Save edited data to user
                    GlobalBehaviours.Global.UserSettings.PlayingUser.EditUser(_lastSentParams);
                    // Save Params to file
                    GlobalBehaviours.Global.SyncedUserSaveData.SaveUserSaveData();
                }
            }
            else if (status == Status.TransientFailure)
            {
                // A transient failure offers a retry that runs Save again, repeating validation
                // and the request.
                _errorModal.ShowConnectionErrorScreen(Save);
            }
            else if (status == Status.Failure && response != null)
            {
                // (Ignoring passwords because they're not in this form anymore and have their own field.)
                _firstNameField.ShowValidationErrors(response.FirstNameErrors, response.FirstNameErrorMessages);
                _lastNameField.ShowValidationErrors(response.LastNameErrors, response.LastNameErrorMessages);
                _emailField.ShowValidationErrors(response.EmailErrors, response.EmailErrorMessages);
                _dateOfBirthInput.ShowValidationErrors(response.BirthDateErrors, response.BirthDateErrorMessages);
            }
            else
            {
                // Covers every other case, including a Failure with no response; the retry action
                // again calls Save.
                var text = "Admin/UnExpectedError".GetLocalizedText();

                _errorModal.ShowGenericErrorScreen(
                    "Common/Error".GetLocalizedText(),
                    text,
                    Save,
                    "Common/TryAgain"
                );
            }

            // Raised whatever the outcome; Awake subscribed the callback button's completion
            // handler to it.
            OnEditComplete?.Invoke(success);
        }
        /// <summary>
        /// Resets the name, email and date-of-birth validators. Save and OnEnable call this so that
        /// old errors are cleared before new ones are shown.
        /// </summary>
        private void HideValidators()
        {
            _firstNameField.HideValidator();
            _lastNameField.HideValidator();
            _emailField.HideValidator();
            _dateOfBirthInput.HideValidator();
        }
    }
}
