using System;
using System.Collections.Generic;
using System.Globalization;
using General.Extensions;
using General.PlayHistory;
using General.UI;
using Metrics;
using TMPro;
using UI.PerformanceScreen;
using UnityEngine;
using UnityEngine.UI;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// One movement's row on the Home card, under its heading - its icon and its figure for the
    /// span the reader has chosen.
    /// </summary>
    /// <remarks>
    /// Pressing the row raises <see cref="Pressed"/> with the row's
    /// <see cref="PerformanceMetricData"/>, handed in by <see cref="Set"/>.
    /// </remarks>
    public class MovementStatsView : global::General.ValvotixMonoBehaviour
    {
        // The heading - the movement's name.
        [Tooltip("The heading - the movement's name.")]
        [SerializeField] private TMP_Text _title;
        // The movement's picture. Handed down with the movement, since which art belongs to which
        // metric is the stage's list to answer.
        [Tooltip("The movement's picture. Handed down with the movement, since which art belongs to " +
            "which metric is the stage's list to answer.")]
        [SerializeField] private Image _icon;

        // The figure, filled from the children. The span it draws is handed in.
        [Tooltip("The figure, filled from the children. The span it draws is handed in.")]
        [SerializeField] private List<MovementStatNumberView> _numbers = new List<MovementStatNumberView>();

        // The row itself. Opens this movement's graph.
        [Tooltip("The row itself. Opens this movement's graph.")]
        [SerializeField] private Button _button;

        // The buttons that move this movement without exercising. Told which movement it is standing
        // beside every time the card is drawn.
        [Tooltip("The buttons that move this movement without exercising. Told which movement it is " +
            "standing beside every time the card is drawn.")]
        [SerializeField] private MovementStatDebugControls _debug;
        /// <summary>
        /// Kept so Press can tell which movement was pressed; set to null when the row is hidden so
        /// a stale press raises nothing.
        /// </summary>
        PerformanceMetricData _movement;

        /// <summary>The movement's graph screen, asking to be shown.</summary>
        public event Action<PerformanceMetricData> Pressed;

        void Awake()
        {
            if (_button != null)
                _button.onClick.AddListener(Press);
        }

        void OnDestroy()
        {
            if (_button != null)
                _button.onClick.RemoveListener(Press);
        }

        void Press()
        {
            if (_movement != null)
                Pressed?.Invoke(_movement);
        }

        /// <param name="movement">The movement this row describes, or <c>null</c> for none.</param>
        /// <param name="totals">The totals of every movement.</param>
        /// <param name="span">The span the reader has chosen.</param>
        /// <param name="icon">
        /// The movement's picture, or <c>null</c> to hide the icon.
        /// </param>
        /// <param name="culture">The culture to write the figure in.</param>
        public void Set(PerformanceMetricData movement, MovementTotals totals, MovementStatKind span,
            Sprite icon, CultureInfo culture)
        {
            _movement = movement;

            if (movement == null)
            {
                // A null movement hides the row and leaves the title, icon and numbers as they
                // were.
                this.Hide();
                return;
            }

            this.Show();
            MovementTotal total = totals.For(movement.MetricID);
            _title.text = movement.DisplayNameKey.GetLocalizedText();

            if (_icon != null)
            {
                _icon.sprite = icon;
                // The icon is hidden rather than drawn with no sprite, which Unity would show as a
                // white box.
                _icon.SetShown(icon != null);
            }

            foreach (MovementStatNumberView number in _numbers)
            {
                if (number != null)
                    number.Set(span, total, movement.Unit, movement.UnitDisplayNameKey, culture);
            }

            // _debug is used with no null check, so every row needs its debug controls assigned.
            _debug.SetMovement(movement);
        }
    }
}
