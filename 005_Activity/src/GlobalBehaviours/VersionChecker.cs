/*
 * Opens or closes an update-required modal according to AppSettings' flag for a newer version.
 * Start subscribes to changes of that flag, opens the modal if the flag is already set, and
 * otherwise closes it explicitly. OnDestroy unsubscribes only while the AppSettings singleton
 * still exists.
 */
using General;
using General.Globals;
using UI.Login;
using UnityEngine;

namespace GlobalBehaviours
{
    public class VersionChecker : MonoBehaviour
    {
        [SerializeField] private UpdateRequiredModal _modal;

        private void Start()
        {
            Singleton<AppSettings>.Instance.VersionAvailabilityChangedEvent += VersionAvailabilityChanged;

            // Both branches end up matching the modal to the flag. The direct call covers the case
            // where the flag was already true before this object subscribed.
            if (Singleton<AppSettings>.Instance.NewVersionAvailable)
                VersionAvailabilityChanged(Singleton<AppSettings>.Instance.NewVersionAvailable);
            else
            {
                ClosePrompt();
            }
        }

        private void VersionAvailabilityChanged(bool hasNewVersion)
        {
            if (hasNewVersion) OpenPrompt();
            else ClosePrompt();
        }

        private void OpenPrompt()
        {
            _modal.Open();
        }

        private void ClosePrompt()
        {
            _modal.Close();
        }

        private void OnDestroy()
        {
            if (Singleton<AppSettings>.Instance != null)
                Singleton<AppSettings>.Instance.VersionAvailabilityChangedEvent -= VersionAvailabilityChanged;
        }
    }
}
