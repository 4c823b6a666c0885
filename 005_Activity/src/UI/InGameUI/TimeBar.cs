using Activity;
using General;
using General.Attributes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI.InGameUI
{

    /// <summary>
    /// Bar that displays the amount of time remaining in the activity.
    /// </summary>
    public class TimeBar : ValvotixMonoBehaviour
    {
        [FindInScene]
        private BaseActivityController _activityController;

        /// <summary>
        /// The background area, representing all of the time available in the activity.
        /// </summary>
        [SerializeField]
        private RectTransform _barArea;

        /// <summary>
        /// The portion of the bar area that is filled in to represent the time completed.
        /// </summary>
        [SerializeField]
        private RectTransform _timeBar;

        [SerializeField]
        private Image _activityIcon;

        [SerializeField]
        private TextMeshProUGUI _timeText;

        private void Update() {
            global::Activity.General.ActivityTimer timer = _activityController.ActivityTimer;
            // Sessions without a time goal leave the bar and text unchanged.
            if (timer == null || !timer.HasTimeGoal) {
                return;
            }
            
            UpdateTime();
            UpdateTimeText();
        }

        private void UpdateTime() {
            float percentCompleted = _activityController.ActivityTimer.GetPercentTimeCompleted;
            float barWidth = _barArea.rect.width;

            float currTimeWidth = percentCompleted * barWidth;
            // Width is the completed share of the background; 0.25 of a 400 wide area gives 100.
            // Height copies the area's sizeDelta, not its rect.
            _timeBar.sizeDelta = new Vector2(currTimeWidth, _barArea.sizeDelta.y);
        }

        private void UpdateTimeText() {
            System.TimeSpan remainingTime = _activityController.ActivityTimer.RemainingTime;
            // Only the Minutes component is shown, so an hour or more drops the hours; 2 min 5 s
            // shows "2:05".
            _timeText.text = string.Format("{0}:{1:00}", remainingTime.Minutes, remainingTime.Seconds);
        }

        public void SetActivityIcon(Sprite icon) {
            _activityIcon.sprite = icon;
        }
    }
}
