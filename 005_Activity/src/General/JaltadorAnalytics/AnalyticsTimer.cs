using UnityEngine;

namespace General.JaltadorAnalytics
{
    /// <summary>
    /// Put this on a screen object. Enabling it starts the screen timer and disabling it stops and
    /// sends the timer, so each enable must be paired with a disable.
    /// </summary>
    public class AnalyticsTimer : MonoBehaviour
    {
        [SerializeField] private AnalyticsManager.ScreenName _screenName;

        private void OnEnable()
        {
            AnalyticsManager.Instance.StartTimer(_screenName);
        }

        private void OnDisable()
        {
            //On QUIT the instance gets destroyed; guard against referencing destroyed singleton.
            AnalyticsManager.Instance?.StopTimer(_screenName);
        }
    }
}
