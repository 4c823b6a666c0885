/*
 * Drives a mountain scene made of parallax background layers on a canvas plus the MountainPathUI
 * overlay. Generate stores the state, widens the art on screens wider than the reference aspect,
 * builds the path UI with this visual's colors and hides it. RevealMountain then plays the
 * parallax animation and fades the path in. UpdateMountain only refreshes progress on an already
 * generated path. MountainProgressBar reads MainColor and BorderColor from here.
 */
using System.Collections;
using DG.Tweening;
using General.UI;
using UnityEngine;

namespace General.Mountains
{
    public class MountainVisual : MonoBehaviour
    {
        /// <summary>
        /// The alpha here is replaced with 0.8 when MountainPathUI.Generate colors the markers and
        /// climber.
        /// </summary>
        [SerializeField] private Color _mainColor = new Color(1,1,1,0.8f);
        [SerializeField] private Color _borderColor = Color.grey;

        [SerializeField] private Canvas _mountainCanvas;
        [SerializeField] private MountainPathUI _pathUI;

        [Header("Wide Screen Adaptation")]
        [Tooltip("Enable horizontal scaling on wide screens to fill gaps")]
        [SerializeField] private bool _enableWideScreenScaling = true;
        [Tooltip("The reference aspect ratio (width/height) that the mountain art was designed for")]
        [SerializeField] private float _referenceAspect = 16f / 9f;
        [Tooltip("Maximum scale factor to apply (to prevent extreme stretching on ultra-wide screens)")]
        [SerializeField] private float _maxScaleFactor = 1.5f;

        private ParallaxGroup _parallaxGroup;
        public Color MainColor => _mainColor;
        public Color BorderColor => _borderColor;
        public Vector3 SummitWorldPosition => _pathUI.SummitWorldPosition;

        public MountainStateAndData StateAndData { get; private set; }

        private void Awake()
        {
            // Falls back to the main camera so the canvas has one before Generate assigns the
            // camera actually used.
            if (_mountainCanvas.worldCamera == null)
            {
                _mountainCanvas.worldCamera = Camera.main;
            }
            
            // Cached here; ApplyWideScreenScaling looks it up again if none was found.
            _parallaxGroup = _mountainCanvas.GetComponentInChildren<ParallaxGroup>();
        }

        private void ApplyWideScreenScaling()
        {
            if (!_enableWideScreenScaling)
            {
                return;
            }

            // For example, a 21:9 screen (2.333) against 16:9 (1.778) needs a 1.3125 horizontal
            // scale, under the 1.5 cap. A 32:9 screen needs 2.0 and is capped at 1.5.
            float currentAspect = (float)Screen.width / Screen.height;

            // Only apply scaling if the current aspect is wider than the reference
            if (currentAspect <= _referenceAspect)
            {
                return;
            }

            // Calculate the scale needed to fill the horizontal space
            float requiredScale = currentAspect / _referenceAspect;
            float appliedScale = Mathf.Min(requiredScale, _maxScaleFactor);

            // Find and scale the ParallaxGroup (which contains backgrounds, midgrounds, etc.)
            // This ensures all parallax layers are scaled together, preserving their relative parallax movement
            if (_parallaxGroup == null)
            {
                _parallaxGroup = _mountainCanvas.GetComponentInChildren<ParallaxGroup>();
            }

            if (_parallaxGroup != null)
            {
                var parallaxTransform = _parallaxGroup.transform;
                var originalScale = parallaxTransform.localScale;
                // Only X is replaced with an absolute value, so repeated Generate calls do not
                // compound the scale.
                parallaxTransform.localScale = new Vector3(appliedScale, originalScale.y, originalScale.z);
            }
            else
            {
                Debug.LogWarning("MountainVisual: Could not find ParallaxGroup to apply wide screen scaling");
            }

            // Also scale the path UI horizontally to fit the mountain path
            if (_pathUI != null && _pathUI.ProgressBarTransform != null)
            {
                var pathTransform = _pathUI.ProgressBarTransform;
                var pathScale = pathTransform.localScale;
                // The bar gets the same X scale so the path stays over the stretched art;
                // SummitWorldPosition follows because it uses the bar's transform.
                pathTransform.localScale = new Vector3(appliedScale, pathScale.y, pathScale.z);
            }
        }
        
        public void Generate(MountainStateAndData mountain, float fillAmount, Camera usedCamera)
        {
            StateAndData = mountain;

            // Scaling runs before the path UI is built because markers take world positions from
            // the bar's transform at spawn time.
            ApplyWideScreenScaling();
            _pathUI.Generate(_mainColor, _borderColor, mountain, fillAmount);
            // Fills in times and the next camp right after building; the path then stays hidden
            // until RevealMountain.
            _pathUI.UpdateProgress(fillAmount, mountain);
            _pathUI.SetVisible(false);
            _mountainCanvas.worldCamera = usedCamera;
        }
        
        public void ResetVisual()
        {
            _pathUI.SetVisible(false);
        }

        private Coroutine _revealCoroutine;
        
        public void RevealMountain()
        {
            ResetVisual();
            // Stops a reveal already running so only one animation drives the parallax and fade.
            if (_revealCoroutine != null)
            {
                StopCoroutine(_revealCoroutine);
            }
            
            _revealCoroutine = StartCoroutine(MountainReveal());
        }

        public void UpdateMountain(MountainStateAndData mountain, float fillAmount)
        {
            _pathUI.UpdateProgress(fillAmount, mountain);
        }

        private IEnumerator MountainReveal()
        {
            // Waits for the parallax tween to complete, then fades the path in over 0.3 seconds.
            yield return _parallaxGroup.DoParallax(1, 0, 1.5f).WaitForCompletion();
            
            _pathUI.SetVisible(true, 0.3f);
        }
        
        public void SetPathVisible(bool visible, float duration = 0)
        {
            _pathUI.SetVisible(visible, duration);
        }

        private void OnDestroy()
        {
            // Stops any reveal still in progress when this object is destroyed.
            if (_revealCoroutine != null)
            {
                StopCoroutine(_revealCoroutine);
            }
        }
    }
}
