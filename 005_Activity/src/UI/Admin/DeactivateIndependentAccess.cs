/*
 * Confirmation modal that turns off independent access for the client held by the linked UserMenu.
 * Start wires the save button to the service request and the cancel button to closing the modal.
 * OnEnable fills the CLIENT_NAME localization parameter with the client's name. The asynchronous
 * completion hides the loading blocker. It then either reports success through the AdminController
 * and refreshes the client row, or routes the error to the error panel, and it closes the modal in
 * every case.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using WCF;
using OBTENEX.Portal.Contract.WCFModels;
using UI.General.Modal;
using General.Extensions;

namespace UI.Admin
{
    public class DeactivateIndependentAccess : MonoBehaviour
    {
        [SerializeField]
        private Modal _modal;

        [SerializeField]
        private AdminErrorPanel _errorPanel;

        [SerializeField]
        private Button _saveButton;

        [SerializeField]
        private Button _cancelButton;

        [SerializeField]
        private LocalizationParamsManager _params;

        [SerializeField]
        private UserMenu _userMenu;

        [SerializeField]
        private GameObject _loadingBlocker;

        [SerializeField]
        private AdminController _adminController;

        void Start()
        {
            _saveButton.onClick.AddListener(Deactivate);
            _cancelButton.onClick.AddListener(Close);
        }

        void OnEnable()
        {
            // Runs on each enable, so the confirmation text names the client the menu currently
            // holds, built as first name and last name joined by one space.
            _params.SetParameterValue("CLIENT_NAME", _userMenu.User.FirstName + " " + _userMenu.User.LastName);
        }

        private void Deactivate()
        {
            global::General.Globals.Singleton<PortalService>.Instance.DeactivateIndependentAccess(_userMenu.User.ID, DeactivateIndependentAccessComplete);
        }

        private void DeactivateIndependentAccessComplete(Status status, WCFPingResponse response)
        {
            _loadingBlocker.SetActive(false);
            if (status == Status.Success)
            {
                _adminController.SetTextForSuccessPanel(response.Message);
                _adminController.ShowSuccessPanel();
                _userMenu.AdminPatientButton.SetPatientData(global::General.Configuration.UserConvertor.ConvertToUser(response.ModifiedUser));
            }
            else if (status == Status.TransientFailure)
            {
                // A transient failure offers a retry that calls Deactivate again for the menu's
                // current user.
                _errorPanel.ShowConnectionErrorScreen(Deactivate);
            }

            else if (status == Status.Failure)
            {
                // A PAID_USER_NOT_PERMITTED error shows the server's message under the
                // active-subscription title with no retry action. Any other Failure shows a
                // generic error whose retry repeats the request.
                if (response != null && response.ErrorCode == WCFResponse.ErrorCodes.PAID_USER_NOT_PERMITTED)
                {
                    var message = response.Message;
                    _errorPanel.ShowSubscriptionErrorScreen("Admin/UserList/ActiveSubscription".GetLocalizedText(), message, null, "Common/TryAgain");
                }

                else
                {
                    var errorMessage = "Admin/UnExpectedError".GetLocalizedText();
                    _errorPanel.ShowGenericErrorScreen("Common/Error".GetLocalizedText(), errorMessage, Deactivate, "Common/TryAgain");
                }
            }
            // Reached for every status, so the modal closes even when an error panel has been
            // shown.
            _modal.Close();
        }

        public void Open()
        {
            _modal.Open();
        }

        public void Close()
        {
            _modal.Close();
        }
    }
}
