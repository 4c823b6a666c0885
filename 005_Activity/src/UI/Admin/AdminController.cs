/*
 * Drives the admin client-list screen. On start it requests the active users from the portal
 * service behind a loading blocker, and fills the patient list when the callback returns; failures
 * show a retry message or an error panel instead. Picking a listed user, or a new user the add
 * panel reports with auto-login, sets that user as the playing user, asks the portal to reactivate
 * the account and moves to the activity select home screen. Continuing as admin plays as the
 * logged-in user instead. The filter dropdown re-requests the list and stays disabled until the
 * list reports that it has finished populating.
 */
using System;
using General;
using General.Configuration;
using General.Debugging;
using General.Extensions;
using General.Globals;
using General.JaltadorAnalytics;
using GlobalBehaviours;
using SceneControllers;
using OBTENEX.Portal.Contract.WCFModels;
using OBTENEX.Portal.Lib;
using TMPro;
using UI.ActivitySelection;
using UI.General.Modal;
using UnityEngine;
using UnityEngine.UI;
using WCF;
using WCF.Commands;
using Object = UnityEngine.Object;
using UI.Form;
using UI.Admin.EditAddPatient;

namespace UI.Admin
{
    public class AdminController : ValvotixMonoBehaviour
    {
        [SerializeField] private AdminPatientList _patientList;
        [SerializeField] private AdminPatientAddPanel _patientAddPanel;
        [SerializeField] private AdminPatientAddPanel _patientAddPanelLowRom;
        [SerializeField] private Button _continueAsAdminButton;
        [SerializeField] private Button _addUserButton;
        [SerializeField] private LoadingBlocker _loadingIcon;
        [SerializeField] private AdminErrorPanel _errorPanel;
        [SerializeField] private TMP_Dropdown FilterClientList;
        [SerializeField] private SuccessPanel _successPanel;
        [SerializeField] private ClientListErrorMessage _clientListErrorMessage;
        
        public event Action OnShowSuccessPanel = () => { };

        /// <summary>
        /// Returns the low range-of-motion panel only when that debug flag is on and the panel is
        /// assigned; otherwise it returns the standard panel. Start subscribes to whichever panel
        /// this returns at that moment.
        /// </summary>
        private AdminPatientAddPanel PatientAddPanel
        {
            get
            {
                if (DebugUtils.LowRomEnabled && _patientAddPanelLowRom != null)
                {
                    return _patientAddPanelLowRom;
                }
                return _patientAddPanel;
            }
        }

        protected override void Start()
        {
            base.Start();
            RequestPatientData();
            
            _patientList.UserSelectedEvent += PatientSelected;
            _continueAsAdminButton.onClick.AddListener(ContinueAsAdmin);
            _addUserButton.onClick.AddListener(AddUser);

            PatientAddPanel.Close();
            PatientAddPanel.NewUserAddedEvent += CreatedNewUser;

            // Added in this order because FilterPatientList casts the selected index straight to
            // UserListFilterBy, so indices 0, 1 and 2 must follow that enum's order.
            var newOptions = new System.Collections.Generic.List<TMP_Dropdown.OptionData>
            {
                new TMP_Dropdown.OptionData(StringExtensions.GetLocalizedText("Admin/UserList/ActiveUsers")),
                new TMP_Dropdown.OptionData(StringExtensions.GetLocalizedText("Admin/UserList/DeactivatedUsers")),
                new TMP_Dropdown.OptionData(StringExtensions.GetLocalizedText("Admin/UserList/AllUsers"))
            };

            FilterClientList.AddOptions(newOptions);
            // The index passed in is ignored; FilterPatientList reads FilterClientList.value
            // itself.
            FilterClientList.onValueChanged.AddListener(x => FilterPatientList(StringExtensions.GetLocalizedText("Admin/UserList/LoadingClients")));

            // Population runs as a coroutine, so the blocker and dropdown are released here on
            // completion, not when the response arrives.
            _patientList.OnPopulatePatientListComplete += SetPatientListInteractable;
        }

        /// <summary>
        /// With autoLogin the new user is played at once and the scene is left; otherwise it is
        /// appended to the list and scrolled into view. The add panel in this document always
        /// passes true.
        /// </summary>
        private void CreatedNewUser(User newUser, bool autoLogin)
        {
            if (autoLogin)
            {
                PatientSelected(newUser);
            }
            else
            {
                _patientList.AddUser(newUser);
                _patientList.ScrollTo(newUser);
            }
        }

        /// <summary>
        /// The playing user is set before leaving. The reactivation request is fire-and-forget: its
        /// result is only logged, and the scene change does not wait for it.
        /// </summary>
        private void PatientSelected(User user)
        {
            Global.UserSettings.SetPlayingUser(user);
            ReactivateUser(user);
            ContinueAppFlow();
        }

        /// <summary>
        /// Always asks for the Active filter, whatever the dropdown shows. Both failure paths in
        /// GetUserList use it as their retry callback.
        /// </summary>
        private void RequestPatientData()
        {
            _loadingIcon.SetLoadingText(StringExtensions.GetLocalizedText("Admin/UserList/LoadingClients"));
            _loadingIcon.Show(true);
            Singleton<PortalService>.Instance.GetUserList(WCFUserListRequest.UserListFilterBy.Active, GetUserList);
        }

        /// <summary>
        /// Disables the dropdown so no second request starts before SetPatientListInteractable
        /// re-enables it. An analytics click event is sent on every call.
        /// </summary>
        public void FilterPatientList(string loadingMessageOnFilter)
        {
            _loadingIcon.SetLoadingText(loadingMessageOnFilter);
            _loadingIcon.Show(true);
            FilterClientList.interactable = false;
            Singleton<PortalService>.Instance.GetUserList((WCFUserListRequest.UserListFilterBy)FilterClientList.value, GetUserList);
            Singleton<AnalyticsManager>.Instance.SendButtonClickedEvent("Filter Client List");
        }

        private void GetUserList(WCF.Status status, WCFUserListResponse listResponse)
        {
            if (this == null)
            {
                // The user navigated away (e.g. logged out) before the WCF request finished.
                // The MonoBehaviour is destroyed, so touching it below would throw.
                Debug.Log("GetUserList returned response but AdminController has been destroyed.");
                return;
            }

            switch (status)
            {
                case WCF.Status.TransientFailure:
                    _patientList.ClearPatientList();
                    _clientListErrorMessage.ShowRetryConnectionMessage(true, RequestPatientData);
                    _loadingIcon.Show(false);
                    break;

                case WCF.Status.Failure:
                    _patientList.ClearPatientList();
                    // A failure with no response body falls back to the localized unexpected-error
                    // text.
                    string message = listResponse != null ? listResponse.Message : StringExtensions.GetLocalizedText("Admin/UnExpectedError");
                    _errorPanel.ShowGenericErrorScreen(StringExtensions.GetLocalizedText("Common/Error"), message, RequestPatientData);
                    _loadingIcon.Show(false);
                    break;

                case WCF.Status.Success:
                    // A null response or null list becomes an empty array, so the no-clients check
                    // and population still run.
                    var userList = (listResponse != null && listResponse.UserList != null)
                        ? UserConvertor.ConvertToUsers(listResponse.UserList)
                        : Array.Empty<User>();
                    // The no-clients message shows only for an empty result outside the
                    // Deactivated filter. For example, Active with 0 users shows it, while
                    // Deactivated with 0 users hides it. The blocker stays up until population
                    // completes.
                    _clientListErrorMessage.ShowNoClientsMessage(FilterClientList.value != (int)WCFUserListRequest.UserListFilterBy.Deactivated && userList.Length == 0);
                    PopulatePatients(userList);
                    break;
            }
        }

        private void PopulatePatients(User[] patients)
        {
            // Cleared first so that repeated filtering does not append to the previous entries.
            _patientList.ClearPatientList();
           StartCoroutine(_patientList.PopulateList(patients));
        }

        private void SetPatientListInteractable()
        {
            // Hides the blocker by deactivating its GameObject rather than through Show(false).
            _loadingIcon.gameObject.SetActive(false);
            FilterClientList.interactable = true;
        }

        public void ContinueAsAdmin()
        {
            // Plays as the logged-in admin; no reactivation request is sent on this path.
            Global.UserSettings.SetPlayingUserToBeSameAsLoggedInUser();
            ContinueAppFlow();
        }

        private void ReactivateUser(User user)
        {
            Singleton<PortalService>.Instance.ReactivateAccountCommand(user.ID, (status, _response) => { Debug.Log($"User reactivated success: {status == Status.Success}"); });
        }
        
        private void ContinueAppFlow()
        {
            Singleton<SceneFlowManager>.Instance.GoToActivitySelectScreen(ActivitySelectMenuState.HomeScreen);
        }

        public void AddUser()
        {
            PatientAddPanel.Open();
        }

        public void ShowSuccessPanel()
        {
            _successPanel.ShowUI();
            // The handler defaults to an empty lambda, so invoking it without subscribers does not
            // throw.
            OnShowSuccessPanel();
        }

        public void SetTextForSuccessPanel(string text)
        {
            _successPanel.SetText(text);
        }
    }
}
