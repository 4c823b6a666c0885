/*
 * Drives a results screen that slides in its content, punches a level card, counts a reps number
 * up from zero and only then reveals a continue button. Callers pass the result with SetResult and
 * then call Show, which restarts the intro coroutine from a reset rest state; HideImmediate
 * cancels it and deactivates the screen. The content's rest position is captured once and shared
 * by the reset and the slide, so every replay ends where the first one did.
 */
using System.Collections;
using DG.Tweening;
using General.ChallengeLevel.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assessment.FirstTimeAssessment.Screens
{
    public class ResultsScreen : MonoBehaviour
    {
        [Header("Animation")]
        [SerializeField] private float _fadeDuration = 0.3f;
        [SerializeField] private float _contentSlideDistance = 60f;

        [Header("Content root")]
        [SerializeField] private CanvasGroup _contentCanvasGroup;
        [SerializeField] private RectTransform _contentRect;

        [Header("Reps counter")]
        [Tooltip("The number that counts up from 0 to the achieved rep count when the screen lands.")]
        [SerializeField] private TextMeshProUGUI _repsText;
        [Tooltip("How long the rep counter takes to count up from 0 to the achieved value.")]
        [SerializeField] private float _repsCountUpDuration = 0.5f;

        [Header("Challenge level")]
        [Tooltip("Shows the determined starting level (driven in its Selected state).")]
        [SerializeField] private ChallengeLevelUIDisplay _levelDisplay;

        [Header("Navigation")]
        [SerializeField] private Button _continueButton;

        private Vector2 _contentStartPos;
        private int _targetReps;
        private bool _cached;

        public Button ContinueButton => _continueButton;

        private void Awake() { Cache(); }

        /// <summary>
        /// The rest position is captured only once, so a second call made while the content is
        /// offset mid-slide cannot record a shifted position as the new rest point.
        /// </summary>
        private void Cache()
        {
            if (_cached) return;
            if (_contentRect != null) _contentStartPos = _contentRect.anchoredPosition;
            _cached = true;
        }

        // The reps achieved and the determined starting level — call this first, then Show().
        public void SetResult(int reps, int level)
        {
            // Negative reps are clamped to 0. AnimateIn reads this stored value, so this must run
            // before Show.
            _targetReps = Mathf.Max(0, reps);
            if (_levelDisplay != null) _levelDisplay.SetUp(level, LevelDisplayState.Selected);
            if (_repsText != null) _repsText.text = "0";
        }

        public void Show()
        {
            // Called here as well as in Awake because Awake does not run while the object is still
            // inactive, and the position has to be known before ResetToRest uses it.
            Cache();
            // Stops any intro still running, so two AnimateIn routines never write to the same UI.
            StopAllCoroutines();
            gameObject.SetActive(true);
            ResetToRest();
            StartCoroutine(AnimateIn());
        }

        public void HideImmediate()
        {
            Cache();
            StopAllCoroutines();
            gameObject.SetActive(false);
            ResetToRest();
        }

        private void ResetToRest()
        {
            if (_contentCanvasGroup != null) _contentCanvasGroup.alpha = 1f;
            if (_contentRect != null) _contentRect.anchoredPosition = _contentStartPos;
            // The button stays hidden until AnimateIn finishes, so it cannot be pressed
            // mid-animation.
            if (_continueButton != null) _continueButton.gameObject.SetActive(false);
        }

        private IEnumerator AnimateIn()
        {
            // The slide starts to the right of rest; with a distance of 60 it starts 60 units
            // right and eases back.
            var contentStart = _contentStartPos + Vector2.right * _contentSlideDistance;

            // Slide the whole content in from the right.
            yield return FadeAndSlide(_contentCanvasGroup, 0f, 1f, _contentRect,
                contentStart, _contentStartPos, _fadeDuration);

            // The level card punches in after the content arrives — it lands already at its
            // determined value (SetResult), so this is just the "here's your level" beat.
            PunchLevelCard();
            yield return CountUpRoutine(_targetReps);

            if (_continueButton != null) _continueButton.gameObject.SetActive(true);
        }

        // A jump-scale punch on the level card, independent of Time.timeScale.
        private void PunchLevelCard()
        {
            if (_levelDisplay == null) return;

            var t = _levelDisplay.transform;
            // Killing the previous tween and resetting the scale keeps a repeated Show from
            // stacking punches on top of a scale left mid-punch.
            t.DOKill();
            t.localScale = Vector3.one;
            t.DOPunchScale(Vector3.one * 0.2f, 0.4f, vibrato: 4, elasticity: 0.8f)
                .SetUpdate(true);
        }

        // Rolls the reps number from 0 up to the achieved count, then punches it.
        private IEnumerator CountUpRoutine(int target)
        {
            if (_repsText == null) yield break;

            var elapsed = 0f;
            while (elapsed < _repsCountUpDuration)
            {
                // Scaled deltaTime drives the count, unlike the punches, which run on unscaled
                // time.
                elapsed += Time.deltaTime;
                // For example, with target 10, duration 0.5 and elapsed 0.2, the lerp gives 4, so
                // "4" is shown.
                var display = Mathf.RoundToInt(Mathf.Lerp(0f, target, elapsed / _repsCountUpDuration));
                _repsText.text = display.ToString();
                yield return null;
            }
            // Sets the exact target even when the duration is zero or less and the loop never
            // runs.
            _repsText.text = target.ToString();

            // Punch around the final number.
            var t = _repsText.transform;
            t.DOKill();
            t.localScale = Vector3.one;
            t.DOPunchScale(Vector3.one * 0.3f, 0.4f, vibrato: 6, elasticity: 0.8f)
                .SetUpdate(true);
        }

        // Drives the group's alpha and the rect's position together over one normalized clock.
        private static IEnumerator FadeAndSlide(CanvasGroup group, float alphaFrom, float alphaTo,
            RectTransform rect, Vector2 posFrom, Vector2 posTo, float duration)
        {
            var elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                // SmoothStep eases both the alpha and the position with the same curve, so they
                // start and stop together.
                var t = Mathf.SmoothStep(0f, 1f, elapsed / duration);
                if (group != null) group.alpha = Mathf.Lerp(alphaFrom, alphaTo, t);
                if (rect != null) rect.anchoredPosition = Vector2.Lerp(posFrom, posTo, t);
                yield return null;
            }

            // Forces the end values when a non-positive duration skips the loop.
            if (group != null) group.alpha = alphaTo;
            if (rect != null) rect.anchoredPosition = posTo;
        }
    }
}
