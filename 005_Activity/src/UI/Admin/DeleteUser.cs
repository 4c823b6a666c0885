/*
 * Confirmation modal that deletes the account of the user held by the linked UserMenu. Save shows
 * the loading blocker and sends the delete request, and cancel closes the modal. The completion
 * hides the blocker. On success it refilters the patient list and defers the success panel until
 * the list repopulates. Errors go to the error panel with a retry that repeats the request. The
 * modal is closed after any outcome.
 */
using General.Extensions;
using UI.General.Modal;
using UnityEngine;
using UnityEngine.UI;
using WCF;
using OBTENEX.Portal.Contract.WCFModels;

namespace UI.Admin
{
    public class DeleteUser : MonoBehaviour
    {
        [SerializeField]
        private Modal _modal;

        [SerializeField]
        private AdminErrorPanel _errorPanel;

        [SerializeField]
        private AdminController _adminController;

        [SerializeField]
        private AdminPatientList _patientList;

        [SerializeField]
        private Button _saveButton;

        [SerializeField]
        private Button _cancelButton;

        [SerializeField]
        private UserMenu _userMenu;

        [SerializeField]
        private LoadingBlocker _loadingBlocker;

        void Start()
        {
            _saveButton.onClick.AddListener(Delete);
            _cancelButton.onClick.AddListener(Close);
        }

        private void Delete()
        {
            _loadingBlocker.SetLoadingText("Admin/UserList/DeletingUser".GetLocalizedText());
            _loadingBlocker.Show(true);
            // The user ID is read when the request is sent, so a retry from the error panel uses
            // whatever user the menu holds at that time.
            global::General.Globals.Singleton<PortalService>.Instance.DeleteAccountCommand(_userMenu.User.ID, DeleteUserComplete);
        }

        private void DeleteUserComplete(Status status, WCFPingResponse response)
        {
            _loadingBlocker.Show(false);
            if (status == Status.Success)
            {
                _adminController.FilterPatientList("Admin/UserList/DeletingUser".GetLocalizedText());
                _adminController.SetTextForSuccessPanel(response.Message);
                // The success panel waits for the list to finish repopulating. The handler added
                // next unsubscribes it once the panel has been shown, so later repopulations no
                // longer trigger it.
                _patientList.OnPopulatePatientListComplete += _adminController.ShowSuccessPanel;
                _adminController.OnShowSuccessPanel += () => _patientList.OnPopulatePatientListComplete -= _adminController.ShowSuccessPanel;
            }
            else if (status == Status.TransientFailure)
            {
                _errorPanel.ShowConnectionErrorScreen(Delete);
            }
            else
            {
                // Every non-success status other than TransientFailure, including Failure, lands
                // here.
                var errorMessage = "Admin/UnExpectedError".GetLocalizedText();
                _errorPanel.ShowGenericErrorScreen("Common/Error".GetLocalizedText(), errorMessage, Delete, "Common/TryAgain");
            }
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
