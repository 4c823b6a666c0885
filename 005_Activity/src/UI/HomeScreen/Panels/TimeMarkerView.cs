/*
 * Fills the header above a group of sessions. One text says when the sessions were, worded from
 * the group's LastPlayedFigure. The other says how many exercises they were and how many minutes
 * they took. Each is built from terms under the two fixed roots and formatted by PanelStoryText.
 */
using General;
using TMPro;
using UnityEngine;

namespace UI.HomeScreen.Panels
{
    public class TimeMarkerView : ValvotixMonoBehaviour
    {
        private const string TermRoot = "HomeScreen/ActivityStage/TimeMarker/";
        private const string DurationRoot = "HomeScreen/ActivityStage/TimeMarker/Duration/";

        [Tooltip("How long ago the sessions under this header were.")]
        [SerializeField] private TMP_Text _when;
        [Tooltip("What the sessions under this header come to - exercises and minutes.")]
        [SerializeField] private TMP_Text _whatWasDone;

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void Set(TimeMarkerGroup group)
        {
            _when.text = Worded(group.When);

            DurationFigure duration = DurationFigure.Of(group.Minutes, DurationRoot);

            // When the duration has no value, the plain minutes term is used with 0, so the line
            // still carries a duration.
            string minutes = duration.HasValue
                ? PanelStoryText.Format(duration.Term, duration.Args)
                : PanelStoryText.Format(DurationRoot + "Minutes", 0);

            // Only exactly one exercise takes the singular term, so zero uses ExercisesMany.
            string term = TermRoot + (group.Exercises == 1 ? "ExercisesOne" : "ExercisesMany");

            _whatWasDone.text = PanelStoryText.Format(term, group.Exercises, minutes);
        }

        public void SetNothingYet(System.DateTime today)
        {
            // With nothing played, today is given as both dates to LastPlayedFigure, and the
            // second line uses the NothingYet term instead of counts.
            _when.text = Worded(LastPlayedFigure.For(today, today));
            _whatWasDone.text = PanelStoryText.Format(TermRoot + "NothingYet");
        }

        private static string Worded(LastPlayedFigure figure)
        {
            return PanelStoryText.Format(figure.Term, figure.Args);
        }
    }
}
