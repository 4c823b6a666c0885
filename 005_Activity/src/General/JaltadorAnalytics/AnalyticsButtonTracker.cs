/*
 * Sends a button-clicked analytics event carrying the inspector-set name each time the Button on
 * the same object is clicked. Start subscribes TrackButton to the click, and other code can also
 * call TrackButton directly.
 */
using General.Globals;
using UnityEngine;
using UnityEngine.UI;

namespace General.JaltadorAnalytics
{
    public class AnalyticsButtonTracker : MonoBehaviour
    {
        [SerializeField] private string _buttonName;
        private Button _button;
        
        private void Start()
        {
            _button = GetComponent<Button>();
            if (_button != null)
            {
                _button.onClick.AddListener(TrackButton);
            }
            else
            {
                Debug.LogError($"No Button component found on {_buttonName}");
            }
        }
        
        public void TrackButton()
        {
            // An empty or null name sends nothing and only logs a warning.
            if (!string.IsNullOrEmpty(_buttonName))
            {
                AnalyticsManager.Instance.SendButtonClickedEvent(_buttonName);
            }
            else
            {
                Debug.LogWarning($"Button name is not set for {_buttonName}");
            }
        }
    }
}
