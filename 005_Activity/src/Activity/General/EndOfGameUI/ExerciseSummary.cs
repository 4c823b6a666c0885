/*
 * Builds and plays the end-of-game metric summary. ShowSummaryUI starts one coroutine that
 * destroys clones from an earlier run, gathers the displayed metrics from the activity's
 * MetricManager, moves timeToSuccess to the front and fills one MetricDisplayContainer per metric.
 * It then fades the canvas in, plays narrator lines, fades the metrics in one after another, waits
 * for narration to end, invokes OnSummaryFinished and fades out. HideUI stops that coroutine and
 * hides the canvas, at once or with a fade and callback.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using General;
using General.Attributes;
using General.PlayHistory;
using I2.Loc;
using Metrics;
using TMPro;
using UI.PerformanceScreen;
using UnityEngine;
using UnityEngine.UI;
using Globals = General.Globals;

namespace Activity.General.EndOfGameUI
{
    public class ExerciseSummary : ValvotixMonoBehaviour
    {
        [FindInScene]
        private BaseActivityController _gameControl;

        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private PerformanceMetricDataList _metricData;

        /// <summary>
        /// ShowSummary never clears this handle, so once a summary has started ShowSummaryUI does
        /// nothing again until HideUI resets it.
        /// </summary>
        private Coroutine _summaryCoroutine;
        /// <summary>
        /// Holds the clones made for every metric after the first; they are destroyed at the start
        /// of the next summary so repeated runs don't pile up UI.
        /// </summary>
        private readonly List<GameObject> _clonedObjects = new List<GameObject>();

        [SerializeField] private MetricDisplayContainer _metricContainer;
        [SerializeField] private PersonalBestAnimation _personalBest;
        [SerializeField] private Transform _metricContainerParent;
        [SerializeField] private Transform _metricIconsParent;
        [SerializeField] private Transform _scoreTextParent;
        [SerializeField] private Transform _personalBestsParent;

        private const string LetsSeeNarratorKey = "Audio/General/LetsSeeWhatYouDidAudio";
        private const string CongratsNarratorKey = "Audio/General/CongratsNewRecordsAudio";
        private AudioSource _narratorSource;

        public void ShowSummaryUI()
        {
            if (_summaryCoroutine != null) return;
            _summaryCoroutine = StartCoroutine(ShowSummary());
        }

        private IEnumerator ShowSummary()
        {
            foreach (GameObject clone in _clonedObjects)
            {
                if (clone != null) Destroy(clone);
            }
            _clonedObjects.Clear();

            PlayHistoryData historyData = new PlayHistoryData(Globals.Singleton<PlayHistoryManager>.Instance);

            List<Metrics.IMetric> allMetrics = _gameControl.MetricManager.GetAllMetrics();
            List<PerformanceMetricContainer> displayedMetrics = _metricData.GetDisplayedPerformanceMetrics(allMetrics);

            // ensure the timeToSuccess metric is first
            PerformanceMetricContainer timeToSuccessMetric = displayedMetrics.FirstOrDefault(m => m.MetricID == MetricID.timeToSuccess);

            List<MetricDisplayContainer> metricContainers = new List<MetricDisplayContainer>();

            // If timeToSuccess isn't among the displayed metrics, the order is left as it is and
            // only an error is logged.
            if (timeToSuccessMetric == null)
            {
                Debug.LogError("[EndOfGame] timeToSuccess metric missing");
            }
            else
            {
                displayedMetrics.Remove(timeToSuccessMetric);
                displayedMetrics.Insert(0, timeToSuccessMetric);
            }
            // The first metric reuses the scene's template container and parts; each later one
            // clones the previous container and parts, so three metrics give two sets of clones.
            MetricDisplayContainer container = _metricContainer;
            Localize nameText = container.NameText;
            MetricIconContainer icon = container.Icon;

            TextMeshProUGUI scoreText = container.ScoreText;
            PersonalBestAnimation personalBest = _personalBest;

            while (displayedMetrics.Count > 0)
            {
                PerformanceMetricContainer metric = displayedMetrics[0];

                container.SetContent(metric, nameText, icon, scoreText, personalBest);
                // timeToSuccess is never flagged as a personal best; every other metric asks the
                // play history whether its value is one.
                container.IsPersonalBest = metric.MetricID != MetricID.timeToSuccess
                    && historyData.IsMetricResultPersonalBest(metric.MetricID, metric.Value, true);

                metricContainers.Add(container);

                displayedMetrics.Remove(metric);
                // instantiate next only if needed
                if (displayedMetrics.Count > 0)
                {
                    // The name text is read from the newly cloned container, while icon, score
                    // text and personal-best animation are cloned under their own parents and
                    // handed in through SetContent.
                    container = Instantiate(container, _metricContainerParent);
                    nameText = container.NameText;
                    icon = Instantiate(icon, _metricIconsParent);
                    scoreText = Instantiate(scoreText, _scoreTextParent);
                    personalBest = Instantiate(personalBest, _personalBestsParent);
                    _clonedObjects.Add(container.gameObject);
                    _clonedObjects.Add(icon.gameObject);
                    _clonedObjects.Add(scoreText.gameObject);
                    _clonedObjects.Add(personalBest.gameObject);
                }
            }

            // SetUpdate(true) runs the tween on unscaled time, matching the realtime waits, so the
            // summary still plays when Time.timeScale is zero.
            _canvasGroup.DOFade(1, .5f).SetUpdate(true);

            // Narrator: "Let's see what you did!"
            PlayNarrator(LetsSeeNarratorKey);
            yield return new WaitForSecondsRealtime(0.5f);

            // metrics popping up
            bool congratsPlayed = false;
            // Each metric starts fading in 0.65 s after the previous one; congratulations plays
            // once, 1 s after the first personal best starts, without pausing this loop.
            foreach (MetricDisplayContainer metricContainer in metricContainers)
            {
                metricContainer.FadeIn(.5f);
                if (!congratsPlayed && metricContainer.IsPersonalBest)
                {
                    congratsPlayed = true;
                    StartCoroutine(PlayCongratsAfterDelay(1f));
                }
                yield return new WaitForSecondsRealtime(0.65f);
            }

            yield return new WaitForSecondsRealtime(5f);

            // Wait for narrator to finish before moving to score.
            if (_narratorSource != null && _narratorSource.isPlaying)
            {
                Debug.Log("[EndOfGame] Summary narrator wait");
            }
            // Passes at once when no narrator source was ever created, which happens when no clip
            // was found; otherwise it waits for playback to stop, bounded by the 30 passed in.
            yield return EndOfGameWaits.WaitUntilBounded(
                () => _narratorSource == null || !_narratorSource.isPlaying,
                30f, "[EndOfGame] Summary narrator wait timed out");

            OnSummaryFinished();

            _canvasGroup.DOFade(0, .5f).SetUpdate(true);
        }

        private IEnumerator PlayCongratsAfterDelay(float delay)
        {
            yield return new WaitForSecondsRealtime(delay);
            PlayNarrator(CongratsNarratorKey);
        }

        /// <summary>
        /// The AudioSource is added on the first clip found and then reused, so a new line cuts off
        /// one still playing; a key with no clip returns null and plays nothing.
        /// </summary>
        private AudioClip PlayNarrator(string key)
        {
            AudioClip clip = AIAgent.NarratorAudio.GetClip(key);
            if (clip == null) return null;
            if (_narratorSource == null)
            {
                _narratorSource = gameObject.AddComponent<AudioSource>();
                _narratorSource.playOnAwake = false;
            }
            _narratorSource.clip = clip;
            _narratorSource.Play();
            return clip;
        }

        /// <summary>
        /// Zero or negative duration hides at once and calls onHidden before returning; clones and
        /// tweens already started by a stopped summary are left as they are.
        /// </summary>
        public void HideUI(float duration = 0f, System.Action onHidden = null)
        {
            if (_summaryCoroutine != null)
            {
                StopCoroutine(_summaryCoroutine);
                _summaryCoroutine = null;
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

        /// <summary>
        /// Starts as an empty delegate so it can be invoked without a null check.
        /// </summary>
        public System.Action OnSummaryFinished = () => { };
    }
}
