/*
 * Colours one day's dot with the played or unplayed colour the caller passes, and turns the
 * highlight on only for today.
 */
using General;
using General.PlayHistory;
using UnityEngine;
using UnityEngine.UI;

namespace UI.HomeScreen.Panels
{
    public class WeekDayDotView : ValvotixMonoBehaviour
    {
        [Tooltip("The dot itself. Its colour is the whole of what this day says - and the colour sitting on it in the prefab is a mock-up, overwritten on the first draw. Both real colours are on ActivityTileView, one pair for all seven days rather than seven pairs able to drift apart, and that is where to change them.")]
        [SerializeField] private Image _circle;
        [Tooltip("Layers over the dot whatever colour it is. Not an alternative to it. Whether it is on in the prefab is a mock-up too - it marks today, which only the play history knows.")]
        [SerializeField] private GameObject _activeDayHighlight;

        public void Set(DayActivity day, Color played, Color unplayed)
        {
            // Both colours come from the caller, so every day drawn with the same pair matches.
            _circle.color = day.HasPlayed ? played : unplayed;
            _activeDayHighlight.SetActive(day.IsToday);
        }
    }
}
