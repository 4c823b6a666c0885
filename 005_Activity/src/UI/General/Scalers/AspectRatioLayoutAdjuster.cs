/*
 * Shifts the sibling LayoutElement's min, preferred and flexible sizes by fixed deltas while
 * overAspectRatio is true, and removes the deltas when it turns false. The deltas are added to
 * whatever values the element currently holds, so values set elsewhere are kept.
 */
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
        /// Records whether the deltas are currently applied. It starts false, so a first call with
        /// false does nothing.
        /// </summary>
        private bool _changeApplied;
        
        /// <summary>
        /// Adds the changes when going over the aspect ratio and removes them when returning;
        /// repeated calls with the same state change nothing.
        /// </summary>
        protected override void UpdateScaling(bool overAspectRatio)
        {
            if (overAspectRatio == _changeApplied) return;
            _changeApplied = overAspectRatio;
            // Example: a preferredWidth of 200 with a change of 50 becomes 250 when going over and
            // returns to 200. A field at -1, which LayoutElement treats as unset, is shifted too:
            // -1 plus 50 gives 49.
            float sign = overAspectRatio ? 1f : -1f;
            _layoutElement.minWidth += sign * _minWidthChange;
            _layoutElement.minHeight += sign * _minHeightChange;
            _layoutElement.preferredWidth += sign * _preferredWidthChange;
            _layoutElement.preferredHeight += sign * _preferredHeightChange;
            _layoutElement.flexibleWidth += sign * _flexWidthChange;
            _layoutElement.flexibleHeight += sign * _flexHeightChange;
        }
    }
}
