/*
 * Invitation modal that enables independent access for a client, taken either from the client-list
 * UserMenu or from the global playing user. Open shows the modal and then fills email, assessment
 * frequency, initial-assessment flag, stance and arm side from that user. It also starts an
 * analytics timer named for the user source, and closing the modal stops that timer. Save sends
 * the form to the portal service. The completion then either refreshes the row, closes the modal
 * and shows the success pop-up, or shows validators and error panels.
 */
using General.Configuration;
using General.Extensions;
using General.Globals;
using GlobalBehaviours;
using UI.Admin.EditAddPatient;
using UI.General.Modal;
using UI.Form;
using UnityEngine;
using UnityEngine.UI;
using WCF;
using OBTENEX.Portal.Contract.WCFModels;
using System;

namespace UI.Admin
{
    public class EnableIndependentAccess : MonoBehaviour
    {
        [SerializeField]
        private Modal _modal;

        [SerializeField]
        private AdminErrorPanel _errorPanel;

        [SerializeField]
        private Button _saveButton;

        [SerializeField]
        private UserMenu _userMenu;

        [SerializeField]
        private TextFormField _emailField;

        [SerializeField]
        private GameObject _loadingBlocker;

        [SerializeField]
        private InviteClientSuccessPopUp _successPopUp;

        [SerializeField]
        private StanceToggleGroup _stanceToggle;

        [SerializeField]
        private ArmToggleGroup _armToggleGroup;

        [SerializeField]
        private BooleanToggleGroup _initialAssessmentRequired;

        [SerializeField]
        private AssessmentFrequencyDropdown _assessmentFrequencyDropdown;

        private User _user;

        private const string ErrorKey = "Common/Error";

        /// <summary>
        /// Selects both the user source and the analytics timer name, and also decides whether the
        /// client row is refreshed on success.
        /// </summary>
        [SerializeField] private bool _useClientListUser;

        private void Awake()
        {
            _saveButton.onClick.AddListener(InviteClient);
            // Each close of the modal stops the timer started in InitializeInviteClientUI.
            _modal.OnClose += SendAnalytics;
        }

        private void InitializeInviteClientUI()
        {
            if (_useClientListUser)
            {
                _user = _userMenu.User;
                Singleton<global::General.JaltadorAnalytics.AnalyticsManager>.Instance.StartTimer("Invite Client PopUp (Client List)");
            }
            else
            {
                _user = Global.UserSettings.PlayingUser;
                Singleton<global::General.JaltadorAnalytics.AnalyticsManager>.Instance.StartTimer("Invite Client PopUp (Home Page)");
            }
            _emailField.Value = _user.Email;
            // The dropdown index is the AssessmentFrequency enum cast to int, and the same index
            // is sent back as the frequency, so the dropdown options must follow the enum's order.
            _assessmentFrequencyDropdown.Dropdown.value = (int)_user.AssessmentFrequency;
            _initialAssessmentRequired.Initialize(_user.InitialAssessmentRequired);
            _stanceToggle.Initialize(_user.SavedStance);
            _armToggleGroup.Initialize(_user.SavedPlayingSide);
        }

        private void SendAnalytics()
        {
            if (_useClientListUser)
            {
                Singleton<global::General.JaltadorAnalytics.AnalyticsManager>.Instance.StopTimer("Invite Client PopUp (Client List)");
                return;
            }
            Singleton<global::General.JaltadorAnalytics.AnalyticsManager>.Instance.StopTimer("Invite Client PopUp (Home Page)");
        }

        private void InviteClient()
        {
            // Nothing is sent while the email is empty or before Open has loaded a user. A click
            // then has no effect.
            if (_emailField.Value != String.Empty && _user != null)
            {
                Singleton<PortalService>.Instance.EnableIndependentAccess(
                    _emailField.Value,
                    _user.ID,
                    _assessmentFrequencyDropdown.Dropdown.value,
                    _initialAssessmentRequired.GetValue(),
                    _stanceToggle.GetValue(),
                    _armToggleGroup.GetValue(),
                    EnabledIndependentLogin);
                // The blocker appears only when a request was actually sent.
                _loadingBlocker.SetActive(true);
                
            }
        }

        private void EnabledIndependentLogin(Status status, WCFEnableIndependentAccessResponse response)
        {
            // Unity's overloaded equality makes a destroyed component compare equal to null, so a
            // callback arriving after this object is destroyed returns before touching its fields.
            if (this == null)
            {
                return;
            }

            _loadingBlocker.SetActive(false);
            if (status == Status.Success)
            {
                if (_useClientListUser)
                {
                    _userMenu.AdminPatientButton.SetPatientData(new User(response.ModifiedUser));
                }
                
                _modal.Close();
                SendAnalytics();
                // The pop-up receives the user captured when the modal was opened, not the
                // modified user from the response.
                _successPopUp.ShowUI(_user, false);
                OnSuccessfulInvitation();
            }
            else if (status == Status.TransientFailure)
            {
                _errorPanel.ShowConnectionErrorScreen(InviteClient);
            }

            else if (status == Status.Failure)
            {
                // A Failure with email errors shows the first entry of EmailErrorMessages,
                // prefixed by the localized error title. Other Failures show nothing.
                if (response !=null && response.EmailErrors != null && response.EmailErrors.Length > 0)
                    _emailField.ShowValidator(ErrorKey.GetLocalizedText() + ": " + response.EmailErrorMessages[0]);
            }
            else
            {
                var errorMessage = "Admin/UnExpectedError".GetLocalizedText();
                _errorPanel.ShowGenericErrorScreen(ErrorKey.GetLocalizedText(), errorMessage, InviteClient, "Common/TryAgain");
            }
        }
        /// <summary>
        /// Raised after a successful invitation. The empty delegate lets it be invoked without a
        /// null check.
        /// </summary>
        public event Action OnSuccessfulInvitation = delegate () { };

        public void Open()
        {
            _modal.Open();
            InitializeInviteClientUI();
        }
    }
}
