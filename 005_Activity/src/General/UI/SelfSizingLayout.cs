using UnityEngine;

namespace General.UI
{
    /// <summary>
    /// Sizes one axis of a rect to the content that is packed into it, preserving its
    /// pivot and anchors.
    ///
    /// Set through SetSizeWithCurrentAnchors rather than a bare sizeDelta write, because
    /// a layout element on a stretched rect is meant to name only the size it needs and
    /// leave the placement to the anchors rather than colliding with it.
    /// </summary>
    public static class SelfSizingLayout
    {
        /// <summary>
        /// preferredSize is in the rect's own units. An equal size is skipped, because every write
        /// raises a dimension change and queues another rebuild.
        /// </summary>
        public static void Apply(RectTransform rectTransform, RectTransform.Axis axis, float preferredSize)
        {
            if (Mathf.Approximately(axis == RectTransform.Axis.Horizontal
                    ? rectTransform.rect.width
                    : rectTransform.rect.height, preferredSize))
            {
                return;
            }

            // With anchors spanning a 300-wide parent, a size of 200 is written as sizeDelta.x =
            // −100. The pivot and anchors stay where they are.
            rectTransform.SetSizeWithCurrentAnchors(axis, preferredSize);
        }
    }
}
