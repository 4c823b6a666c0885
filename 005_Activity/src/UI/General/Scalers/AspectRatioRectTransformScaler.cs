/*
 * Switches a RectTransform between two stored layouts (anchors, pivot and size), depending on the
 * overAspectRatio state passed in by the base class. Each call writes every value, so repeated
 * calls with the same state give the same result.
 */
using General.Attributes;
using UnityEngine;

namespace UI.General.Scalers
{
    [System.Serializable]
    public class RectTransformSettings
    {
        [SerializeField] private Vector2 _anchorMin;
        [SerializeField] private Vector2 _anchorMax;
        
        [SerializeField] private Vector2 _pivot = new Vector2(0.5f, 0.5f);
        /// <summary>
        /// Written to sizeDelta, which is relative to the anchors. When the anchors are spread
        /// apart, 1920×1080 is added to the anchored area instead of being the total size.
        /// </summary>
        [SerializeField] private Vector2 _rectScale = new Vector2(1920, 1080);

        public Vector2 AnchorMin => _anchorMin;
        public Vector2 AnchorMax => _anchorMax;
        public Vector2 Pivot => _pivot;
        public Vector2 RectScale => _rectScale;
    }
    
    [RequireComponent(typeof(RectTransform))]
    public class AspectRatioRectTransformScaler : AspectRatioScaler
    {
        [GetComponent] private RectTransform _myRect;
        
        [SerializeField] private RectTransformSettings _defaultSettings;

        [SerializeField] private RectTransformSettings _overAspectRatioSettings;

        protected override void UpdateScaling(bool overAspectRatio)
        {
            var targetSettings = overAspectRatio ? _overAspectRatioSettings : _defaultSettings;

            _myRect.anchorMin = targetSettings.AnchorMin;
            _myRect.anchorMax = targetSettings.AnchorMax;
            _myRect.pivot = targetSettings.Pivot;
            _myRect.sizeDelta = targetSettings.RectScale;
        }
    }
}
