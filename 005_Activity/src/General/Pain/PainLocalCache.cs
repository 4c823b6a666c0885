using System.Collections.Generic;
using General.Configuration;
using General.Save;
using GlobalBehaviours;
using UnityEngine;

namespace General.Pain
{
    // Device-local cache of the user's pain log, kept so a device that knows it has a
    // pain log can show one before the live fetch lands. The portal is the source of truth.
    public static class PainLocalCache
    {
        /// <summary>
        /// Both keys go into the system save data, not the per-user save data, which is why the
        /// user ID is added to the key.
        /// </summary>
        const string KeyGroup   = "AIAgentCache";
        const string PainLogKey = "PainLog";

        static SaveData GetSaveData() => SaveData.GetSystemSaveData();

        // Per-user keys so one person's log can't leak onto a shared device.
        static string UserKey(string key) => $"{key}_{Global.UserSettings.LoggedInUser.ID}";

        public static void SavePainLog(List<PainLogEntry> painLog)
        {
            try
            {
                // Errors are logged and swallowed, so a failed save never interrupts the caller.
                GetSaveData().Save(KeyGroup, UserKey(PainLogKey), painLog);
                Debug.Log($"[Pain] Pain log cached locally ({painLog.Count} entries)");
            }
            catch (System.Exception e)
            {
                Debug.LogWarning($"[Pain] Failed to cache pain log: {e.Message}");
            }
        }

        // Null if no cached entries exist for the current user.
        public static List<PainLogEntry> LoadPainLog()
        {
            try
            {
                SaveData saveData = GetSaveData();
                string key = UserKey(PainLogKey);
                if (!saveData.KeyExists(KeyGroup, key)) return null;

                List<PainLogEntry> painLog = saveData.Load<List<PainLogEntry>>(KeyGroup, key);
                // An empty stored list is reported as null, the same as no cache, so callers can
                // treat non-null as holding at least one entry.
                if (painLog != null && painLog.Count > 0)
                {
                    Debug.Log($"[Pain] Pain log loaded from local cache ({painLog.Count} entries)");
                    return painLog;
                }
            }
            catch (System.Exception e)
            {
                Debug.LogWarning($"[Pain] Failed to load cached pain log: {e.Message}");
            }

            return null;
        }
    }
}
