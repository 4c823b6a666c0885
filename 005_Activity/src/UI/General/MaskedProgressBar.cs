/*
 * Shows progress by sliding a fill rect horizontally inside a mask. The fill is sized to the mask
 * and moved from its own negative width, which is empty, to 0, which is full. One overload sets
 * the position at once; the other tweens it with DOTween, ignoring time scale and easing out.
 */
using DG.Tweening;
using UnityEngine;

namespace UI.General
{
    public class MaskedProgressBar : ProgressBar
    {
        [SerializeField] private RectTransform _maskRect;
        [SerializeField] private RectTransform _fill;

        public override void SetProgress(float progress)
        {
            base.SetProgress(progress);
            _fill.sizeDelta = _maskRect.sizeDelta;
            // For example, a 200-wide fill at progress 0.25 is placed at x = -150.
            _fill.anchoredPosition = new Vector2(Mathf.Lerp(-_fill.rect.width, 0, Mathf.Clamp01(progress)), 0);
        }

        public override void SetProgress(float progress, float duration)
        {
            base.SetProgress(progress);
            Vector2 endValue = new(Mathf.Lerp(-_fill.rect.width, 0, Mathf.Clamp01(progress)), 0);
            _fill.DOAnchorPos(endValue, duration).SetUpdate(true).SetEase(Ease.OutSine);
        }
    }
}
