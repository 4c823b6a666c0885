using UnityEngine;
using UnityEngine.UI;

namespace General.UI
{
    /// <summary>
    /// HorizontalLayoutGroup, except it can also size its own rect to the content it packs.
    ///
    /// A plain group only answers what it needs as a child, so dropping one on a panel is
    /// not enough: something has to resize the panel. Left alone, that something is
    /// Canvas.ForceBuildLayoutImmediate recursing outward after an inner rebuild and
    /// restretching every ancestor anchored toward the content's own side.
    ///
    /// Off by default, so the plain group keeps its behaviour.
    /// </summary>
    [AddComponentMenu("Layout/Self Sizing Horizontal Layout Group", 150)]
    public class SelfSizingHorizontalLayoutGroup : HorizontalLayoutGroup
    {
        [Tooltip("Size this rect to the width of its content.")]
        [SerializeField]
        private bool _selfSizeWidth;

        [Tooltip("Size this rect to the height of its content.")]
        [SerializeField]
        private bool _selfSizeHeight;

        public override void CalculateLayoutInputHorizontal()
        {
            // The base call runs first so preferredWidth reflects the children before it is used.
            base.CalculateLayoutInputHorizontal();

            if (_selfSizeWidth)
            {
                // preferredWidth already includes padding and spacing. Resizing here raises a
                // dimension change, and SelfSizingLayout skips equal sizes, so a settled rect does
                // not loop.
                SelfSizingLayout.Apply(rectTransform, RectTransform.Axis.Horizontal, preferredWidth);
            }
        }

        public override void CalculateLayoutInputVertical()
        {
            // The vertical pass runs after the horizontal one, so the height is measured with
            // widths that are already settled.
            base.CalculateLayoutInputVertical();

            if (_selfSizeHeight)
            {
                SelfSizingLayout.Apply(rectTransform, RectTransform.Axis.Vertical, preferredHeight);
            }
        }
    }
}
