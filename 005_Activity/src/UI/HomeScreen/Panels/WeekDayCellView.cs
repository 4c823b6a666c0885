/*
 * Draws one day of a weekly strip. It writes the day name and shows either the played ring with
 * minutes or the dashed ring with its mark. A today highlight is layered over whichever is
 * showing.
 */
using System.Globalization;
using General;
using General.PlayHistory;
using General.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace UI.HomeScreen.Panels
{
    public class WeekDayCellView : ValvotixMonoBehaviour
    {
        [Tooltip("Mon, Tue - written from the app's language, not localized through a term.")]
        [SerializeField] private TMP_Text _dayName;

        [Header("Played")]
        [SerializeField] private GameObject _timeReportedCircle;
        [SerializeField] private TMP_Text _minutesPlayed;

        [Header("Not played")]
        [Tooltip("The dashed ring only - not the plate it sits on, which also carries the played ring and the minutes.")]
        [SerializeField] private GameObject _noTimeReportedCircle;
        [Tooltip("The dash inside the dashed ring, on every day without play - past or future.")]
        [FormerlySerializedAs("_missedMark")] [SerializeField] private GameObject _noPlayMark;

        [Header("Today")]
        [Tooltip("Layers over either circle. Not an alternative to them.")]
        [SerializeField] private GameObject _activeDayHighlight;

        public void Set(DayActivity day, string dayName, CultureInfo culture)
        {
            _dayName.text = dayName;

            // The played and not-played visuals are set as opposites from one flag, so only one of
            // the two rings is on at a time.
            bool played = day.HasPlayed;

            _timeReportedCircle.SetActive(played);
            _minutesPlayed.SetShown(played);

            _noTimeReportedCircle.SetActive(!played);

            // The mark is optional, and a cell without one is drawn without it.
            if (_noPlayMark != null)
            {
                _noPlayMark.SetActive(!played);
            }

            if (played)
            {
                // Minutes are written with the given culture's formatting, and only for played
                // days. Otherwise the hidden text keeps whatever it held.
                _minutesPlayed.text = day.Minutes.ToString(culture);
            }

            // The highlight follows IsToday alone, so today is marked whether played or not.
            _activeDayHighlight.SetActive(day.IsToday);
        }
    }
}
