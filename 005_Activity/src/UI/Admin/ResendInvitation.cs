/*
 * Button behaviour that asks the portal service to resend a client's invitation, in one of two
 * modes. In client-list mode it reads the user from the parent UserMenu, shows and hides the
 * loading blocker itself, and refreshes the row on success. Otherwise it uses the global playing
 * user and reports completion to a CallbackButton on the same object. Success shows the invitation
 * pop-up, and connection-type failures offer a retry.
 */
using UnityEngine;
using UnityEngine.UI;
using General.Extensions;
using General.Globals;
using GlobalBehaviours;
using WCF;
using OBTENEX.Portal.Contract.WCFModels;

namespace UI.Admin
{
    public class ResendInvitation : MonoBehaviour
    {
        [SerializeField]
        private LoadingBlocker _loadingBlocker;

        [SerializeField]
        private InviteClientSuccessPopUp _successPopUp;

        [SerializeField]
        private AdminErrorPanel _errorPopUp;

        [SerializeField]
        private bool _useClientListUser;

        private global::General.Configuration.User _user;
        private UI.ActivitySelection.UserPanel.CallbackButton _callbackButton;

        protected void Start()
        {
            GetComponent<Button>().onClick.AddListener(ClickResendInvitation);
            if (!_useClientListUser)
            {
                // Only the non-list mode needs the CallbackButton, because its completion reports
                // to that button instead of the loading blocker.
                _callbackButton = GetComponent<UI.ActivitySelection.UserPanel.CallbackButton>();
            }
        }

        private void ClickResendInvitation()
        {
            _user = _useClientListUser ? GetComponentInParent<UserMenu>().User : Global.UserSettings.PlayingUser;
            Singleton<PortalService>.Instance.ResendInvitationCommand(_user.ID, ResendInvitationCompleted);
            if (_useClientListUser)
            {
                _loadingBlocker.SetLoadingText("Common/Loading...".GetLocalizedText());
                _loadingBlocker.gameObject.SetActive(true);
            }
        }

        private void ResendInvitationCompleted(Status status, WCFPingResponse response)
        {
            // A destroyed component compares equal to null under Unity's equality, so callbacks
            // that arrive after destruction are dropped.
            if (this == null)
            {
                return;
            }

            bool success = status == Status.Success;
            if (_useClientListUser)
            {
                _loadingBlocker.gameObject.SetActive(false);
            }
            else
            {
                _callbackButton.OnOperationComplete(success);
            }
            if (success)
            {
                _successPopUp.ShowUI(_user, true);
                if (_useClientListUser)
                {
                    GetComponentInParent<UserMenu>().AdminPatientButton.SetPatientData(new global::General.Configuration.User(response.ModifiedUser));
                }
            }
            else
            {
                // A Failure with a response logs the server message and returns. Any other
                // non-success offers a retry that resends for the user resolved at that click,
                // then logs the connection-error text.
                if(status == Status.Failure && response != null)
                {
                    Debug.LogError(response.Message);
                    return;
                }
                else
                {
                    _errorPopUp.ShowConnectionErrorScreen(ClickResendInvitation);
                }
                Debug.Log("Admin/ConnectionErrorTitle".GetLocalizedText() + " " + "Admin/ConnectionErrorMessage".GetLocalizedText());
            }
        }
    }
}
