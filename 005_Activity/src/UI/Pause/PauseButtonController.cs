/*
 * Drives a UI pause button that pauses and resumes game time under its own source name. The button
 * is usable only while the base class has found a pause screen, which is checked after Awake and
 * again after each scene load. Pause and resume are guarded by whether this source currently holds
 * a pause, and then raise the OnPause or OnResume callback.
 */
using System;
using General;
using General.Globals;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using JetBrains.Annotations;

namespace UI.Pause
{
    [RequireComponent(typeof(Button), typeof(Image))]
    public class PauseButtonController : PauseController
    {
        public Action OnPause = () => { };
        public Action OnResume = () => { };

        private Button _button;
        private CanvasGroup _canvasGroup;

        protected override string SourceName => typeof(PauseButtonController).FullName;

        protected override void Awake()
        {
            // Must run first, because base.Awake looks up the pause screen that
            // DeterminePausibility reads.
            base.Awake();

            _button = GetComponent<Button>();
            _canvasGroup = GetComponent<CanvasGroup>();
            if (_canvasGroup == null) _canvasGroup = gameObject.AddComponent<CanvasGroup>();

            DeterminePausibility();
        }

        protected override void OnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
        {
            base.OnSceneLoaded(scene, loadSceneMode);

            DeterminePausibility();
        }

        private void DeterminePausibility()
        {
            var buttonEnabled = PauseScreenController != null;

            _button.enabled = buttonEnabled;
            // The button is hidden through alpha rather than by deactivating the object, so
            // OnDisable does not run and the scene-load subscription stays in place.
            _canvasGroup.alpha = buttonEnabled ? 1 : 0;
            _canvasGroup.interactable = buttonEnabled;
        }

        [UsedImplicitly]
        public void DoPause()
        {
            if (!GetPausedByThisSource()) PauseActivity();
            else ResumeActivity();
        }

        public void PauseActivity()
        {
            if (GetPausedByThisSource()) return;

            Pause();
            OnPause();
        }

        public void ResumeActivity()
        {
            if (!GetPausedByThisSource()) return;

            Resume();
            OnResume();
        }

        public bool IsPaused()
        {
            return GetPausedByThisSource();
        }
    }
}
