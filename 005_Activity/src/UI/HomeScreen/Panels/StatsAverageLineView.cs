/*
 * Places a horizontal marker line at a height given as a fraction of the plot and writes an
 * optional label on it. The marker is shown each time it is placed and hidden on request.
 */
using General;
using TMPro;
using UnityEngine;

namespace UI.HomeScreen.Panels
{
    public class StatsAverageLineView : ValvotixMonoBehaviour
    {
        [Tooltip("The line itself. Stretched across the plot, and moved up and down it by anchor.")]
        [SerializeField] private RectTransform _line;
        [Tooltip("The average, written over the line.")]
        [SerializeField] private TMP_Text _label;

        public void Show(float fraction, string text)
        {
            // Without a line there is nothing to place, and the object's active state is left as
            // it was.
            if (_line == null)
            {
                return;
            }

            // Fractions outside 0 to 1 are pinned to the bottom or top edge, so a value above the
            // scale's top sits on the top edge.
            float clamped = Mathf.Clamp01(fraction);

            Vector2 anchorMin = _line.anchorMin;
            Vector2 anchorMax = _line.anchorMax;
            // Both vertical anchors are set to the same fraction and the vertical offset is
            // zeroed, so the fraction alone decides the height. The horizontal anchors are kept,
            // so the line stays stretched across.
            _line.anchorMin = new Vector2(anchorMin.x, clamped);
            _line.anchorMax = new Vector2(anchorMax.x, clamped);
            _line.anchoredPosition = new Vector2(_line.anchoredPosition.x, 0f);

            if (_label != null)
            {
                _label.text = text;
            }

            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
