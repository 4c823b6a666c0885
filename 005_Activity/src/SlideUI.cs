/*
 * Moves a panel between its starting anchored position and that position plus a fixed offset,
 * tweening over a quarter second. The tweens ignore time scale. The panel starts at the slide-out
 * position.
 */
using DG.Tweening;
using General;
using General.Attributes;
using UnityEngine;

public class SlideUI : ValvotixMonoBehaviour
{
    private const float SlideAnimationTime = 0.25f;
    
    private static readonly Vector3 videoPanelOffset = new Vector3(0, 0, 0);
    private Vector3 _videoPanelOriginalAnchoredPos;
    private Vector3 PanelSlideOutPosition => _videoPanelOriginalAnchoredPos + videoPanelOffset;
    
    [GetComponent] private RectTransform _panelRect;

    protected override void Awake()
    {
        // The base Awake runs before _panelRect is read here.
        base.Awake();
        // The position in the layout is stored as the slide-in target, and the panel is then moved
        // to the slide-out point.
        _videoPanelOriginalAnchoredPos = _panelRect.anchoredPosition;
        _panelRect.anchoredPosition = PanelSlideOutPosition;
    }

    public void SlideOut()
    {
        _panelRect.DOAnchorPos(PanelSlideOutPosition, SlideAnimationTime).SetUpdate(true).SetEase(Ease.Linear);
        // The object is deactivated in the same call that starts the tween.
        gameObject.SetActive(false);
    }
    
    public void SlideIn()
    {
        _panelRect.DOAnchorPos(_videoPanelOriginalAnchoredPos, SlideAnimationTime).SetUpdate(true).SetEase(Ease.Linear);
        // The object is activated in the same call that starts the tween back to the stored
        // position.
        gameObject.SetActive(true);
    }
}
