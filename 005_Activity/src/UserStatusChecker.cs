/*
 * Shows a prompt while the app settings mark the user as disabled and hides it otherwise,
 * following later changes through an event; the prompt's continue button goes to the login scene.
 */
using General;
using General.Globals;
using SceneControllers;
using UnityEngine;
using UnityEngine.UI;

public class UserStatusChecker : MonoBehaviour
{
    #region Inspector Refs

    [SerializeField]
    private GameObject _versionFoundPrompt;

    [SerializeField]
    private Button _continueButton;

    #endregion

    #region Unity Methods

    private void Start()
    {
        _continueButton.onClick.AddListener(ContinuePressed);
        Singleton<AppSettings>.Instance.UserDisabledStatusChangedEvent += UserStatusChanged;

        // Applies the current state at start as well as on later events.
        if (Singleton<AppSettings>.Instance.UserDisabled)
        {
            UserStatusChanged(Singleton<AppSettings>.Instance.UserDisabled);
            return;
        }

        ClosePrompt();
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// The flag is the disabled status sent by the event: true opens the prompt, false closes it.
    /// </summary>
    private void UserStatusChanged(bool hasNewVersion)
    {
        if (hasNewVersion)
        {
            OpenPrompt();
        }
        else
        {
            ClosePrompt();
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
        Singleton<SceneFlowManager>.Instance.GoToLoginScene(true);
    }

    private void OnDestroy()
    {
        // Unsubscribing is skipped when the settings instance is already gone.
        if (Singleton<AppSettings>.Instance != null)
        {
            Singleton<AppSettings>.Instance.UserDisabledStatusChangedEvent -= UserStatusChanged;
        }
    }

    #endregion
}
