/*
 * Decides per arm whether a hand is raised, from how high the wrist sits relative to the shoulder,
 * or the elbow when the wrist is poorly tracked. Heights are scaled by the current distance
 * between the shoulders. Each side moves a trigger height upward while the joint climbs, and
 * releases once the joint drops more than half a shoulder width below that peak. Interpret
 * recomputes the shoulder width on each call and clears all per-side state if the width has
 * changed too much. It then runs CheckHandRaised for the right side and then the left, passing
 * that side's fields by reference.
 */
using InputValvotix.MoveNet;
using UnityEngine;

namespace InputValvotix.Skeleton
{
    public class DeprecatedSkeletonHandRaiseInput : SkeletonInputInterpreter
    {
        #region Constants
        private const float HandConfidenceThreshold = 0.15f;
        /// <summary>
        /// The raise and release limits are fractions of shoulder width. With a width of 0.4, a
        /// hand counts once it is less than 0.2 below the shoulder, and releases after falling more
        /// than 0.2 below its trigger height.
        /// </summary>
        private const float HandRaisedThreshold = -0.5f;
        private const float HandReleaseThresholdAdjustment = -0.5f;
        private const float ElbowRaiseThreshold = -0.5f;
        private const float ElbowReleaseThresholdAdjustment = -0.5f;
        private const float ShoulderLengthResetThreshold = 0.2f;
        #endregion

        #region Private members
        private float _shoulderLength = 1.0f;

        private bool _leftHandRaised;
        private bool _rightHandRaised;

        private bool _leftElbowRaised;
        private bool _rightElbowRaised;
        /// <summary>
        /// Holds the width recorded at the last reset, not at the last frame. It starts at zero, so
        /// the first Interpret call with a width above 0.2 resets everything, and slow drift that
        /// adds up past 0.2 also causes a reset.
        /// </summary>
        private float _previousShoulderLength;

        /// <summary>
        /// Highest vertical offset reached while raised. Negative infinity means no trigger, so any
        /// position above the raise limit sets one.
        /// </summary>
        private float _handRaiseTriggerLocationLeft = float.NegativeInfinity;
        private float _handRaiseTriggerLocationRight = float.NegativeInfinity;

        private float _elbowRaiseTriggerLocationLeft = float.NegativeInfinity;
        private float _elbowRaiseTriggerLocationRight = float.NegativeInfinity;
        #endregion

        #region Public Interface

        public bool LeftHandRaisedOut { get; private set; }
        public bool RightHandRaisedOut { get; private set; }

        #endregion

        public override void Interpret(PoseSkeleton skeleton)
        {
             _shoulderLength = GetShoulderLength(skeleton);

            // The stored trigger heights were measured at the old scale, so a width change beyond
            // the threshold discards them along with the flags.
            if (Mathf.Abs(_shoulderLength - _previousShoulderLength) > ShoulderLengthResetThreshold)
            {
                _previousShoulderLength = _shoulderLength;
                ResetReachingStates();
                ResetReachingThresholds();
            }

            // Each call reads and writes only the fields passed to it, so the sides never share
            // state.
            RightHandRaisedOut = CheckHandRaised(skeleton, BodyPart.ShoulderRight, BodyPart.ElbowRight, BodyPart.WristRight,
                ref _rightHandRaised, ref _rightElbowRaised, ref _handRaiseTriggerLocationRight, ref _elbowRaiseTriggerLocationRight);

            LeftHandRaisedOut = CheckHandRaised(skeleton, BodyPart.ShoulderLeft, BodyPart.ElbowLeft, BodyPart.WristLeft,
                ref _leftHandRaised, ref _leftElbowRaised, ref _handRaiseTriggerLocationLeft, ref _elbowRaiseTriggerLocationLeft);
        }

        /// <summary>
        /// Returns the hand result when the wrist's confidence is above its threshold, and the
        /// elbow result otherwise. The elbow state is updated on every call. Low confidence clears
        /// the hand flag but leaves the hand trigger height as it was.
        /// </summary>
        public bool CheckHandRaised(PoseSkeleton skeleton, BodyPart shoulder, BodyPart elbow, BodyPart hand,
            ref bool handRaised, ref bool elbowRaised, ref float handTriggerLoc, ref float elbowTriggerLoc)
        {
            Vector2 shoulderPos = skeleton.GetPosition(shoulder);
            Vector2 elbowPos = skeleton.GetPosition(elbow);
            Vector2 handPos = skeleton.GetPosition(hand);
            float handConfidence = skeleton.GetConfidence(hand);

            // These snapshots are taken before either check, so the release tests compare against
            // the state and trigger height from the previous call, not values set earlier in this
            // call.
            bool wasHandRaised = handRaised;
            bool wasElbowRaised = elbowRaised;
            float previousHandTrigger = handTriggerLoc;
            float previousElbowTrigger = elbowTriggerLoc;

            bool handCheckPerformed = false;

            if (handConfidence > HandConfidenceThreshold)
            {
                handCheckPerformed = true;

                // Offset from the shoulder along the skeleton's y axis; larger values count as
                // higher.
                float handVerticalPos = (handPos - shoulderPos).y;

                float handVerticalDiff = handVerticalPos - previousHandTrigger;

                float raiseThresh = _shoulderLength * HandRaisedThreshold;
                float releaseThresh = _shoulderLength * HandReleaseThresholdAdjustment;

                // While the hand keeps rising above its stored height, the stored height follows
                // it, so release is measured from the peak.
                if (handVerticalPos > raiseThresh && handVerticalPos > previousHandTrigger)
                {
                    handTriggerLoc = handVerticalPos;
                    handRaised = true;
                }

                // A hand raised in this call cannot release in the same call, because it is above
                // the old trigger and the difference is positive. Example: trigger 0.1, width 0.4,
                // hand now at -0.15 gives -0.25, which is below -0.2, so it releases and the
                // trigger returns to negative infinity.
                if (wasHandRaised == true && handVerticalDiff < releaseThresh)
                {
                    handRaised = false;
                    handTriggerLoc = float.NegativeInfinity;
                }
            }
            else
            {
                // The trigger height is kept, so once confidence recovers the hand must climb
                // above that old peak to count as raised again.
                handRaised = false;
            }

            // The elbow is always checked, so its state is current for the calls where the wrist
            // falls below the confidence threshold.
            float elbowVerticalPos = (elbowPos - shoulderPos).y;
            float elbowVerticalDiff = elbowVerticalPos - previousElbowTrigger;

            float elbowRaiseThresh = _shoulderLength * ElbowRaiseThreshold;
            float elbowReleaseThresh = _shoulderLength * ElbowReleaseThresholdAdjustment;

            if (elbowVerticalPos > elbowRaiseThresh && elbowVerticalPos > previousElbowTrigger)
            {
                elbowTriggerLoc = elbowVerticalPos;
                elbowRaised = true;
            }

            if (wasElbowRaised == true && elbowVerticalDiff < elbowReleaseThresh)
            {
                elbowRaised = false;
                elbowTriggerLoc = float.NegativeInfinity;
            }

            if (handCheckPerformed == false)
            {
                return elbowRaised;
            }

            return handRaised;
        }

        /// <summary>
        /// The distance between the two shoulder positions, used as the scale for every threshold.
        /// It goes through GetPosition, so mirroring and filtering apply to it.
        /// </summary>
        private float GetShoulderLength(PoseSkeleton s)
        {
            return (s.GetPosition(BodyPart.ShoulderLeft) - s.GetPosition(BodyPart.ShoulderRight)).magnitude;
        }

        /// <summary>
        /// Clears the hand and elbow flags, since their trigger heights are also cleared by
        /// ResetReachingThresholds.
        /// </summary>
        private void ResetReachingStates()
        {
            RightHandRaisedOut = false;
            LeftHandRaisedOut = false;

            _rightHandRaised = false;
            _leftHandRaised = false;

            _rightElbowRaised = false;
            _leftElbowRaised = false;
        }

        private void ResetReachingThresholds()
        {
            _handRaiseTriggerLocationLeft = float.NegativeInfinity;
            _handRaiseTriggerLocationRight = float.NegativeInfinity;
            _elbowRaiseTriggerLocationLeft = float.NegativeInfinity;
            _elbowRaiseTriggerLocationRight = float.NegativeInfinity;
        }
    }
}
