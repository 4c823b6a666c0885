/*
 * Each frame, reads the scene's ActivityTimeController and shows its timer as mm:ss. The title
 * reads remaining time when the activity has a duration and elapsed time otherwise.
 */
using General;
using General.Attributes;
using UnityEngine;
using UnityEngine.UI;

namespace UI.General
{
    public class TimeDisplay : ValvotixMonoBehaviour
    {
        [SerializeField] private Text _displayText;

        [FindInScene] private ActivityTimeController _timeController;
        [SerializeField] private Text _titleText;
        public string DisplayedTime => _displayText.text;

        private void Update()
        {
            DisplayTime();
        }

        private void DisplayTime()
        {
            var min = 0;
            int sec;

            if (_timeController.HasDuration)
            {
                // A countdown rounds up, so 0.2 s left shows 00:01 rather than 00:00; elapsed time
                // rounds down.
                sec = Mathf.CeilToInt(_timeController.TimerValue);
                _titleText.text = "Remaining Time";
            }
            else
            {
                sec = Mathf.FloorToInt(_timeController.TimerValue);
                _titleText.text = "Activity Time";
            }

            // Minutes are not capped at 59: 3725 s shows as 62:05.
            while (sec >= 60)
            {
                sec -= 60;
                min++;
            }

            var seconds = sec < 10 ? string.Format("0{0}", sec) : sec.ToString();
            var minutes = min < 10 ? string.Format("0{0}", min) : min.ToString();

            _displayText.text = string.Format("{0}:{1}", minutes, seconds);
        }
    }
}
