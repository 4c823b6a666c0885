/*
 * Plays the star score screen. ShowScoreUI starts one coroutine that fades the canvas in with the
 * great-job text centred and narrated. It then slides that text back to its stored position while
 * fading in the stars and game image, animates the five-star score, and finally fades out and
 * calls OnScoreScreenFinished. HideUI stops the coroutine and hides the canvas, either at once or
 * with a fade.
 */
using System.Collections;
using TMPro;
using UI.InGameUI;
using DG.Tweening;
using General;
using General.Attributes;
using UnityEngine;

namespace Activity.General.EndOfGameUI
{
    public class ScoreScreen : ValvotixMonoBehaviour
    {
        [FindInScene]
        private BaseActivityController _gameControl;
        [FindInScene]
        private EndOfGameUI _endOfGameUI;

        [SerializeField] private CanvasGroup _canvasGroup;

        /// <summary>
        /// Captured in Awake from the layout before ShowScore moves the text to zero, so the slide
        /// always returns it to its designed spot.
        /// </summary>
        private Vector2 _greatJobAnchorPos;
        [SerializeField] private TextMeshProUGUI _greatJobText;

        private Coroutine _scoreCoroutine;

        [Header("Stars")]
        [SerializeField] private CanvasGroup _starScoreCanvas;

        [SerializeField] FiveStarScoreDisplay _fiveStarDisplay;
        private const float TimePerStar = .4f;

        private const string GreatJobNarratorKey = "Audio/General/GreatJobAudio";
        private AudioSource _narratorSource;

        public System.Action OnScoreScreenFinished = () => { };

        protected override void Awake()
        {
            base.Awake();

            _greatJobAnchorPos = _greatJobText.rectTransform.anchoredPosition;
        }

        public void ShowScoreUI()
        {
            // The handle is cleared by HideUI, including the call at the end of ShowScore, so a
            // finished screen can be shown again.
            if (_scoreCoroutine != null) return;
            _scoreCoroutine = StartCoroutine(ShowScore());
        }

        private IEnumerator ShowScore()
        {
            _starScoreCanvas.alpha = 0;
            _canvasGroup.alpha = 0;

            _greatJobText.rectTransform.anchoredPosition = Vector2.zero;

            _canvasGroup.DOFade(1, .5f).SetUpdate(true);

            // Narrator: "Great job!"
            PlayGreatJobNarrator();

            yield return new WaitForSecondsRealtime(1);

            _greatJobText.rectTransform.DOAnchorPos(_greatJobAnchorPos, .5f)
                .SetUpdate(true);
            _starScoreCanvas.DOFade(1, .5f).SetUpdate(true);

            _endOfGameUI.GameImage.ShowGameImage(1.5f);

            yield return new WaitForSecondsRealtime(1);

            float fiveStarScore = _gameControl.ScoreManager.FiveStarScore;
            // Animation time rounds the score up to whole stars: a score of 3.2 gives 4 × 0.4 =
            // 1.6 s, followed by 2 s more before hiding.
            float starAnimationTime = TimePerStar * Mathf.CeilToInt(fiveStarScore);

            _fiveStarDisplay.SetStarDisplay(fiveStarScore,
                starAnimationTime);
            yield return new WaitForSecondsRealtime(starAnimationTime + 2);

            Debug.Log("[EndOfGame] Score done, hiding");
            // HideUI stops this coroutine and clears its handle; the fade and the finished
            // callback then run through the tween.
            HideUI(duration: 0.5f, onHidden: OnScoreScreenFinished);
        }

        private void PlayGreatJobNarrator()
        {
            AudioClip clip = AIAgent.NarratorAudio.GetClip(GreatJobNarratorKey);
            if (clip == null) return;
            if (_narratorSource == null)
            {
                // Created on first use and then reused; when the key has no clip the screen
                // continues silently.
                _narratorSource = gameObject.AddComponent<AudioSource>();
                _narratorSource.playOnAwake = false;
            }
            _narratorSource.clip = clip;
            _narratorSource.Play();
        }

        public void HideUI(float duration = 0f, System.Action onHidden = null)
        {
            if (_scoreCoroutine != null)
            {
                StopCoroutine(_scoreCoroutine);
                _scoreCoroutine = null;
            }

            if (duration <= 0f)
            {
                _canvasGroup.alpha = 0f;
                onHidden?.Invoke();
                return;
            }

            if (onHidden == null)
            {
                _canvasGroup.DOFade(0, duration).SetUpdate(true);
            }
            else
            {
                _canvasGroup.DOFade(0, duration).SetUpdate(true)
                    .OnComplete(() => onHidden.Invoke());
            }
        }
    }
}
