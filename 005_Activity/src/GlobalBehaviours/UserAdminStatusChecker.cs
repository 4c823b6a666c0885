/*
 * Shows a prompt whenever the logged-in user's upgrade status is anything other than None, and
 * hides it when the status returns to None. Start applies the current status before subscribing to
 * later changes. The continue button refreshes the current scene and then sets the status back to
 * None.
 */
using General.Save;
using General.Globals;
using SceneControllers;
using UnityEngine;
using UnityEngine.UI;

namespace GlobalBehaviours
{
    public class UserAdminStatusChecker : MonoBehaviour
    {
        [SerializeField] private GameObject _versionFoundPrompt;

        [SerializeField] private Button _continueButton;

        private void Start()
        {
            _continueButton.onClick.AddListener(ContinuePressed);

            // Applying the present status before subscribing makes the prompt correct from the
            // first frame, even if no change event fires later.
            ReactToStatusChange(Global.UserSettings.LoggedInUserUpgradeStatus);
            Global.UserSettings.LoggedInUserUpgradeStatusChanged += ReactToStatusChange;
        }

        private void ReactToStatusChange(UserSettings.UserUpgradeStatus status)
        {
            if (status == UserSettings.UserUpgradeStatus.None)
                ClosePrompt();
            else
            {
                OpenPrompt();
            }
        }

        private void OpenPrompt()
        {
            _versionFoundPrompt.gameObject.SetActive(true);
        }

        private void ClosePrompt()
        {
            _versionFoundPrompt.gameObject.SetActive(false);
        }

        private void ContinuePressed()
        {
            SceneFlowManager.Instance.RefreshScene(false);
            // Setting the status to None is the value ReactToStatusChange treats as closing the
            // prompt. The scene refresh is requested first.
            Global.UserSettings.LoggedInUserUpgradeStatus = UserSettings.UserUpgradeStatus.None;
        }

        private void OnDestroy()
        {
            if (Global.HasUserSettings)
            {
                Global.UserSettings.LoggedInUserUpgradeStatusChanged -= ReactToStatusChange;
            }
        }
    }
}
