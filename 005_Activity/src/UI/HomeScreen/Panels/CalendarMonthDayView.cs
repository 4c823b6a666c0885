using System.Globalization;
using General;
using General.PlayHistory;
using General.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// One cell of the calendar, drawn from one <see cref="MonthDay"/>: the number in the corner,
    /// the minutes played in the middle, and the square itself - blue with amber where play was
    /// recorded, a plain pale square where there was none. Days of the month either side are
    /// hidden without closing up the row.
    /// </summary>
    public class CalendarMonthDayView : ValvotixMonoBehaviour
    {
        [Tooltip("The buttons behind the square, told which date they are standing on.")]
        [SerializeField] private CalendarDayDebugControls _debug;

        [Tooltip("The square itself, drawn over the outer background.")]
        [SerializeField] private Graphic _background;

        [Tooltip("The border: a larger square behind the background rather than an Outline, so its corners can take their own radius and the square does not grow. Takes the outline colours below.")]
        [FormerlySerializedAs("_outterBg")]
        [SerializeField] private Graphic _outerBackground;

        [Tooltip("Hides a day belonging to the month either side of this one, without letting the row close up around it.")]
        [SerializeField] private CanvasGroup _canvasGroup;

        [Tooltip("Filled from the children by name - TxtDate and TxtValue.")]
        [SerializeField] private TMP_Text _date;

        [Tooltip("The minutes played that day. Hidden on a day with nothing on it, rather than showing a nought.")]
        [SerializeField] private TMP_Text _value;

        [Tooltip("The checkmark behind a day with play on it. Hidden on a day with nothing.")]
        [SerializeField] private GameObject _playedCheckmark;

        [Header("Played")]
        [SerializeField] private Color _playedBackground = new Color(0.08627451f, 0.14901961f, 0.37254903f);
        [SerializeField] private Color _playedOutline = new Color(1f, 0.6735192f, 0.19339621f, 0.5f);
        [SerializeField] private Color _playedText = Color.white;

        [Header("Not played")]
        [SerializeField] private Color _emptyBackground = new Color(0.9294118f, 0.9490197f, 0.9725491f);
        [SerializeField] private Color _emptyOutline = new Color(0.26666668f, 0.43921572f, 0.62352943f, 0.5f);
        [SerializeField] private Color _emptyText = new Color(0f, 0.003921569f, 0.3372549f);

        public void Set(MonthDay day, CultureInfo culture)
        {
            // Alpha alone would still take taps, so raycasts and interaction go off with it; the
            // cell keeps its place in the row.
            _canvasGroup.alpha = day.InMonth ? 1f : 0f;
            _canvasGroup.blocksRaycasts = day.InMonth;
            _canvasGroup.interactable = day.InMonth;

            // The given culture's digits, so the number matches the rest of the localised
            // calendar.
            _date.text = day.Date.Day.ToString(culture);

            // Empty rather than a zero: a day with nothing on it reads as having nothing on it.
            _value.SetShown(day.HasPlayed);
            if (day.HasPlayed)
            {
                _value.text = day.Minutes.ToString(culture);
            }

            bool played = day.HasPlayed;
            _background.color = played ? _playedBackground : _emptyBackground;
            _outerBackground.color = played ? _playedOutline : _emptyOutline;
            _date.color = played ? _playedText : _emptyText;
            _value.color = played ? _playedText : _emptyText;

            // The checkmark is optional and only toggled where one is wired.
            if (_playedCheckmark != null) _playedCheckmark.SetActive(played);

            // Told the date on every draw, so the buttons always act on the day now shown in this
            // cell.
            if (_debug != null) _debug.SetDate(day.Date);
        }
    }
}
