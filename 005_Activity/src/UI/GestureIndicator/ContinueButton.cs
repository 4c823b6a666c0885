/*
 * A continue button that can be clicked or triggered by holding a hand-raise gesture. While the
 * button is enabled, Update polls HandRaiseInput each frame. The progress bar fills over
 * TimeToFill seconds of unscaled time while the gesture is held and drains otherwise. A full bar
 * invokes the same onButtonPressedAction as a click, resets to zero and sends an analytics event.
 * SetEnabledAndReset switches interaction, can fade the canvas group, and empties the bar on
 * disable. SetDisplayState swaps between the default look and a reduced-emphasis look that ignores
 * the gesture.
 */
using System;
using InputValvotix.UserInput;
using General;
using General.Extensions;
using General.Globals;
using General.JaltadorAnalytics;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UI.GestureIndicator
{
    public class ContinueButton : ValvotixMonoBehaviour
    {
        [SerializeField]
        private Button _button;
        [SerializeField]
        private Image _progressBarImage;
        [SerializeField]
        private Image _gestureImage;
        [SerializeField]
        private Sprite _gestureDownSprite;
        [SerializeField]
        private CanvasGroupController _canvasGroupController;

        /// <summary>
        /// Reports enabled only once the canvas group is fully opaque, so it is still false during
        /// a fade-in.
        /// </summary>
        public bool IsEnabled => _isEnabled && _canvasGroupController.GetAlpha() >= 1f;

        public bool CheckHandRaiseIsOutsideShoulder
        {
            get => _input.CheckHandRaiseIsOutsideShoulder;
            set => _input.CheckHandRaiseIsOutsideShoulder = value;
        }
        public enum DisplayState{
            Default,
            ReducedEmphasis
        }

        private readonly HandRaiseInput _input = new HandRaiseInput();
        private ColorBlock _defaultColors;
        private ColorBlock _reducedEmphasisColors;

        /// <summary>
        /// At 60 frames per second each frame adds about 0.0042, so a full bar takes about 240
        /// frames of continuous gesture.
        /// </summary>
        private const float TimeToFill = 4f; // The time it takes for the progress bar to go from empty to full

        private bool _isEnabled = true;
        private bool _gestureEnabled = true;

        protected override void Awake ()
        {
            base.Awake ();
            _button.onClick.AddListener (OnButtonPressed);
            _defaultColors = _button.colors;
            _reducedEmphasisColors = _defaultColors;
            // Reduced emphasis reuses the default disabled color as its normal color and keeps the
            // other button colors.
            _reducedEmphasisColors.normalColor = _defaultColors.disabledColor;
        }

        private void Update ()
        {
            if(_isEnabled)
            {
                _input.Update ();
                // With the gesture turned off, the input is still polled but the bar only drains.
                var detected = _gestureEnabled && _input.IsGestureDetected;
                UpdateProgressBarFill (detected);
            }
        }

        private void OnDestroy ()
        {
            _button.onClick.RemoveListener (OnButtonPressed);
        }
        
        public void SetEnabledAndReset (bool enable, bool fade = true, float fadeDuration = 0f)
        {
            _isEnabled = enable;
            _button.interactable = enable;
            if (fade)
            {
                // With fade false the alpha is left untouched, so IsEnabled then depends on
                // whatever alpha the group already has.
                SetFade (enable ? 1f : 0f, fadeDuration);
            }

            if (!_isEnabled)
            {
                // Only disabling empties the bar; enabling keeps the current fill.
                SetProgressBarFill (0f);
            }
        }

        public void SetDisplayState(DisplayState state)
        {
            switch (state)
            {
                case DisplayState.Default:
                    _gestureEnabled = true;
                    _gestureImage.overrideSprite = null;
                    _button.colors = _defaultColors;
                    break;
                case DisplayState.ReducedEmphasis:
                    _gestureEnabled = false;
                    _gestureImage.overrideSprite = _gestureDownSprite;
                    _button.colors = _reducedEmphasisColors;
                    break;
                default:
                    // Unknown enum values throw instead of leaving the look half-applied.
                    throw new ArgumentOutOfRangeException(nameof(state), state, null);
            }
        }

        private void SetFade (float alpha, float duration)
        {
            _canvasGroupController.FadeTo(alpha, duration, 0f, null);
        }

        private void OnButtonPressed ()
        {
            onButtonPressedAction.Invoke ();
        }

        private void UpdateProgressBarFill (bool isGestureDetected)
        {
            // Unscaled time keeps the bar moving while game time is paused.
            var fillIncrement = Time.unscaledDeltaTime / TimeToFill;
            if (!isGestureDetected)
            {
                // Decrement if not detected
                fillIncrement *= -1f;
            }

            // The sum can drop below zero while draining, but Image.fillAmount clamps to 0..1, so
            // the bar rests at empty.
            var fillAmount = _progressBarImage.fillAmount + fillIncrement;
            if (fillAmount >= 1f)
            {
                // For example 0.998 plus 0.004 reaches full, fires once and restarts from 0, so a
                // held gesture repeats the press about every four seconds.
                OnButtonPressed ();
                SetProgressBarFill (0f);
                Singleton<AnalyticsManager>.Instance.SendButtonClickedEvent ("Skip Position Helper Gesture");
            }
            else
            {
                SetProgressBarFill (fillAmount);
            }
        }

        private void SetProgressBarFill (float fill)
        {
            _progressBarImage.fillAmount = fill;
        }

        /// <summary>
        /// Invoked both by clicks and by a completed gesture.
        /// </summary>
        public UnityEvent onButtonPressedAction;
    }
}
