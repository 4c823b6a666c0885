/*
 * Sizes one graph column's bar from a share of the plot height. It shows the figure above the bar
 * and the name below it only when text for them is given, and hides their areas otherwise.
 */
using General;
using General.UI;
using TMPro;
using UnityEngine;

namespace UI.HomeScreen.Panels
{
    public class StatsBarView : ValvotixMonoBehaviour
    {
        public const float LeastVisibleHeight = 3f;

        [Tooltip("The bar. Sized here; its colour and corners are the prefab's.")]
        [SerializeField] private RectTransform _bar;
        [Tooltip("The name under the bar. Hidden on the columns the graph does not name.")]
        [SerializeField] private TMP_Text _label;
        [Tooltip("What the name sits in. Hidden with it, so an unnamed column takes no space below the axis.")]
        [SerializeField] private RectTransform _labelArea;
        [Tooltip("The bar's figure, on top of it. Bare - the graph's title already says what it is counted in.")]
        [SerializeField] private TMP_Text _value;
        [Tooltip("What the figure sits in. Hidden on an empty column, which has no bar to top.")]
        [SerializeField] private RectTransform _valueArea;

        public void Set(float fraction, float width, float plotHeight, string value, string label)
        {
            // Any positive fraction is drawn at least 3 tall, so 0.01 of a 200-tall plot gives 3
            // rather than 2. Zero or less gives no height at all.
            float height = fraction <= 0f ? 0f : Mathf.Max(fraction * plotHeight, LeastVisibleHeight);

            _bar.sizeDelta = new Vector2(width, height);

            bool hasValue = !string.IsNullOrEmpty(value);

            // Text is written only when present. An empty value leaves the old text in place but
            // hides its area.
            if (hasValue)
            {
                _value.text = value;
            }
            _valueArea.SetShown(hasValue);

            bool hasLabel = !string.IsNullOrEmpty(label);

            if (hasLabel)
            {
                _label.text = label;
            }
            _labelArea.SetShown(hasLabel);
        }
    }
}
