/*
 * Confirms and carries out deletion of the playing user's account from a modal. The delete button
 * is enabled only while an API token is valid and the typed text matches a localized confirmation
 * phrase, ignoring case. A successful delete removes the matching entry from the local user list.
 * An admin who deleted their own account is then cleared and sent to login; otherwise
 * SignOut.SignOutUser runs. The modal clears its input and status when it closes or the active
 * scene changes.
 */
using General;
using General.Configuration;
using General.Extensions;
using General.Globals;
using System.Collections.Generic;
using System.Linq;
using UI.General.Modal;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using WCF;
using TMPro;

namespace UI.ActivitySelection.UserPanel
{
    public class DeleteAccountModal : Modal
    {
        [SerializeField] private TMP_InputField _inputField;
        [SerializeField] private Button _button;
        [SerializeField] private TMP_Text _statusText;
        /// <summary>
        /// A localization key; the phrase the user must type is its localized text, not the key
        /// itself.
        /// </summary>
        private const string RequiredInput = "Options/AccountDeleteRequiredText";
        private bool _isDeleting;

        /// <summary>
        /// Captured at click time so the success handler removes the local entry of the account
        /// that was deleted.
        /// </summary>
        private string _deletingEmail;

        protected override void Start()
        {
            base.Awake();
            _button.onClick.AddListener(OnClick);
            _inputField.onValueChanged.AddListener(OnInputChanged);

            Clear();

            // Clears the input and status each time the modal closes, so confirmation text is not
            // kept for the next opening.
            OnClose += Clear;
            SceneManager.activeSceneChanged += OnSceneChange;
        }

        /// <summary>
        /// Clears the status as soon as the user types, which removes failure messages and the user
        /// summary until Update writes it again.
        /// </summary>
        private void OnInputChanged(string a)
        {
            _statusText.text = string.Empty;
        }

        protected override void Update()
        {
            base.Update();
            // Without a valid token, this check runs before the confirmation check, so the button
            // stays disabled whatever is typed.
            if (!Singleton<AppSettings>.Instance.HasValidApiToken)
            {
                _statusText.text = "Options/NotLoggedIn".GetLocalizedText();
                _button.interactable = false;
                return;
            }

            // Update only when not deleting
            if (!_isDeleting)
            {
                var text = RequiredInput.GetLocalizedText();
                // Example: if the localized phrase is "DELETE", typing "delete" also enables the
                // button.
                var isExpectedInput = string.Equals(_inputField.text, text, System.StringComparison.OrdinalIgnoreCase);
                _button.interactable = isExpectedInput;
                if (_button.interactable)
                {
                    var userInfo = GlobalBehaviours.Global.UserSettings.PlayingUser;
                    // Shows whose account would be deleted once the confirmation matches.
                    _statusText.text = $"{userInfo.Email} - {userInfo.FirstName} {userInfo.LastName}";
                }
            }
        }

        void OnDestroy()
        {
            SceneManager.activeSceneChanged -= OnSceneChange;
        }

        private void OnSceneChange(Scene current, Scene next)
        {
            Clear();
        }

        public void Clear()
        {
            _statusText.text = string.Empty;
            _inputField.text = string.Empty;
            _button.interactable = false;
        }

        private void OnClick()
        {
            var user = GlobalBehaviours.Global.UserSettings.PlayingUser;
            var userID = user.ID;
            _deletingEmail = user.Email;
            Debug.Log($"Deleting account: {user.ID}");

            Singleton<PortalService>.Instance.DeleteAccountCommand(userID, OnDeleteComplete);

            // Set after the request is issued and cleared at the end of OnDeleteComplete.
            _isDeleting = true;
        }

        private void OnDeleteComplete(Status status, OBTENEX.Portal.Contract.WCFModels.WCFPingResponse response)
        {
            Debug.Log($"Delete account: {status} | {response?.User?.Email}");

            // Runs first for every outcome; the failure branches then write their message into the
            // cleared status text.
            Clear();

            switch (status)
            {
                case Status.Success:
                    // Remove user from local save data
                    var users = UserManager.Users.ToList();
                    // The local entry is matched by Username against the captured email. If none
                    // matches, the local list is left unchanged.
                    var deletedUser = users.FirstOrDefault(u => u.Username == _deletingEmail);
                    if (deletedUser != null)
                    {
                        users.Remove(deletedUser);
                        UserManager.Users = users;
                    }

                    // Only an admin who is playing as themselves takes this path; an admin playing
                    // as another user falls through to SignOutUser.
                    if (GlobalBehaviours.Global.UserSettings.LoggedInUserIsAdmin &&
                        GlobalBehaviours.Global.UserSettings.PlayingUserIsLoggedInUser)
                    {
                        // Admin deleted their own account
                        SignOut.ClearUser();
                        Singleton<SceneControllers.SceneFlowManager>.Instance.GoToLoginScene(false);
                        // An admin deleting their own account is cleared and sent to login without
                        // going through SignOutUser.
                        break;
                    }

                    // For an admin who was playing as another user, SignOutUser restores the admin
                    // as the playing user and returns to the admin screen, unless the current
                    // scene is the admin scene, in which case it logs out. Everyone else is logged
                    // out.
                    SignOut.SignOutUser();
                    break;

                case Status.Failure:
                    _statusText.text = "Failed to delete account";
                    break;
                case Status.TransientFailure:
                    _statusText.text = "Login/Warnings/NoInternetError".GetLocalizedText();
                    break;
                default:
                    _statusText.text = "Unexpected error";
                    break;
            }

            // Reset for every status, so Update re-checks the confirmation text; after Clear the
            // text is empty, so the button stays disabled.
            _isDeleting = false;
        }
    }

}
