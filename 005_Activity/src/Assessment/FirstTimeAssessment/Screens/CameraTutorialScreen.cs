/*
 * Animates a camera-tutorial panel. On Show the title and buttons fade and slide in from the
 * right, then the camera renderer plays its own in-animation; AnimateOut reverses that order and
 * ends in HideImmediate. Seven step images share one slot and are cross-faded so that, once a fade
 * completes, at most one is at full alpha. A single stored coroutine handle lets each new request
 * cancel the running fade. A start-camera button is shown at rest, and SwapToSkipButton replaces
 * it with the skip button.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UI.PositionHelperUI;

namespace Assessment.FirstTimeAssessment.Screens
{
    /// <summary>
    /// View-only: the camera tutorial screen (title + Start camera check / Skip) with a camera
    /// renderer in the middle. The flow coordinator drives which step image is shown; this view
    /// cross-fades between them and animates its content in and out.
    /// </summary>
    public class CameraTutorialScreen : MonoBehaviour
    {
        [Header("Content (title + skip)")]
        [SerializeField] private CanvasGroup _contentCanvasGroup;
        [SerializeField] private RectTransform _contentRect;
        [SerializeField] private Button _skipButton;
        [SerializeField] private Button _startCameraButton;

        [Header("Camera renderer")]
        [SerializeField] private CameraRenderer _cameraRenderer;

        [Header("Animation")]
        [SerializeField] private float _fadeDuration = 0.3f;
        [SerializeField] private float _slideDistance = 60f;
        /// <summary>
        /// Used only by the step-image cross-fade, separately from the content fade.
        /// </summary>
        [SerializeField] private float _imageFadeDuration = 0.3f;

        // Cascade images (steps 3-4): only one visible at a time.
        [Header("Cascade images (steps 3-4)")]
        [SerializeField] private CanvasGroup _framingImage;
        [SerializeField] private CanvasGroup _spaceImage;
        [SerializeField] private CanvasGroup _tiltImage;
        [SerializeField] private CanvasGroup _tabletTiltImage;

        // The tablet-setup images (steps 4a-4c, tablet/phone only): one visible at a time.
        [Header("Tablet setup images (steps 4a-4c, tablet/phone only)")]
        [SerializeField] private CanvasGroup _tabletStandImage;
        [SerializeField] private CanvasGroup _tabletPositionImage;
        [SerializeField] private CanvasGroup _tabletSurfaceImage;

        private Vector2  _contentStartPos;
        private bool     _startStateCached;
        /// <summary>
        /// Handle of the running cross-fade, kept so the next CrossFadeImages call can stop it.
        /// </summary>
        private Coroutine _imageFadeRoutine;
        /// <summary>
        /// Built on first use by CascadeImageGroups and reused afterwards.
        /// </summary>
        private CanvasGroup[] _cascadeImageGroups;

        public Button SkipButton => _skipButton;
        public Button StartCameraButton => _startCameraButton;
        public CameraRenderer CameraRenderer => _cameraRenderer;

        private void Awake()
        {
            CacheStartState();
        }

        private void CacheStartState()
        {
            if (_startStateCached)
            {
                return;
            }

            _contentStartPos = _contentRect.anchoredPosition;
            _startStateCached = true;
        }

        public void Show()
        {
            CacheStartState();
            gameObject.SetActive(true);
            // Every step image starts transparent on each Show, so no image from a previous visit
            // lingers.
            foreach (CanvasGroup group in CascadeImageGroups())
            {
                SetImageAlpha(group, 0f);
            }
            ResetButtonsToRest();
            StartCoroutine(AnimateIn());
        }

        /// <summary>
        /// Snap everything back to resting state — stops any in-flight coroutine, resets the camera
        /// renderer, deactivates, and restores content/buttons to their rest state.
        /// </summary>
        public void HideImmediate()
        {
            // Stops the content animations and any cross-fade started on this component before
            // resetting, so nothing keeps writing alphas or positions after the reset.
            StopAllCoroutines();
            if (_cameraRenderer != null)
            {
                _cameraRenderer.ResetAndHide();
            }
            // Deactivating before the content reset keeps the snap back to rest from being seen.
            gameObject.SetActive(false);
            ResetContentToRest();
            ResetButtonsToRest();
        }

        /// <summary>
        /// Returned as an IEnumerator so a caller can yield on it. The camera renderer animates out
        /// first, then the content fades and slides left, and the panel is finally reset through
        /// HideImmediate.
        /// </summary>
        public IEnumerator AnimateOut()
        {
            if (_cameraRenderer != null)
            {
                yield return _cameraRenderer.AnimateOutRoutine();
            }

            Vector2 slideTarget = _contentStartPos + Vector2.left * _slideDistance;
            // Starts from the current alpha and position rather than the rest values, so an
            // out-animation begun partway through AnimateIn continues from where the content is.
            yield return FadeAndSlide(_contentCanvasGroup, _contentCanvasGroup.alpha, 0f,
                _contentRect, _contentRect.anchoredPosition, slideTarget, _fadeDuration);

            HideImmediate();
        }

        private void ResetContentToRest()
        {
            _contentCanvasGroup.alpha = 1f;
            _contentRect.anchoredPosition = _contentStartPos;
        }

        /// <summary>Skip replaces the Start camera check button, which is hidden.</summary>
        public void SwapToSkipButton()
        {
            if (_startCameraButton != null) _startCameraButton.gameObject.SetActive(false);
            // The skip button must be assigned here, while the start button may be left
            // unassigned.
            _skipButton.gameObject.SetActive(true);
        }

        private void ResetButtonsToRest()
        {
            if (_startCameraButton != null) _startCameraButton.gameObject.SetActive(true);
            _skipButton.gameObject.SetActive(false);
        }

        /// <summary>Cross-fade to another step's image (or none).</summary>
        public void ShowFramingImage() => CrossFadeImages(_framingImage);
        public void ShowTiltImage() => CrossFadeImages(_tiltImage);
        public void ShowTabletTiltImage() => CrossFadeImages(_tabletTiltImage);
        public void ShowSpaceImage() => CrossFadeImages(_spaceImage);
        public void ShowTabletStandImage() => CrossFadeImages(_tabletStandImage);
        public void ShowTabletPositionImage() => CrossFadeImages(_tabletPositionImage);
        public void ShowTabletSurfaceImage() => CrossFadeImages(_tabletSurfaceImage);
        public void HideCascadeImages() => CrossFadeImages(null);

        private CanvasGroup[] CascadeImageGroups()
        {
            CanvasGroup[] cached = _cascadeImageGroups;
            if (cached == null)
            {
                // Null entries are allowed, since every loop over this array goes through
                // SetImageAlpha or a null check. Because the array is cached, reassigning an image
                // field after the first call does not change it.
                CanvasGroup[] built = new CanvasGroup[] { _framingImage, _tiltImage, _tabletTiltImage, _spaceImage, _tabletStandImage, _tabletPositionImage, _tabletSurfaceImage };
                _cascadeImageGroups = built;
                return built;
            }
            return cached;
        }

        private void CrossFadeImages(CanvasGroup target)
        {
            if (_imageFadeRoutine != null)
            {
                // Stopping the previous cross-fade keeps two routines from fighting over the same
                // alphas. The new routine starts from whatever alphas the stopped one reached.
                StopCoroutine(_imageFadeRoutine);
            }
            _imageFadeRoutine = StartCoroutine(CrossFadeRoutine(target));
        }

        // Other groups fade to 0 and the target to 1 over the same cross-fade duration.
        private IEnumerator CrossFadeRoutine(CanvasGroup target)
        {
            CanvasGroup[] groups = CascadeImageGroups();
            float[] from = new float[groups.Length];
            for (int i = 0; i < groups.Length; i++)
            {
                // Start values are captured once so each group fades from where it was. For
                // example, if the framing image is at 0.6 when ShowTiltImage is called, it fades
                // from 0.6 to 0 while the tilt image rises from its current alpha to 1.
                from[i] = groups[i] != null ? groups[i].alpha : 0f;
            }

            float elapsed = 0f;
            while (elapsed < _imageFadeDuration)
            {
                elapsed += Time.deltaTime;
                float t = Mathf.SmoothStep(0f, 1f, elapsed / _imageFadeDuration);
                for (int i = 0; i < groups.Length; i++)
                {
                    // A null target, as passed by HideCascadeImages, matches no assigned group, so
                    // every image fades to 0.
                    SetImageAlpha(groups[i], Mathf.Lerp(from[i], groups[i] == target ? 1f : 0f, t));
                }
                yield return null;
            }

            for (int i = 0; i < groups.Length; i++)
            {
                // The final snap puts each image exactly at 0 or 1, including when the duration is
                // zero and the loop never runs.
                SetImageAlpha(groups[i], groups[i] == target ? 1f : 0f);
            }
        }

        private static void SetImageAlpha(CanvasGroup group, float alpha)
        {
            if (group != null)
            {
                group.alpha = alpha;
            }
        }

        private IEnumerator AnimateIn()
        {
            // The content object is activated before its alpha and position are set for the slide.
            _contentRect.gameObject.SetActive(true);

            Vector2 slideFrom = _contentStartPos + Vector2.right * _slideDistance;
            _contentCanvasGroup.alpha = 0f;
            _contentRect.anchoredPosition = slideFrom;

            yield return FadeAndSlide(_contentCanvasGroup, 0f, 1f, _contentRect, slideFrom, _contentStartPos, _fadeDuration);

            // The renderer's in-animation waits until the content has fully arrived.
            if (_cameraRenderer != null)
            {
                yield return _cameraRenderer.AnimateInRoutine();
            }
        }

        /// <summary>
        /// Writes group and rect with no null checks, so both must be assigned. A zero duration
        /// skips the loop and snaps straight to the end values.
        /// </summary>
        private static IEnumerator FadeAndSlide(
            CanvasGroup group, float alphaFrom, float alphaTo,
            RectTransform rect, Vector2 posFrom, Vector2 posTo,
            float duration)
        {
            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                float t = Mathf.SmoothStep(0f, 1f, elapsed / duration);
                group.alpha = Mathf.Lerp(alphaFrom, alphaTo, t);
                rect.anchoredPosition = Vector2.Lerp(posFrom, posTo, t);
                yield return null;
            }

            group.alpha = alphaTo;
            rect.anchoredPosition = posTo;
        }
    }
}
