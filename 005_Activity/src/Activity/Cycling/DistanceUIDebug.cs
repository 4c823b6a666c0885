/*
 * Shows the activity's distance in miles in a debug text label, but only while the global debug
 * helper reports that debug output is visible.
 */
using General;
using General.Attributes;
using General.Globals;
using GlobalBehaviours;
using TMPro;
using UnityEngine;

namespace Activity.Cycling
{
    public class DistanceUIDebug : ValvotixMonoBehaviour
    {
        [FindInScene]
        private Controllers.CyclingActivityController _gameControl;
        
        [SerializeField]
        private TextMeshProUGUI _displayText;
        
        private const string DistanceString = "Distance: {0:0.000} miles";

        // Update is called once per frame
        void Update()
        {
            // Visibility is synced before the early return, so the label is shown or hidden even
            // on frames where no message manager exists yet.
            CheckForVisibility();
            
            if (!_displayText.enabled || _gameControl.MessageManager == null)
            {
                return;
            }

            // The format keeps three decimals, so 1.23456 shows as "Distance: 1.235 miles".
            _displayText.text = string.Format(DistanceString, _gameControl.MessageManager.DistInMiles);
        }

        private void CheckForVisibility()
        {
            var shouldBeVisible = Singleton<GlobalBehaviour>.Instance.DebugHelper.DebugVisible;

            // If we're visible and shouldn't be, disable.
            // If we're not visible and should be, enable.
            if (_displayText.enabled != shouldBeVisible)
                _displayText.enabled = shouldBeVisible;
        }
    }
}
