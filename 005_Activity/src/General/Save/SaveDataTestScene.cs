/*
 * Debug screen for user save data. Each frame it shows the shared SyncedUserSaveData's
 * last-modified time and sit-to-stand count, and its public methods change that count, save, or
 * load locally or through PortalService.
 */
using System;
using TMPro;
using UnityEngine;

namespace General.Save
{
    public class SaveDataTestScene : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text _curTimestamp;
        [SerializeField]
        private TMP_Text _curValue;

        private void Awake()
        {
            // The value read is discarded; only the access to Instance matters here.
            _ = General.Globals.Singleton<GlobalBehaviours.GlobalBehaviour>.Instance;
        }

        private void Update()
        {
            // Data stays null until a local load has run, so the not-loaded text shows until then.
            if (GlobalBehaviours.Global.SyncedUserSaveData?.Data != null)
            {
                _curTimestamp.text = GlobalBehaviours.Global.SyncedUserSaveData.LastModifiedUtc.ToString("u");
                _curValue.text = $"Cur value: {GlobalBehaviours.Global.SyncedUserSaveData.Data.Assessment.NumSitToStand}";
            }
            else
            {
                _curTimestamp.text = "User data not loaded";
                _curValue.text = "";
            }
        }

        public void Save()
        {
            GlobalBehaviours.Global.SyncedUserSaveData.SaveUserSaveData();
        }

        public void SaveRemote()
        {
            // Sends the current data stamped with the present UTC time and no callback, so neither
            // LastModifiedUtc nor the local file is updated from the reply.
            General.Globals.Singleton<WCF.PortalService>.Instance.SaveUserDataCommand(GlobalBehaviours.Global.SyncedUserSaveData.Data, DateTime.UtcNow, null);
        }

        public void LoadLocal()
        {
            GlobalBehaviours.Global.SyncedUserSaveData.LoadLocalUserSaveData(false, GlobalBehaviours.Global.UserSettings.PlayingUser);
        }

        public void LoadRemote()
        {
            GlobalBehaviours.Global.SyncedUserSaveData.LoadRemoteUserSaveData();
        }

        public void Increment()
        {
            // Changes only the data in memory. Save must be called to write the change to disk and
            // update the timestamp.
            GlobalBehaviours.Global.SyncedUserSaveData.Data.Assessment.NumSitToStand++;
        }
    }
}
