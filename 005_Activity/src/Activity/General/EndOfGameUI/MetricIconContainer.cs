/*
 * Holds a metric's icon image, which is hidden on Awake, given the metric's sprite and a width by
 * SetIcon, and faded in on unscaled time by FadeIn.
 */
using General.Extensions;
using UI.PerformanceScreen;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Activity.General.EndOfGameUI
{
    public class MetricIconContainer : MonoBehaviour
    {
        [SerializeField] private Image _iconImage;

        private const float DefaultWidth = 90;
        private const float TimeMetricWidth = 60;

        private void Awake()
        {
            _iconImage.SetAlpha(0);
        }

        public void SetIcon(PerformanceMetricContainer metric)
        {
            _iconImage.sprite = metric.Icon;
            // The timeToSuccess icon is narrowed to 60 units and every other icon gets 90; only
            // the width changes, and the height keeps its anchored size.
            float width = metric.MetricID == Metrics.MetricID.timeToSuccess
                ? TimeMetricWidth : DefaultWidth;
            _iconImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
        }

        public void FadeIn(float time)
        {
            _iconImage.DOFade(1, time).SetUpdate(true);
        }
    }
}
