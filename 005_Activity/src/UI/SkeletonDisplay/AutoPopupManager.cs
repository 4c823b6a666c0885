/*
 * Times how long no user pose has been seen while an activity is running, and after five seconds
 * opens the position helper through the owner component on the same object. The timer resets
 * whenever the helper is already open, a pose is present, or the activity is missing or finished.
 * Only an unbroken stretch of absence counts toward the threshold.
 */
using Activity;
using General;
using General.Attributes;
using General.Globals;
using UnityEngine;

namespace UI.SkeletonDisplay
{
    /// <summary>
    /// Checks for the current state of activity and may show the position helper visual aid automatically.
    /// </summary>
    public class AutoPopupManager : ValvotixMonoBehaviour
    {
        private const float NoUserThresholdTime = 5f;
        /// <summary>
        /// Accumulates unscaled seconds, so the count keeps rising while game time is paused.
        /// </summary>
        private float _noUserAutoPopupTimer;

        [GetComponent]
        private SkeletonOverlayPosHelperOwner _posHelperOwner;

        [FindInScene(Mode = FindInSceneAttributeMode.Optional)]
        private BaseActivityController _activityController;

        private bool IsGameActive
        {
            get
            {
                // A missing controller counts as inactive, because the optional scene lookup can
                // leave this field null.
                return _activityController != null && _activityController.Finished == false;
            }
        }

        private void Update()
        {

        }

        private void UpdateToCheckForNoUserDetected()
        {
            if (_posHelperOwner.IsPositionHelperVisible())
            {
                _noUserAutoPopupTimer = 0;
                return;
            }

            if (Singleton<InputValvotix.InputManager>.Instance.Sensor.HasActivePose || !IsGameActive)
            {
                _noUserAutoPopupTimer = 0;
                return;
            }

            _noUserAutoPopupTimer += Time.unscaledDeltaTime;
            if (_noUserAutoPopupTimer > NoUserThresholdTime)
            {
                _posHelperOwner.ShowPositionHelperActions();
                // Reset after showing, so a further five unbroken seconds without a user are
                // needed before the helper can be triggered again.
                _noUserAutoPopupTimer = 0;
            }
        }
    }
}
