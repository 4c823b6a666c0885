/*
 * Turns knee lifts and shoulder sway into walk-in-place input each time a caller invokes
 * UpdateInput while the sensor has an active pose. Four rolling trackers over the filtered
 * skeleton supply each knee's height above its one-second low and each shoulder's horizontal
 * range. These values are divided by shoulder width and scored 0 to 4 against fixed thresholds.
 * Nonzero knee scores raise per-knee events and the weaker shoulder score is always raised. All
 * three scores feed WalkPointTracker, whose smoothed level goes out through OnWalk.
 */
using System;
using System.Linq;
using General;
using General.Globals;
using InputValvotix.MoveNet;
using UnityEngine;

namespace InputValvotix.UserInput.WalkInPlace
{
    public class RollingDataWalkInput : ValvotixMonoBehaviour, IWalkInput 
    {
        /// <summary>
        /// Resolved through the InputManager singleton on each access.
        /// </summary>
        private InputValvotix.MoveNet.Sensor Sensor => Singleton<InputManager>.Instance.Sensor;
        /// <summary>
        /// Adds per-joint positions, confidences and window statistics to DebugText ahead of the
        /// summary lines.
        /// </summary>
        public bool EnableVerboseLogging { get; set; }
        public string LeftDebugText { get; private set; }
        public string RightDebugText { get; private set; }
        public string DebugText { get; private set; }
        
        /// <summary>
        /// Each event starts with an empty handler, so it can be invoked with no subscribers and
        /// without a null check.
        /// </summary>
        public event Action<WalkPoint> OnWalk = a => { };
        public event Action<int> OnLeftKneeUp = a => { };
        public event Action<int> OnRightKneeUp = a => { };
        public event Action<int> OnShoulderInput = a => { };
        
        /// <summary>
        /// Created in Awake; calling UpdateInput before Awake would dereference null trackers.
        /// </summary>
        private JointRollingData _kneeLeftData;
        private JointRollingData _kneeRightData;
        private JointRollingData _shoulderLeftData;
        private JointRollingData _shoulderRightData;
        
        /// <summary>
        /// Holds the smoothed walk level across calls; its ramping and decay timing decide what
        /// OnWalk reports.
        /// </summary>
        private readonly WalkPointTracker _walkPointTracker = new WalkPointTracker();
        
        /// <summary>
        /// Knee lifts are in shoulder widths. A normalised lift strictly above each value plus the
        /// confidence margin earns 1, 2, 3 or 4 points.
        /// </summary>
        private const float MinKneeThresholdLift = 0.1f;
        private const float GoodKneeThresholdLift = 0.2f;
        private const float GreatKneeThresholdLift = 0.3f;
        private const float FullKneeThresholdLift = 0.4f;
        
        /// <summary>
        /// Shoulder horizontal ranges, also in shoulder widths, are scored the same way with no
        /// confidence margin.
        /// </summary>
        private const float MinShoulderThresholdLift = 0.2f;
        private const float GoodShoulderThresholdLift = 0.3f;
        private const float GreatShoulderThresholdLift = 0.4f;
        private const float FullShoulderThresholdLift = 0.5f;
        
        /// <summary>
        /// Largest extra knee threshold, reached at confidence 0.
        /// </summary>
        private const float LowConfidenceExtraKneeThreshold = 0.1f;

        protected override void Awake()
        {
            base.Awake();

            _kneeLeftData = new JointRollingData(Singleton<InputManager>.Instance.SkeletonFiltered, BodyPart.KneeLeft);
            _kneeRightData = new JointRollingData(Singleton<InputManager>.Instance.SkeletonFiltered, BodyPart.KneeRight);
            _shoulderLeftData = new JointRollingData(Singleton<InputManager>.Instance.SkeletonFiltered, BodyPart.ShoulderLeft);
            _shoulderRightData = new JointRollingData(Singleton<InputManager>.Instance.SkeletonFiltered, BodyPart.ShoulderRight);
        }

        public void UpdateInput()
        {
            // Without an active pose the trackers get no new samples, no events fire and DebugText
            // keeps its last content.
            if (!Sensor.HasActivePose)
            {
                return;
            }
            
            // The trackers must update first, since the scoring below reads their fresh
            // statistics.
            _kneeLeftData.Update();
            _kneeRightData.Update();
            _shoulderLeftData.Update();
            _shoulderRightData.Update();
            
            UpdateInputHelper();
        }

        private void UpdateInputHelper()
        {
            var dbgBuilder = new System.Text.StringBuilder();

            var kneeLeftPos = GetKneeLeft();
            var kneeRightPos = GetKneeRight();
            var shoulderLeftPos = GetShoulderLeft();
            var shoulderRightPos = GetShoulderRight();
            
            // Confidences come from the unfiltered Skeleton, while positions come from
            // SkeletonFiltered.
            float kneeLeftConf = Singleton<InputManager>.Instance.Skeleton.GetConfidence(BodyPart.KneeLeft);
            float kneeRightConf = Singleton<InputManager>.Instance.Skeleton.GetConfidence(BodyPart.KneeRight);
            float shoulderLeftConf = Singleton<InputManager>.Instance.Skeleton.GetConfidence(BodyPart.ShoulderLeft);
            float shoulderRightConf = Singleton<InputManager>.Instance.Skeleton.GetConfidence(BodyPart.ShoulderRight);
            
            float shoulderLen = GetShoulderLength();
            // Normalising by shoulder width: for example, a 0.06 lift with a 0.2 width gives 0.3.
            // A zero width yields 0 and so no points.
            float kneeLeftDeltaYNorm = shoulderLen > 0 ? _kneeLeftData.CurrentDeltaY / shoulderLen : 0;
            float kneeRightDeltaYNorm = shoulderLen > 0 ? _kneeRightData.CurrentDeltaY / shoulderLen : 0;
            float shoulderLeftMaxDeltaXNorm = shoulderLen > 0 ? _shoulderLeftData.MaxDeltaX / shoulderLen : 0;
            float shoulderRightMaxDeltaXNorm = shoulderLen > 0 ? _shoulderRightData.MaxDeltaX / shoulderLen : 0;

            if (EnableVerboseLogging)
            {
                dbgBuilder.AppendLine($"Knee: L [{kneeLeftPos.x:+0.000;-0.000}, {kneeLeftPos.y:+0.000;-0.000}] & R [{kneeRightPos.x:+0.000;-0.000}, {kneeRightPos.y:+0.000;-0.000}");
                dbgBuilder.AppendLine($"-Con: L: {kneeLeftConf:+0.000;-0.000} | R: {kneeRightConf:+0.000;-0.000}");
                dbgBuilder.AppendLine($"-MinCon: L: {_kneeLeftData.MinConfidence:+0.000;-0.000} | R: {_kneeRightData.MinConfidence:+0.000;-0.000}");
                dbgBuilder.AppendLine($"-DynT: L: {GetDynamicAdditionalKneeThreshold(_kneeLeftData.MinConfidence):+0.000;-0.000} | R: {GetDynamicAdditionalKneeThreshold(_kneeRightData.MinConfidence):+0.000;-0.000}");
                dbgBuilder.AppendLine($"-TW: {JointRollingData.TimeWindow}s | [Num: L {_kneeLeftData.NumData} & R {_kneeRightData.NumData}]");
                dbgBuilder.AppendLine($"-TW_MinY: L: {_kneeLeftData.MinY:+0.000;-0.000} | R: {_kneeRightData.MinY:+0.000;-0.000}");
                dbgBuilder.AppendLine($"-DeltaY: L: {_kneeLeftData.CurrentDeltaY:+0.000;-0.000} | R: {_kneeRightData.CurrentDeltaY:+0.000;-0.000}");
                dbgBuilder.AppendLine($"-NormDeltaY: L: {kneeLeftDeltaYNorm:+0.000;-0.000} | R: {kneeRightDeltaYNorm:+0.000;-0.000}");
                
                dbgBuilder.AppendLine($"Shoulder: L [{shoulderLeftPos.x:+0.000;-0.000}, {shoulderLeftPos.y:+0.000;-0.000}] & R [{shoulderRightPos.x:+0.000;-0.000}, {shoulderRightPos.y:+0.000;-0.000}");
                dbgBuilder.AppendLine($"-ShoulderLen: {shoulderLen:+0.000;-0.000}");
                dbgBuilder.AppendLine($"-Con: L: {shoulderLeftConf:+0.000;-0.000} | R: {shoulderRightConf:+0.000;-0.000}");
                dbgBuilder.AppendLine($"-MaxDeltaX: L: {_shoulderLeftData.MaxDeltaX:+0.000;-0.000} | R: {_shoulderRightData.MaxDeltaX:+0.000;-0.000}");
                dbgBuilder.AppendLine($"-NormMaxDeltaX: L: {shoulderLeftMaxDeltaXNorm:+0.000;-0.000} | R: {shoulderRightMaxDeltaXNorm:+0.000;-0.000}");
            }

            // Knee scoring uses the tracker's recent minimum confidence, not the current
            // confidence read above.
            int leftKneePoints = GetKneePoints(kneeLeftDeltaYNorm, kneeLeftPos.y, _kneeLeftData.MinConfidence);
            int rightKneePoints = GetKneePoints(kneeRightDeltaYNorm, kneeRightPos.y, _kneeRightData.MinConfidence);
            
            // Knee events fire only for a nonzero score, unlike the shoulder and walk events
            // below.
            if (leftKneePoints > 0)
            {
                OnLeftKneeUp(leftKneePoints);
            }
            if (rightKneePoints > 0)
            {
                OnRightKneeUp(rightKneePoints);
            }
            
            int leftShoulderPoints = GetShoulderPoints(shoulderLeftMaxDeltaXNorm, shoulderLeftConf);
            int rightShoulderPoints = GetShoulderPoints(shoulderRightMaxDeltaXNorm, shoulderRightConf);
            
            // Taking the minimum means both shoulders must sway enough; for example, scores 3 and
            // 1 give 1.
            int shoulderPoints = Math.Min(leftShoulderPoints, rightShoulderPoints);
            
            // Raised on every scored pass, even with 0 points.
            OnShoulderInput(shoulderPoints);
            
            // The tracker is updated before OnWalk, so the event carries this pass's smoothed
            // level.
            _walkPointTracker.UpdatePoints(leftKneePoints, rightKneePoints, shoulderPoints);

            OnWalk(_walkPointTracker.WalkPoints);
            
            // These summary lines are appended whether or not verbose logging is on.
            dbgBuilder.AppendLine($"W:{(int)_walkPointTracker.WalkPoints}-S:{shoulderPoints}");
            dbgBuilder.AppendLine($"K:{leftKneePoints}+{rightKneePoints}");
            dbgBuilder.AppendLine($"Cl:{kneeLeftConf:+0.00;-0.000}");
            dbgBuilder.AppendLine($"Cr:{kneeRightConf:+0.00;-0.000}");
            dbgBuilder.AppendLine($"FPS:{Sensor.FPS}");

            // Replaced wholesale each pass, so readers see only the latest pass.
            DebugText = dbgBuilder.ToString();
        }

        private float GetShoulderLength()
        {
            var shoulderLeftPos = Singleton<InputManager>.Instance.SkeletonFiltered.GetPosition(BodyPart.ShoulderLeft);
            var shoulderRightPos = Singleton<InputManager>.Instance.SkeletonFiltered.GetPosition(BodyPart.ShoulderRight);
            // Straight-line distance between the shoulders, the unit every lift and sway is
            // measured in.
            return (shoulderRightPos - shoulderLeftPos).magnitude;
        }
        
        /// <summary>
        /// Example: confidence 0.5 adds 0.05, so a normalised lift of 0.27 beats 0.25 but not 0.35
        /// and scores 2.
        /// </summary>
        private int GetKneePoints(float kneeDeltaY, float kneePosY, float confidence)
        {
            // A knee y below -1.1 scores nothing, whatever its lift.
            if (kneePosY < -1.1)
            {
                return 0;
            }

            int points = 0;

            float additionalKneeThreshold = GetDynamicAdditionalKneeThreshold(confidence);
            if (kneeDeltaY > additionalKneeThreshold + FullKneeThresholdLift)
            {
                points = 4;
            }
            else if (kneeDeltaY > additionalKneeThreshold + GreatKneeThresholdLift)
            {
                points = 3;
            }
            else if (kneeDeltaY > additionalKneeThreshold + GoodKneeThresholdLift)
            {
                points = 2;
            }
            else if (kneeDeltaY > additionalKneeThreshold + MinKneeThresholdLift)
            {
                points = 1;
            }

            return points;
        }

        private float GetDynamicAdditionalKneeThreshold(float confidence)
        {
            // Confidence 1 adds nothing, 0.5 adds 0.05 and 0 adds 0.1 to every knee threshold.
            return (1 - confidence) * LowConfidenceExtraKneeThreshold;
        }

        /// <summary>
        /// Example: a normalised range of 0.35 beats 0.3 but not 0.4 and scores 2; anything at or
        /// below 0.2 scores 0.
        /// </summary>
        private int GetShoulderPoints(float shoulderMaxDeltaX, float confidence)
        {
            int points = 0;

            float additionalShoulderThreshold = GetDynamicAdditionalShoulderThreshold(confidence);
            if (shoulderMaxDeltaX > additionalShoulderThreshold + FullShoulderThresholdLift)
            {
                points = 4;
            }
            else if (shoulderMaxDeltaX > additionalShoulderThreshold + GreatShoulderThresholdLift)
            {
                points = 3;
            }
            else if (shoulderMaxDeltaX > additionalShoulderThreshold + GoodShoulderThresholdLift)
            {
                points = 2;
            }
            else if (shoulderMaxDeltaX > additionalShoulderThreshold + MinShoulderThresholdLift)
            {
                points = 1;
            }

            return points;
        }

        private float GetDynamicAdditionalShoulderThreshold(float confidence)
        {
            // Always 0, so the shoulder thresholds are the fixed constants.
            return 0f;
        }

        /// <summary>
        /// Knee and shoulder positions for scoring and debug text come from SkeletonFiltered, the
        /// same skeleton the trackers sample.
        /// </summary>
        private Vector2 GetKneeLeft()
        {
            return Singleton<InputManager>.Instance.SkeletonFiltered.GetPosition(BodyPart.KneeLeft);
        }

        private Vector2 GetKneeRight()
        {
            return Singleton<InputManager>.Instance.SkeletonFiltered.GetPosition(BodyPart.KneeRight);
        }
        
        private Vector2 GetShoulderLeft()
        {
            return Singleton<InputManager>.Instance.SkeletonFiltered.GetPosition(BodyPart.ShoulderLeft);
        }

        private Vector2 GetShoulderRight()
        {
            return Singleton<InputManager>.Instance.SkeletonFiltered.GetPosition(BodyPart.ShoulderRight);
        }
    }
}
