/*
 * Turns pose keypoints into a forward input and a lateral angle, where the forward input comes
 * from the area of the nose–shoulders triangle divided by the area of the torso quadrilateral
 * between the shoulders and hips. Each frame, Update computes both areas with the shoelace
 * formula, keeps a rolling one-second list of ratios, and compares the current ratio with the
 * neutral ratio from Calibrate, which the button triggers. A ratio below neutral gives a positive
 * input. When a debug text is assigned, Update also writes a readout of the areas, the calibration
 * state and the outputs.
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
    public class BallMazeNoseTriangleToBodyQuadInput : ValvotixMonoBehaviour
    { 
        [SerializeField] private TextMeshProUGUI _debugText;
        [SerializeField] private UnityEngine.UI.Button _button;
        
        private float _calibratedVal;
        private const float CalibrationTimeWindow = 1f;
        /// <summary>
        /// Gain on the absolute difference between the current and neutral area ratios.
        /// </summary>
        private const float ForwardInputScalingFactor = 3.5f;
        private PoseSkeleton Skeleton { get; set; }
        
        /// <summary>
        /// Area-ratio samples covering the last second of skeleton time; Calibrate averages them.
        /// </summary>
        private readonly List<CalibrationDataPoint> _calibrationData = new List<CalibrationDataPoint>();
        public bool Calibrated => _calibratedVal > 0;
        public float ForwardInput { get; private set; }
        public float LateralAngle { get; private set; }
        
        protected override void Awake()
        {
            base.Awake();
            // The skeleton is fetched only once, so the InputManager singleton must exist before
            // this component wakes.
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
            var avgShoulder = (leftShoulder + rightShoulder) / 2f;
            var shoulderWidth = Vector2.Distance(leftShoulder, rightShoulder);
            var leftHip = Skeleton.GetPosition(MoveNet.BodyPart.HipLeft);
            var rightHip = Skeleton.GetPosition(MoveNet.BodyPart.HipRight);
            var avgHip = (leftHip + rightHip) / 2f;
            // features

            var noseTriangleArea = 0.5f * Mathf.Abs(
                nose.x * (leftShoulder.y - rightShoulder.y) +
                leftShoulder.x * (rightShoulder.y - nose.y) +
                rightShoulder.x * (nose.y - leftShoulder.y));
            // The triangle area above uses the absolute shoelace value, so it is never negative.
            // The quad area keeps its sign and is traced through left shoulder, left hip, right
            // hip and right shoulder. With shoulders at (-1,1) and (1,1) and hips at (-1,-1) and
            // (1,-1), it gives 0.5 * (4 + 4) = 4, and a nose at (0,2) gives a triangle area of 1.
            var bodyQuadArea = 0.5f * (
                leftShoulder.x * leftHip.y + leftHip.x * rightHip.y + rightHip.x * rightShoulder.y + rightShoulder.x * leftShoulder.y - 
                (leftHip.x*leftShoulder.y + rightHip.x*leftHip.y + rightShoulder.x*rightHip.y + leftShoulder.x*rightShoulder.y));
            // A zero or negative quad area, which the reversed winding produces, gives a ratio of
            // 0. The example above gives 1 / 4 = 0.25.
            var ratio = bodyQuadArea > 0f ? noseTriangleArea / bodyQuadArea : 0f;
            
            var skeletonTime = Skeleton.Timestamp;
            // Drops samples that are more than one second older than the current skeleton
            // timestamp.
            _calibrationData.RemoveAll(p => p.TimeStamp < skeletonTime - CalibrationTimeWindow);
            var newDataPoint = new CalibrationDataPoint()
            {
                Ratio = ratio,
                TimeStamp = skeletonTime,
            };
            // Adds a sample only when the skeleton timestamp has advanced, so a repeated pose is
            // not counted twice.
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
            // A ratio near 0 counts as no data; otherwise it would give a positive input of 3.5
            // times the neutral ratio.
            if (calibrated)
            {
                // Neutral 0.25 and current 0.2 give 3.5 * 0.05 = 0.175; current 0.3 gives -0.175.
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
            
            // Without a debug text the frame ends here, with both outputs already set.
            if (_debugText == null) return;
            
            builder.AppendLine("--");
            builder.AppendLine($"NoseY : {nose.y:F3}");
            builder.AppendLine($"ShoulderY : {avgShoulder.y:F3}");
            builder.AppendLine($"HipsY : {avgHip.y:F3}");
            builder.AppendLine("---");
            builder.AppendLine($"noseTriangleArea : {noseTriangleArea:F3}");
            builder.AppendLine($"bodyQuadArea : {bodyQuadArea:F3}");
            builder.AppendLine($"Ratio - current : {ratio:F3}");
            builder.AppendLine("---");
            // Averages the whole list on each frame that has debug text; the list is nonempty by
            // this point.
            builder.AppendLine($"Ratio - to calibrate: {GetAverageValOverTime():F3}");
            builder.AppendLine($"Ratio - calibrated: {_calibratedVal:F3}");
            builder.AppendLine("---");
            builder.AppendLine($"~FWD INPUT~: {ForwardInput:F3}");
            builder.AppendLine("---");
            builder.AppendLine($"~LATERAL-ANGLE~: {LateralAngle:F1}");
            
            _debugText.text = builder.ToString();
        }
        
        /// <summary>
        /// Replaces the neutral ratio with the current window average.
        /// </summary>
        public void Calibrate()
        {
            _calibratedVal = GetAverageValOverTime();
        }

        /// <summary>
        /// Mean of the kept ratios. Enumerable.Average throws if this is called before the first
        /// Update adds a sample.
        /// </summary>
        private float GetAverageValOverTime()
        {
            return _calibrationData.Average(p => p.Ratio);
        }

        /// <summary>
        /// One area ratio tagged with its skeleton timestamp, which the pruning and duplicate
        /// checks read.
        /// </summary>
        private struct CalibrationDataPoint
        {
            public float Ratio { get; set; }
            public float TimeStamp { get; set; }
        }
    }
}
