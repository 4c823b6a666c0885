using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace General.UI
{
    /// <summary>
    /// Sizes one axis of its rect to a fixed aspect ratio derived from the other axis.
    ///
    /// A GridLayoutGroup child with width and height both set to -1 falls back to its
    /// parent's full rect, which stretches the cell to consume all remaining space and
    /// squashes every cell on the wrong side of the aspect ratio to a flat sliver. This
    /// pins the height to a percentage of the width instead, so a grid lays out correctly
    /// regardless of what width any preferred-size query reports.
    /// </summary>
    [AddComponentMenu("Layout/Aspect Ratio Layout Element", 151)]
    [ExecuteAlways]
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class AspectRatioLayoutElement : UIBehaviour, ILayoutElement
    {
        /// <summary>
        /// Height is width divided by this. With a ratio of 7, a width of 700 gives a height of
        /// 100.
        /// </summary>
        [Tooltip("Width divided by height. Seven square cells in a row is 7.")]
        [SerializeField]
        private float _aspectRatio = 1f;

        private RectTransform _rectTransform;

        /// <summary>
        /// Caches the cast so layout passes do not repeat it.
        /// </summary>
        private RectTransform Rect => _rectTransform
            ? _rectTransform
            : (_rectTransform = (RectTransform)transform);

        /// <summary>
        /// Width is left to the parent; only the vertical pass has work.
        /// </summary>
        public void CalculateLayoutInputHorizontal() { }

        //Writing our own rect from the vertical pass lets anything that reads it next resolve
        //against the ratio rather than whatever the parent handed us.
        public void CalculateLayoutInputVertical()
        {
            // A zero or negative ratio leaves the rect as the parent sized it.
            if (_aspectRatio <= 0)
            {
                return;
            }

            SelfSizingLayout.Apply(Rect, RectTransform.Axis.Vertical, AspectHeight);
        }

        /// <summary>
        /// -1 is what layout reads as "no value", so an invalid ratio drops out of the calculation.
        /// </summary>
        private float AspectHeight => _aspectRatio > 0 ? Rect.rect.width / _aspectRatio : -1;

        /// <summary>
        /// Returning -1 leaves width to other layout elements.
        /// </summary>
        public float minWidth => -1;
        public float preferredWidth => -1;
        public float flexibleWidth => -1;

        public float minHeight => AspectHeight;
        public float preferredHeight => AspectHeight;
        /// <summary>
        /// Zero, so the cell never takes extra vertical space beyond the ratio.
        /// </summary>
        public float flexibleHeight => 0;

        /// <summary>
        /// Priority 1 outranks the 0 that Image and Text report, so these values win.
        /// </summary>
        public int layoutPriority => 1;

        protected override void OnEnable()
        {
            base.OnEnable();
            SetDirty();
        }

        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();
            SetDirty();
        }

        private void SetDirty()
        {
            // Skips rebuild requests while inactive or disabled.
            if (!IsActive())
            {
                return;
            }

            LayoutRebuilder.MarkLayoutForRebuild(Rect);
        }
    }
}
