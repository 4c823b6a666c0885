using UnityEngine;
using I2.Loc;
using TMPro;
using General;
using General.Extensions;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// The top bar's headline figure: how long the player has exercised for, read as a clock -
    /// 90 minutes is an hour and a half.
    /// </summary>
    [ExecuteAlways]
    public class BadgeTotalMinutesView : ValvotixMonoBehaviour
    {
        private const string LabelTerm = "HomeScreen/BadgeStage/TotalTimeLabel";
        [Tooltip("The wording in front of the figure. Written rather than carrying a Localize only so that the label and the figure beside it are refreshed by one call.")]
        [SerializeField] private TMP_Text _label;
        [Tooltip("The figure itself, read as a clock - 90 minutes is an hour and a half.")]
        [SerializeField] private TMP_Text _minutes;

        /// <summary>
        /// The figure's wording where there is no duration to show, told a count of nought.
        /// </summary>
        private const string ZeroTerm = "HomeScreen/ActivityStage/Duration/Minutes";

        /// <summary>
        /// The panel's title, which this stands after in the top bar, followed in
        /// <see cref="LateUpdate"/>.
        /// </summary>
        [Tooltip("The panel's title, which this stands after in the top bar. Followed across only - see LateUpdate. Found by name from the stage this sits in.")]
        [SerializeField] private UnityEngine.RectTransform _after;
        [Tooltip("The space between the end of the title and the start of this.")]
        [SerializeField] private float _gap = 24f;

        public void Set(int minutes)
        {
            // Label and figure are both rewritten here, so one call after a language change
            // refreshes the pair.
            _label.text = LabelTerm.GetLocalizedText();

            DurationFigure figure = DurationFigure.Of(minutes);
            _minutes.text = figure.HasValue
                ? PanelStoryText.Format(figure.Term, figure.Args)
                : PanelStoryText.Format(ZeroTerm, 0);
        }

        private void LateUpdate()
        {
            if (_after == null) return;

            UnityEngine.RectTransform parent = transform.parent as UnityEngine.RectTransform;
            if (parent == null) return;

            // Where the thing it stands after ends now, carried across from its own frame into
            // the parent's.
            float afterEnd = parent.InverseTransformPoint(_after.TransformPoint(
                new UnityEngine.Vector3(_after.rect.xMax, 0f, 0f))).x;

            // Measured from this rect's own left edge rather than its current position, so that
            // where it was put last time does not feed into where it is put now.
            float left = afterEnd + _gap - Rect.rect.xMin;
            Vector3 position = Rect.localPosition;
            // Skipped when unchanged so the layout is not dirtied every frame.
            if (Mathf.Approximately(position.x, left)) return;

            position.x = left;
            Rect.localPosition = position;
        }

        private UnityEngine.RectTransform Rect => (UnityEngine.RectTransform)transform;
    }
}
