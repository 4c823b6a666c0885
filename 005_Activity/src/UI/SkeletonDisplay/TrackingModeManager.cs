/*
 * Subscribes in Awake to the owner's visibility-change event and writes each new mode straight to
 * the input manager's sensor.
 */
using General;
using InputValvotix;
using InputValvotix.MoveNet;
using General.Attributes;
using Globals = General.Globals;

namespace UI.SkeletonDisplay
{
    /// <summary>
    /// Keeps pose tracking in Sticky mode while the positioning helper is shown and switches to
    /// Centermost once it hides.
    /// </summary>
    public class TrackingModeManager : ValvotixMonoBehaviour
    {
        [GetComponent]
        private SkeletonOverlayPosHelperOwner _posHelperOwner;

        protected override void Awake()
        {
            base.Awake();

            _posHelperOwner.OnPosHelperVisibleHasStartedChangingTo += OnPosHelperVisibleHasStartedChangingTo;
            // Starts in Sticky before any visibility event arrives.
            Globals.Singleton<InputManager>.Instance.Sensor.ActivePoseTrackingMode = ActivePoseTracker.ActivePoseTrackingMode.Sticky;
        }

        private void UpdateTrackingMode(bool posHelperIsVisible)
        {
            var trackingMode = posHelperIsVisible
                ? ActivePoseTracker.ActivePoseTrackingMode.Sticky
                : ActivePoseTracker.ActivePoseTrackingMode.Centermost;

            Globals.Singleton<InputManager>.Instance.Sensor.ActivePoseTrackingMode = trackingMode;
        }

        /// <summary>
        /// Reacts as soon as the change begins, not when it completes.
        /// </summary>
        private void OnPosHelperVisibleHasStartedChangingTo(bool isVisible)
        {
            UpdateTrackingMode(isVisible);
        }
    }
}
