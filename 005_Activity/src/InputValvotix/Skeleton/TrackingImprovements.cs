/*
 * Computes crop settings from the tracked skeleton on each Update. These are left and right limit
 * fractions that bound the body with a margin, and a horizontal shift fraction that follows the
 * shoulder center. Both depend on whether the average confidence over all body parts exceeds 0.3.
 * While it does, values jump to their targets unless the change falls inside a small dead zone;
 * otherwise they ease toward neutral values with SmoothDamp. BlackBarsEnabled and ShiftingEnabled
 * turn each adjustment off, resetting it immediately.
 */
using System.Linq;
using InputValvotix.MoveNet;
using TensorFlowLite;
using UnityEngine;

namespace InputValvotix.Skeleton
{
    /// <summary>
    /// This class contains the calculations to change the TrackingFractionSettings of the TensorFlow drawer,
    /// in order to improve tracking and cropping performance.
    /// </summary>
    public class TrackingImprovements
    {
        private const float MinConfidence = 0.3f;
        private const float MinVisibleWidth = 0.6f;

        private const float BlackBarWidthBuffer = 0.1f;
        private const float MinBlackBarDiff = 0.01f;
        private const float BlackBarSmoothTime = 0.5f;
        /// <summary>
        /// SmoothDamp velocity state, one per smoothed value, carried between frames.
        /// </summary>
        private float _leftLimitVelocity;
        private float _rightLimitVelocity;

        private const float MaxShiftFraction = 0.35f;
        private const float MinShiftDiff = 0.01f;
        private const float ShiftSmoothTime = 0.5f;
        private readonly PoseSkeleton _skeleton;
        private float _shiftVelocity;

        public TrackingFractionSettings Settings;

        public bool BlackBarsEnabled;

        public bool ShiftingEnabled;

        public TrackingImprovements(PoseSkeleton skeleton)
        {
            _skeleton = skeleton;
        }

        public void Update()
        {
            float shoulderCenter = _skeleton.GetShoulderCenterPosition().x;

            // Averages the confidence of every BodyPart; an average of 0.35 passes, while exactly
            // 0.3 does not.
            bool minConfidenceReached =
                BodyPartHelper.BodyPartList.Average(part => _skeleton.GetConfidence(part)) > MinConfidence;
            ConfigureBlackBars(shoulderCenter, minConfidenceReached);
            ConfigureShifting(shoulderCenter, minConfidenceReached);
        }

        private void ConfigureBlackBars(float shoulderCenter, bool minConfidenceReached)
        {
            if (!BlackBarsEnabled)
            {
                Settings.LeftEnabled = false;
                Settings.RightEnabled = false;
                return;
            }

            Settings.LeftEnabled = true;
            Settings.RightEnabled = true;

            float targetLeftLimit;
            float targetRightLimit;
            // Without enough confidence the target is the full width, 0 to 1.
            if (!minConfidenceReached)
            {
                targetLeftLimit = 0f;
                targetRightLimit = 1f;
            }
            else
            {
                // The span starts 0.3 either side of the shoulder center in skeleton units and
                // widens to include every part's x.
                float minLimitUnscaled = shoulderCenter - MinConfidence;
                float maxLimitUnscaled = shoulderCenter + MinConfidence;
                foreach (BodyPart part in BodyPartHelper.BodyPartList)
                {
                    Vector2 pos = _skeleton.GetPosition(part);
                    if (pos.x < minLimitUnscaled)
                    {
                        minLimitUnscaled = pos.x;
                    }

                    if (pos.x > maxLimitUnscaled)
                    {
                        maxLimitUnscaled = pos.x;
                    }
                }

                // Maps -1..1 to 0..1 and adds the buffer; for example, extremes of -0.4 and 0.6
                // give limits 0.2 and 0.9, each clamped to 0..1.
                targetLeftLimit = Mathf.Clamp01((minLimitUnscaled + 1) / 2 - BlackBarWidthBuffer);
                targetRightLimit = Mathf.Clamp01((maxLimitUnscaled + 1) / 2 + BlackBarWidthBuffer);
            }

            Settings.LeftLimitFraction = GetNewValue(Settings.LeftLimitFraction, targetLeftLimit,
                ref _leftLimitVelocity, BlackBarSmoothTime,
                MinBlackBarDiff, minConfidenceReached);
            Settings.RightLimitFraction = GetNewValue(Settings.RightLimitFraction, targetRightLimit,
                ref _rightLimitVelocity, BlackBarSmoothTime,
                MinBlackBarDiff, minConfidenceReached);
        }

        private void ConfigureShifting(float shoulderCenter, bool minConfidenceReached)
        {
            if (!ShiftingEnabled)
            {
                Settings.ShiftAmountFraction = 0f;
                return;
            }

            // Half the shoulder center, limited to ±0.35; for example, a center at 0.9 gives 0.45,
            // clamped to 0.35. Low confidence targets 0.
            float targetShift = minConfidenceReached ? Mathf.Clamp(shoulderCenter / 2, -MaxShiftFraction, MaxShiftFraction) : 0f;

            Settings.ShiftAmountFraction = GetNewValue(Settings.ShiftAmountFraction, targetShift, ref _shiftVelocity,
                ShiftSmoothTime, MinShiftDiff, minConfidenceReached);
        }

        /// <summary>
        /// With low confidence, eases toward the target using the stored velocity. Otherwise it
        /// snaps to the target unless the difference is below minDiff; for example, 0.20 moving
        /// toward 0.205 with minDiff 0.01 stays at 0.20.
        /// </summary>
        private static float GetNewValue(float curValue, float targetValue, ref float velocity, float smoothTime,
            float minDiff, bool minConfidenceReached)
        {
            if (!minConfidenceReached)
            {
                return Mathf.SmoothDamp(curValue, targetValue, ref velocity, smoothTime);
            }

            if (Mathf.Abs(targetValue - curValue) < minDiff)
            {
                return curValue;
            }

            return targetValue;
        }
    }
}
