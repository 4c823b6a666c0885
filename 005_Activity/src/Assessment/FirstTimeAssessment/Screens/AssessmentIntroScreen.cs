/*
 * Fades and slides one content panel in from the right on Show and out to the left on Hide, and
 * exposes its back and start buttons for another component to wire. Both animations measure their
 * offsets from a rest position captured once. Hide deactivates the object and restores that rest
 * state before it calls its callback.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Assessment.FirstTimeAssessment.Screens
{
    /// <summary>
    /// View-only: the assessment intro screen (back/start). The flow coordinator owns the
    /// buttons and the transitions; this view fades and slides its content in from the right
    /// and out to the left.
    /// </summary>
    public class AssessmentIntroScreen : MonoBehaviour
    {
        [Header("Buttons")]
        [SerializeField] private Button _backButton;
        [SerializeField] private Button _startButton;

        [SerializeField] private float _fadeDuration = 0.3f;
        [SerializeField] private float _slideDistance = 60f;

        [Header("Animation")]
        [SerializeField] private CanvasGroup _contentCanvasGroup;
        [SerializeField] private RectTransform _contentRect;

        private Vector2 _contentStartPos;
        private bool    _startPosCached;

        public Button BackButton => _backButton;
        public Button StartButton => _startButton;

        private void Awake()
        {
            CacheStartPos();
        }

        /// <summary>
        /// Show calls this before activating the object, because Awake has not run on an object
        /// that was never active. The flag makes the later call from Awake a no-op, so the rest
        /// position is never re-read while the content sits offset.
        /// </summary>
        private void CacheStartPos()
        {
            if (_startPosCached)
            {
                return;
            }

            _contentStartPos = _contentRect.anchoredPosition;
            _startPosCached = true;
        }

        public void Show()
        {
            CacheStartPos();
            gameObject.SetActive(true);
            // The object must be active before StartCoroutine, which is why SetActive comes first.
            StartCoroutine(AnimateIn());
        }

        public void Hide(Action onComplete = null)
        {
            StartCoroutine(AnimateOut(onComplete));
        }

        private IEnumerator AnimateIn()
        {
            _contentCanvasGroup.alpha = 0f;
            _contentRect.anchoredPosition = _contentStartPos + Vector2.right * _slideDistance;

            float elapsed = 0f;
            while (elapsed < _fadeDuration)
            {
                elapsed += Time.deltaTime;
                // With the default 0.3 s, at 0.075 s the ratio is 0.25 and SmoothStep gives about
                // 0.16, so the content sits about 50 units right of rest at alpha 0.16.
                float t = Mathf.SmoothStep(0f, 1f, elapsed / _fadeDuration);
                _contentCanvasGroup.alpha = Mathf.Lerp(0f, 1f, t);
                _contentRect.anchoredPosition = Vector2.Lerp(_contentStartPos + Vector2.right * _slideDistance, _contentStartPos, t);
                yield return null;
            }

            // Snapping to the end values also covers a zero duration, where the loop never runs.
            _contentCanvasGroup.alpha = 1f;
            _contentRect.anchoredPosition = _contentStartPos;
        }

        private IEnumerator AnimateOut(Action onComplete = null)
        {
            Vector2 slideTarget = _contentStartPos + Vector2.left * _slideDistance;

            float elapsed = 0f;
            while (elapsed < _fadeDuration)
            {
                elapsed += Time.deltaTime;
                float t = Mathf.SmoothStep(0f, 1f, elapsed / _fadeDuration);
                _contentCanvasGroup.alpha = Mathf.Lerp(1f, 0f, t);
                _contentRect.anchoredPosition = Vector2.Lerp(_contentStartPos, slideTarget, t);
                yield return null;
            }

            _contentCanvasGroup.alpha = 0f;
            // No yield follows, so these lines still run this frame after deactivation. The panel
            // is left hidden at rest with full alpha, and the callback fires last.
            gameObject.SetActive(false);
            _contentRect.anchoredPosition = _contentStartPos;
            _contentCanvasGroup.alpha = 1f;

            onComplete?.Invoke();
        }
    }
}
