/*
 * Drives the on-screen presentation of the sit-to-stand step: an outside flow calls the public
 * methods in turn to reveal the intro, the split layout with visuals and bullet rows, the
 * countdown clock, the rep counters and a final count-up with confetti. Show or HideImmediate puts
 * every element back to a known rest state through ResetToRest, and the methods after that change
 * only their own pieces. Start positions, coroutine handles and pending skip callbacks live in
 * fields that these methods share. Methods that return IEnumerator only animate when the caller
 * runs them, for example with yield return inside its own coroutine.
 */
using System;
using System.Collections;
using AssetKits.ParticleImage;
using DG.Tweening;
using General.Extensions;
using TMPro;
using UI.PositionHelperUI;
using UnityEngine;
using UnityEngine.UI;

namespace Assessment.FirstTimeAssessment.Screens
{
    /// <summary>
    /// MonoBehaviour whose public methods each show, hide or animate one part of the screen. Fades
    /// and slides run as coroutines on this component, so they stop when HideImmediate calls
    /// StopAllCoroutines or when the object is deactivated.
    /// </summary>
    public class SitToStandScreen : MonoBehaviour
    {
        [Header("Content root")]
        [SerializeField] private CanvasGroup _contentCanvasGroup;
        [SerializeField] private RectTransform _contentRect;

        [Header("Step intro")]
        [SerializeField] private CanvasGroup _stepIntroGroup;
        [SerializeField] private RectTransform _stepIntroRect;
        [SerializeField] private CanvasGroup _stepHexGroup;
        [SerializeField] private RectTransform _titleRect;
        [SerializeField] private CanvasGroup _titleGroup;
        [SerializeField] private TextMeshProUGUI _titleText;

        [Header("Split layout")]
        [SerializeField] private GameObject _leftPanel;
        [SerializeField] private GameObject _rightPanel;

        [Header("Left visuals")]
        [SerializeField] private CanvasGroup _clockGroup;
        [SerializeField] private Image _clockFill;
        [SerializeField] private TextMeshProUGUI _clockText;
        [SerializeField] private CanvasGroup _chairImage;
        [SerializeField] private CanvasGroup _armsCrossedImage;
        [SerializeField] private CanvasGroup _modelImage;
        [SerializeField] private CanvasGroup _bulletListGroup;

        [Header("Bullet list")]
        [SerializeField] private BulletRow[] _bulletRows = new BulletRow[4];

        [Header("Practice rep panel")]
        [SerializeField] private GameObject _repsPanel;
        [SerializeField] private TextMeshProUGUI _repsText;

        [Header("Celebration")]
        [SerializeField] private ParticleImage _confetti;
        [SerializeField] private AudioSource _confettiAudio;

        [Header("Skip confirm")]
        [SerializeField] private GameObject _skipConfirmPopup;
        [SerializeField] private Button _skipConfirmButton;
        [SerializeField] private Button _skipCancelButton;
        [SerializeField] private Button _skipCloseButton;

        [Header("Buttons")]
        [SerializeField] private Button _skipButton;
        [SerializeField] private Button _continueButton;

        [Header("Previous recap (repeat entry)")]
        [SerializeField] private GameObject _previousRecapRoot;
        [SerializeField] private TextMeshProUGUI _previousRecapRepsText;
        [SerializeField] private Button _backButton;
        [SerializeField] private Button _tutorialButton;

        [Header("Finale")]
        [SerializeField] private CanvasGroup _finalRepsRoot;
        [SerializeField] private TextMeshProUGUI _finalRepsLabel;
        [SerializeField] private TextMeshProUGUI _finalRepsText;
        [SerializeField] private GameObject _completedText;
        [SerializeField] private ParticleImage _hexConfetti;
        [SerializeField] private AudioSource _hexConfettiAudio;

        [Header("Camera renderer")]
        [SerializeField] private CameraRenderer _cameraRenderer;

        /// <summary>
        /// Resolved through GetLocalizedText; the Repetitions text is used as a format string with
        /// two arguments (current, target), and the RepsCount text with one (current).
        /// </summary>
        private const string TitleKey = "SitToStandTutorial/Title";
        private const string RepetitionsKey = "SitToStandTutorial/Repetitions";
        private const string RepsCountKey = "SitToStandTutorial/RepsCount";
        private const string RepetitionsCompletedKey = "SitToStandTutorial/RepetitionsCompleted";
        /// <summary>
        /// Seconds that CountUpRoutine takes to roll the final number up from 0.
        /// </summary>
        private const float FinalCountDuration = 1f;
        /// <summary>
        /// Number the clock label shows at full fill; the label is always fill times this, whatever
        /// duration PlayClockCountdown was given.
        /// </summary>
        private const int ClockSeconds = 30;

        /// <summary>
        /// Optional object that is switched on only while Visual.Model is shown and switched off
        /// for every other visual and on reset.
        /// </summary>
        public GameObject ModelRig { get; set; }

        public Button SkipButton => _skipButton;
        public Button ContinueButton => _continueButton;
        public Button BackButton => _backButton;
        public Button TutorialButton => _tutorialButton;

        [SerializeField] private float _imageFadeDuration = 0.3f;

        /// <summary>
        /// Switches to recap mode: back, tutorial and continue buttons appear and skip is hidden.
        /// ResetToRest hides all of this, so call it after Show, not before.
        /// </summary>
        public void ShowPreviousRecap(int lastReps)
        {
            if (_previousRecapRoot != null)
            {
                _previousRecapRoot.SetActive(true);
            }

            if (_previousRecapRepsText != null)
            {
                _previousRecapRepsText.text = lastReps.ToString();
            }

            if (_backButton != null)
            {
                _backButton.gameObject.SetActive(true);
            }

            if (_tutorialButton != null)
            {
                _tutorialButton.gameObject.SetActive(true);
            }

            if (_continueButton != null)
            {
                _continueButton.gameObject.SetActive(true);
            }

            if (_skipButton != null)
            {
                _skipButton.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Exact reverse of ShowPreviousRecap, leaving skip as the only visible button of the set.
        /// </summary>
        public void HidePreviousRecap()
        {
            if (_previousRecapRoot != null)
            {
                _previousRecapRoot.SetActive(false);
            }

            if (_backButton != null)
            {
                _backButton.gameObject.SetActive(false);
            }

            if (_tutorialButton != null)
            {
                _tutorialButton.gameObject.SetActive(false);
            }

            if (_continueButton != null)
            {
                _continueButton.gameObject.SetActive(false);
            }

            if (_skipButton != null)
            {
                _skipButton.gameObject.SetActive(true);
            }
        }

        public void HideSkipButton()
        {
            if (_skipButton != null)
            {
                _skipButton.gameObject.SetActive(false);
            }
        }

        public void ShowSkipButton()
        {
            if (_skipButton != null)
            {
                _skipButton.gameObject.SetActive(true);
            }
        }

        public void ShowContinueButton()
        {
            if (_continueButton != null)
            {
                _continueButton.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Lets callers wait the same time that visual fades and the clock pop in or out take.
        /// </summary>
        public float VisualFadeDuration => _imageFadeDuration;

        public CameraRenderer CameraRenderer
        {
            get => _cameraRenderer;
            set => _cameraRenderer = value;
        }

        /// <summary>
        /// Caches positions before anything can move them; the listeners are added once per
        /// component, and cancel and close both route to CancelSkip.
        /// </summary>
        private void Awake()
        {
            CacheStartState();

            if (_titleText != null)
            {
                _titleText.text = TitleKey.GetLocalizedText();
            }

            if (_skipConfirmButton != null)
            {
                _skipConfirmButton.onClick.AddListener(ConfirmSkip);
            }

            if (_skipCancelButton != null)
            {
                _skipCancelButton.onClick.AddListener(CancelSkip);
            }

            if (_skipCloseButton != null)
            {
                _skipCloseButton.onClick.AddListener(CancelSkip);
            }
        }

        [Header("Animation")]
        [SerializeField] private float _fadeDuration = 0.3f;
        [SerializeField] private float _slideDistance = 60f;

        /// <summary>
        /// Resting anchored positions captured once; AnimateIn, RevealFinaleRoutine and ResetToRest
        /// return elements to these.
        /// </summary>
        private Vector2 _contentStartPos;
        private Vector2 _titleStartPos;
        private Vector2 _stepIntroStartPos;
        /// <summary>
        /// Guards CacheStartState so later calls from Show or HideImmediate cannot overwrite the
        /// rest positions with mid-animation values.
        /// </summary>
        private bool _startStateCached;

        /// <summary>
        /// Handles kept so a new fade, countdown or hide can stop the running one instead of two
        /// coroutines writing the same alpha, fill or scale.
        /// </summary>
        private Coroutine _imageFadeRoutine;
        private Coroutine _clockCountdownRoutine;
        private Coroutine _clockHideRoutine;
        /// <summary>
        /// Callbacks for the open skip popup, held until one of its buttons is pressed or the
        /// screen is reset.
        /// </summary>
        private Action _skipConfirmAction;
        private Action _skipCancelAction;

        /// <summary>
        /// Built in CacheStartState; ResetToRest and ShowVisual iterate it, so it must be cached
        /// first. Null entries are skipped.
        /// </summary>
        private CanvasGroup[] _visualGroups;

        /// <summary>
        /// Show and HideImmediate call this too, so the cache exists even if they run before Awake
        /// on an object that started inactive. _contentRect must be assigned, as it is read without
        /// a null check.
        /// </summary>
        private void CacheStartState()
        {
            if (_startStateCached)
            {
                return;
            }

            _contentStartPos = _contentRect.anchoredPosition;

            if (_titleRect != null)
            {
                _titleStartPos = _titleRect.anchoredPosition;
            }

            if (_stepIntroRect != null)
            {
                _stepIntroStartPos = _stepIntroRect.anchoredPosition;
            }

            _visualGroups = new[] { _chairImage, _armsCrossedImage, _modelImage };
            _startStateCached = true;
        }

        /// <summary>
        /// Order matters: the object must be active before StartCoroutine can run, and ResetToRest
        /// has to set alpha and positions before AnimateIn slides from them.
        /// </summary>
        public void Show()
        {
            CacheStartState();
            gameObject.SetActive(true);
            ResetToRest();
            StartCoroutine(AnimateIn());
        }

        /// <summary>
        /// Stops every coroutine started on this component and clears the handles so later
        /// StopCoroutine calls do not target finished routines. The reset runs after deactivation
        /// so the next Show starts from rest.
        /// </summary>
        public void HideImmediate()
        {
            CacheStartState();
            StopAllCoroutines();
            _imageFadeRoutine = null;
            _clockCountdownRoutine = null;
            _clockHideRoutine = null;

            if (_cameraRenderer != null)
            {
                _cameraRenderer.ResetAndHide();
            }

            gameObject.SetActive(false);
            ResetToRest();
        }

        /// <summary>
        /// Returns every element to its hidden starting state. Alphas that other routines fade to
        /// 0, such as the clock and the bullet list, are set back to 1 here, so later reveals only
        /// need to activate, scale or slide.
        /// </summary>
        private void ResetToRest()
        {
            _contentCanvasGroup.alpha = 1f;
            _contentRect.anchoredPosition = _contentStartPos;

            SetGroup(_stepIntroGroup, false);
            SetGroupAlpha(_stepHexGroup, 0f);
            SetGroupAlpha(_titleGroup, 0f);

            if (_stepIntroRect != null)
            {
                _stepIntroRect.anchoredPosition = _stepIntroStartPos;
            }

            if (_titleRect != null)
            {
                _titleRect.anchoredPosition = _titleStartPos;
            }

            if (_leftPanel != null)
            {
                _leftPanel.SetActive(false);
            }

            if (_rightPanel != null)
            {
                _rightPanel.SetActive(false);
            }

            SetGroupAlpha(_clockGroup, 1f);
            SetClockFill(1f);

            if (_clockGroup != null)
            {
                // The clock rests at zero scale and inactive, so ShowClock can pop it in from
                // nothing.
                _clockGroup.transform.localScale = Vector3.zero;
                _clockGroup.gameObject.SetActive(false);
            }

            // Visuals rest at alpha 0 so ShowVisual's fade starts from transparent.
            foreach (CanvasGroup group in _visualGroups)
            {
                if (group == null)
                {
                    continue;
                }

                group.alpha = 0f;
                group.gameObject.SetActive(false);
            }

            if (ModelRig != null)
            {
                ModelRig.SetActive(false);
            }

            SetGroupAlpha(_bulletListGroup, 1f);

            foreach (BulletRow row in _bulletRows)
            {
                if (row?.Wrapper != null)
                {
                    row.Wrapper.SetActive(false);
                }
            }

            if (_repsPanel != null)
            {
                _repsPanel.SetActive(false);
            }

            if (_skipConfirmPopup != null)
            {
                _skipConfirmPopup.SetActive(false);
            }

            // Drops callbacks from an earlier popup so a stale confirm cannot fire on the next
            // run.
            _skipConfirmAction = null;
            _skipCancelAction = null;

            if (_skipButton != null)
            {
                _skipButton.gameObject.SetActive(true);
            }

            if (_continueButton != null)
            {
                _continueButton.gameObject.SetActive(false);
            }

            if (_previousRecapRoot != null)
            {
                _previousRecapRoot.SetActive(false);
            }

            if (_backButton != null)
            {
                _backButton.gameObject.SetActive(false);
            }

            if (_tutorialButton != null)
            {
                _tutorialButton.gameObject.SetActive(false);
            }

            if (_confetti != null)
            {
                _confetti.Stop(true);
            }

            if (_confettiAudio != null)
            {
                _confettiAudio.Stop();
            }

            if (_hexConfetti != null)
            {
                _hexConfetti.Stop(true);
            }

            if (_hexConfettiAudio != null)
            {
                _hexConfettiAudio.Stop();
            }

            if (_finalRepsRoot != null)
            {
                _finalRepsRoot.alpha = 0f;
                _finalRepsRoot.gameObject.SetActive(false);
            }

            if (_completedText != null)
            {
                _completedText.SetActive(false);
            }
        }

        /// <summary>
        /// The continue button appears with the intro and is hidden again by HideStepIntroRoutine.
        /// The intro group shows at once while only the hex group fades from 0 to 1.
        /// </summary>
        public void ShowStepIntro()
        {
            SetGroup(_stepIntroGroup, true);

            if (_continueButton != null)
            {
                _continueButton.gameObject.SetActive(true);
            }

            StartCoroutine(StepIntroInRoutine());
        }

        /// <summary>
        /// Fades the intro out while sliding it left by _slideDistance from wherever it is, then
        /// deactivates it and the continue button. The rect stays shifted; RevealFinaleRoutine and
        /// ResetToRest put it back. With no rect it only fades.
        /// </summary>
        public IEnumerator HideStepIntroRoutine()
        {
            if (_stepIntroGroup == null)
            {
                yield break;
            }

            Vector2 from = _stepIntroRect != null ? _stepIntroRect.anchoredPosition : Vector2.zero;
            Vector2 to = from + Vector2.left * _slideDistance;

            yield return FadeAndSlide(_stepIntroGroup, _stepIntroGroup.alpha, 0f, _stepIntroRect, from, to, _fadeDuration);

            SetGroup(_stepIntroGroup, false);

            if (_continueButton != null)
            {
                _continueButton.gameObject.SetActive(false);
            }
        }

        private IEnumerator StepIntroInRoutine()
        {
            SetGroupAlpha(_stepIntroGroup, 1f);
            SetGroupAlpha(_stepHexGroup, 0f);

            yield return Fade(_stepHexGroup, 1f, _fadeDuration);
        }

        public void ShowSplitLayout()
        {
            if (_leftPanel != null)
            {
                _leftPanel.SetActive(true);
            }

            if (_rightPanel != null)
            {
                _rightPanel.SetActive(true);
            }
        }

        /// <summary>
        /// Fill and alpha are restored first because a countdown or the test HUD fade may have
        /// changed them. A pending hide is stopped so it cannot deactivate the clock after it pops
        /// back in.
        /// </summary>
        public void ShowClock()
        {
            SetClockFill(1f);
            SetGroupAlpha(_clockGroup, 1f);

            if (_clockGroup == null)
            {
                return;
            }

            if (_clockHideRoutine != null)
            {
                StopCoroutine(_clockHideRoutine);
                _clockHideRoutine = null;
            }

            _clockGroup.gameObject.SetActive(true);
            _clockGroup.transform.localScale = Vector3.zero;
            StartCoroutine(ScaleRoutine(_clockGroup.transform, Vector3.zero, Vector3.one, _imageFadeDuration));
        }

        /// <summary>
        /// Does nothing when the clock is already inactive; the handle lets ShowClock cancel this
        /// hide.
        /// </summary>
        public void HideClock()
        {
            if (_clockGroup != null && _clockGroup.gameObject.activeSelf)
            {
                _clockHideRoutine = StartCoroutine(HideClockRoutine());
            }
        }

        /// <summary>
        /// Scales from the current scale, so hiding during the pop-in shrinks from wherever it had
        /// got to.
        /// </summary>
        private IEnumerator HideClockRoutine()
        {
            yield return ScaleRoutine(_clockGroup.transform, _clockGroup.transform.localScale, Vector3.zero, _imageFadeDuration);
            _clockGroup.gameObject.SetActive(false);
        }

        /// <summary>
        /// The fill is clamped to 0..1 and the label rounds up: 1 gives 30, 0.5 gives 15, 0.01
        /// gives ceil(0.3) = 1, and only 0 shows 0.
        /// </summary>
        public void SetClockFill(float normalized)
        {
            normalized = Mathf.Clamp01(normalized);

            if (_clockFill != null)
            {
                _clockFill.fillAmount = normalized;
            }

            if (_clockText != null)
            {
                var seconds = Mathf.CeilToInt(normalized * ClockSeconds);
                _clockText.text = seconds.ToString();
            }
        }

        /// <summary>
        /// Only one countdown runs; starting a new one restarts the clock from full.
        /// </summary>
        public void PlayClockCountdown(float duration)
        {
            if (_clockCountdownRoutine != null)
            {
                StopCoroutine(_clockCountdownRoutine);
            }

            _clockCountdownRoutine = StartCoroutine(ClockCountdownRoutine(duration));
        }

        /// <summary>
        /// Fill falls linearly from 1 to 0 over duration. A duration of 0 or less skips the loop,
        /// so no division happens. The clock then holds at 0 for 0.4 s and refills to 1, reading 30
        /// again.
        /// </summary>
        private IEnumerator ClockCountdownRoutine(float duration)
        {
            float elapsed = 0f;

            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                SetClockFill(1f - elapsed / duration);
                yield return null;
            }

            SetClockFill(0f);
            yield return new WaitForSeconds(0.4f);
            SetClockFill(1f);
            _clockCountdownRoutine = null;
        }

        public enum Visual
        {
            None,
            Chair,
            ArmsCrossed,
            Model
        }

        /// <summary>
        /// Shows one visual: every other group is hidden at once and only the target fades in from
        /// its current alpha, so choosing a visual that is already fully shown makes no visible
        /// change. Visual.None hides them all. The running fade is stopped first so two fades never
        /// fight over one group.
        /// </summary>
        public void ShowVisual(Visual visual)
        {
            CanvasGroup target = visual switch
            {
                Visual.Chair => _chairImage,
                Visual.ArmsCrossed => _armsCrossedImage,
                Visual.Model => _modelImage,
                _ => null
            };

            if (visual == Visual.Model && ModelRig != null)
            {
                ModelRig.SetActive(true);
            }

            if (_imageFadeRoutine != null)
            {
                StopCoroutine(_imageFadeRoutine);
                _imageFadeRoutine = null;
            }

            foreach (CanvasGroup group in _visualGroups)
            {
                if (group == null || group == target)
                {
                    continue;
                }

                group.alpha = 0f;
                group.gameObject.SetActive(false);
            }

            if (target != _modelImage && ModelRig != null)
            {
                ModelRig.SetActive(false);
            }

            if (target == null)
            {
                return;
            }

            target.gameObject.SetActive(true);
            _imageFadeRoutine = StartCoroutine(FadeInVisualRoutine(target));
        }

        /// <summary>
        /// Returns the fade for the model image only; ModelRig is not touched, and nothing happens
        /// unless the caller runs it.
        /// </summary>
        public IEnumerator FadeModelViewRoutine(float to)
        {
            return Fade(_modelImage, to, _imageFadeDuration);
        }

        /// <summary>
        /// Hides all visuals and shrinks the clock away.
        /// </summary>
        public void HideVisuals()
        {
            ShowVisual(Visual.None);
            HideClock();
        }

        public enum Bullet
        {
            ThirtySeconds,
            LowerBody,
            Chair,
            ArmsCrossed
        }

        /// <summary>
        /// One bullet: Wrapper is toggled, Inner slides in and Group fades in.
        /// </summary>
        [Serializable]
        private class BulletRow
        {
            public GameObject Wrapper;
            public RectTransform Inner;
            public CanvasGroup Group;
        }

        /// <summary>
        /// A null row or wrapper is skipped quietly. The row slides in from its current anchored
        /// position.
        /// </summary>
        public void AddBullet(Bullet bullet)
        {
            BulletRow row = _bulletRows[(int)bullet];

            if (row?.Wrapper == null)
            {
                return;
            }

            row.Wrapper.SetActive(true);
            StartCoroutine(BulletInRoutine(row));
        }

        /// <summary>
        /// Fades the whole list to 0, then deactivates every row. The list alpha stays 0 until
        /// ResetToRest restores it, so rows added in between stay invisible.
        /// </summary>
        public IEnumerator HideBulletsRoutine()
        {
            yield return Fade(_bulletListGroup, 0f, _fadeDuration);

            foreach (BulletRow row in _bulletRows)
            {
                if (row?.Wrapper != null)
                {
                    row.Wrapper.SetActive(false);
                }
            }
        }

        /// <summary>
        /// The row's current anchored position is taken as its resting point, and it slides in from
        /// _slideDistance to the right of it while fading from 0.
        /// </summary>
        private IEnumerator BulletInRoutine(BulletRow row)
        {
            if (row.Inner == null || row.Group == null)
            {
                yield break;
            }

            Vector2 endPos = row.Inner.anchoredPosition;
            Vector2 startPos = endPos + Vector2.right * _slideDistance;

            yield return FadeAndSlide(row.Group, 0f, 1f, row.Inner, startPos, endPos, _fadeDuration);
        }

        /// <summary>
        /// The panel alpha is reset because FadeOutTestHudRoutine leaves it at 0; the counter
        /// starts at 0 of target.
        /// </summary>
        public void ShowRepsPanel(int target)
        {
            if (_repsPanel != null)
            {
                _repsPanel.SetActive(true);
                SetGroupAlpha(_repsPanel.GetComponent<CanvasGroup>(), 1f);
            }

            SetReps(0, target);
        }

        public void SetReps(int current, int target)
        {
            if (_repsText != null)
            {
                string template = RepetitionsKey.GetLocalizedText();
                _repsText.text = string.Format(template, current, target);
            }
        }

        public void PlayRepCelebration()
        {
            if (_confetti != null)
            {
                _confetti.Play();
            }

            if (_confettiAudio != null)
            {
                _confettiAudio.Play();
            }
        }

        /// <summary>
        /// Test mode pops the clock in and switches the panel to the count-only text, starting at
        /// 0.
        /// </summary>
        public void ShowTestHud()
        {
            ShowClock();
            SetClockFill(1f);

            if (_repsPanel != null)
            {
                _repsPanel.SetActive(true);
                SetGroupAlpha(_repsPanel.GetComponent<CanvasGroup>(), 1f);
            }

            SetTestReps(0);
        }

        public void SetTestReps(int current)
        {
            if (_repsText != null)
            {
                string template = RepsCountKey.GetLocalizedText();
                _repsText.text = string.Format(template, current);
            }
        }

        /// <summary>
        /// The clock and panel fades run as separate coroutines at the same time while this one
        /// waits the same _fadeDuration, then deactivates both. Being started here, those fades
        /// also stop on HideImmediate.
        /// </summary>
        public IEnumerator FadeOutTestHudRoutine()
        {
            CanvasGroup repsGroup = _repsPanel != null ? _repsPanel.GetComponent<CanvasGroup>() : null;

            if (_clockGroup != null && _clockGroup.gameObject.activeSelf)
            {
                StartCoroutine(Fade(_clockGroup, 0f, _fadeDuration));
            }

            if (repsGroup != null)
            {
                StartCoroutine(Fade(repsGroup, 0f, _fadeDuration));
            }

            yield return new WaitForSeconds(_fadeDuration);

            if (_clockGroup != null)
            {
                _clockGroup.gameObject.SetActive(false);
            }

            if (_repsPanel != null)
            {
                _repsPanel.SetActive(false);
            }
        }

        /// <summary>
        /// Reuses the step intro group as the finale container, so its position is reset because
        /// HideStepIntroRoutine leaves it shifted left, and the hex group is hidden. Confetti
        /// starts at once, the number fades in from "0" and then counts up. Without a reps root the
        /// fade is skipped but the count still runs.
        /// </summary>
        public IEnumerator RevealFinaleRoutine(int reps)
        {
            SetGroup(_stepIntroGroup, true);
            SetGroupAlpha(_stepIntroGroup, 1f);
            
            if (_stepIntroRect != null)
            {
                _stepIntroRect.anchoredPosition = _stepIntroStartPos;
            }
            
            SetGroupAlpha(_stepHexGroup, 0f);

            PlayHexConfetti();

            if (_finalRepsLabel != null)
            {
                _finalRepsLabel.text = RepetitionsCompletedKey.GetLocalizedText();
            }

            if (_finalRepsText != null)
            {
                _finalRepsText.text = "0";
            }

            if (_finalRepsRoot != null)
            {
                _finalRepsRoot.gameObject.SetActive(true);
                _finalRepsRoot.alpha = 0f;
                yield return Fade(_finalRepsRoot, 1f, _fadeDuration);
            }

            yield return CountUpRoutine(reps);
        }

        private void PlayHexConfetti()
        {
            if (_hexConfetti != null)
            {
                _hexConfetti.Play();
            }

            if (_hexConfettiAudio != null)
            {
                _hexConfettiAudio.Play();
            }
        }

        /// <summary>
        /// Rolls the text from 0 to target over FinalCountDuration; for target 12, after 0.5 s Lerp
        /// gives 6. The exact target is written last because the final frame may stop short. DOKill
        /// and the scale reset stop earlier punches from stacking, and SetUpdate(true) makes the
        /// punch ignore Time.timeScale.
        /// </summary>
        private IEnumerator CountUpRoutine(int target)
        {
            if (_finalRepsText == null)
            {
                yield break;
            }

            float elapsed = 0f;

            while (elapsed < FinalCountDuration)
            {
                elapsed += Time.deltaTime;
                int value = Mathf.RoundToInt(Mathf.Lerp(0f, target, elapsed / FinalCountDuration));
                _finalRepsText.text = value.ToString();
                yield return null;
            }

            _finalRepsText.text = target.ToString();

            Transform scaleTarget = _finalRepsText.transform;
            scaleTarget.DOKill();
            scaleTarget.localScale = Vector3.one;
            scaleTarget.DOPunchScale(Vector3.one * 0.3f, 0.4f, 6, 0.8f).SetUpdate(true);
        }

        /// <summary>
        /// A new call replaces any callbacks still pending from an earlier popup.
        /// </summary>
        public void ShowSkipConfirm(Action onConfirm, Action onCancel = null)
        {
            _skipConfirmAction = onConfirm;
            _skipCancelAction = onCancel;

            if (_skipConfirmPopup != null)
            {
                _skipConfirmPopup.SetActive(true);
            }
        }

        /// <summary>
        /// The callback is copied and cleared before it is invoked, so a handler that opens the
        /// popup again keeps its new callbacks.
        /// </summary>
        private void ConfirmSkip()
        {
            Action confirm = _skipConfirmAction;
            ClearSkipConfirm();
            confirm?.Invoke();
        }

        private void CancelSkip()
        {
            Action cancel = _skipCancelAction;
            ClearSkipConfirm();
            cancel?.Invoke();
        }

        private void ClearSkipConfirm()
        {
            _skipConfirmAction = null;
            _skipCancelAction = null;

            if (_skipConfirmPopup != null)
            {
                _skipConfirmPopup.SetActive(false);
            }
        }

        /// <summary>
        /// The content fades and slides in from the right first, and the title follows only after
        /// that finishes.
        /// </summary>
        private IEnumerator AnimateIn()
        {
            _contentRect.gameObject.SetActive(true);

            Vector2 offscreen = _contentStartPos + Vector2.right * _slideDistance;
            yield return FadeAndSlide(_contentCanvasGroup, 0f, 1f, _contentRect, offscreen, _contentStartPos, _fadeDuration);

            if (_titleRect != null && _titleGroup != null)
            {
                Vector2 titleOffscreen = _titleStartPos + Vector2.right * _slideDistance;
                yield return FadeAndSlide(_titleGroup, 0f, 1f, _titleRect, titleOffscreen, _titleStartPos, _fadeDuration);
            }
        }

        /// <summary>
        /// Clearing the handle at the end tells ShowVisual that no fade is left to stop.
        /// </summary>
        private IEnumerator FadeInVisualRoutine(CanvasGroup target)
        {
            yield return Fade(target, 1f, _imageFadeDuration);
            _imageFadeRoutine = null;
        }

        private static void SetGroup(CanvasGroup group, bool active)
        {
            if (group != null)
            {
                group.gameObject.SetActive(active);
            }
        }

        private static void SetGroupAlpha(CanvasGroup group, float alpha)
        {
            if (group != null)
            {
                group.alpha = alpha;
            }
        }

        /// <summary>
        /// SmoothStep eases the start and end; the last assignment lands exactly on to, since
        /// elapsed can pass duration on the final frame. A duration of 0 or less jumps straight to
        /// to.
        /// </summary>
        private static IEnumerator ScaleRoutine(Transform target, Vector3 from, Vector3 to, float duration)
        {
            float elapsed = 0f;

            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                float t = Mathf.SmoothStep(0f, 1f, elapsed / duration);
                target.localScale = Vector3.Lerp(from, to, t);
                yield return null;
            }

            target.localScale = to;
        }

        /// <summary>
        /// Fades from the group's current alpha, so a fade started mid-way continues from there; a
        /// null group ends at once.
        /// </summary>
        private static IEnumerator Fade(CanvasGroup group, float to, float duration)
        {
            if (group == null)
            {
                yield break;
            }

            float from = group.alpha;
            float elapsed = 0f;

            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                float t = Mathf.SmoothStep(0f, 1f, elapsed / duration);
                group.alpha = Mathf.Lerp(from, to, t);
                yield return null;
            }

            group.alpha = to;
        }

        /// <summary>
        /// Alpha and position use the same eased t so both finish together; a null group or rect is
        /// simply skipped, and the other still animates.
        /// </summary>
        private static IEnumerator FadeAndSlide(
            CanvasGroup group,
            float alphaFrom,
            float alphaTo,
            RectTransform rect,
            Vector2 posFrom,
            Vector2 posTo,
            float duration)
        {
            float elapsed = 0f;

            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                float t = Mathf.SmoothStep(0f, 1f, elapsed / duration);

                if (group != null)
                {
                    group.alpha = Mathf.Lerp(alphaFrom, alphaTo, t);
                }

                if (rect != null)
                {
                    rect.anchoredPosition = Vector2.Lerp(posFrom, posTo, t);
                }

                yield return null;
            }

            if (group != null)
            {
                group.alpha = alphaTo;
            }

            if (rect != null)
            {
                rect.anchoredPosition = posTo;
            }
        }
    }
}
