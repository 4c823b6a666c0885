/*
 * Shows the player's current mountain by instantiating its addressable visual under this object,
 * replacing any earlier one, and pointing the optional name and location labels at its
 * localization terms. On enable it asks MountainManager to load the mountain list asynchronously
 * and then starts SpawnCurrentMountain. RefreshCurrentMountain updates the existing visual in
 * place when the mountain ID is unchanged, and spawns a new one otherwise. Both paths share
 * _spawnInFlight so that a refresh during a spawn is skipped. _pathVisible remembers the last
 * requested path visibility so a freshly spawned visual can be given it.
 */
using System.Collections;
using I2.Loc;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace General.Mountains
{
    public class MountainDisplayManager : MonoBehaviour
    {
        [SerializeField, CanBeNull] private Localize _mountainNameDisplay;
        [SerializeField, CanBeNull] private Localize _mountainLocationDisplay;
        [SerializeField] private Camera _mountainCamera;

        /// <summary>
        /// True from the start of a spawn, including the async list load in OnEnable, until it
        /// completes, fails or the component is disabled. RefreshCurrentMountain returns early
        /// while it is set.
        /// </summary>
        private bool _spawnInFlight;
        /// <summary>
        /// Last value passed to SetPathVisible, applied again to each new visual spawned without
        /// reveal.
        /// </summary>
        private bool _pathVisible;

        public MountainVisual CurrentMountain { get; private set; }

        private void OnEnable()
        {
            // Raised before the load starts, so a RefreshCurrentMountain that arrives while the
            // list is still loading does not start a second spawn.
            _spawnInFlight = true;
            SingletonC<MountainManager>.Instance.LoadAsync(() =>
            {
                // The callback can fire after this component was destroyed or deactivated, which
                // Unity's overloaded bool checks detect. In that case no coroutine can be started,
                // so the flag is cleared instead.
                if (this && gameObject && gameObject.activeInHierarchy)
                {
                    StartCoroutine(SpawnCurrentMountain(false));
                }
                else
                {
                    _spawnInFlight = false;
                }
            });
        }

        private void OnDisable()
        {
            // Clears the flag so a spawn that never reaches its end cannot block later refreshes.
            _spawnInFlight = false;
        }

        /// <summary>
        /// Stores the choice even when no visual exists yet, so it can be applied after the next
        /// spawn. The duration only affects the current visual.
        /// </summary>
        public void SetPathVisible(bool visible, float duration = 0)
        {
            _pathVisible = visible;
            if (CurrentMountain)
            {
                CurrentMountain.SetPathVisible(visible, duration);
            }
        }

        public void RefreshCurrentMountain()
        {
            if (_spawnInFlight)
            {
                // A spawn is already in progress. Skip this refresh.
                return;
            }

            // Blocks until the list is loaded if it is not already, so GetCurrentMountain can
            // succeed. GetCurrentMountain may itself advance to the next mountain when the current
            // one is complete.
            SingletonC<MountainManager>.Instance.LoadSync();
            var (result, mountainObject) = SingletonC<MountainManager>.Instance.GetCurrentMountain();
            if (result != MountainManager.GetMountainResult.Success)
            {
                return;
            }
        
            // A matching ID means only progress changed, so the visual is updated with the new
            // fraction. A different ID, for example after advancing to the next mountain, spawns a
            // new visual without the reveal.
            if (CurrentMountain && CurrentMountain.StateAndData.Mountain.ID == mountainObject.Mountain.ID)
            {
                CurrentMountain.UpdateMountain(mountainObject, mountainObject.CurrentState.FractionComplete);
            }
            else
            {
                StartCoroutine(SpawnCurrentMountain(false));
            }
        }
        
        /// <summary>
        /// Any result other than Success ends the coroutine without touching the display.
        /// </summary>
        public IEnumerator SpawnCurrentMountain(bool reveal = true)
        {
            SingletonC<MountainManager>.Instance.LoadSync();
            var (result, mountainObject) = SingletonC<MountainManager>.Instance.GetCurrentMountain();
            if (result == MountainManager.GetMountainResult.Success)
            {
                yield return SpawnMountainVisual(mountainObject, mountainObject.CurrentState.FractionComplete, reveal);
            }
        }

        public IEnumerator SpawnMountainVisual(MountainStateAndData mountain, float fillAmount, bool reveal = true)
        {
            _spawnInFlight = true;

            // The visual is instantiated under an inactive temporary parent so it stays hidden
            // until it has been reset and moved under this transform.
            var tempParent = new GameObject("TempParent");
            tempParent.transform.SetParent(transform);
            tempParent.SetActive(false);

            var handle = mountain.Mountain.MountainVisual.InstantiateAsync(tempParent.transform, false);
            yield return handle;

            if (handle.Status == AsyncOperationStatus.Failed)
            {
                Debug.LogError("Failed to load mountain visual. Something is terribly wrong.");
                _spawnInFlight = false;
                // On failure the previous visual stays in place and the flag is cleared so later
                // refreshes can run.
                yield break;
            }

            var go = handle.Result;
            var newMountain = go.GetComponent<MountainVisual>();
            if (!newMountain)
            {
                Debug.LogError($"Instantiated mountain visual does not contain a MountainVisual component: {go.name}");
                _spawnInFlight = false;
                yield break;
            }

            // The reset runs while the object is still inactive. The one-frame wait that follows
            // lets it take effect before the object is shown.
            newMountain.ResetVisual();
            
            // wait a frame to allow for the reset to take effect.
            yield return null;

            // Reparenting to this transform takes the visual out of the inactive parent, after
            // which the empty temporary parent is destroyed.
            go.transform.SetParent(transform);
            Destroy(tempParent);

            // The old visual is removed only once the new one is ready, so the previous mountain
            // stays on screen during loading.
            ClearMountain();
            CurrentMountain = newMountain;
            CurrentMountain.Generate(mountain, fillAmount, _mountainCamera);

            if (_mountainNameDisplay)
            {
                _mountainNameDisplay.Term = mountain.Mountain.NameKey;
            }

            if (_mountainLocationDisplay)
            {
                _mountainLocationDisplay.Term = mountain.Mountain.LocationKey;
            }
            
            // The flag is cleared before the reveal, so a refresh triggered from then on is no
            // longer skipped.
            _spawnInFlight = false;
            if (reveal)
            {
                RevealMountain();
            }
            else
            {
                // Ensure path visibility is set correctly.
                CurrentMountain.SetPathVisible(_pathVisible, 0);
            }
        }
    
        /// <summary>
        /// Requires a spawned visual: CurrentMountain is null until the first spawn finishes.
        /// </summary>
        public void RevealMountain()
        {
            CurrentMountain.RevealMountain();
        }

        /// <summary>
        /// Unity's Destroy is deferred to the end of the frame. The caller overwrites
        /// CurrentMountain straight after.
        /// </summary>
        private void ClearMountain()
        {
            if (CurrentMountain)
            {
                Destroy(CurrentMountain.gameObject);
            }
        }
    }
}
