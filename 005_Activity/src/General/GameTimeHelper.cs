/*
 * Pauses game time through named pause sources: any number of callers can each hold a pause, and
 * time stays frozen until the last one resumes. Pause, Resume and Resume_All edit the source list
 * and then call UpdateState. UpdateState sets Time.timeScale to 0 for the first source and
 * restores GameTimeScale when the list empties. It raises OnPause or OnResume only on those
 * transitions, and OnStateUpdate on every call. GameTimeScale holds the speed to return to, so a
 * change made while paused takes effect on resume.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using General.Globals;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace General
{
    public class GameTimeHelper : Singleton<GameTimeHelper>
    {
        /// <summary>
        /// Names of callers currently holding a pause; a name appears at most once because Pause
        /// refuses duplicates.
        /// </summary>
        private readonly List<string> _pausedSources = new();

        private float _gameTimeScale;
        /// <summary>
        /// The events start with an empty handler so they can be invoked without a null check.
        /// </summary>
        public event Action OnPause = () => { };
        public event Action OnResume = () => { };

        public event Action<bool, string[]> OnStateUpdate =
            (paused, pauseSources) => { };

        public bool Paused { get; private set; }

        public float GameTimeScale
        {
            get => _gameTimeScale;
            set
            {
                _gameTimeScale = value;
                if (!Paused)
                {
                    Time.timeScale = value;
                }
            }
        }

        protected override void Awake()
        {
            base.Awake();

            // Starts from whatever Time.timeScale is when the singleton wakes, so an early resume
            // restores that value rather than zero.
            _gameTimeScale = Time.timeScale;
            SceneManager.activeSceneChanged += HandleSceneChange;
        }

        private void HandleSceneChange(Scene arg0, Scene arg1)
        {
            // Each scene change resets the speed to normal, but held pause sources are kept, so a
            // paused game stays paused in the new scene.
            GameTimeScale = 1f;
        }

        public bool GetPausedBySource(string sourceName)
        {
            return _pausedSources.Contains(sourceName);
        }

        public bool GetPausedByOtherSource(string sourceName)
        {
            // Example: with sources Menu and Popup, asking for Menu gives true; with only Menu
            // held it gives false.
            return _pausedSources.Exists(source => source != sourceName);
        }

        public void Pause(string sourceName)
        {
            if (_pausedSources.Contains(sourceName) == false)
            {
                Debug.LogFormat("Adding pause by: {0}", sourceName);
                _pausedSources.Add(sourceName);
                UpdateState();
            }
            else
            {
                Debug.LogWarningFormat(
                    "This source has already attempted to pause: {0}",
                    sourceName);
            }
        }

        public void Resume(string sourceName)
        {
            if (_pausedSources.Contains(sourceName))
            {
                Debug.LogFormat("Removing pause by: {0}", sourceName);
                _pausedSources.Remove(sourceName);
                UpdateState();
            }
            else
            {
                // An unmatched resume changes nothing; it is logged only when some other source
                // still holds a pause.
                if (_pausedSources.Count > 0)
                {
                    Debug.LogFormat(
                        "This source is attempting to resume without having paused: {0}",
                        sourceName);
                }
            }
        }

        public void Resume_All()
        {
            // Drops every source at once; if nothing was paused, only OnStateUpdate fires.
            _pausedSources.Clear();

            UpdateState();
        }

        private void UpdateState()
        {
            // Time scale and OnPause/OnResume change only on transitions, so a second source
            // pausing, or one of two resuming, leaves time frozen and raises no event.
            if (Paused)
            {
                if (_pausedSources.Count == 0)
                {
                    Time.timeScale = GameTimeScale;
                    Paused = false;
                    InvokeOnResume();
                }
            }
            else if (_pausedSources.Count > 0)
            {
                Time.timeScale = 0;
                Paused = true;
                InvokeOnPause();
            }

            var stringArray = _pausedSources.ToArray();
            var sources = string.Join(" | ", stringArray);
            Debug.Log($"PauseTimeHelper::UpdateState. Paused: {Paused} - sources: [{sources}]");
            // Handlers get an array copy, so changing it does not touch the pause list.
            OnStateUpdate(Paused, stringArray);
        }

        private void InvokeOnResume()
        {
            // A throwing handler is logged instead of aborting UpdateState, though handlers after
            // it in the invocation list do not run.
            try
            {
                OnResume();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private void InvokeOnPause()
        {
            try
            {
                OnPause();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        ///     Waits for a specified time window in real seconds while the game has timeScale equals 0 (paused).
        ///     If no pause source was set it works as Time.realtimeSinceStartup
        /// </summary>
        public Coroutine WaitForRealSeconds(float time)
        {
            return StartCoroutine(WaitForRealSec(time));
        }

        private IEnumerator WaitForRealSec(float time)
        {
            // Counts down unscaled frame time so the wait advances while Time.timeScale is 0; a
            // time of zero or less finishes without yielding.
            while (time > 0)
            {
                time -= Time.unscaledDeltaTime;
                yield return null;
            }
        }
    }
}
