using System.Globalization;
using General.Extensions;
using General.PlayHistory;
using I2.Loc;
using Metrics;
using TMPro;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// One movement counter on a Movement panel - its unit-label and the figure against it.
    /// </summary>
    public class MovementStatNumberView : global::General.ValvotixMonoBehaviour
    {
        // Filled from the children by name - Txt_NumberLabel and Txt_Number.
        [UnityEngine.Tooltip("Filled from the children by name - Txt_NumberLabel and Txt_Number.")]
        [UnityEngine.SerializeField] private TMP_Text _label;
        [UnityEngine.SerializeField] private TMP_Text _number;

        /// <param name="span">The span the reader has asked to see.</param>
        /// <param name="total">The totals for that movement.</param>
        /// <param name="unit">The movement's unit.</param>
        /// <param name="unitTerm">
        /// The I2 key of the unit's name, or <c>null</c> when the number is shown without one - the
        /// label is then cleared rather than left wearing whatever was there before.
        /// </param>
        /// <param name="culture">The culture to write the figure in.</param>
        public void Set(MovementStatKind span, MovementTotal total, MetricUnit unit, string unitTerm, CultureInfo culture)
        {
            // Clearing on a null key keeps a pooled label from showing the previous movement's
            // unit.
            _label.text = string.IsNullOrEmpty(unitTerm) ? string.Empty : unitTerm.GetLocalizedText();
            // Amount picks the figure for the span, and Text converts it to display units before
            // writing.
            _number.text = MovementStats.Text(MovementStats.Amount(span, total), unit, culture);
        }
    }
}
