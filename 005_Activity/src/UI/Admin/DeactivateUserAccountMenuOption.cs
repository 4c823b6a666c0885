/*
 * Client-menu option that deactivates the account of the user in the enclosing UserMenu. Selecting
 * it shows the loading blocker with localized text and sends the request, and the completion
 * callback handles each status. On success the patient list is refiltered, and the success panel
 * is queued to appear once the list has repopulated rather than immediately.
 */
using UnityEngine;

namespace UI.Admin
{
    using global::General.Configuration;
    using global::General.Extensions;
    using global::General.Globals;
    using OBTENEX.Portal.Contract.WCFModels;
    using WCF;

    public class DeactivateUserAccountMenuOption : PatientMenuOption
    {
        [SerializeField]
        private AdminController _adminController;

        [SerializeField]
        private AdminPatientList _patientList;

        [SerializeField]
        private LoadingBlocker loadingBlocker;

        [SerializeField]
        private AdminErrorPanel _errorPanel;

        protected override void OnPatientMenuOptionSelected()
        {
            loadingBlocker.SetLoadingText("Admin/UserList/DeactivatingUser".GetLocalizedText());
            // On the success path this method's blocker stays visible, while each error branch
            // below hides it.
            loadingBlocker.Show(true);
            User user = GetComponentInParent<UserMenu>().User;
            Singleton<PortalService>.Instance.DeactivateAccountCommand(user.ID, DeactivateUserComplete);
        }

        private void DeactivateUserComplete(Status status, WCFPingResponse response)
        {
            if (status == Status.Success)
            {
                _adminController.FilterPatientList("Admin/UserList/DeactivatingUser".GetLocalizedText());
                _adminController.SetTextForSuccessPanel(response.Message);
                // Subscribing ShowSuccessPanel to list repopulation defers the message until the
                // filtered list is rebuilt. The next line removes that subscription when the
                // success panel is shown, so later repopulations no longer trigger it.
                _patientList.OnPopulatePatientListComplete += _adminController.ShowSuccessPanel;
                _adminController.OnShowSuccessPanel += () => _patientList.OnPopulatePatientListComplete -= _adminController.ShowSuccessPanel;
                return;
            }
            if (status == Status.TransientFailure)
            {
                // The retry calls OnPatientMenuOptionSelected, which shows the blocker again and
                // resends the request for the menu's current user.
                _errorPanel.ShowConnectionErrorScreen(OnPatientMenuOptionSelected);
                loadingBlocker.Show(false);
                return;
            }
            if (status == Status.Failure)
            {
                string message;
                // PAID_USER_NOT_PERMITTED shows the server message under the active-subscription
                // title with no retry. Other failures get a generic error with a retry.
                if (response != null && response.ErrorCode == WCFResponse.ErrorCodes.PAID_USER_NOT_PERMITTED)
                {
                    message = response.Message;
                    _errorPanel.ShowSubscriptionErrorScreen("Admin/UserList/ActiveSubscription".GetLocalizedText(), message, null, "Common/TryAgain");
                    loadingBlocker.Show(false);
                    return;
                }

                string errorMessage = "Admin/UnExpectedError".GetLocalizedText();
                _errorPanel.ShowGenericErrorScreen("Common/Error".GetLocalizedText(), errorMessage, OnPatientMenuOptionSelected, "Common/TryAgain");
                loadingBlocker.Show(false);
            }
        }
    }
}
