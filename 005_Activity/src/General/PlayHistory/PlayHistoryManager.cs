/*
 * Keeps the in-memory list of session results for the current user and mirrors it to ES3 files,
 * one per result named by its Id, in a folder per UTC month under History_v2. On Awake and on
 * UserChanged it picks the user's save path, or the system path when the user cannot save, clears
 * the list and reloads the current month plus the 36 before it. Saving and deleting update list
 * and files together and raise OnNewData; remote results replace any stored copy with the same Id
 * first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using General.Attributes;
using General.Configuration;
using General.Globals;
using General.Save;
using JetBrains.Annotations;
using Jaltador;
using Jaltador.Serializable;
using OBTENEX.Portal.Contract.WCFModels;
using UnityEngine;

namespace General.PlayHistory
{
    public class PlayHistoryManager : Singleton<PlayHistoryManager>, IPlayHistoryManager
    {
        public event Action OnNewData;
        
        private SaveDataPath _saveDataPath;

        const string KeyName = "Session";
        private const string RootSubDirectoryName = "History_v2";
        private const string Deprecated_rootSubDirectoryName = "History";

        private User _loadedUser;

        public string SaveDir => _saveDataPath.GetSaveFileDirectory(RootSubDirectoryName);
        public string RootSaveDir => _saveDataPath.GetSaveFileDirectory(string.Empty);

        /// <summary>
        /// GetResults hands out this list itself, so callers see later changes and any change they
        /// make alters the manager's state.
        /// </summary>
        private readonly List<HomeResult> _results = new List<HomeResult>();
        [UsedInTest]
        public int NumResults => _results.Count;

        /// <summary>
        /// The load loop runs to this value inclusive, so 37 month folders are read; older files
        /// stay on disk but are not loaded.
        /// </summary>
        const int NumMonthsOfPriorDataToLoad = 36;

        protected override void Awake()
        {
            base.Awake();
            InitializeAndLoad();
        }

        public void UserChanged()
        {
            Debug.Log("UserChanged, reloading play history data");
            ReloadData();
        }

        private void ReloadData()
        {
            ClearLoadedData();
            InitializeAndLoad();
        }

        public List<HomeResult> GetResults()
        {
            return _results;
        }

        /// <returns>The file name that the result is saved to.</returns>
        public string Save(HomeResult value)
        {
            return Save(value, DateTimeOffset.Now);
        }

        /// <returns>The file name that the result is saved to.</returns>
        public string Save(HomeResult value, DateTimeOffset time)
        {
            // Appended as is, with no check on its Id; the folder comes from time, not from the
            // result's own times.
            _results.Add(value);

            var subDir = GetSubDirectory(time);
            var fileName = value.Id;

            var savePath = _saveDataPath.GetSaveFileFullPath(subDir, fileName);

            ES3.Save(KeyName, value, savePath);
            
            OnNewData?.Invoke();
            
            return savePath;
        }

        public void SaveAll(IEnumerable<HomeResult> values)
        {
            foreach (var value in values)
            {
                _results.Add(value);

                // Unlike Save, the folder comes from each result's EndTime, and OnNewData is
                // raised once after the whole batch.
                var savePath = _saveDataPath.GetSaveFileFullPath(GetSubDirectory(value.EndTime), value.Id);
                ES3.Save(KeyName, value, savePath);
            }
            
            OnNewData?.Invoke();            
        }

        [CanBeNull]
        public HomeResult Load(string filepath)
        {
            try
            {
                // Any read or deserialize failure is logged and turned into null, which
                // LoadFromSaveFiles skips.
                return ES3.Load<HomeResult>(KeyName, filepath);
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("Failed to load saved result: {0} - {1}", filepath, e);
                return null;
            }
        }
        
        public void OnRemoteData(IEnumerable<WCFHomeResult> wcfResults)
        {
            List<HomeResult> results = wcfResults.Select(wcfResult => new HomeResult(wcfResult)).ToList();

            foreach (var result in results)
            {
                // An older copy may sit in a different month folder than the new EndTime picks, so
                // removal searches all of SaveDir before SaveAll writes the fresh copy, and the
                // list keeps one entry per Id.
                if (_results.Exists(r => r.Id == result.Id))
                {
                    RemoveStoredCopy(result.Id);
                }
            }

            SaveAll(results);

            var unrecognisedCount = results.Count(result => result.ModuleType == ModuleType.None);
            if (unrecognisedCount > 0)
            {
                // A module type the Portal can send that this build doesn't know: those
                // sessions stay hidden until the next sync.
                Debug.LogWarning($"{unrecognisedCount} synced session(s) have a Portal module type this build cannot show. " +
                                 "They stay hidden and are requested again at the next sync.");
            }
        }

        public bool Delete(HomeResult value)
        {
            if (value == null || string.IsNullOrEmpty(value.Id))
                return false;

            // The event is raised even when no file was found; the return value reports only
            // whether at least one file was deleted.
            var deleted = RemoveStoredCopy(value.Id);
            OnNewData?.Invoke();
            return deleted;
        }

        /// <summary>
        /// Drops <paramref name="id"/> from both the in-memory copy and every saved file
        /// under <see cref="SaveDir"/> that is named after it.
        /// </summary>
        private bool RemoveStoredCopy(string id)
        {
            _results.RemoveAll(r => r.Id == id);

            var deleted = false;
            // The search covers every subfolder, so a copy in any month folder is found; a file
            // that fails to delete is logged and the rest are still tried.
            foreach (var file in GetFilesInDir(SaveDir))
            {
                if (Path.GetFileNameWithoutExtension(file) != id)
                    continue;

                try
                {
                    File.Delete(file);
                    deleted = true;
                }
                catch (Exception e)
                {
                    Debug.LogError($"Failed to delete saved result {file}: {e}");
                }
            }

            return deleted;
        }

        public void DeleteAll()
        {
            // DirectoryInfo.EnumerateFiles throws when SaveDir is missing; unlike Delete,
            // OnNewData is not raised.
            var dir = new DirectoryInfo(SaveDir);
            foreach (var file in dir.EnumerateFiles())
                file.Delete();
            foreach (var subDir in dir.EnumerateDirectories())
                subDir.Delete(true);

            _results.Clear();
        }

        [UsedInTest]
        public string GetSubDirectory(DateTimeOffset time)
        {
            // UTC month, not local: a result ending just after local midnight on the 1st, in a
            // zone ahead of UTC, is filed under the previous month; D2 pads single-digit months.
            DateTime utc = time.UtcDateTime;
            return $"{RootSubDirectoryName}/{utc.Year}-{utc.Month:D2}";
        }

        private void InitializeAndLoad()
        {
            InitializeSaveDataPath();
            LoadFromSaveFiles();
        }
        
        void InitializeSaveDataPath()
        {
            _ = AppSettings.Instance;
            _loadedUser = GlobalBehaviours.Global.UserSettings.PlayingUser;
            // Without user data for saving, results are written to and loaded from the system save
            // path.
            if (!_loadedUser.HasDataNecessaryForSaving)
            {
                Debug.Log("No user - defaulting to system save path");
                _saveDataPath = SaveDataPath.GetSystemSavePath(string.Empty);
                return;
            }

            Debug.LogFormat("Loading save path for user {0}", _loadedUser.ID);
            _saveDataPath = SaveDataPath.GetUserSavePath(GlobalBehaviours.Global.UserSettings.PlayingUser);
        }
        
        void LoadFromSaveFiles()
        {
            // Load months of data into memory in reverse chronological order.
            for (var i = 0; i <= NumMonthsOfPriorDataToLoad; i++)
            {
                // Each step takes the UTC month of a moment i months before now, via
                // GetSubDirectory, and results are appended newest month first.
                var date = DateTimeOffset.Now.AddMonths(-i);
                var filesInDir = GetFilesInDir(Path.Combine(RootSaveDir, GetSubDirectory(date)));
                foreach (var file in filesInDir)
                {
                    var result = Load(file);
                    if (result != null)
                    {
                        _results.Add(result);
                    }
                }
            }
        }

        void ClearLoadedData()
        {
            _results.Clear();
        }

        private static IEnumerable<string> GetFilesInDir(string path)
        {
            try
            {
                if (Directory.Exists(path))
                    return Directory.GetFiles(path, "*.es3", SearchOption.AllDirectories);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
            // A missing folder or any error while listing yields an empty list, so loading and
            // deleting simply find nothing there.
            return Array.Empty<string>();
        }
    }
}
