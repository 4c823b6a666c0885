/*
 * Stores and loads values through the ES3 save library, with one .es3 file for each key group,
 * kept in a folder derived from the install location and, for user mode, in a per-user folder
 * below it. SaveData is the wrapper callers use: each method turns a group into a file path
 * through its SaveDataPath, and a group plus a name into an ES3 key. SaveDataPath builds the
 * layout from the persistent data root with the app-name segment swapped, then a hash of the
 * install's data path, then, in user mode, a User folder and a per-user segment. Path lookups
 * create missing folders as a side effect. Resolving the system root may first copy data over from
 * a folder used under an older build name, and resolving a user's path may move a folder keyed by
 * the hashed email to one keyed by the numeric user ID.
 */
using System;
using General.Configuration;
using General.Debugging;
using General.Globals;
using General.Utilities;
using UnityEngine;
using File = System.IO.File;
using Path = System.IO.Path;

namespace General.Save
{
    /// <summary>
    /// This is the main class for saving and loading data.
    /// Uses ES3 unity assets (https://assetstore.unity.com/packages/tools/utilities/easy-save-the-complete-save-load-asset-56877)
    /// </summary>
    public class SaveData
    {
        /// <summary>
        /// Decides the folder and file for every call and is fixed at construction, so one instance
        /// always reads and writes the same user's folder or the system folder.
        /// </summary>
        private readonly SaveDataPath _saveDataPath;

        /// <summary>
        /// Uses system mode with an empty name; system-mode paths never read the name.
        /// </summary>
        public static SaveData GetSystemSaveData() => new SaveData(SaveDataMode.System, string.Empty);

        /// <summary>
        /// The username goes through SaveDataPath's string constructor, so it is lower-cased and
        /// hashed before it becomes a folder name, and it must not be null.
        /// </summary>
        public SaveData(SaveDataMode mode, string username)
            => _saveDataPath = new SaveDataPath(mode, username);

        public SaveData(SaveDataPath path)
            => _saveDataPath = path;

        /// <summary>
        /// Writes one value into the group's file under the key group plus name. The path lookup
        /// creates the folder if it is missing, so the first save on a fresh install works. Pass
        /// log as false to skip the Debug.Log line.
        /// </summary>
        public void Save<T>(string keyGroup, string keyName, T value, bool log = true)
        {
            var key = GetKey(keyGroup, keyName);
            var path = _saveDataPath.GetSaveFileFullPath(string.Empty, keyGroup);
            if (log)
            {
                Debug.Log("Saving " + keyName + " at " + path);
            }

            // save
            ES3.Save(key, value, path);
        }

        /// <summary>
        /// ES3 gets no fallback value, so a missing key or file is left for ES3 to report.
        /// SyncedUserSaveData checks KeyExists before it calls this.
        /// </summary>
        public T Load<T>(string keyGroup, string keyName)
        {
            var key = GetKey(keyGroup, keyName);
            var path = _saveDataPath.GetSaveFileFullPath(string.Empty, keyGroup);

            return ES3.Load<T>(key, path);
        }

        /// <summary>
        /// Returns defaultValue when the key is absent. A FormatException while reading deletes the
        /// whole group file, so every other key in that group is lost as well, and then the default
        /// is returned.
        /// </summary>
        public T Load<T>(string keyGroup, string keyName, T defaultValue)
        {
            var key = GetKey(keyGroup, keyName);
            var path = _saveDataPath.GetSaveFileFullPath(string.Empty, keyGroup);

            try
            {
                return ES3.Load(key, path, defaultValue);
            }
            catch (FormatException e)
            {
                Debug.LogError("FormatException while loading " + keyName + " at " + path +
                    ". Deleting file and returning default value. Exception: " + e.Message);

                ES3.DeleteFile(path);
                return defaultValue;
            }
        }

        public bool KeyExists(string keyGroup, string keyName)
        {
            var key = GetKey(keyGroup, keyName);
            var path = _saveDataPath.GetSaveFileFullPath(string.Empty, keyGroup);

            return ES3.KeyExists(key, path);
        }

        public void DeleteFileForKeyGroup(string keyGroup)
        {
            var path = _saveDataPath.GetSaveFileFullPath(string.Empty, keyGroup);
            ES3.DeleteFile(path);
        }

        /// <summary>
        /// No separator is added, so group UserSaveData and name Data give the key
        /// UserSaveDataData. Each group has its own file, so two keys in one file differ exactly
        /// when their names differ.
        /// </summary>
        private string GetKey(string keyGroup, string keyName) => keyGroup + keyName;

        /// <summary>
        /// Loads the group file into an ES3File, removes the key built the same way as GetKey, and
        /// Sync writes the file back. Other keys in the file are kept.
        /// </summary>
        public void DeleteKey(string keyGroup, string keyName)
        {
            var saveFile = new ES3File(_saveDataPath.GetSaveFileFullPath(string.Empty, keyGroup));
            saveFile.DeleteKey(keyGroup + keyName);
            saveFile.Sync();
        }

        /// <summary>
        /// Passes false, so the user folder itself is not created here. The system root above it is
        /// still created inside GetUserSaveFileDirectory.
        /// </summary>
        public string GetUserSavePath() => _saveDataPath.GetUserSaveFileDirectory(false);

        /// <summary>
        /// Returns the same path that Save and Load use; for example, group UserSaveData gives
        /// UserSaveData.es3 in the mode's folder. The folder is created if it is missing.
        /// </summary>
        public string GetPath(string keyGroup)
            => _saveDataPath.GetSaveFileFullPath(string.Empty, keyGroup);

        /// <summary>
        /// SyncedUserSaveData reads this as the local last-modified time and sets the file's write
        /// time to match its own LastModifiedUtc.
        /// </summary>
        public DateTime GetTimestamp(string keyGroup)
        {
            return ES3.GetTimestamp(_saveDataPath.GetSaveFileFullPath(string.Empty, keyGroup));
        }
    }

    /// <summary>
    /// Maps a mode and a user identity to folders and file names, in the order base folder, install
    /// hash, then in user mode the User folder and the user segment, then group.es3.
    /// </summary>
    public class SaveDataPath
    {
        /// <summary>
        /// Folder segment for user mode: either the uppercase hex of the stable hash of the
        /// lower-cased username, or the decimal user ID. System mode never reads it.
        /// </summary>
        private readonly string _usernameHashCode;
        private readonly SaveDataMode _mode;

        /// <summary>
        /// iOS gets a fixed segment. Elsewhere the segment is the hex hash of the data path, so a
        /// different install location gives a different folder, and saves under the old location's
        /// hash are not used.
        /// </summary>
        private static string GetAppLocationHash(string dataPath)
        {
            return Platform.Is_iOS
                ? "DataRoot"
                : dataPath.GetStableHashCode().ToString("X");
        }

        /// <summary>
        /// Swaps the app-name segment of persistentDataPath, so data is stored under a shared
        /// "CyvatixHome" root.
        /// </summary>
        private static string BaseFolder => Application.persistentDataPath
            .Replace(DebugUtils.AppName, "CyvatixHome");

        /// <summary>
        /// Computed again on each access from Application.dataPath. MigrateIfNecessary calls
        /// GetAppLocationHash directly with a rewritten path to find the earlier folder.
        /// </summary>
        internal static string AppLocationHash => GetAppLocationHash(Application.dataPath);

        public SaveDataPath(SaveDataMode mode, string username)
        {
            _mode = mode;
            // Lower-casing first means that names which differ only in case share a folder.
            _usernameHashCode = username.ToLower().GetStableHashCode().ToString("X");
        }

        public SaveDataPath(SaveDataMode mode, int userID)
        {
            _mode = mode;
            // For example, ID 42 gives the segment 42, not a hash.
            _usernameHashCode = userID.ToString();
        }

        public static SaveDataPath GetSystemSavePath(string systemUsername = "") =>
            new SaveDataPath(SaveDataMode.System, systemUsername);

        /// <summary>
        /// Returns an ID-based path. When the ID folder is missing and the user has an email, it
        /// first moves the folder kept under the hashed email into place. If the move throws, the
        /// email-based path is returned. If there is no email folder, the ID path is returned and
        /// its folder is created on the first write.
        /// </summary>
        public static SaveDataPath GetUserSavePath(User user)
        {
            SaveDataPath userPath = new SaveDataPath(SaveDataMode.User, user.ID);
            // True when the user has no email, which skips the migration entirely.
            bool useOldEmailPath = string.IsNullOrEmpty(user.Email);
            SaveDataPath playingPath = userPath;

            // After a successful move the ID folder exists, so this test fails on all later calls
            // and the move runs at most once.
            if (user != null && user.HasValidID &&
                !System.IO.Directory.Exists(userPath.GetSaveFileDirectoryWithoutCreation()) &&
                !useOldEmailPath)
            {
                // The email goes through the string constructor, so it is lower-cased and hashed
                // like any username.
                var oldPath = new SaveDataPath(SaveDataMode.User, user.Email);
                string oldDirPath = oldPath.GetSaveFileDirectoryWithoutCreation();
                try
                {
                    if (System.IO.Directory.Exists(oldDirPath))
                    {
                        MigrateData(oldPath, userPath);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("Folder/File might be open, can't migrate user data.  Using old path." +
                        e.Message);
                    // Uses the email folder for this call. A later call tries the move again for
                    // as long as the ID folder is still absent.
                    playingPath = oldPath;
                }
            }

            return playingPath;
        }

        private static void MigrateData(SaveDataPath oldPath, SaveDataPath newPath)
        {
            // The old folder already exists when this runs, so the creation done by this lookup
            // changes nothing.
            string oldDirPath = oldPath.GetSaveFileDirectory("");
            // The destination is not created, because Directory.Move fails when the target already
            // exists. Resolving the path still creates the system root, which gives the move an
            // existing parent folder.
            string newDirPath = newPath.GetSaveFileDirectoryWithoutCreation();

            System.IO.Directory.Move(oldDirPath, newDirPath);
        }

        /// <summary>
        /// Every SaveData call passes an empty subDirectory. Path.Combine with an empty second part
        /// returns the first part, so the file sits directly in the user or system folder.
        /// </summary>
        public string GetSaveFileFullPath(string subDirectory, string keyGroup)
        {
            string directoryPath = GetSaveFileDirectory(subDirectory);
            EnsureDirectoryExists(directoryPath);
            string fileName = GetSaveFileName(keyGroup);
            return Path.Combine(directoryPath, fileName);
        }

        /// <summary>
        /// Creates each folder along the way as a side effect. The default branch is reached only
        /// by a SaveDataMode value other than System or User.
        /// </summary>
        public string GetSaveFileDirectory(string subDirectory)
        {
            string baseDirectory;
            switch (_mode)
            {
                case SaveDataMode.System:
                    baseDirectory = GetSystemSaveFileDirectory();
                    break;
                case SaveDataMode.User:
                    baseDirectory = GetUserSaveFileDirectory();
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(_mode), _mode, null);
            }

            string directoryPath = Path.Combine(baseDirectory, subDirectory);
            EnsureDirectoryExists(directoryPath);

            return directoryPath;
        }

        /// <summary>
        /// Builds the same layout as GetSaveFileDirectory without creating the target folder, and
        /// is used for existence checks and as a Directory.Move destination. In user mode the
        /// system root is still created.
        /// </summary>
        public string GetSaveFileDirectoryWithoutCreation(string subDirectory = "")
        {
            string baseDirectory;
            switch (_mode)
            {
                case SaveDataMode.System:
                    baseDirectory = GetSystemSaveFileDirectory(false);
                    break;
                case SaveDataMode.User:
                    baseDirectory = GetUserSaveFileDirectory(false);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(_mode), _mode, null);
            }

            return Path.Combine(baseDirectory, subDirectory);
        }

        /// <summary>
        /// Every call runs MigrateIfNecessary first, so the copy from the older folder happens
        /// before any path under this root is returned.
        /// </summary>
        public static string GetSystemSaveFileDirectory(bool createDirectory = true)
        {
            string systemSaveFileDirectory = Path.Combine(BaseFolder, AppLocationHash);

            // check to see if we need to move data back if the folder name has changed unintentionally
            MigrateIfNecessary(systemSaveFileDirectory);

            if (createDirectory)
            {
                EnsureDirectoryExists(systemSaveFileDirectory);
            }
            return systemSaveFileDirectory;
        }

        public string GetUserSaveFileDirectory(bool createDirectory = true)
        {
            // GetSystemSaveFileDirectory is called with its default argument, so the system root
            // is created even when createDirectory is false.
            string systemSaveFileDirectory = Path.Combine(GetSystemSaveFileDirectory(), "User");
            // Without a user segment, files go directly into the User folder.
            if (!string.IsNullOrEmpty(_usernameHashCode))
            {
                systemSaveFileDirectory = Path.Combine(systemSaveFileDirectory, _usernameHashCode);
            }
            else
            {
                Debug.LogWarning("Using SaveDataMode.User but no username");
            }

            if (createDirectory)
            {
                EnsureDirectoryExists(systemSaveFileDirectory);
            }
            return systemSaveFileDirectory;
        }

        /// <summary>
        /// CreateDirectory does nothing for a folder that already exists and creates any missing
        /// parents, so repeated calls on the same path have no further effect.
        /// </summary>
        public static void EnsureDirectoryExists(string directory)
        {
            System.IO.Directory.CreateDirectory(directory);
        }

        /// <summary>
        /// A null or empty group maps to main.es3. Any other group name is used as is, so
        /// UserSaveData becomes UserSaveData.es3.
        /// </summary>
        private string GetSaveFileName(string keyGroup)
        {
            string saveFileName = keyGroup;
            if (string.IsNullOrEmpty(saveFileName))
            {
                saveFileName = "main";
            }

            return $"{saveFileName}.es3";
        }

        /// <summary>
        /// Only runs for builds whose data folder is named TelmeVia_Data. It copies, rather than
        /// moves, the folder of the older jrsunity_Data name, and only when the new folder does not
        /// exist yet.
        /// </summary>
        private static void MigrateIfNecessary(string newPath)
        {
            if (!Application.dataPath.Contains("TelmeVia_Data"))
            {
                return;
            }
            // The old hash comes from renaming the data-folder segment of the current data path,
            // so it only matches an earlier install at the same location.
            var oldDataPath = Application.dataPath.Replace("TelmeVia_Data", "jrsunity_Data");
            var oldHash = GetAppLocationHash(oldDataPath);
            var oldAppFolder = Path.Combine(BaseFolder, oldHash);
            // Once the new folder exists, no copy is made, so data written there is never
            // overwritten from the old folder.
            if (System.IO.Directory.Exists(newPath))
            {
                // new path has data
                return;
            }

            // detect if we need to migrate and show user 
            if (System.IO.Directory.Exists(oldAppFolder) && !System.IO.Directory.Exists(newPath))
            {
                Debug.LogWarning("Migrated " + oldAppFolder + " -> $" + newPath);
                // Leaves the old folder in place. Later calls skip the copy because newPath then
                // exists.
                FileUtils.CloneDirectory(oldAppFolder, newPath);
            }
        }
    }
}
