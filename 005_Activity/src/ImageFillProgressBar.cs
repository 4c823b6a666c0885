/*
 * Mirrors the progress value in an Image's fill amount, set at once or tweened; the timed base
 * call leaves Progress unchanged.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class ImageFillProgressBar : ProgressBar
{
    [SerializeField]
    private Image _fillImage;
    
    public override void SetProgress(float progress)
    {
        base.SetProgress(progress);
        _fillImage.fillAmount = progress;
    }

    public override void SetProgress(float progress, float duration)
    {
        base.SetProgress(progress, duration);
        // SetUpdate(true) runs the tween on unscaled time.
        _fillImage.DOFillAmount(progress, duration).SetUpdate(true).SetEase(Ease.OutSine);
    }
}
