using General;
using General.Globals;
using General.JaltadorAnalytics;
using GlobalBehaviours;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace UI.ActivitySelection.UserPanel
{
    /// <summary>
    /// Sign-out entry points; an admin viewing as another user goes back to their own account
    /// rather than being logged out.
    /// </summary>
    public class SignOut : MonoBehaviour
    {
        [SerializeField] private Button _usernamePanelButton;

        private void Awake()
        {
            _usernamePanelButton.onClick.AddListener(SignOutUser);
        }

        public static void SignOutUser()
        {
            SignOutUser(false);
        }

        /// <summary>
        /// Force log-out and clear data completely, even when impersonating.
        /// WARN: Should only be used when deleting a user.
        /// </summary>
        public static void ForceFullSignOut()
        {
            SignOutUser(true);
        }

        private static void SignOutUser(bool forceFullSignOut)
        {
            // Note: Saving data to file is important in case the app is terminated unexpectedly.
            Global.SyncedUserSaveData.SaveUserSaveData();

            // In the admin scene a plain logout is used, since returning to the admin screen there
            // is not needed.
            var currentSceneName = Singleton<SceneControllers.SceneFlowManager>.Instance.GetCurrentSceneName();
            var isInAdminScene = currentSceneName == "AdminScene";
            if (forceFullSignOut || isInAdminScene)
            {
                // Simple log-out works fine for these scenarios, no need to go back to Admin Scene.
                ClearAndLogOut();
            }
            else if (GlobalBehaviours.Global.UserSettings.LoggedInUserIsAdmin 
                     && !GlobalBehaviours.Global.UserSettings.PlayingUserIsLoggedInUser)
            {
                // If logged in as an Admin account and impersonating a non-Admin user
                // Restore user context back to admin account
                GlobalBehaviours.Global.UserSettings.SetPlayingUserToBeSameAsLoggedInUser();

                // Returns to new Admin Scene using modules dropdown
                Singleton<SceneControllers.SceneFlowManager>.Instance.GoToAdminScreen(true);
            }
            else
            {
                // Ordinary users, and admins playing as themselves, are fully logged out.
                ClearAndLogOut();
            }

            //This is for the analytics when signing out of user
            //here we are trying to end the timer for home screen
            Singleton<AnalyticsManager>.Instance.StopTimer(AnalyticsManager.ScreenName.HomeScreen);
        }

        /// <summary>
        /// The user is cleared before the scene change so the login scene starts with no user
        /// loaded.
        /// </summary>
        private static void ClearAndLogOut()
        {
            ClearUser();
            Singleton<SceneControllers.SceneFlowManager>.Instance.GoToLoginScene(true);
        }

        public static void ClearUser(bool keepCurrentUsername = false)
        {
            Singleton<AppSettings>.Instance.ClearLoggedInUser(keepCurrentUsername);
            // Both logged-in and playing user are replaced by an empty user rather than left null.
            GlobalBehaviours.Global.UserSettings.SetLoggedInAndPlayingUser(new global::General.Configuration.User(), false);

            Singleton<GlobalBehaviour>.Instance.AuthController.SignOutOfGoogle();
        }
    }
}
