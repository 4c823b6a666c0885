/*
 * Small on-screen status badge that takes mode and text requests through fields that can be
 * written from a non-main thread, and draws them on the main thread. SetTexture and SetText only
 * write volatile fields and bump a sequence counter. Each Update copies any new request into the
 * displayed state and timestamps it, drops Success or Error back to Idle once their linger time
 * has passed, then pushes the sprite and text to the UI.
 */
using System;
using System.Threading;
using General;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

namespace WCF
{
    /// <summary>
    /// Communicates PortalService  status.
    /// </summary>
    public class PortalServiceIndicator : ValvotixMonoBehaviour
    {
        public enum Mode { Idle, Sending, Success, Error }
        public enum IconType { Upload, Download }

        /// <summary>
        /// Both linger times count from when Update applied the mode, in Time.realtimeSinceStartup,
        /// so a timeScale of zero does not stop them.
        /// </summary>
        [Tooltip("Seconds to keep Success visible before auto-returning to Idle.")]
        [SerializeField] private float _successLingerSeconds = 1.25f;
        [Tooltip("Seconds to keep Error visible before auto-returning to Idle.")]
        [SerializeField] private float _errorLingerSeconds = 5f;

        [SerializeField] private Sprite _imageError;
        [SerializeField] private Sprite _imageIdle;
        [SerializeField] private Sprite _imageSendingDown;
        [SerializeField] private Sprite _imageSendingUp;
        [SerializeField] private Sprite _imageSuccess;
        [SerializeField] private Image _indicatorIcon;
        [SerializeField] private TextMeshProUGUI _statusText;

        /// <summary>
        /// Written in SetTexture from any thread; Update reads it only after seeing a change in
        /// _requestSeq.
        /// </summary>
        volatile                    PortalServiceIndicator.Mode _requestedMode;
        /// <summary>
        /// A counter rather than the mode itself, so asking for the same mode twice still counts as
        /// a new request and restarts its linger timer.
        /// </summary>
        int                         _requestSeq; // incremented with each request
        /// <summary>
        /// These three fields are touched only by Update's helpers on the main thread.
        /// </summary>
        PortalServiceIndicator.Mode _displayedMode;
        int                         _appliedSeq; // last seq seen by Update
        float                       _displayedSince;
        volatile    string          _requestedText = "";

        /// <summary>
        /// Typed as Vector3 over the RectTransform's Vector2 values: reads come back with z = 0 and
        /// any z written is dropped.
        /// </summary>
        public Vector3 AnchoredPosition
        {
            get => _indicatorIcon.rectTransform.anchoredPosition;
            set => _indicatorIcon.rectTransform.anchoredPosition = value;
        }
        public Vector3 AnchorMin
        {
            get => _indicatorIcon.rectTransform.anchorMin;
            set => _indicatorIcon.rectTransform.anchorMin = value;
        }
        public Vector3 AnchorMax
        {
            get => _indicatorIcon.rectTransform.anchorMax;
            set => _indicatorIcon.rectTransform.anchorMax = value;
        }
        public IconType Icon { get; set; }
        /// <summary>
        /// Reports the laid-out rect size, which can differ from the sizeDelta that SetSize writes
        /// when the anchors are stretched.
        /// </summary>
        public Vector2 Size
        {
            get
            {
                Rect rect = _indicatorIcon.rectTransform.rect;

                return new Vector2(rect.width, rect.height);
            }
        }

        #region MonoBehaviour

        protected override void Awake()
        {
            base.Awake();

            // SetTexture bumps the sequence here, so the first Update applies Idle and sets
            // _displayedSince.
            SetText(string.Empty);
            SetTexture(PortalServiceIndicator.Mode.Idle);
        }

        private void Update()
        {
            // Order matters: a request applied this frame resets the timestamp before the linger
            // check, and rendering comes last so it shows the frame's final mode.
            ApplyPendingModeChange();
            AutoIdleWhenLingerElapsed();
            RenderToUI();
        }

        #endregion

        /// <summary>
        /// Pins both anchors to the parent's bottom-left corner, so the 15,15 position offsets the
        /// 20 by 20 icon from that corner.
        /// </summary>
        public void SetPositionToLowerLeft()
        {
            AnchorMin       = new Vector2(0, 0);
            AnchorMax       = new Vector2(0, 0);
           
            SetSize(new Vector2(20, 20));        
            AnchoredPosition   = new Vector2(15, 15);
        }

        public void SetText(string text)
        {
            // Null becomes an empty string so RenderToUI never assigns null text.
            _requestedText = text ?? "";
        }

        public void SetSize(Vector2 size)
        {
            _indicatorIcon.rectTransform.sizeDelta = size;
        }

        /// <summary>
        /// Only records the request; nothing visible changes until the next Update. The mode is
        /// stored before the increment, so a reader that sees the new count also sees this mode.
        /// </summary>
        public void SetTexture(PortalServiceIndicator.Mode mode)
        {
            _requestedMode = mode;
            Interlocked.Increment(ref _requestSeq); 
        }
        
        #region Render

        private void ApplyPendingModeChange()
        {
            // Volatile.Read pairs with the Interlocked increment; if the count has not moved since
            // the last frame there is nothing to apply.
            int seq = Volatile.Read(ref _requestSeq);
            if (seq == _appliedSeq) return;

            _appliedSeq = seq;
            _displayedMode = _requestedMode;
            _displayedSince = Time.realtimeSinceStartup;
        }

        /// <summary>
        /// Example: Success applied at 10.0 s with the 1.25 s default turns Idle on the first frame
        /// at or after 11.25 s; an Error with the 5 s default lasts until 15.0 s. Only the
        /// displayed mode is reset, not _appliedSeq, so any later request still applies.
        /// </summary>
        private void AutoIdleWhenLingerElapsed()
        {
            if (_displayedMode != PortalServiceIndicator.Mode.Success && _displayedMode != PortalServiceIndicator.Mode.Error)
                return;

            float linger = _displayedMode == PortalServiceIndicator.Mode.Success ? _successLingerSeconds : _errorLingerSeconds;
            if (Time.realtimeSinceStartup - _displayedSince < linger)
                return;

            _displayedMode = PortalServiceIndicator.Mode.Idle;
            // Text set alongside a Success or Error disappears together with it.
            _requestedText = "";
        }

        /// <summary>
        /// Runs every frame, reassigning sprite and text even when they are unchanged.
        /// </summary>
        private void RenderToUI()
        {
            _indicatorIcon.sprite = GetSpriteForMode(_displayedMode);
            _statusText.text = _requestedText;
        }

        #endregion

        #region Sprite Picker

        private Sprite GetSpriteForMode(PortalServiceIndicator.Mode mode)
        {
            switch (mode)
            {
                case PortalServiceIndicator.Mode.Idle:
                    return _imageIdle;
                case PortalServiceIndicator.Mode.Sending:
                    // Only the Sending state depends on Icon.
                    return (Icon == PortalServiceIndicator.IconType.Download) ? _imageSendingDown : _imageSendingUp;
                case PortalServiceIndicator.Mode.Success:
                    return _imageSuccess;
                case PortalServiceIndicator.Mode.Error:
                    return _imageError;
                default:
                    // Reached only for values outside the four defined modes, such as a cast
                    // integer.
                    throw new ArgumentOutOfRangeException("mode", "mode: " + mode);
            }
        }

        #endregion
    }
}
