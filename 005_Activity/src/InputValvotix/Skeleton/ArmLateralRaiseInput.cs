/*
 * Detects, per arm, whether the arm is held out sideways (Outward) or across the body (Inward). It
 * compares the directions of the arm segments against angle limits that are chosen once at
 * construction, from the raise type and the user's standing or sitting stance. Interpret checks
 * the right arm and then the left through InterpretArm, and writes both results only after both
 * checks. A side counts as raised once any of its three segments has stayed within its limit for
 * longer than TimeBufferUntilDetection. That time comes from the per-side timers in
 * _detectionBuffer, which persist between calls and add Time.deltaTime on every call, so a second
 * call in the same frame counts that frame twice.
 */
using System.Collections.Generic;
using General.Globals;
using InputValvotix.MoveNet;
using UnityEngine;

namespace InputValvotix.Skeleton
{
    public class ArmLateralRaiseInput : SkeletonInputInterpreter
    {
        #region Constants

        // Outward settings
        private const float Outward_ShoulderToHandThreshold_Standing = 60f;
        private const float Outward_ShoulderToHandThreshold_Sitting  = 45f;
        private const float Outward_ElbowToShoulderThreshold_Standing = 60f;
        private const float Outward_ElbowToShoulderThreshold_Sitting  = 45f;
        private const float Outward_ElbowToHandThreshold_Standing = 60f;
        private const float Outward_ElbowToHandThreshold_Sitting  = 45f;
        private const float Outward_SittingThresholdMultiplier = 0.75f;

        // Inward settings
        private const float Inward_ShoulderToHandThreshold_Standing = 60f;
        private const float Inward_ShoulderToHandThreshold_Sitting  = 45f;
        private const float Inward_ElbowToShoulderThreshold_Standing = 60f;
        private const float Inward_ElbowToShoulderThreshold_Sitting  = 60f;
        private const float Inward_ElbowToHandThreshold_Standing = 60f;
        private const float Inward_ElbowToHandThreshold_Sitting  = 45f;
        private const float Inward_SittingThresholdMultiplier = 0.75f;

        #endregion

        #region Private members
        /// <summary>
        /// Angle limits in degrees, fixed at construction. Vector2.Angle yields 0 to 180, so a
        /// limit of 60 accepts segment directions within 60 degrees either side of the raise
        /// direction.
        /// </summary>
        private readonly float _shoulderHandThreshold;
        private readonly float _elbowShoulderThreshold;
        private readonly float _elbowHandThreshold;
        /// <summary>
        /// Seconds of uninterrupted detection a side needs before it reports raised. At 60 frames
        /// per second each frame adds about 0.0167, so it takes roughly six to seven consecutive
        /// detected frames.
        /// </summary>
        private const float TimeBufferUntilDetection = 0.1f;
        private readonly bool _debugEnabled;
        private readonly RaiseType _raiseType;
        /// <summary>
        /// Accumulated detection time per side. An entry is created on the first InterpretArm call
        /// for that side and is set back to zero on any call where that side is not detected.
        /// </summary>
        private readonly Dictionary<Side, float> _detectionBuffer = new Dictionary<Side, float>();
        #endregion

        #region Public properties
        public bool LeftHandRaised { get; private set; }
        public bool RightHandRaised { get; private set; }
        #endregion

        /// <summary>
        /// The stance is read only here, so a later change of stance in the user settings applies
        /// only to a newly constructed instance. A raise type other than the two enum values throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public ArmLateralRaiseInput(RaiseType raiseType)
        {
            _raiseType = raiseType;
            bool standing = GlobalBehaviours.Global.UserSettings.Stance.IsStanding();

            switch (raiseType)
            {
                case RaiseType.Outward:
                    if (standing)
                    {
                        _shoulderHandThreshold = Outward_ShoulderToHandThreshold_Standing;
                        _elbowShoulderThreshold = Outward_ElbowToShoulderThreshold_Standing;
                        _elbowHandThreshold = Outward_ElbowToHandThreshold_Standing;
                    }
                    else
                    {
                        _shoulderHandThreshold = Outward_ShoulderToHandThreshold_Sitting;
                        _elbowShoulderThreshold = Outward_ElbowToShoulderThreshold_Sitting;
                        _elbowHandThreshold = Outward_ElbowToHandThreshold_Sitting;
                    }
                    break;

                case RaiseType.Inward:
                    if (standing)
                    {
                        _shoulderHandThreshold = Inward_ShoulderToHandThreshold_Standing;
                        _elbowShoulderThreshold = Inward_ElbowToShoulderThreshold_Standing;
                        _elbowHandThreshold = Inward_ElbowToHandThreshold_Standing;
                    }
                    else
                    {
                        _shoulderHandThreshold = Inward_ShoulderToHandThreshold_Sitting;
                        _elbowShoulderThreshold = Inward_ElbowToShoulderThreshold_Sitting;
                        _elbowHandThreshold = Inward_ElbowToHandThreshold_Sitting;
                    }
                    break;

                default:
                    throw new System.ArgumentOutOfRangeException(nameof(raiseType), raiseType, null);
            }
        }

        /// <summary>
        /// Evaluates the right arm and then the left. Each evaluation advances that side's
        /// detection timer by the current frame time.
        /// </summary>
        public override void Interpret(PoseSkeleton skeleton)
        {
            bool rightRaised = InterpretArm(skeleton, Side.Right);
            bool leftRaised = InterpretArm(skeleton, Side.Left);

            RightHandRaised = rightRaised;
            LeftHandRaised = leftRaised;
        }

        /// <summary>
        /// Returns true only after the side's accumulated detection time exceeds the buffer, so a
        /// single detected frame is never enough.
        /// </summary>
        private bool InterpretArm(PoseSkeleton skeleton, Side side)
        {
            BodyPart wristPart, shoulderPart, elbowPart;
            Vector3 raiseVector;

            bool outward = _raiseType == RaiseType.Outward;

            switch (side)
            {
                case Side.Left:
                    wristPart = BodyPart.WristLeft;
                    shoulderPart = BodyPart.ShoulderLeft;
                    elbowPart = BodyPart.ElbowLeft;
                    // Outward points along the arm's own side: the left arm toward -x and the
                    // right arm toward +x. Inward flips the direction, so the arm must point
                    // toward the other side. The Vector3 is narrowed to its x and y when passed to
                    // Vector2.Angle.
                    raiseVector = outward ? Vector3.left : Vector3.right;
                    break;
                case Side.Right:
                    wristPart = BodyPart.WristRight;
                    shoulderPart = BodyPart.ShoulderRight;
                    elbowPart = BodyPart.ElbowRight;
                    raiseVector = outward ? Vector3.right : Vector3.left;
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException(nameof(side), side, null);
            }

            Vector2 wrist = skeleton.GetPosition(wristPart);
            Vector2 shoulder = skeleton.GetPosition(shoulderPart);
            Vector2 elbow = skeleton.GetPosition(elbowPart);

            // Despite the names, both vectors point away from the body: shoulder to elbow, and
            // elbow to wrist. That keeps them comparable with the raise direction.
            Vector2 elbowToShoulder = elbow - shoulder;
            Vector2 handToElbow = wrist - elbow;

            // Example for standing Outward: a right wrist straight out from the shoulder along +x
            // gives 0 degrees, which is under the 60 limit. A segment at right angles to +x gives
            // 90 and fails. Each angle is unsigned, so a segment tilted the same amount above or
            // below the axis scores the same.
            float angleOne = Vector2.Angle(wrist - shoulder, raiseVector);
            bool raisedOne = angleOne < _shoulderHandThreshold;

            float angleTwo = Vector2.Angle(elbowToShoulder, raiseVector);
            bool raisedTwo = angleTwo < _elbowShoulderThreshold;

            float angleThree = Vector2.Angle(handToElbow, raiseVector);
            bool raisedThree = angleThree < _elbowHandThreshold;

            // One segment within its limit is enough, so a bent arm still counts when only its
            // forearm points in the raise direction.
            bool currentlyDetected = (raisedOne || raisedTwo || raisedThree);

            // The first call for a side seeds the entry with this frame's time whether or not the
            // arm is detected. Later calls add time only while the arm is detected.
            if (_detectionBuffer.ContainsKey(side) == false)
            {
                _detectionBuffer.Add(side, Time.deltaTime);
            }
            else
            {
                _detectionBuffer[side] += (currentlyDetected ? Time.deltaTime : 0);

                if (currentlyDetected == false)
                {
                    // A miss zeroes the timer, so detection must be continuous; a one-frame
                    // tracking dropout restarts the wait.
                    _detectionBuffer[side] = 0.0f;
                }
            }

            if (_debugEnabled)
            {
                Debug.LogFormat("{0} - shoulderToHand: {1:F1} | shoulderToElbow: {2:F1} | elbowToHand: {3:F1} ||| BufferTime: {4:F2}", 
                    side, angleOne, angleTwo, angleThree, _detectionBuffer[side]);
            }

            // The comparison is strict, so a timer exactly equal to the buffer does not count yet.
            return _detectionBuffer[side] > TimeBufferUntilDetection;
        }

        /// <summary>
        /// Outward means away from the body. Inward means towards the body.
        /// </summary>
        public enum RaiseType
        {
            Outward,
            Inward
        }
    }
}
