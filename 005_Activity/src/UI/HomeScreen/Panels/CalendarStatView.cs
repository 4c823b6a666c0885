/*
 * Fills one figure card next to the calendar. Set is its only entry point, and it gets every piece
 * of text from CalendarStats, keyed by this card's kind. It writes the label first. Then it either
 * shows the no-value placeholder or fills in the number, its optional unit word and an optional
 * second minutes figure.
 */
using System.Globalization;
using General;
using General.PlayHistory;
using General.UI;
using TMPro;
using UnityEngine;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// One of the figures beside the calendar, drawn from its kind's share of a
    /// <see cref="CalendarFigures"/>.
    /// </summary>
    public class CalendarStatView : ValvotixMonoBehaviour
    {
        [Tooltip("Which figure this card draws. The calendar fills each card by its kind rather than by its place in the two rows, so moving a card cannot swap two numbers.")]
        [SerializeField] private CalendarStatKind _kind;

        [Tooltip("Filled from the children by name when empty - Txt_Value, Txt_Label, Txt_Value2, Txt_Label2 and Txt_Title.")]
        [SerializeField] private TMP_Text _value;

        [Tooltip("The word after the number. Hidden on a card whose figure does not want one.")]
        [SerializeField] private TMP_Text _valueLabel;

        [Tooltip("The minutes beside the hours in \"10h 15m\". Hidden for every figure that is one number, which is most of them.")]
        [SerializeField] private TMP_Text _value2;
        [SerializeField] private TMP_Text _valueLabel2;

        [SerializeField] private TMP_Text _label;

        [Tooltip("The number and its word together, so the pair is shown and hidden as one thing.")]
        [SerializeField] private GameObject _valueGroup;

        [Tooltip("Drawn instead of the number when there is nothing to state. Not a zero.")]
        [SerializeField] private GameObject _noValue;

        public CalendarStatKind Kind => _kind;

        public void Set(CalendarFigures figures, CalendarRange range, CultureInfo culture)
        {
            _label.text = CalendarStats.Translate(CalendarStats.LabelTerm(_kind, range));

            // Where the kind has no value, only the placeholder shows, and the value texts keep
            // whatever they last held.
            bool Has = CalendarStats.HasValue(_kind, figures);
            _noValue.SetActive(!Has);
            _valueGroup.SetActive(Has);
            if (!Has) return;

            // A null culture falls back to invariant formatting, so the number still renders.
            if (culture == null) culture = CultureInfo.InvariantCulture;

            _value.text = CalendarStats.Value(_kind, figures, culture);

            string unit = CalendarStats.UnitTerm(_kind, figures);
            // A null or empty unit term hides the word after the number instead of showing an
            // empty label.
            bool Unit = !string.IsNullOrEmpty(unit);
            _valueLabel.SetShown(Unit);
            if (Unit) _valueLabel.text = CalendarStats.Translate(unit);

            string minutes = CalendarStats.SecondValue(_kind, figures, culture);
            // A null second value marks a single-number figure: both minutes fields are hidden,
            // and the method returns before writing to them.
            bool Minutes = minutes != null;
            _value2.SetShown(Minutes);
            _valueLabel2.SetShown(Minutes);
            if (!Minutes) return;

            _value2.text = minutes;
            // The word beside the second figure is always the short minutes term, whatever the
            // kind.
            _valueLabel2.text = CalendarStats.Translate("HomeScreen/ActivityStage/Unit/MinutesShort");
        }
    }
}
