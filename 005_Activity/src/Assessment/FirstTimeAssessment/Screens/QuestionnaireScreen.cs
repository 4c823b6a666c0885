/*
 * Drives a questionnaire panel built from a list of question root objects. Cache resolves each
 * root's canvas group, rect and answer buttons once, and wires every button to raise
 * AnswerSelected with its question and answer index. After Show resets everything to rest and
 * slides the content in, callers sequence the public coroutines: the step-intro card, swiping a
 * question in or between questions, playing out a chosen answer, and fading a question or the
 * panel out. Answer buttons are non-interactive while a question moves or a choice plays out, and
 * are re-enabled when a question rests or is reset.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Assessment.FirstTimeAssessment.Screens
{
    /// <summary>
    /// View-only: the step-2 questionnaire — an optional step-intro card followed by the questions,
    /// one on screen at a time. Questions swipe in from one side and out to the other; on answering,
    /// the chosen answer punches while the other choices fade, held for a beat. The flow coordinator
    /// decides the order of the steps and owns the navigation buttons.
    /// </summary>
    public class QuestionnaireScreen : MonoBehaviour
    {
        [Header("Questions (root objects only)")]
        [Tooltip("Question 1, Question 2, Question 3 - in order. The view resolves each one's CanvasGroup, RectTransform, and Answer buttons (under the 'Answers' child) itself.")]
        [SerializeField] private GameObject[] _questionRoots = new GameObject[3];
        /// <summary>
        /// Looked up with Transform.Find, so with a plain name it must be a direct child of each
        /// question root.
        /// </summary>
        [Tooltip("Name of the child that holds the answer buttons under each question root.")]
        [SerializeField] private string _answersChildName = "Answers";

        [Header("Content root")]
        [SerializeField] private CanvasGroup _contentCanvasGroup;
        [SerializeField] private RectTransform _contentRect;
        [SerializeField] private CanvasGroup _titleGroup;

        [Header("Step intro")]
        [SerializeField] private CanvasGroup _stepIntroGroup;
        [SerializeField] private RectTransform _stepIntroRect;
        [SerializeField] private CanvasGroup _stepHexGroup;

        [Header("Navigation")]
        [SerializeField] private Button _backButton;
        [SerializeField] private Button _continueButton;

        [Header("Animation")]
        [SerializeField] private float _fadeDuration = 0.3f;
        [SerializeField] private float _contentSlideDistance = 60f;
        [Tooltip("How far a question travels when swiping in from the right / out to the left.")]
        [SerializeField] private float _questionSlideDistance = 1200f;
        [Tooltip("Beat held after a selection (non-selected faded, selected punched) before the question leaves.")]
        [SerializeField] private float _selectionHold = 0.55f;

        /// <summary>
        /// Parallel to _questionRoots: entry i describes root i.
        /// </summary>
        private Question[] _questions;
        private Vector2 _contentStartPos;
        private Vector2 _stepIntroStartPos;
        /// <summary>
        /// Guards Cache so the lookups and click listeners are set up only once.
        /// </summary>
        private bool _cached;

        /// <summary>(questionIndex, answerIndex) — fired when the patient picks an answer.</summary>
        public event Action<int, int> AnswerSelected = delegate { };

        public Button BackButton => _backButton;
        public Button ContinueButton => _continueButton;
        public int QuestionCount => _questionRoots.Length;

        private void Awake()
        {
            Cache();
        }

        /// <summary>
        /// Called from Awake, Show and HideImmediate, because either public call can come before
        /// Awake has run. Without the flag, a second pass would add every click listener again and
        /// each tap would raise AnswerSelected twice.
        /// </summary>
        private void Cache()
        {
            if (_cached)
            {
                return;
            }

            _contentStartPos = _contentRect.anchoredPosition;
            if (_stepIntroRect != null)
            {
                _stepIntroStartPos = _stepIntroRect.anchoredPosition;
            }

            _questions = new Question[_questionRoots.Length];
            for (int i = 0; i < _questionRoots.Length; i++)
            {
                GameObject root = _questionRoots[i];
                if (root == null)
                {
                    continue;
                }
                RectTransform rect = root.GetComponent<RectTransform>();
                Transform answersParent = root.transform.Find(_answersChildName);
                // Includes inactive buttons in hierarchy order, and that order defines the answer
                // index: with three buttons under Answers, the first reports 0 and the last
                // reports 2. A missing Answers child gives an empty array rather than null.
                Button[] answers = answersParent != null
                    ? answersParent.GetComponentsInChildren<Button>(true)
                    : Array.Empty<Button>();
                CanvasGroup[] answerGroups = new CanvasGroup[answers.Length];
                for (int a = 0; a < answers.Length; a++)
                {
                    // May be null when a button has no CanvasGroup; the fade and reset helpers
                    // skip null entries.
                    answerGroups[a] = answers[a].GetComponent<CanvasGroup>();
                }
                // The layout position at cache time becomes RestPos, the point every question
                // slide starts or ends at.
                _questions[i] = new Question
                {
                    Root = root,
                    Group = root.GetComponent<CanvasGroup>(),
                    Rect = rect,
                    Answers = answers,
                    AnswerGroups = answerGroups,
                    RestPos = rect != null ? rect.anchoredPosition : Vector2.zero
                };

                // Copies of the loop counters are captured because a C# for-loop variable is
                // shared across iterations. Capturing i or a directly would make every listener
                // report the final values.
                int questionIndex = i;
                for (int a = 0; a < answers.Length; a++)
                {
                    int answerIndex = a;
                    answers[a].onClick.AddListener(() => OnAnswerClicked(questionIndex, answerIndex));
                }
            }

            _cached = true;
        }

        /// <summary>Snap everything to rest — content visible, questions hidden/reset — then show the panel.</summary>
        public void Show()
        {
            Cache();
            gameObject.SetActive(true);
            // The reset comes after activation and before AnimateIn, so the panel slides in with
            // the title showing and no card, question or nav button visible.
            ResetToRest();
            StartCoroutine(AnimateIn());
        }

        public void HideImmediate()
        {
            // Cache runs first so _questions exists for ResetToRest, even if the object was never
            // active.
            Cache();
            StopAllCoroutines();
            gameObject.SetActive(false);
            ResetToRest();
        }

        private void ResetToRest()
        {
            // Title visible; the step-2a card and the questions hidden; nav buttons off (coordinator controls both).
            _contentCanvasGroup.alpha = 1f;
            _contentRect.anchoredPosition = _contentStartPos;
            SetAlpha(_titleGroup, 1f);
            // Toggles the game object that carries the card's CanvasGroup, not just its alpha.
            SetActive(_stepIntroGroup, false);
            SetAlpha(_stepHexGroup, 0f);
            if (_stepIntroRect != null)
            {
                _stepIntroRect.anchoredPosition = _stepIntroStartPos;
            }
            foreach (Question q in _questions)
            {
                if (q?.Root == null)
                {
                    continue;
                }
                if (q.Group != null)
                {
                    q.Group.alpha = 0f;
                }
                if (q.Rect != null)
                {
                    q.Rect.anchoredPosition = q.RestPos;
                }
                q.Root.SetActive(false);
                // Hidden questions are left with full-alpha, interactable answers, ready for the
                // next time they are shown.
                ResetAnswers(q);
            }

            // Both nav buttons stay off until ShowStepIntro or SetBackButtonVisible turns one on.
            if (_backButton != null)
            {
                _backButton.gameObject.SetActive(false);
            }
            if (_continueButton != null)
            {
                _continueButton.gameObject.SetActive(false);
            }
        }

        private IEnumerator AnimateIn()
        {
            Vector2 slideFrom = _contentStartPos + Vector2.right * _contentSlideDistance;
            yield return FadeAndSlide(_contentCanvasGroup, 0f, 1f, _contentRect, slideFrom, _contentStartPos, _fadeDuration);
        }

        /// <summary>Show the step-2a card with its Continue button and fade in its hex image.</summary>
        public void ShowStepIntro()
        {
            SetActive(_stepIntroGroup, true);
            SetAlpha(_stepIntroGroup, 1f);
            SetAlpha(_stepHexGroup, 0f);
            if (_continueButton != null)
            {
                _continueButton.gameObject.SetActive(true);
            }
            // The hex image fades from the 0 just set up to 1, while the card itself is already
            // fully visible.
            StartCoroutine(Fade(_stepHexGroup, 1f, _fadeDuration));
        }

        /// <summary>Step-2a Continue pressed: the step-2a card slides out to the left.</summary>
        public IEnumerator HideStepIntroRoutine()
        {
            // Continue is hidden before anything else and stays hidden even when no card is
            // assigned.
            if (_continueButton != null)
            {
                _continueButton.gameObject.SetActive(false);
            }
            if (_stepIntroGroup == null)
            {
                yield break;
            }
            // The slide starts from the card's current position; ResetToRest later puts it back at
            // its cached start.
            Vector2 from = _stepIntroRect != null ? _stepIntroRect.anchoredPosition : Vector2.zero;
            Vector2 to = from + Vector2.left * _contentSlideDistance;
            yield return FadeAndSlide(_stepIntroGroup, _stepIntroGroup.alpha, 0f, _stepIntroRect, from, to, _fadeDuration);
            SetActive(_stepIntroGroup, false);
        }

        /// <summary>Swipe a question in from the right at rest.</summary>
        public IEnumerator ShowQuestionRoutine(int index)
        {
            // The index is not range-checked here, so it must lie between 0 and QuestionCount - 1.
            Question q = _questions[index];
            if (q?.Root == null)
            {
                yield break;
            }
            ResetAnswerAlphas(q);
            // Answers stay disabled during the swipe and are enabled only once the question rests,
            // so taps while it moves are ignored.
            SetAnswersInteractable(q, false);
            q.Root.SetActive(true);

            // With the default 1200 and a rest point of (0, 0), the question starts at (1200, 0)
            // and travels left to rest.
            Vector2 slideFrom = q.RestPos + Vector2.right * _questionSlideDistance;
            yield return FadeAndSlide(q.Group, 0f, 1f, q.Rect, slideFrom, q.RestPos, _fadeDuration);
            SetAnswersInteractable(q, true);
        }

        /// <summary>Swap from one question to the other: current slides out one way, the new one swipes in from the other (forward = Q1→Q2→Q3, back = reverse).</summary>
        public IEnumerator TransitionRoutine(int fromIndex, int toIndex, bool forward)
        {
            Question from = _questions[fromIndex];
            Question to = _questions[toIndex];

            if (from?.Root != null)
            {
                // Forward sends the current question out to the left and brings the next one in
                // from the right; back mirrors both. The out-slide finishes before the in-slide
                // begins.
                Vector2 dir = forward ? Vector2.left : Vector2.right;
                Vector2 slideOut = from.RestPos + dir * _questionSlideDistance;
                // Fades from the current alpha, or from 1 when the question has no CanvasGroup.
                yield return FadeAndSlide(from.Group, from.Group != null ? from.Group.alpha : 1f, 0f,
                    from.Rect, from.RestPos, slideOut, _fadeDuration);
                from.Root.SetActive(false);
                // The question is put back at rest only after deactivation, so the jump is not
                // seen.
                if (from.Rect != null)
                    from.Rect.anchoredPosition = from.RestPos;
            }

            if (to?.Root != null)
            {
                ResetAnswerAlphas(to);
                SetAnswersInteractable(to, false);
                to.Root.SetActive(true);
                Vector2 slideIn = forward ? Vector2.right : Vector2.left;
                Vector2 from2 = to.RestPos + slideIn * _questionSlideDistance;
                yield return FadeAndSlide(to.Group, 0f, 1f, to.Rect, from2, to.RestPos, _fadeDuration);
                SetAnswersInteractable(to, true);
            }
        }

        public void SetAnswersInteractable(int index, bool interactable)
        {
            // An out-of-range index is ignored.
            if (index >= 0 && index < _questions.Length)
            {
                SetAnswersInteractable(_questions[index], interactable);
            }
        }

        public void SetBackButtonVisible(bool visible)
        {
            if (_backButton != null)
            {
                _backButton.gameObject.SetActive(visible);
            }
        }

        private void OnAnswerClicked(int questionIndex, int answerIndex)
        {
            // Choice locked in — freeze the others while the selection plays out.
            SetAnswersInteractable(_questions[questionIndex], false);
            // The buttons are disabled before listeners run, so another tap on this question
            // cannot raise a second event before the confirm routine plays. AnswerSelected starts
            // with an empty delegate, so Invoke needs no null check.
            AnswerSelected.Invoke(questionIndex, answerIndex);
        }

        /// <summary>
        /// Play out a selection: the non-selected choices fade out while the selected one punches,
        /// held for a beat before the question moves on.
        /// </summary>
        public IEnumerator ConfirmSelectionRoutine(int questionIndex, int answerIndex)
        {
            Question q = _questions[questionIndex];
            if (q?.Root == null)
            {
                yield break;
            }
            // Disabled again so the lock also holds when this routine is started without a click.
            SetAnswersInteractable(q, false);

            // An out-of-range answerIndex skips the punch, and because no index then matches,
            // every choice fades; with -1 all choices fade out.
            if (answerIndex >= 0 && answerIndex < q.Answers.Length)
            {
                Transform chosen = q.Answers[answerIndex].transform;
                // Killing tweens on the transform and resetting scale to one keeps repeated
                // punches from stacking. SetUpdate(true) lets the punch run regardless of
                // Time.timeScale.
                chosen.DOKill();
                chosen.localScale = Vector3.one;
                chosen.DOPunchScale(Vector3.one * 0.18f, 0.4f, 1).SetUpdate(true);
            }

            if (q.AnswerGroups != null)
            {
                for (int a = 0; a < q.AnswerGroups.Length; a++)
                {
                    if (a != answerIndex && q.AnswerGroups[a] != null)
                    {
                        // These fades run as separate coroutines and are not awaited; with the
                        // defaults, the 0.3 s fade completes inside the 0.55 s hold.
                        StartCoroutine(Fade(q.AnswerGroups[a], 0f, _fadeDuration));
                    }
                }
            }

            // WaitForSeconds counts scaled time, unlike the punch tween above.
            yield return new WaitForSeconds(_selectionHold);
        }

        public IEnumerator FadeOutQuestionRoutine(int index)
        {
            Question q = _questions[index];
            if (q?.Root == null)
            {
                yield break;
            }
            // Only fades, without sliding; after hiding, the question is reset to rest with fresh
            // answers.
            yield return Fade(q.Group, 0f, _fadeDuration);
            q.Root.SetActive(false);
            if (q.Rect != null)
            {
                q.Rect.anchoredPosition = q.RestPos;
            }
            ResetAnswers(q);
        }

        public IEnumerator FadeOutPanelRoutine()
        {
            // Leaves the panel active at alpha 0; Show or HideImmediate restore alpha 1 through
            // ResetToRest.
            yield return Fade(_contentCanvasGroup, 0f, _fadeDuration);
        }

        private static void ResetAnswers(Question q)
        {
            ResetAnswerAlphas(q);
            // Used when a question leaves or the panel resets, making its answers visible and
            // tappable again for the next showing.
            SetAnswersInteractable(q, true);
        }

        private static void ResetAnswerAlphas(Question q)
        {
            if (q?.AnswerGroups == null)
                return;

            foreach (CanvasGroup group in q.AnswerGroups)
            {
                if (group != null)
                    group.alpha = 1f;
            }
        }

        private static void SetAnswersInteractable(Question q, bool interactable)
        {
            if (q?.Answers == null)
                return;

            foreach (Button answer in q.Answers)
            {
                if (answer != null)
                    answer.interactable = interactable;
            }
        }

        private static void SetActive(CanvasGroup group, bool active)
        {
            if (group != null)
            {
                group.gameObject.SetActive(active);
            }
        }

        private static void SetAlpha(CanvasGroup group, float alpha)
        {
            if (group != null)
            {
                group.alpha = alpha;
            }
        }

        /// <summary>
        /// Starts from the group's current alpha, ends at once on a null group, and snaps to the
        /// target when the duration is zero.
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
                group.alpha = Mathf.Lerp(from, to, Mathf.SmoothStep(0f, 1f, elapsed / duration));
                yield return null;
            }
            group.alpha = to;
        }

        /// <summary>
        /// A missing group or rect is simply not animated, and the routine still waits out the full
        /// duration.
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

        /// <summary>View-resolved question layout, built once in Cache().</summary>
        private class Question
        {
            public GameObject Root;
            public CanvasGroup Group;
            public RectTransform Rect;
            /// <summary>
            /// Answers and AnswerGroups are parallel arrays indexed by answer index; an
            /// AnswerGroups entry is null when that button has no CanvasGroup.
            /// </summary>
            public Button[] Answers;
            public CanvasGroup[] AnswerGroups;
            public Vector2 RestPos;
        }
    }
}
