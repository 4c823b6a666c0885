/*
 * Turns pose keypoints into a forward input and a lateral angle, where the forward input comes
 * from the nose's distance to the shoulder segment divided by the distance between the shoulder
 * and hip midpoints. Each frame, Update samples the skeleton, keeps a rolling one-second list of
 * ratios, and compares the current ratio with the neutral ratio that Calibrate stored. Calibrate
 * is wired to the button. A ratio that falls below neutral drives the input positive. When a debug
 * text is assigned, Update also writes a readout of the keypoints and intermediate values to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using General;
using General.Debugging;
using General.Utilities;
using InputValvotix;
using MoveNet = InputValvotix.MoveNet;
using InputValvotix.Skeleton;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;
using Random = UnityEngine.Random;
using Globals = General.Globals;

namespace Activity.BallMaze.PrototypeInput
{
    public class BallMazeNoseToShoulderAndShoulderToHipInput : ValvotixMonoBehaviour
    { 
        [SerializeField] private TextMeshProUGUI _debugText;
        [SerializeField] private UnityEngine.UI.Button _button;
        
        /// <summary>
        /// Neutral ratio from Calibrate; 0 disables the forward input.
        /// </summary>
        private float _calibratedVal;
        private const float CalibrationTimeWindow = 1f;
        /// <summary>
        /// Gain on the absolute difference from neutral rather than on a relative change.
        /// </summary>
        private const float ForwardInputScalingFactor = 2.5f;
        private PoseSkeleton Skeleton { get; set; }
        
        /// <summary>
        /// Rolling ratio samples over the last second of skeleton time; Calibrate averages them.
        /// </summary>
        private readonly List<CalibrationDataPoint> _calibrationData = new List<CalibrationDataPoint>();
        public bool Calibrated => _calibratedVal > 0;
        public float ForwardInput { get; private set; }
        public float LateralAngle { get; private set; }
        
        protected override void Awake()
        {
            base.Awake();
            // The skeleton is taken only once, so the InputManager singleton must exist when this
            // component wakes.
            Skeleton = Globals.Singleton<InputManager>.Instance.Skeleton;
            _button.onClick.AddListener(Calibrate);
            _button.GetComponentInChildren<TextMeshProUGUI>().text = $"CALIBRATE with last {CalibrationTimeWindow}s";
        }

        private void Update()
        {
            var builder = new System.Text.StringBuilder();
            var nose = Skeleton.GetPosition(MoveNet.BodyPart.Nose);
            var leftShoulder = Skeleton.GetPosition(MoveNet.BodyPart.ShoulderLeft);
            var rightShoulder = Skeleton.GetPosition(MoveNet.BodyPart.ShoulderRight);
            // Midpoints of the shoulders and of the hips mark the top and bottom of the torso.
            var avgShoulder = (leftShoulder + rightShoulder) / 2f;
            var shoulderWidth = Vector2.Distance(leftShoulder, rightShoulder);
            var leftHip = Skeleton.GetPosition(MoveNet.BodyPart.HipLeft);
            var rightHip = Skeleton.GetPosition(MoveNet.BodyPart.HipRight);
            var avgHip = (leftHip + rightHip) / 2f;
            // features
            var noseToShoulderDist = GameMath.DistancePointToLineSegment(nose, leftShoulder, rightShoulder);
            // Torso length normalises the nose height, so the ratio stays steady whether the user
            // stands near the camera or far from it.
            var shoulderToHipDist = Vector3.Distance(avgShoulder, avgHip);
            // A zero torso length gives a ratio of 0. For example, a nose 0.15 above the shoulders
            // with a torso of 0.5 gives 0.3.
            var ratio = shoulderToHipDist > 0f ? noseToShoulderDist / shoulderToHipDist : 0f;
            
            var skeletonTime = Skeleton.Timestamp;
            // Drops samples that are more than one second older than the current skeleton
            // timestamp.
            _calibrationData.RemoveAll(p => p.TimeStamp < skeletonTime - CalibrationTimeWindow);
            var newDataPoint = new CalibrationDataPoint()
            {
                Ratio = ratio,
                TimeStamp = skeletonTime,
            };
            // Skips frames whose skeleton timestamp matches the last sample's, so one pose is
            // counted once.
            if (_calibrationData.Count > 0)
            {
                if (!Mathf.Approximately(_calibrationData.Last().TimeStamp, skeletonTime))
                {
                    _calibrationData.Add(newDataPoint);
                }
            }
            else
            {
                _calibrationData.Add(newDataPoint);
            }
            
            // inverted
            var calibrated = !Mathf.Approximately(_calibratedVal, 0f) && !Mathf.Approximately(ratio, 0f);
            // A ratio near 0 counts as no data; otherwise it would give a positive input of 2.5
            // times the neutral ratio.
            if (calibrated)
            {
                // Neutral 0.3 and current 0.26 give 2.5 * 0.04 = 0.1; current 0.34 gives -0.1.
                ForwardInput = ForwardInputScalingFactor * -(ratio - _calibratedVal);
            }
            else
            {
                ForwardInput = 0f;
            }

            // format
            LateralAngle = -Mathf.Atan2(
                rightShoulder.y - leftShoulder.y,
                rightShoulder.x - leftShoulder.x) * Mathf.Rad2Deg;
            
            // Without a debug text the frame ends here, after ForwardInput and LateralAngle have
            // been set, so the readout never affects the control values.
            if (_debugText == null) return;
            
            // The readout lists raw heights, then features, then the calibration state, then the
            // outputs, in the order they were computed.
            builder.AppendLine("--");
            builder.AppendLine($"NoseY : {nose.y:F3}");
            builder.AppendLine($"ShoulderY : {avgShoulder.y:F3}");
            builder.AppendLine($"HipsY : {avgHip.y:F3}");
            builder.AppendLine("---");
            builder.AppendLine($"noseToShoulderDist : {noseToShoulderDist:F3}");
            builder.AppendLine($"shoulderToHipDist : {shoulderToHipDist:F3}");
            builder.AppendLine($"Ratio - current : {ratio:F3}");
            builder.AppendLine("---");
            // This averages the list on every frame that has debug text, which is safe because the
            // list already holds at least one sample at this point.
            builder.AppendLine($"Ratio - to calibrate: {GetAverageValOverTime():F3} [{_calibrationData.Count} data points]");
            builder.AppendLine($"Ratio - calibrated: {_calibratedVal:F3}");
            builder.AppendLine("---");
            builder.AppendLine($"~FWD INPUT~: {ForwardInput:F3}");
            builder.AppendLine("---");
            builder.AppendLine($"~LATERAL-ANGLE~: {LateralAngle:F1}");
            
            _debugText.text = builder.ToString();
        }

        /// <summary>
        /// Overwrites the neutral ratio with the current window average.
        /// </summary>
        public void Calibrate()
        {
            _calibratedVal = GetAverageValOverTime();
        }

        /// <summary>
        /// Mean of the kept ratios. Enumerable.Average throws if this is called before any sample
        /// exists.
        /// </summary>
        private float GetAverageValOverTime()
        {
            return _calibrationData.Average(p => p.Ratio);
        }

        /// <summary>
        /// A ratio tagged with the skeleton timestamp, which the pruning and duplicate checks use.
        /// </summary>
        private struct CalibrationDataPoint
        {
            public float Ratio { get; set; }
            public float TimeStamp { get; set; }
        }
    }
}
