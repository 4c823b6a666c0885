/*
 * Shows one metric on the end-of-game summary. SetContent takes the name, icon, score text and
 * personal-best parts to drive, hides the texts and writes a zero score. FadeIn later fades them
 * in, counts the score up from zero to the metric's value, then punches the score and plays a
 * sound. A personal-best animation follows half a second after the fade when IsPersonalBest was
 * set between the two calls.
 */
using System.Collections;
using I2.Loc;
using Metrics;
using TMPro;
using UI.PerformanceScreen;
using DG.Tweening;
using UnityEngine;

namespace Activity.General.EndOfGameUI
{
    public class MetricDisplayContainer : MonoBehaviour
    {
        [SerializeField] private Localize _nameText;
        [SerializeField] private MetricIconContainer _icon;
        [SerializeField] private TextMeshProUGUI _scoreText;
        [SerializeField] private PersonalBestAnimation _newPersonalBest;

        [SerializeField] private AudioClip _scoreCountedSfx;

        public Localize NameText { get { return _nameText; } }
        public MetricIconContainer Icon { get { return _icon; } }
        public TextMeshProUGUI ScoreText { get { return _scoreText; } }

        public bool IsPersonalBest { get; set; }

        private float _metricValue;
        private MetricUnit _metricUnit;
        private string _unitSuffix;

        public void SetContent(PerformanceMetricContainer metric,
            Localize textLocalizer, MetricIconContainer iconContainer,
            TextMeshProUGUI scoreText, PersonalBestAnimation personalBestAnim)
        {
            // Replacing the serialized references lets this container drive parts that live under
            // other parents; FadeIn uses whatever was assigned here, so SetContent must come
            // first.
            _nameText = textLocalizer;
            _icon = iconContainer;
            _scoreText = scoreText;
            _newPersonalBest = personalBestAnim;

            _nameText.GetComponent<TextMeshProUGUI>().alpha = 0;
            _scoreText.alpha = 0;

            _newPersonalBest.Prepare();

            _icon.SetIcon(metric);

            _nameText.Term = metric.DisplayNameKey;

            _metricValue = metric.Value;
            _metricUnit = metric.Unit;
            // Unitless (None) metrics get no suffix; every other unit gets a space before its display name.
            _unitSuffix = metric.Unit != MetricUnit.None
                ? " " + metric.UnitDisplayName
                : "";
            // Start at zero; FadeIn will tween to actual value
            _scoreText.text = MetricTools.GetDisplayValue(0, _metricUnit) + _unitSuffix;
        }
        private IEnumerator ShowPersonalBest(float delay)
        {
            yield return new WaitForSecondsRealtime(delay);

            if (_newPersonalBest != null)
            {
                _newPersonalBest.ShowPersonalBestAnimation();
            }
        }

        public void FadeIn(float time)
        {
            _nameText.GetComponent<TextMeshProUGUI>().DOFade(1, time).SetUpdate(true);

            _icon.FadeIn(time);

            _scoreText.DOFade(1, time).SetUpdate(true);

            // Tween the number counting up from 0, then stamp
            if (_metricValue > 0)
            {
                DOTween.To(v => _scoreText.text =
                        MetricTools.GetDisplayValue(v, _metricUnit) + _unitSuffix,
                    0f, _metricValue, time)
                    .SetUpdate(true)
                    .OnComplete(StampScore);
            }
            else
            {
                _scoreText.text = MetricTools.GetDisplayValue(0, _metricUnit) + _unitSuffix;
                StampScore();
            }

            if (IsPersonalBest)
            {
                // With time 0.5 the badge appears after 1 s of realtime, once the count-up has
                // finished.
                StartCoroutine(ShowPersonalBest(time + 0.5f));
            }
        }

        private void StampScore()
        {
            // A short punch of 0.2 extra scale over 0.3 s with one vibration, also on unscaled
            // time.
            _scoreText.rectTransform.DOPunchScale(Vector3.one * 0.2f, 0.3f, 1, 1f).SetUpdate(true);

            if (_scoreCountedSfx != null)
            {
                Camera cam = Camera.main;
                if (cam != null)
                {
                    AudioSource.PlayClipAtPoint(_scoreCountedSfx, cam.transform.position);
                }
                else
                {
                    Debug.LogError("[EndOfGame] Camera.main null in StampScore");
                }
            }
        }
    }
}
