using General;
using General.Globals;
using InputValvotix;
using InputValvotix.Skeleton;
using InputValvotix.MoveNet;
using UnityEngine;

namespace UI.SkeletonDisplay
{
    /// <summary>
    /// Condition to make the SkeletonOverlay pulse, to make it more appealing
    /// for getting the user to stand in the correct position.
    /// </summary>
    public class SkeletonOverlayPulseCondition : ValvotixMonoBehaviour
    {
        /// <summary>
        /// Pulses when the shoulder centre is more than 0.8 from the middle in -1..1 space.
        /// </summary>
        private const float ShouldPulseXPosThreshold = 0.8f;
        /// <summary>
        /// Both shoulders must be below -0.8 for them to count as too low.
        /// </summary>
        public const float ShouldersTooLowYThreshold = -0.8f;

        /// <summary>
        /// Returns whether the overlay should pulse based on skeleton conditions.
        /// </summary>
        private bool ShouldPulse()
        {
            // With no sensor connected nothing can be tracked, so pulsing would not help.
            if (!Singleton<InputManager>.Instance.Sensor.IsConnected)
            {
                return false;
            }

            if (!Singleton<InputManager>.Instance.Skeleton.HasActivePose)
            {
                // No tracked user means pulsing to attract one to the camera.
                return true;
            }

            Vector2 posLeft = Singleton<InputManager>.Instance.Skeleton.GetPosition(BodyPart.ShoulderLeft);
            Vector2 posRight = Singleton<InputManager>.Instance.Skeleton.GetPosition(BodyPart.ShoulderRight);
            if (posLeft.y < ShouldersTooLowYThreshold && posRight.y < ShouldersTooLowYThreshold)
            {
                // Pulse if shoulders too low
                return true;
            }

            return Mathf.Abs(Singleton<InputManager>.Instance.Skeleton.GetShoulderCenterPosition().x) > ShouldPulseXPosThreshold;
        }
    }
}
