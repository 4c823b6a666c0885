/*
 * Client-menu option that reactivates the account of the user in the enclosing UserMenu. Selecting
 * it shows the loading blocker and sends the request. On success the patient list is refiltered
 * and the success panel is deferred until the list repopulates, with that subscription removed
 * once the panel shows. On any other status the blocker is hidden and the outcome is only logged.
 */
using UnityEngine;

namespace UI.Admin
{
    using global::General.Extensions;
    using global::General.Globals;
    using OBTENEX.Portal.Contract.WCFModels;
    using WCF;

    public class ReactivateUserAccountMenuOption : PatientMenuOption
    {
        [SerializeField]
        private AdminController _adminController;
        [SerializeField]
        private AdminPatientList _patientList;

        [SerializeField]
        private LoadingBlocker loadingBlocker;
        
        protected override void OnPatientMenuOptionSelected()
        {
            loadingBlocker.SetLoadingText("Admin/UserList/ReactivatingUser".GetLocalizedText());
            loadingBlocker.Show(true);
            Singleton<PortalService>.Instance.ReactivateAccountCommand(
                GetComponentInParent<UserMenu>().User.ID, ReactivateUserComplete);
        }

        private void ReactivateUserComplete(Status status, WCFPingResponse response)
        {
            if (status == Status.Success)
            {
                _adminController.FilterPatientList("Admin/UserList/ReactivatingUser".GetLocalizedText());
                _adminController.SetTextForSuccessPanel(response.Message);
                _patientList.OnPopulatePatientListComplete += _adminController.ShowSuccessPanel;
                _adminController.OnShowSuccessPanel += () => _patientList.OnPopulatePatientListComplete -= _adminController.ShowSuccessPanel;
            }
            else
            {
                loadingBlocker.Show(false);
                // A Failure carrying a response logs the server message as an error. Anything else
                // logs the localized connection-error text.
                if (status == Status.Failure && response != null)
                {
                    Debug.LogError(response.Message);
                }
                else
                {
                    Debug.Log("Admin/ConnectionErrorTitle".GetLocalizedText() + " " + "Admin/ConnectionErrorMessage".GetLocalizedText());
                }
            }
        }
    }
}
