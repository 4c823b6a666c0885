/*
 * Turns the latest pose keypoints into two control values: a forward input from the ratio of eye
 * distance to shoulder distance, and a lateral angle from the tilt of the shoulder line. Each
 * frame, Update samples the skeleton, keeps a rolling one-second list of ratio samples and
 * compares the current ratio with the neutral ratio stored by Calibrate. Calibrate runs from the
 * button and averages that list. ForwardInput stays 0 until a nonzero neutral ratio exists, while
 * LateralAngle is computed on every frame. OnGUI_Debug only reports the fields that Update last
 * wrote.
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
    /// <summary>
    /// Components are compared by their ratio which is measured by ratio = eyeDistance / shoulderWidth.
    /// Calibration occurs over 1 second and measures the ratio.  In the future it could occur over a time window or height with weight.
    /// </summary>
    public class BallMazeEyeToShoulderWidthInput : ValvotixMonoBehaviour
    { 
        /// <summary>
        /// Gain on the relative change from neutral, so a ratio 20% above the neutral ratio gives
        /// 2.5 * 0.2 = 0.5 forward input.
        /// </summary>
        private const float ForwardInputScaleFactor = 2.5f;
        
        [SerializeField] private TextMeshProUGUI _debugText;
        [SerializeField] private UnityEngine.UI.Button _button;
        
        /// <summary>
        /// Neutral ratio written by Calibrate; while it is 0, Update reports no forward input.
        /// </summary>
        private float _calibratedNeutralRatio;
        private const float CalibrationTimeWindow = 1f;
        private float _topLength;
        private float _bottomLength;
        private float _ratio;
        private PoseSkeleton Skeleton { get; set; }
        
        /// <summary>
        /// Ratio samples covering at most CalibrationTimeWindow seconds of skeleton time; Update
        /// prunes and extends it, and Calibrate averages it.
        /// </summary>
        private readonly List<CalibrationDataPoint> _calibrationData = new List<CalibrationDataPoint>();
        public bool Calibrated => _calibratedNeutralRatio > 0;
        public float ForwardInput { get; private set; }
        public float LateralAngle { get; private set; }
        
        protected override void Awake()
        {
            base.Awake();
            // The skeleton is fetched only once, so the InputManager singleton must exist before
            // this component wakes.
            Skeleton = Globals.Singleton<InputManager>.Instance.Skeleton;
            // A click stores the average of the last window's samples as the neutral ratio, so the
            // user should hold the neutral pose while clicking.
            _button.onClick.AddListener(Calibrate);
            _button.GetComponentInChildren<TextMeshProUGUI>().text = $"CALIBRATE with last {CalibrationTimeWindow}s";
        }

        private void Update()
        {
            var builder = new System.Text.StringBuilder();
            var leftShoulder = Skeleton.GetPosition(MoveNet.BodyPart.ShoulderLeft);
            var rightShoulder = Skeleton.GetPosition(MoveNet.BodyPart.ShoulderRight);
            var leftEye = Skeleton.GetPosition(MoveNet.BodyPart.EyeLeft);
            var rightEye = Skeleton.GetPosition(MoveNet.BodyPart.EyeRight);
            // features
            _topLength = Vector2.Distance(leftEye, rightEye);
            // Both bottom points are read from the shoulder keypoints, so the ratio is eye
            // distance over shoulder distance.
            var leftHip = Skeleton.GetPosition(MoveNet.BodyPart.ShoulderLeft);
            var rightHip = Skeleton.GetPosition(MoveNet.BodyPart.ShoulderRight);
            _bottomLength = Vector2.Distance(leftHip, rightHip);
            // A zero bottom length gives a ratio of 0 instead of a division by zero; for example,
            // eyes 0.06 apart over shoulders 0.3 apart give 0.2.
            _ratio = _bottomLength > 0f ? _topLength / _bottomLength : 0f;
            
            var skeletonTime = Skeleton.Timestamp;
            // Drops samples older than the window, measured against skeleton time: at timestamp
            // 12.4, every sample before 11.4 goes.
            _calibrationData.RemoveAll(p => p.TimeStamp < skeletonTime - CalibrationTimeWindow);
            var newDataPoint = new CalibrationDataPoint()
            {
                Ratio = _ratio,
                TimeStamp = skeletonTime,
            };
            // A sample is added only when the skeleton timestamp has moved on, so frames rendered
            // between pose updates do not add copies of one pose and weight the average toward it.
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
            var calibrated = !Mathf.Approximately(_calibratedNeutralRatio, 0f) && !Mathf.Approximately(_topLength, 0f) && !Mathf.Approximately(_bottomLength, 0f);
            // Zero lengths count as no data, because a ratio of 0 would otherwise give 2.5 * (0 -
            // 1) = -2.5.
            if (calibrated)
            {
                // With a neutral ratio of 0.2, a current ratio of 0.24 gives 2.5 * (1.2 - 1) = 0.5
                // and a current ratio of 0.16 gives -0.5.
                ForwardInput = ForwardInputScaleFactor * (_ratio / _calibratedNeutralRatio - 1f); // subtract 1 to set neutral to 0.
            }
            else
            {
                ForwardInput = 0f;
            }

            // format
            LateralAngle = -Mathf.Atan2(
                rightShoulder.y - leftShoulder.y,
                rightShoulder.x - leftShoulder.x) * Mathf.Rad2Deg;
            
            // The angle above is the negated angle, in degrees, of the left-to-right shoulder
            // vector: a rise of 1 over a run of 1 gives -45, and a level line gives 0.
            if (_debugText == null) return;
            _debugText.text = builder.ToString();
        }

        /// <summary>
        /// Only formats the values that Update last stored and the current sample average for the
        /// on-screen watch log.
        /// </summary>
        public void OnGUI_Debug()
        {
            var strBuilder = new StringBuilder();
            strBuilder.AppendLine($"TopLen : {_topLength:F3}");
            strBuilder.AppendLine($"BotLen: {_bottomLength:F3}");
            strBuilder.AppendLine($"TopToBot Ratio : {_ratio:F3}");
            strBuilder.AppendLine($"AvgLength last {CalibrationTimeWindow}s: {GetAverageShoulderToHipRatioOverTime():F3} [{_calibrationData.Count} data points]");
            strBuilder.AppendLine($"CalibratedRatio : {_calibratedNeutralRatio:F3}");
            strBuilder.AppendLine($"FWD Input: {ForwardInput:F3}");
            strBuilder.AppendLine($"Lateral Angle: {LateralAngle:F1}");
            DebugToScreen.OnGUIWatchLog(strBuilder.ToString());
        }

        /// <summary>
        /// Overwrites any earlier neutral ratio, so calibrating again simply replaces the old
        /// reference.
        /// </summary>
        public void Calibrate()
        {
            _calibratedNeutralRatio = GetAverageShoulderToHipRatioOverTime();
        }

        /// <summary>
        /// Plain mean of the kept ratios. Once Update has run, the list always holds at least one
        /// sample; before that, Enumerable.Average throws on the empty list.
        /// </summary>
        private float GetAverageShoulderToHipRatioOverTime()
        {
            return _calibrationData.Average(p => p.Ratio);
        }

        /// <summary>
        /// One ratio tagged with its skeleton timestamp, which the pruning and duplicate checks
        /// both read.
        /// </summary>
        private struct CalibrationDataPoint
        {
            public float Ratio { get; set; }
            public float TimeStamp { get; set; }
        }
    }
}
