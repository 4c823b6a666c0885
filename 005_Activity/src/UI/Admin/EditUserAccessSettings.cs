/*
 * Modal for changing a client's login password, with a route to the deactivate-independent-access
 * panel. Save sends the user ID, password and confirmation to the portal service and shows the
 * loading blocker, and the completion hides it and handles the result. Success reports the server
 * message through the AdminController, deactivates this object and refreshes the client row from
 * the returned user. Failures either show field validators or go to the error panel.
 */
namespace UI.Admin
{
    using global::General.Extensions;
    using global::General.Globals;
    using OBTENEX.Portal.Contract.WCFModels;
    using UI.General.Modal;
    using UI.Form;
    using UnityEngine;
    using UnityEngine.UI;
    using WCF;

    public class EditUserAccessSettings : MonoBehaviour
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
        private Button _deactivateButton;

        [SerializeField]
        private DeactivateIndependentAccess _deactivateIndependentAccessPanel;

        [SerializeField]
        private UserMenu _userMenu;

        [SerializeField]
        private GameObject _loadingBlocker;

        [SerializeField]
        private TextFormField _password;

        [SerializeField]
        private TextFormField _confirmPassword;

        [SerializeField]
        private AdminController _adminController;

        void Start()
        {
            _saveButton.onClick.AddListener(EditAccess);
            _cancelButton.onClick.AddListener(Close);
            _deactivateButton.onClick.AddListener(OpenDeactivatePanel);
        }

        private void OpenDeactivatePanel()
        {
            // This modal closes before the deactivate panel opens, so the two are not shown
            // together.
            _modal.Close();
            _deactivateIndependentAccessPanel.Open();
        }

        private void EditAccess()
        {
            Singleton<PortalService>.Instance.EditLoginInfoCommand(
                _userMenu.User.ID,
                _password.Value,
                _confirmPassword.Value,
                EditUserAccessSettingsComplete);
            // The blocker is shown after the request is issued, and the completion hides it as its
            // first step.
            _loadingBlocker.SetActive(true);
        }

        private void EditUserAccessSettingsComplete(Status status, WCFEditLoginInfoResponse response)
        {
            _loadingBlocker.SetActive(false);
            if (status == Status.Success)
            {
                _adminController.SetTextForSuccessPanel(response.Message);
                _adminController.ShowSuccessPanel();
                gameObject.SetActive(false);
                _userMenu.AdminPatientButton.SetPatientData(new global::General.Configuration.User(response.ModifiedUser));
            }
            else if (status == Status.TransientFailure)
            {
                _errorPanel.ShowConnectionErrorScreen(EditAccess);
            }

            else if (status == Status.Failure)
            {
                // A Failure with a response shows only the first message for each of the two
                // fields. A field whose list is null or empty is left unchanged, and a null
                // response shows nothing.
                if (response != null)
                {
                    if (response.PasswordErrorMessages != null && response.PasswordErrorMessages.Length > 0)
                    {
                        _password.ShowValidator(response.PasswordErrorMessages[0]);
                    }
                    if (response.ConfirmPasswordErrorMessages != null && response.ConfirmPasswordErrorMessages.Length > 0)
                    {
                        _confirmPassword.ShowValidator(response.ConfirmPasswordErrorMessages[0]);
                    }
                }
            }
            else
            {
                // Statuses other than Success, TransientFailure and Failure end here with a
                // generic error and a retry.
                var errorMessage = "Admin/UnExpectedError".GetLocalizedText();
                _errorPanel.ShowGenericErrorScreen("Common/Error".GetLocalizedText(), errorMessage, EditAccess, "Common/TryAgain");
            }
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
