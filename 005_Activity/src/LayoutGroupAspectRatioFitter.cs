/*
 * Scales a layout group's padding and spacing with the screen's aspect ratio, blending the
 * serialized minimums at 4:3 with the group's own Awake-time values at 16:9.
 */
using General;
using General.Attributes;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(HorizontalOrVerticalLayoutGroup))]
public class LayoutGroupAspectRatioFitter : ValvotixMonoBehaviour
{
    [GetComponent]
    private HorizontalOrVerticalLayoutGroup _layout;
    private RectOffset _maxLayoutOffset = new RectOffset();
    private float _maxSpacing;
    [SerializeField]
    private RectOffset _minLayoutOffset = new RectOffset();
    [SerializeField]
    private float _minSpacing;
    
    protected override void Awake()
    {
        base.Awake();

        // Keeps the original padding object; ScaleForAspectRatio assigns a new RectOffset rather
        // than editing this one, so the maximums survive repeated enables.
        _maxLayoutOffset = _layout.padding;
        _maxSpacing = _layout.spacing;
    }

    /// <summary>
    /// Recomputed only when enabled, so a resolution change while the component stays enabled isn't
    /// picked up.
    /// </summary>
    private void OnEnable()
    {
        ScaleForAspectRatio();
    }

    private void ScaleForAspectRatio()
    {
        var width = Screen.width;
        var height = Screen.height;

        const float ref4by3Ratio = 4f / 3f;
        const float ref16by9Ratio = 16f / 9f;

        var aspectRatio = (float)width / height;
        // Maps 4:3 to 0 and 16:9 to 1, clamped outside that range; e.g. 16:10 (1.6) gives (1.6 -
        // 1.333) / 0.444 = 0.6.
        var aspectFactor = (aspectRatio - ref4by3Ratio) / (ref16by9Ratio - ref4by3Ratio);

        aspectFactor = Mathf.Clamp01(aspectFactor);

        var newOffset = new RectOffset();
        newOffset.top = Mathf.RoundToInt(Mathf.Lerp(_minLayoutOffset.top, _maxLayoutOffset.top, aspectFactor));
        newOffset.bottom = Mathf.RoundToInt(Mathf.Lerp(_minLayoutOffset.bottom, _maxLayoutOffset.bottom, aspectFactor));
        newOffset.left = Mathf.RoundToInt(Mathf.Lerp(_minLayoutOffset.left, _maxLayoutOffset.left, aspectFactor));
        newOffset.right = Mathf.RoundToInt(Mathf.Lerp(_minLayoutOffset.right, _maxLayoutOffset.right, aspectFactor));

        _layout.padding = newOffset;
        _layout.spacing = Mathf.Lerp(_minSpacing, _maxSpacing, aspectFactor);
    }
}
