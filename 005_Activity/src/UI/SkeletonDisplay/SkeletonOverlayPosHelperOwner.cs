/*
 * Opens and closes a position-helper panel made from a prefab, and pauses game time under one
 * named source while it is open. Showing creates the helper with a camera feed, hides the ready
 * bubble and the skeletons, saves and then disables black bars and shifting, and slides the panel
 * in. Hiding comes from the toggle or continue button, or from the helper reporting Finished, or
 * happens instantly on home-and-exit. It disables the continue button, then destroys the helper,
 * resumes time, restores the saved tracking settings and puts a new video feed under the overlay's
 * mask. Two events report the start and the end of each transition.
 */
using System;
using Activity;
using DG.Tweening;
using General;
using General.Activity;
using General.Attributes;
using General.Globals;
using General.JaltadorAnalytics;
using GlobalBehaviours;
using InputValvotix.Skeleton;
using UI.GestureIndicator;
using UI.PositionHelperUI;
using UI.PositionHelperUI.Conditions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UI.SkeletonDisplay
{
    /// <summary>
    /// Opens and closes the position helper via button. Pauses the game whilst the position helper is open.
    /// </summary>
    public class SkeletonOverlayPosHelperOwner : ValvotixMonoBehaviour
    {
        #region Events

        /// <summary>
        /// Fires when a show or hide transition ends, with true meaning shown. It starts as an
        /// empty delegate so it can be invoked without a null check.
        /// </summary>
        public event Action<bool> OnPosHelperVisibleChangeTo = _ => { };
        /// <summary>
        /// Fires as a transition begins, before any slide has finished.
        /// </summary>
        public event Action<bool> OnPosHelperVisibleHasStartedChangingTo = _ => { };

        #endregion

        /// <summary>
        /// The same name is passed to Pause and Resume, so this component lifts only its own pause.
        /// </summary>
        private const string PauseSourceName = "SkeletonOverlayPosHelper";

        [SerializeField]
        private SkeletonOverlayButton _button;

        [FindInScene(Mode = FindInSceneAttributeMode.Optional)]
        private MoveNetUI _moveNetUI;

        /// <summary>
        /// Fetched from the helper each time it is shown, and destroyed along with it.
        /// </summary>
        ContinueButton _continueButton;

        private PositionHelper _positionHelper;
        /// <summary>
        /// Set when hiding starts, so the per-frame close check can't begin a second hide during
        /// the slide-out. It is cleared on the next show.
        /// </summary>
        private bool _isHidingPositionHelper;

        [SerializeField]
        private PositionHelper _positionHelperPrefab;

        [GetComponent]
        private SkeletonOverlay _skeletonOverlay;

        [SerializeField]
        private CameraDisplayController _videoFeedPrefab;
        private CameraDisplayController _videoFeed;

        public bool PosHelperIntroComplete = false;

        /// <summary>
        /// Tracking settings captured on show and written back once hiding completes.
        /// </summary>
        private bool _wasBlackBarsEnabled;
        private bool _wasShiftingEnabled;
        private TrackingImprovements TrackingImprovements => Singleton<InputValvotix.InputManager>.Instance.TrackingImprovements;

        public bool IsPositionHelperVisible()
        {
            // Unity's == reports a destroyed object as null, so this stays true through the
            // slide-out and turns false only after OnHidePositionHelperComplete destroys the
            // helper.
            return _positionHelper != null;
        }

        protected override void Awake()
        {
            base.Awake();
            _button.onClick.AddListener(OnButtonClick);
            // The toggle button starts hidden and is activated only after the helper has been
            // closed once.
            _button.gameObject.SetActive(false);
            // Leaving through home or exit closes the helper without animation; the handler is
            // removed in OnDestroy.
            Singleton<GlobalButtonSet>.Instance.HomeAndExitButton.OnPressed += ClosePositionHelperImmediately;
        }

        private void OnDestroy()
        {
            // Guarded because the GlobalButtonSet instance may already be null during teardown.
            if (Singleton<GlobalButtonSet>.Instance != null)
            {
                Singleton<GlobalButtonSet>.Instance.HomeAndExitButton.OnPressed -= ClosePositionHelperImmediately;
            }
        }

        private void Update()
        {
            CheckForClosePositionHelper();
            UpdateContinueButtonState();
        }

        private void OnButtonClick()
        {
            // The overlay button and the continue button share this handler, so a click while the
            // helper is open closes it with a slide.
            if (_positionHelper != null)
            {
                HidePositionHelperActions(true);
                return;
            }

            ShowPositionHelperActions();

            // Track skeleton overlay button
            Singleton<AnalyticsManager>.Instance.SendButtonClickedEvent("Open POS Helper");
        }

        private void CheckForClosePositionHelper()
        {
            if (_positionHelper == null)
            {
                return;
            }

            // Closes automatically once the helper reports Finished, unless a hide is already
            // under way.
            if (!_positionHelper.Finished || _isHidingPositionHelper)
            {
                return;
            }

            // Called every frame, but the hiding flag stops it being closed twice during the
            // slide-out.
            HidePositionHelperActions(true);
        }

        private void ClosePositionHelperImmediately()
        {
            if (_positionHelper == null)
            {
                return;
            }

            HidePositionHelperActions(false);
        }

        public void ShowPositionHelperActions()
        {
            // Repeat calls, for example from the auto popup, are ignored while a helper exists.
            if (IsPositionHelperVisible())
            {
                return;
            }

            _isHidingPositionHelper = false;
            _positionHelper = CreatePositionHelper();
            _continueButton = _positionHelper.GetComponentInChildren<ContinueButton>();
            _continueButton.SetEnabledAndReset(true, true);
            // The listener is removed again in HidePositionHelperActions, so each show adds
            // exactly one.
            _continueButton.onButtonPressedAction.AddListener(OnButtonClick);

            // Hide ready bubble whilst pos helper open
            if (_moveNetUI != null)
            {
                _moveNetUI.SetVisible(false);
            }

            _positionHelper.SlideIn(ShowPositionHelperComplete);

            // Skeletons stay off while the helper is open and are turned back on as hiding starts.
            _skeletonOverlay.ShowSkeletons = false;

            // Disable black bars effect before showing skeleton
            if (TrackingImprovements != null)
            {
                // Saved before being overwritten, and restored in OnHidePositionHelperComplete.
                _wasBlackBarsEnabled = TrackingImprovements.BlackBarsEnabled;
                TrackingImprovements.BlackBarsEnabled = false;
                _wasShiftingEnabled = TrackingImprovements.ShiftingEnabled;
                TrackingImprovements.ShiftingEnabled = false;
            }

            // Hide the pause menu if it paused the game
            var optionsMenu = FindAnyObjectByType<OptionsMenuUI>();
            // Only a pause menu that paused the game itself is hidden; one opened without pausing
            // is left alone.
            if (optionsMenu != null && optionsMenu.IsPausedByThis)
            {
                optionsMenu.SetPauseMenuVisible(false);
            }

            // Paused under this component's own source name so that Resume later removes just this
            // pause.
            GameTimeHelper.Instance.Pause(PauseSourceName);

            OnPosHelperVisibleHasStartedChangingTo(true);
        }

        private void ShowPositionHelperComplete()
        {
            OnPosHelperVisibleChangeTo(true);
        }

        public void HidePositionHelperActions(bool smoothTransition)
        {
            // Precondition: a helper and its continue button must exist, which is why every caller
            // checks _positionHelper first.
            _isHidingPositionHelper = true;
            _continueButton.SetEnabledAndReset(false, true);
            _continueButton.onButtonPressedAction.RemoveAllListeners();

            if (smoothTransition)
            {
                // The slide-out finishes later, and cleanup and resume run in its callback.
                _positionHelper.SlideOut(OnHidePositionHelperComplete);
            }
            else
            {
                _positionHelper.HideImmediately();
                // Called directly, so cleanup and resume happen in the same frame.
                OnHidePositionHelperComplete();
            }

            // Skeletons reappear at once, before any slide-out finishes.
            _skeletonOverlay.ShowSkeletons = true;

            OnPosHelperVisibleHasStartedChangingTo(false);
        }

        private void OnHidePositionHelperComplete()
        {
            Destroy(_continueButton.gameObject);
            Destroy(_positionHelper.gameObject);

            // Re-show ready bubble
            if (_moveNetUI != null)
            {
                _moveNetUI.SetVisible(true);
            }

            GameTimeHelper.Instance.Resume(PauseSourceName);

            _button.gameObject.SetActive(true);

            // Destroys the feed made for the helper and creates a new one under the first Mask
            // among this object's children.
            InstantiateVideoFeed(gameObject.GetComponentInChildren<Mask>().transform);

            // Enable black bars effect now that skeleton is shown again
            if (TrackingImprovements != null)
            {
                TrackingImprovements.BlackBarsEnabled = _wasBlackBarsEnabled;
                TrackingImprovements.ShiftingEnabled = _wasShiftingEnabled;
            }

            OnPosHelperVisibleChangeTo(false);
        }

        private PositionHelper CreatePositionHelper()
        {
            var canvas = GetComponentInParent<Canvas>();
            // Parented under the nearest canvas above this object, keeping the prefab's local
            // layout because worldPositionStays is false.
            var helper = Instantiate(_positionHelperPrefab, canvas.transform, false);

            // The feed goes into the helper's display area, and any existing feed is destroyed
            // first.
            InstantiateVideoFeed(helper.VideoFeedDisplayArea);

            helper.name = $"{helper.name}-by-{gameObject.name}";

            return helper;
        }

        private void UpdateContinueButtonState()
        {
            if (_positionHelper == null)
            {
                return;
            }

            var state = _positionHelper.UserInPositionState;
            switch (state)
            {
                // Only AllButHeadInPosition gets reduced emphasis; every other listed state uses
                // the default style.
                case InPositionState.AllButHeadInPosition:
                    _continueButton.SetDisplayState(ContinueButton.DisplayState.ReducedEmphasis);
                    break;

                case InPositionState.AllInPosition:
                    _continueButton.SetDisplayState(ContinueButton.DisplayState.Default);
                    break;

                case InPositionState.InitializingCenter:
                case InPositionState.CenterJoints:
                case InPositionState.InitializingJoints:
                case InPositionState.UserNotFound:
                    _continueButton.SetDisplayState(ContinueButton.DisplayState.Default);
                    break;

                default:
                    // A new InPositionState value must be added to this switch, or this throws
                    // every frame while the helper is open.
                    throw new ArgumentOutOfRangeException();
            }
        }

        public void InstantiateVideoFeed(Transform parent)
        {
            // Only one feed exists at a time, so the old one is destroyed before the new one is
            // made.
            if (_videoFeed != null)
            {
                Destroy(_videoFeed.gameObject);
            }

            _videoFeed = Instantiate(_videoFeedPrefab, parent);
        }
    }
}
