/*
 * Keeps one user's save data in memory and reconciles a local ES3 file with a remote copy held
 * through PortalService. LoadLocalUserSaveData picks the user's SaveData and either reads the file
 * or sets up empty placeholder data that has to wait for a sync. SyncSaveData then compares the
 * local last-modified time and SaveId with the values on the playing user, and either pulls the
 * remote data, pushes the local data, or only aligns the timestamps. Remote loads and saves run
 * asynchronously: in-flight flags with start times block overlapping requests, and the callbacks
 * write the result to disk and set LastModifiedUtc to the server's timestamp.
 */
using System;
using General.Configuration;
using General.Save.Compatibility;
using General.Utilities;
using OBTENEX.Portal.Contract.WCFModels;
using UnityEngine;
using WCF;

// SyncedUserSaveData is used in custom compiled DLL - DO NOT RENAME
namespace General.Save
{
    public class SyncedUserSaveData
    {
        public UserSaveData Data { get; private set; }
        public DateTime LastModifiedUtc { get; private set; }
        public SaveData SaveDataManager { get; private set; }

        public const string UserSaveDataGroup = "UserSaveData";
        public const string UserSaveDataKey = "Data";
        /// <summary>
        /// Set when no local file was found. While it is true, SaveUserSaveData refuses to write,
        /// so the empty placeholder cannot replace real data, and SyncSaveData takes the first-sync
        /// path.
        /// </summary>
        private bool _tempDataWaitingForSync = false;
        /// <summary>
        /// In-flight flags for remote requests, cleared in the callbacks. The matching time fields
        /// let a new request through once 10 seconds have passed since the last one started.
        /// </summary>
        private bool _loadingRemoteSaveData = false;
        private DateTimeOffset _remoteSaveDataLoadTime;
        private bool _savingRemoteSaveData = false;
        private DateTimeOffset _remoteSaveDataSaveTime;
        /// <summary>
        /// For example, a load started at 12:00:00 blocks repeat requests until 12:00:10. A request
        /// after that is sent even if the first one never answered.
        /// </summary>
        private const int RequestMinSecIfInProgress = 10;

        public event Action<SyncStatus> OnRemoteDataSyncing;
        public bool LoadingRemoteSaveData => _loadingRemoteSaveData;

        public void LoadLocalUserSaveData(bool isSignUp, User playingUser)
        {
            _savingRemoteSaveData = false; // assume that save remote has failed if we're re-loading local data
            Debug.Log("[SaveData] Loading local user save data");
            SaveDataManager = GetSaveDataManager(playingUser);

            // On sign-up any existing file is ignored and placeholder data is used instead.
            if (!isSignUp && SaveDataManager.KeyExists(UserSaveDataGroup, UserSaveDataKey))
            {
                (Data, LastModifiedUtc) = LoadLocalUserSaveData(SaveDataManager);
                _tempDataWaitingForSync = false;
            }
            else
            {
                Debug.Log($"[SaveData] No local save data found. Waiting for remote data");
                Data = new UserSaveData();
                // MinValue marks the data as never saved; SyncSaveData checks remote timestamps
                // against the same value.
                LastModifiedUtc = DateTime.MinValue.ToUniversalTime();
                _tempDataWaitingForSync = true;
            }
        }

        private SaveData GetSaveDataManager(User playingUser)
        {
            // Users without the data needed for saving share the system save location.
            if (!playingUser.HasDataNecessaryForSaving)
            {
                Debug.Log("[SaveData] Invalid user SaveData. Default to system settings");
                return SaveData.GetSystemSaveData();
            }

            return new SaveData(SaveDataPath.GetUserSavePath(playingUser));
        }

        /// <summary>
        /// A local load has to come first, and this method runs one itself when no data is loaded
        /// or the user has changed. Remote and local data are then compared by timestamp, with a
        /// one-second tolerance, and by SaveId.
        /// </summary>
        public void SyncSaveData(bool userChanged, bool isSignUp, User playingUser)
        {
            if (Data == null || userChanged)
            {
                LoadLocalUserSaveData(isSignUp, playingUser);
            }

            DateTime remoteTimestampUtc = playingUser.LastUserDataSyncUtc;

            WarnIfTimestampSeemsWrong(remoteTimestampUtc, "Remote");

            // user data never synced? assume empty data
            if (_tempDataWaitingForSync || isSignUp)
            {
                // Cleared before SaveUserSaveData below, which would otherwise refuse to write.
                _tempDataWaitingForSync = false;
                // A remote timestamp other than MinValue means the server holds data, so it is
                // fetched. Otherwise legacy data is migrated into a new object and saved both
                // locally and remotely.
                if (remoteTimestampUtc != DateTime.MinValue.ToUniversalTime())
                {
                    Debug.Log("[SaveData] Remote user save data available but no local data found - syncing remote to local");
                    LoadRemoteUserSaveData();
                }
                else
                {
                    Debug.Log("[SaveData] No local or remote save data found. Migrating old data or starting from scratch");
                    // create an empty one if it doesn't exist
                    Data = LegacySaveMigrator.Migrate(SaveDataManager);
                    SaveUserSaveData();
                }
                return;
            }

            // Only sync if we're not currently in the middle of a remote operation
            if (_loadingRemoteSaveData || _savingRemoteSaveData)
            {
                // The running request's callback will update LastModifiedUtc, so the comparison
                // waits for a later call.
                return;
            }

            var localSaveId = Data?.SaveId;
            var remoteSaveId = playingUser.UserDataSaveId;
            // Two missing SaveIds count as a match, for example null locally and an empty string
            // remotely.
            bool saveIdsMatch = (string.IsNullOrEmpty(localSaveId) && string.IsNullOrEmpty(remoteSaveId)) ||
                               localSaveId == remoteSaveId;

            Debug.Log($"[SaveData] Comparing local ({LastModifiedUtc:u}, {localSaveId}) to remote ({remoteTimestampUtc:u}, {remoteSaveId})");

            // Example: a remote time of 12:00:05 against a local time of 12:00:02 is 3 s newer, so
            // remote wins, unless the SaveIds match, in which case only the local timestamp moves
            // forward. A gap of 1 s or less in either direction falls to the last branch, which
            // acts only on exactly equal times with differing SaveIds.
            if (IsDateNewerWithBuffer(remoteTimestampUtc, LastModifiedUtc))
            {
                if (saveIdsMatch)
                {
                    Debug.Log("[SaveData] Remote is newer but same SaveId - no sync needed, updating local timestamp");
                    UpdateSaveLastModified(remoteTimestampUtc);
                }
                else
                {
                    Debug.Log("[SaveData] Remote is newer - syncing remote to local");
                    LoadRemoteUserSaveData();
                }
            }
            else if (IsDateNewerWithBuffer(LastModifiedUtc, remoteTimestampUtc))
            {
                Debug.Log("[SaveData] Local is newer - syncing local to remote");
                SaveRemoteUserSaveData();
            }
            else if (LastModifiedUtc == remoteTimestampUtc && !saveIdsMatch)
            {
                Debug.LogWarning("[SaveData] Timestamps match but SaveId differs - syncing remote to local");
                LoadRemoteUserSaveData();
            }
        }

        private bool IsDateNewerWithBuffer(DateTime a, DateTime b)
        {
            // Needs strictly more than one second, so a gap of exactly 1.0 s does not count as
            // newer.
            return (a - b).TotalSeconds > 1.0;
        }

        /// <summary>
        /// Only logs. A timestamp more than five minutes ahead of the device clock is reported but
        /// still used.
        /// </summary>
        private static void WarnIfTimestampSeemsWrong(DateTime timestampUtc, string source)
        {
            DateTime now = DateTime.UtcNow;
            double minutesAhead = (timestampUtc - now).TotalMinutes;
            if (minutesAhead > 5)
            {
                Debug.LogWarning($"[SaveData] {source} timestamp {timestampUtc:u} is {minutesAhead:F0}min in the future - " +
                    $"was device time incorrectly set at some point? (now: {now:u})");
            }
        }

        /// <summary>
        /// Static, so it can read any SaveData's file without touching this instance's state. The
        /// stored version is overwritten with SchemaVersion after loading, and the timestamp comes
        /// from the group file, not from the obsolete field inside the data.
        /// </summary>
        public static (UserSaveData data, DateTime lastModifiedUtc) LoadLocalUserSaveData(SaveData saveDataManager)
        {
            UserSaveData userSaveData = saveDataManager.Load<UserSaveData>(UserSaveDataGroup, UserSaveDataKey);
            userSaveData.DataVersion = UserSaveData.SchemaVersion;
            DateTime lastModifiedUtc = saveDataManager.GetTimestamp(UserSaveDataGroup);

            return (userSaveData, lastModifiedUtc);
        }

        /// <summary>
        /// Needs a valid API token. The result arrives in OnRemoteDataLoaded, and subscribers are
        /// told Started right after the request is sent.
        /// </summary>
        public void LoadRemoteUserSaveData()
        {
            if (!AppSettings.Instance.HasValidApiToken)
            {
                Debug.Log("[SaveData] No valid API token, skipping remote load");
                return;
            }

            if (_loadingRemoteSaveData)
            {
                if ((DateTimeOffset.UtcNow - _remoteSaveDataLoadTime).TotalSeconds < RequestMinSecIfInProgress)
                {
                    Debug.Log("[SaveData] Already loading, skipping duplicate load request");
                    return;
                }
            }
            _loadingRemoteSaveData = true;
            _remoteSaveDataLoadTime = DateTimeOffset.Now;
            PortalService.Instance.LoadUserDataCommand(OnRemoteDataLoaded);
            OnRemoteDataSyncing?.Invoke(SyncStatus.Started);
        }

        /// <summary>
        /// Clears the in-flight flag first, so a failed load never blocks later ones. Remote data
        /// replaces the local copy when anything differs, and it is saved with the server's
        /// timestamp and SaveId, so the next SyncSaveData finds equal values and does nothing.
        /// </summary>
        private void OnRemoteDataLoaded(Status status, WCFUserDataResponse response)
        {
            _loadingRemoteSaveData = false;
            if (status != Status.Success)
            {
                OnRemoteDataSyncing?.Invoke(SyncStatus.Failed);
                return;
            }

            bool remoteDataIsNull = response?.UserData == null;
            Debug.Log($"[SaveData] Data retrieved from Portal, isNull: {remoteDataIsNull}");
            if (remoteDataIsNull)
            {
                OnRemoteDataSyncing?.Invoke(SyncStatus.Failed);
                return;
            }

            // The portal returns ES3-serialized text, which is read back as ASCII bytes.
            UserSaveData userSaveData = ES3.Deserialize<UserSaveData>(System.Text.Encoding.ASCII.GetBytes(response.UserData.Data));
            userSaveData.DataVersion = UserSaveData.SchemaVersion;

            WCFUser responseUser = AppSettings.GetResponsePlayingUser(response);
            if (responseUser == null)
            {
                Debug.LogError("[SaveData] OnRemoteDataLoaded: playing user is null");
                OnRemoteDataSyncing?.Invoke(SyncStatus.Failed);
                return;
            }

            var remoteTimestampUtc = responseUser.LastUserDataSync.ToUniversalTime();
            bool timestampsDiffer = LastModifiedUtc != remoteTimestampUtc;
            bool saveIdDiffers = Data?.SaveId != userSaveData.SaveId;
            Debug.Log("[SaveData] Remote: " + $"{remoteTimestampUtc:u}, {userSaveData.SaveId}. Local: {LastModifiedUtc:u}, {Data?.SaveId}");
            if ((Data == null || timestampsDiffer || saveIdDiffers))
            {
                Data = userSaveData;
                SaveLocalUserSaveData(remoteTimestampUtc, generateNewSaveId: false); // preserve remote SaveId
            }

            OnRemoteDataSyncing?.Invoke(SyncStatus.Succeeded);
        }

        /// <summary>
        /// Stamps the data with the current UTC time and a new SaveId, writes the file, then starts
        /// a remote save. Nothing happens before a local load, or while the placeholder is waiting
        /// for sync or a remote load is running, so data on its way in is not overwritten.
        /// </summary>
        public void SaveUserSaveData()
        {
            if (SaveDataManager == null || Data == null)
            {
                return;
            }
            if (_tempDataWaitingForSync || _loadingRemoteSaveData)
            {
                Debug.LogWarning($"[SaveData] Save blocked - waiting for sync: {_tempDataWaitingForSync}, loading remote: {_loadingRemoteSaveData}");
                return;
            }

            DateTime timestampUtc = DateTime.UtcNow;
            SaveLocalUserSaveData(timestampUtc);
            SaveRemoteUserSaveData();
        }

        /// <summary>
        /// Passing generateNewSaveId as false is for writing remote data locally; it keeps the
        /// remote SaveId so later comparisons match.
        /// </summary>
        private void SaveLocalUserSaveData(DateTime timestampUtc, bool generateNewSaveId = true)
        {
            Debug.Log($"[SaveData] Saving locally with timestamp {timestampUtc:u}");
            Data.FileLastModifiedUtc = timestampUtc;
            if (generateNewSaveId)
            {
                Data.SaveId = Guid.NewGuid().ToString();
            }
            SaveDataManager.Save(UserSaveDataGroup, UserSaveDataKey, Data);
            UpdateSaveLastModified(timestampUtc);
        }

        private void UpdateSaveLastModified(DateTime timestampUtc)
        {
            LastModifiedUtc = timestampUtc;
            // Setting the file's write time keeps the value that SaveData.GetTimestamp reads on
            // the next local load equal to LastModifiedUtc.
            System.IO.File.SetLastWriteTimeUtc(SaveDataManager.GetPath(UserSaveDataGroup), LastModifiedUtc);
        }

        /// <summary>
        /// Sends the data together with LastModifiedUtc. A call without a valid token, or a
        /// duplicate call, is dropped and not queued.
        /// </summary>
        private void SaveRemoteUserSaveData()
        {
            if (!AppSettings.Instance.HasValidApiToken)
            {
                Debug.Log("[SaveData] No valid API token, skipping remote save");
                return;
            }

            if (_savingRemoteSaveData)
            {
                if ((DateTimeOffset.UtcNow - _remoteSaveDataSaveTime).TotalSeconds < RequestMinSecIfInProgress)
                {
                    Debug.Log("[SaveData] Already saving, skipping duplicate save request");
                    return;
                }
            }
            _savingRemoteSaveData = true;
            _remoteSaveDataSaveTime = DateTimeOffset.Now;
            PortalService.Instance.SaveUserDataCommand(Data, LastModifiedUtc, OnRemoteDataSaved);
        }

        /// <summary>
        /// On success the server's timestamp becomes the local one, so the two times agree at the
        /// next sync. On failure the local time stays ahead, and a later SyncSaveData pushes again
        /// when the gap is over one second.
        /// </summary>
        private void OnRemoteDataSaved(Status status, WCFPingResponse response)
        {
            _savingRemoteSaveData = false;
            if (status == Status.TransientFailure)
            {
                Debug.LogWarning("[SaveData] Failed to save to Portal - transient failure, will retry");
                return;
            }
            if (status == Status.Failure)
            {
                Debug.LogError("[SaveData] Failed to save to Portal");
                return;
            }

            WCFUser responseUser = response?.PlayingUser;
            if (responseUser == null)
            {
                Debug.LogError("[SaveData] OnRemoteDataSaved: playing user is null");
                return;
            }

            var remoteTimestampUtc = responseUser.LastUserDataSync.ToUniversalTime();
            Debug.Log($"[SaveData] Remote save succeeded, timestamp {remoteTimestampUtc:u}");
            UpdateSaveLastModified(remoteTimestampUtc);
        }
    }
}
