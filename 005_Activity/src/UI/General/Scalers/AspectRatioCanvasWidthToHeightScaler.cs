/*
 * Switches the sibling CanvasScaler's width-or-height match between two configured weights,
 * depending on the overAspectRatio state passed in by the base class.
 */
using General.Attributes;
using UnityEngine;
using UnityEngine.UI;

namespace UI.General.Scalers
{
    [RequireComponent(typeof(CanvasScaler))]
    public class AspectRatioCanvasWidthToHeightScaler : AspectRatioScaler
    {
        [SerializeField] private float _overMaxAspectRatioScale = 1f;
        [SerializeField] private float _defaultWidthToHeightScale;

        [GetComponent] private CanvasScaler _canvasScaler;

        protected override void UpdateScaling(bool overAspectRatio)
        {
            _canvasScaler.matchWidthOrHeight = overAspectRatio ? _overMaxAspectRatioScale : _defaultWidthToHeightScale;
        }
    }
}
