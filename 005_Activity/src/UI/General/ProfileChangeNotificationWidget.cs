/*
 * Shows queued profile-change notifications one at a time. When nothing is showing and the queue
 * has items, Update starts a coroutine that slides the message in, holds it, slides it out, and
 * then dequeues it. The item is only peeked at the start and removed at the end, so a display that
 * is cut short can leave it queued to be shown again. A static field marks the widget that is
 * currently showing, so only one instance displays at a time. Waits use real time and tweens run
 * independently of Time.timeScale, so the sequence still plays while the game is paused.
 */
using General;
using System.Collections;
using DG.Tweening;
using I2.Loc;
using UnityEngine;

namespace UI.General
{
    public class ProfileChangeNotificationWidget : MonoBehaviour
    {
        [Header("Animation Settings")]
        [SerializeField] private float _slideOffset = 100f;
        [SerializeField] private float _slideInDuration = 0.5f;
        [SerializeField] private float _holdDuration = 1.5f;
        [SerializeField] private float _slideOutDuration = 0.5f;
        [SerializeField] private float _minDisplayTime = 0.5f;

        [SerializeField] private RectTransform _messageRoot;
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private Localize _messageLocalize;
        [SerializeField] private AudioSource _appearSfx;

        private Vector2 _basePosition;
        private bool _isShowing;
        private float _showStartTime;
        private ProfileChangeNotification _currentNotification;
        /// <summary>
        /// Shared by every instance and non-null while any widget is mid-display; Update checks it
        /// so other widgets wait.
        /// </summary>
        private static ProfileChangeNotificationWidget _activeWidget;

        private void Awake()
        {
            // Captured once, so every show slides relative to the position set in the scene; both
            // slide-in and slide-out start from this base plus the offset.
            _basePosition = _messageRoot.anchoredPosition;
            _canvasGroup.alpha = 0f;
        }

        private void Update()
        {
            if (!_isShowing && _activeWidget == null && ProfileChangeNotificationQueue.Count > 0)
            {
                StartCoroutine(ShowNotification());
            }
        }

        private IEnumerator ShowNotification()
        {
            _isShowing = true;
            _activeWidget = this;
            // Peek rather than Dequeue: the item stays at the head until the sequence completes or
            // HandleInterruption decides it was shown long enough.
            _currentNotification = ProfileChangeNotificationQueue.Peek();
            _showStartTime = Time.unscaledTime;

            // Kill any lingering animations
            _messageRoot.DOKill();
            _canvasGroup.DOKill();

            // Set localized text
            _messageLocalize.Term = _currentNotification.LocalizationKey;

            // Initial state
            _messageRoot.anchoredPosition = _basePosition + new Vector2(0, _slideOffset);

            if (_appearSfx != null && _appearSfx.clip != null)
            {
                _appearSfx.Play();
            }

            // Slide in
            _messageRoot.DOAnchorPos(_basePosition, _slideInDuration)
                .SetEase(Ease.OutCubic)
                .SetUpdate(true);

            _canvasGroup.DOFade(1f, _slideInDuration).SetUpdate(true);

            // The wait equals the tween duration, so the hold begins only once the slide-in has
            // finished.
            yield return new WaitForSecondsRealtime(_slideInDuration);

            // Hold
            yield return new WaitForSecondsRealtime(_holdDuration);

            // Slide out
            Vector2 slideOutPos = _basePosition + new Vector2(0, _slideOffset);
            _messageRoot.DOAnchorPos(slideOutPos, _slideOutDuration)
                .SetEase(Ease.InCubic)
                .SetUpdate(true);

            _canvasGroup.DOFade(0f, _slideOutDuration).SetUpdate(true);

            yield return new WaitForSecondsRealtime(_slideOutDuration);

            // Cleanup
            ProfileChangeNotificationQueue.Dequeue();
            _currentNotification = null;
            _isShowing = false;
            _activeWidget = null;
        }

        private void OnDisable()
        {
            HandleInterruption();
        }

        private void OnDestroy()
        {
            HandleInterruption();
        }

        private void HandleInterruption()
        {
            // Returns early when no show is in progress; this also covers OnDestroy running after
            // OnDisable has already cleared the state.
            if (_currentNotification == null) return;

            // Only consume if minimum display time has passed
            bool enoughTimeShown = (Time.unscaledTime - _showStartTime) >= _minDisplayTime;

            // Example with _minDisplayTime 0.5: if the widget is interrupted 0.3 s into a show,
            // the notification stays queued and is shown again; at 0.6 s it is dropped.
            if (enoughTimeShown)
            {
                ProfileChangeNotificationQueue.Dequeue();
            }

            // Always cleanup
            _messageRoot.DOKill();
            _canvasGroup.DOKill();
            _currentNotification = null;
            _isShowing = false;
            _activeWidget = null;
        }
    }
}
