/*
 * Singleton that tracks the player's progress through mountains ordered by elevation, with the
 * list loaded from the "AllMountains" addressable and progress kept in save data. LoadAsync or
 * LoadSync must finish before the query and climb methods work; until then they log and return
 * Error or zero. ClimbMountain turns elapsed time into a completed fraction using each mountain's
 * ClimbingTime in minutes, records camps passed, saves, and may raise ProgressChanged.
 * ProgressToNextMountain archives the finished state and starts the lowest uncompleted mountain
 * above the current one.
 */
using System;
using System.Linq;
using static General.Save.UserSaveData;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace General.Mountains
{
    public class MountainManager : SingletonC<MountainManager>
    {
        private IMountainSaveManager _saveManager = new MountainSaveManager();

        private MountainList _allMountains;

        private const string AllMountainsAddressableKey = "AllMountains";

        /// <summary>
        /// Kept so that a previous load can be released before a new one starts.
        /// </summary>
        private AsyncOperationHandle<MountainList> _handle;

        /// <summary>
        /// True from starting a load until its Completed handler has run.
        /// </summary>
        private bool _isLoading;

        public event Action ProgressChanged;

        /// <summary>
        /// A list that loaded but is empty counts as not loaded, so the next Load call retries.
        /// </summary>
        private bool Loaded => _allMountains && _allMountains.Mountains.Any();

        private MountainSaveData SaveData => _saveManager.SaveData;
        public int CompletedMountainCount => SaveData.CompletedMountains.Count;

        public void LoadAsync(Action onLoaded)
        {
            Load(onLoaded, false);
        }

        public void LoadSync()
        {
            Load(null, true);
        }

        /// <summary>
        /// Returns at once, running the callback, if already loaded. Otherwise only one load runs
        /// at a time. Each call adds its own Completed handler, so overlapping callers are each
        /// called back when that one load ends.
        /// </summary>
        private void Load(Action onLoaded, bool waitForCompletion)
        {
            if (Loaded)
            {
                onLoaded?.Invoke();
                return;
            }

            if (!_isLoading)
            {
                // A handle left from an earlier load that failed or came back empty is released
                // before retrying.
                if (_handle.IsValid())
                {
                    Addressables.Release(_handle);
                }

                _handle = Addressables.LoadAssetAsync<MountainList>(AllMountainsAddressableKey);
                _isLoading = true;
            }

            _handle.Completed += res => HandleOnCompleted(res, onLoaded);
            if (waitForCompletion)
            {
                // Blocks the main thread until the asset is loaded, so a LoadSync caller can use
                // the list on the next line.
                _handle.WaitForCompletion();
            }
        }

        /// <summary>
        /// Returns the current mountain with its saved state. If that state is complete, it
        /// advances through ProgressToNextMountain, which saves and raises ProgressChanged. When no
        /// mountain remains, the completed one is still returned with Success.
        /// </summary>
        public (GetMountainResult, MountainStateAndData) GetCurrentMountain()
        {
            if (!VerifyLoaded())
            {
                return (GetMountainResult.Error, null);
            }

            var currentMountain = GetCurrentMountainData();
            if (currentMountain == null)
            {
                return (GetMountainResult.Error, null);
            }

            var data = new MountainStateAndData
            {
                Mountain = currentMountain,
                CurrentState = SaveData.CurrentState
            };

            if (data.CurrentState.IsComplete)
            {
                var (result, nextMountain) = ProgressToNextMountain();
                if (result == GetMountainResult.Success)
                {
                    data.Mountain = nextMountain.Mountain;
                    data.CurrentState = nextMountain.CurrentState;
                }
            }

            return (GetMountainResult.Success, data);
        }

        /// <summary>
        /// remainingTime is non-zero only when this climb finishes the mountain, and then holds the
        /// part of time the mountain did not need.
        /// </summary>
        public (GetMountainResult, MountainStateAndData) ClimbMountain(TimeSpan time, bool progressAutomatically, out TimeSpan remainingTime)
        {
            remainingTime = TimeSpan.Zero;
            if (!VerifyLoaded())
            {
                return (GetMountainResult.Error, null);
            }
        
            var currentMountain = GetCurrentMountainData();
            if (!currentMountain)
            {
                return (GetMountainResult.Error, null);
            }

            // Copy taken before any change, returned as PrevState so callers can compare the
            // before and after progress.
            var prevState = new MountainState(SaveData.CurrentState);
            // An already completed mountain is replaced by the next one before climbing. If no
            // next one exists, the completed state is kept: campaignTime is then zero and all of
            // time comes back as remainingTime.
            if (prevState.IsComplete && progressAutomatically)
            {
                var (result, mountainObject) = ProgressToNextMountain();
                if (result == GetMountainResult.Success)
                {
                    prevState = new MountainState(SaveData.CurrentState);
                    currentMountain = mountainObject.Mountain;
                }
            }

            // DateTime.MinValue marks a state whose start time was never set.
            if (SaveData.CurrentState.StartTime == DateTime.MinValue)
            {
                SaveData.CurrentState.StartTime = DateTime.Now;
            }

            // Minutes still needed at the current fraction. With ClimbingTime 60 and
            // FractionComplete 0.25 that is 45: a 50-minute climb finishes it with remainingTime
            // 5, while a 30-minute climb adds 0.5 and leaves it at 0.75.
            var campaignTime = TimeSpan.FromMinutes((1 - SaveData.CurrentState.FractionComplete) * currentMountain.ClimbingTime);
            if (campaignTime <= time)
            {
                remainingTime = time - campaignTime;
                SaveData.CurrentState.FractionComplete = 1;
                SaveData.CurrentState.EndTime = DateTime.Now;
                var analytics = new MountainAnalytics();
                analytics.ReportMountainComplete(currentMountain.ID, SaveData.CurrentState.StartTime, SaveData.CurrentState.EndTime);
            }
            else
            {
                var fraction = (float)(time.TotalMinutes / currentMountain.ClimbingTime);
                SaveData.CurrentState.FractionComplete += fraction;
                SaveData.CurrentState.FractionComplete = Mathf.Clamp01(SaveData.CurrentState.FractionComplete);
            }

            // Run after the fraction changes, so camps passed by this climb are recorded before
            // saving.
            UpdateCamps(currentMountain);

            _saveManager.Save();

            // Ugly hack to prevent both the mountain genration and the climbing time progress from enabling
            // camp markers. Here, we make sure we report camp progress change only when we don't enable a new marker.
            // When we enable a new marker, activating the next mountain display will update camps and show the mark.
            // Ideally, these two components would be more seamlessly integrated, but they're built separately by 2 XPs,
            // and the implementation is too far along to redo this fundamental aspect now.
            if (!SaveData.CurrentState.IsComplete || FindNextMountain(currentMountain) == null)
            {
                ProgressChanged?.Invoke();
            }
            
            return (GetMountainResult.Success, new MountainStateAndData { Mountain = currentMountain, PrevState = prevState, CurrentState = SaveData.CurrentState});
        }

        /// <summary>
        /// Rank by elevation, starting at 1: the number of strictly lower mountains plus one.
        /// Elevations 1000, 2000 and 3000 give 2 for the 2000 mountain, and equal elevations share
        /// a number.
        /// </summary>
        public int GetMountainNumber(Mountain mountain)
        {
            if (!VerifyLoaded())
            {
                return 0;
            }
            
            var count = _allMountains.Mountains.Count(other => other.Elevation < mountain.Elevation);
            return count + 1;
        }

        public int PeakCount
        {
            get
            {
                if (!VerifyLoaded())
                {
                    return 0;
                }
            
                return _allMountains.Mountains.Count;
            }
        }

        /// <summary>
        /// Lowest mountain strictly higher than the current one whose ID is not among the completed
        /// states. Returns null when there is none.
        /// </summary>
        [CanBeNull]
        private Mountain FindNextMountain(Mountain currentMountain)
        {
            return _allMountains.Mountains
                .OrderBy(mountain => mountain.Elevation)
                .FirstOrDefault(mountain => SaveData.CompletedMountains.All(state => state.MountainID != mountain.ID) 
                                            && mountain.Elevation > currentMountain.Elevation);
        }

        /// <summary>
        /// Walks camp positions in list order and stops at the first one above the current
        /// fraction. An entry is appended only for an index past the recorded count, so each camp
        /// is recorded once. With positions 0.25, 0.5 and 0.75, fraction 0.6 and one recorded camp,
        /// index 1 adds an entry and index 2 stops the loop.
        /// </summary>
        private void UpdateCamps(Mountain currentMountain)
        {
            var fractions = currentMountain.CampPositionsFractional;
            for (var i = 0; i < fractions.Count; ++i)
            {
                if (fractions[i] > SaveData.CurrentState.FractionComplete)
                {
                    // We have not reached the next camp yet.
                    break;
                }

                if (i >= SaveData.CurrentState.Camps.Count)
                {
                    // We reached a camp we didn't have before. Record the achievement
                    SaveData.CurrentState.Camps.Add(new CampState { CompletedTime = DateTime.Now });
                }
            }
        }

        public (GetMountainResult, MountainStateAndData) ProgressToNextMountain()
        {
            if (!VerifyLoaded())
            {
                return (GetMountainResult.Error, null);
            }
            
            var currentMountain = GetCurrentMountainData();
            if (!currentMountain)
            {
                return (GetMountainResult.Error, null);
            }

            var nextMountain = FindNextMountain(currentMountain);
            if (nextMountain == null)
            {
                return (GetMountainResult.NoValidMountainsRemaining, null);
            }

            var prevState = new MountainState(SaveData.CurrentState);
            // The finished state object itself goes into the history and is then replaced by a
            // fresh state for the next mountain. prevState is a separate copy.
            SaveData.CompletedMountains.Add(SaveData.CurrentState);
            var newState = new MountainState(nextMountain.ID)
            {
                StartTime = DateTime.Now
            };
            SaveData.CurrentState = newState;

            _saveManager.Save();

            ProgressChanged?.Invoke();

            var mountainObject = new MountainStateAndData()
            {
                Mountain = nextMountain,
                PrevState = prevState,
                CurrentState = SaveData.CurrentState,
            };
            return (GetMountainResult.Success, mountainObject);
        }
        
        /// <summary>
        /// With CurrentState null, the next GetCurrentMountainData starts over at the lowest
        /// mountain.
        /// </summary>
        public void ResetProgress()
        {
            var data = SaveData;
            data.CompletedMountains.Clear();
            data.CurrentState = null;
            _saveManager.Save();
            ProgressChanged?.Invoke();
        }
        
        /// <summary>
        /// Has no VerifyLoaded check, so _allMountains must already be set. Logs an error and
        /// returns null when no mountain has this ID.
        /// </summary>
        [CanBeNull]
        public Mountain GetMountainById(MountainID mountainId)
        {
            var mountainObject = _allMountains.Mountains.FirstOrDefault(mountain => mountain.ID == mountainId);
            if (mountainObject == null)
            {
                Debug.LogError($"No mountain found matching current name {mountainId}");
            }

            return mountainObject;
        }

        public enum GetMountainResult
        {
            Error,
            Success,
            NoValidMountainsRemaining,
        }

        /// <summary>
        /// onLoaded runs even when loading failed, so callbacks must check results themselves. The
        /// finally block clears _isLoading even if the callback throws.
        /// </summary>
        private void HandleOnCompleted(AsyncOperationHandle<MountainList> mountains, Action onLoaded)
        {
            if (mountains.Status != AsyncOperationStatus.Succeeded)
            {
                Debug.LogError("Failed to load AllMountains addressable");
            }
            else
            {
                _allMountains = mountains.Result;
                if (_allMountains == null || _allMountains.Mountains.Any() == false)
                {
                    Debug.LogError("Loaded AllMountains, but no mountains found.");
                }
            }

            try
            {
                onLoaded?.Invoke();
            }
            finally
            {
                _isLoading = false;
            }
        }
        
        private bool VerifyLoaded()
        {
            if (!Loaded)
            {
                Debug.LogError("Mountains are still loading and cannot be accessed");
                return false;
            }

            return true;
        }

        /// <summary>
        /// With no saved state, picks the lowest mountain and creates its state with the start time
        /// set. That state is written to disk only by a later Save call.
        /// </summary>
        [CanBeNull]
        private Mountain GetCurrentMountainData()
        {
            if (SaveData.CurrentState == null)
            {
                var mountain = _allMountains.Mountains.OrderBy(m => m.Elevation).First();
                SaveData.CurrentState = new MountainState(mountain.ID)
                {
                    StartTime = DateTime.Now
                };
                return mountain;
            }

            return GetMountainById(SaveData.CurrentState.MountainID);
        }
    }
}
