using UnityEngine;
using UnityEngine.UI;
using General.Attributes;

namespace UI.General.Scalers
{
    [RequireComponent(typeof(LayoutElement))]
    public class AspectRatioLayoutAdjuster : AspectRatioScaler
    {
        [GetComponent] private LayoutElement _layoutElement;
        
        [SerializeField] private float _minWidthChange;
        [SerializeField] private float _minHeightChange;
        [SerializeField] private float _preferredWidthChange;
        [SerializeField] private float _preferredHeightChange;
        [SerializeField] private float _flexWidthChange;
        [SerializeField] private float _flexHeightChange;

        public float MinWidthChange => _minWidthChange;
        public float MinHeightChange => _minHeightChange;
        public float PreferredWidthChange => _preferredWidthChange;
        public float PreferredHeightChange => _preferredHeightChange;
        public float FlexWidthChange => _flexWidthChange;
        public float FlexHeightChange => _flexHeightChange;
        
        /// <summary>
        /// Additive and ignores overAspectRatio, so every call shifts the sizes again; two calls
        /// apply twice the change.
        /// </summary>
        protected override void UpdateScaling(bool overAspectRatio)
        {
            _layoutElement.minWidth += _minWidthChange;
            _layoutElement.minHeight += _minHeightChange;
            _layoutElement.preferredWidth += _preferredWidthChange;
            _layoutElement.preferredHeight += _preferredHeightChange;
            _layoutElement.flexibleWidth += _flexWidthChange;
            _layoutElement.flexibleHeight += _flexHeightChange;
        }
    }
}
