/*
 * Sends a cancel-invitation request to the portal service when the attached button is clicked. The
 * request is for either the user of the enclosing client-list row or the global playing user. The
 * service answers through an asynchronous callback. On success it shows the returned message in
 * the success panel, notifies subscribers, and in client-list mode refreshes the row from the
 * modified user in the response. Failures are only logged.
 */
using UnityEngine;
using UnityEngine.UI;
using General.Extensions;
using System;
using General.Globals;
using GlobalBehaviours;
using OBTENEX.Portal.Contract.WCFModels;
using WCF;

namespace UI.Admin
{
    public class CancelInvitation : MonoBehaviour
    {
        [SerializeField]
        private GameObject _loadingBlocker;

        [SerializeField]
        private SuccessPanel _successPanel;

        /// <summary>
        /// Chooses the user source: true reads the user from the parent UserMenu, false uses
        /// Global.UserSettings.PlayingUser. The same flag later decides whether the row is
        /// refreshed.
        /// </summary>
        [SerializeField]
        private bool _useClientListUser;

        private global::General.Configuration.User _user;
        /// <summary>
        /// Starts with an empty delegate so it can be invoked without a null check when nobody has
        /// subscribed.
        /// </summary>
        public event Action OnCancelInvitation = delegate () { };

        protected void Start()
        {
            GetComponent<Button>().onClick.AddListener(ClickCancelInvitation);
        }

        private void ClickCancelInvitation()
        {
            // The user is resolved at click time rather than in Start, so it reflects whichever
            // user the menu holds at that moment.
            _user = _useClientListUser ? GetComponentInParent<UserMenu>().User : Global.UserSettings.PlayingUser;
            Singleton<PortalService>.Instance.CancelInvitationCommand(_user.ID, CancelInvitationCompleted);
        }

        private void CancelInvitationCompleted(Status status, WCFPingResponse response)
        {
            _loadingBlocker.SetActive(false);
            if (status == Status.Success)
            {
                _successPanel.SetText(response.Message);
                _successPanel.ShowUI();
                OnCancelInvitation();
                if (_useClientListUser)
                {
                    GetComponentInParent<UserMenu>().AdminPatientButton.SetPatientData(new global::General.Configuration.User(response.ModifiedUser));
                }
            }
            else
            {
                // Only a Failure that carries a response logs the server message. Other
                // non-success statuses, or a missing response, log the localized connection-error
                // text.
                if(status == Status.Failure && response != null)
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
