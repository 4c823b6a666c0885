using General.Globals;
using General.Save;
using GlobalBehaviours;
using UnityEngine;
using AIAgent;

namespace General.Avatars
{
    /// <summary>
    /// Controller for activating the AvatarSelectMenu when the user hasn't chosen their avatar settings,
    /// and syncing the data with remote. 
    /// </summary>
    public class AvatarSelectController : ValvotixMonoBehaviour
    {
        /// <summary>
        /// Reference to the avatar select menu UI. This should be hidden until the
        /// user needs to choose their avatar settings
        /// </summary>
        [SerializeField] private AvatarSelectMenu _selectMenu;

        protected override void Start()
        {
            base.Start();

            // Subscribed before any opening path, so a confirm made after a delayed open still
            // saves.
            _selectMenu.OnConfirm += SetAvatar;

            // While remote data is loading, the local save may be stale, so the decision to open
            // the menu waits until the sync finishes.
            if (Global.SyncedUserSaveData.LoadingRemoteSaveData)
            {
                Global.SyncedUserSaveData.OnRemoteDataSyncing += HandleRemoteDataSyncing;
            }
            else if (!AvatarSaveData.HasSavedData())
            {
                _selectMenu.Open();
            }
        }

        private void OnDestroy()
        {
            if (_selectMenu != null)
            {
                _selectMenu.OnConfirm -= SetAvatar;
            }
            
            // Global.SyncedUserSaveData may be gone at teardown, so unsubscribing is guarded.
            if (Global.HasUserSettings)
            {
                Global.SyncedUserSaveData.OnRemoteDataSyncing -= HandleRemoteDataSyncing;
            }
        }

        private void HandleRemoteDataSyncing(SyncStatus status)
        {
            // Started is not a final state, so the handler stays subscribed and waits for the next
            // status.
            if (status == SyncStatus.Started)
            {
                return;
            }

            Global.SyncedUserSaveData.OnRemoteDataSyncing -= HandleRemoteDataSyncing;
            
            // After a failed sync the menu stays closed, so a user is not asked to re-pick an
            // avatar that may already exist remotely.
            if (status == SyncStatus.Succeeded && !AvatarSaveData.HasSavedData())
            {
                _selectMenu.Open();
            }
        }

        private void SetAvatar(AvatarSettings settings)
        {
            AvatarSaveData.SaveAvatarSettings(settings);
            _selectMenu.Close();
            // The agent manager may not exist in this scene.
            Singleton<AIAgentManager>.Instance?.ActivateWidget();
        }
    }
}
