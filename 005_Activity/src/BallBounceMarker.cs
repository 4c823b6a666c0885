/*
 * Fades the marker sprite to transparent over 0.3 seconds, then destroys its object.
 */
using UnityEngine;
using DG.Tweening;

public class BallBounceMarker : MonoBehaviour
{
    [SerializeField] SpriteRenderer _spriteRenderer;
    public void FadeOut()
    {
        _spriteRenderer.DOFade(0, 0.3f)
            .SetEase(Ease.InSine)
            .OnComplete(() =>
            {
                Destroy(gameObject);
            });
    }
}
