/*
 * Turns the latest pose keypoints into a forward input and a lateral angle, like the eye-based
 * variant, but takes as its ratio the length of the ear line projected onto the hip line, divided
 * by the hip width. Each frame, Update samples the skeleton, keeps a rolling one-second list of
 * ratio samples, compares the current ratio with the neutral ratio that the button's Calibrate
 * stored, and then divides the forward input by a factor derived from the shoulder tilt.
 * ForwardInput stays 0 until a nonzero neutral ratio exists. OnGUI_Debug reports the fields that
 * Update last wrote, including the dampening factor.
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
    /// Components are compared by their ratio which is measured by ratio = projected ear line length / hip width.
    /// Calibration occurs over 1 second and measures the ratio.  In the future it could occur over a time window or height with weight.
    /// </summary>
    public class BallMazeFaceToHipWidthWithDampenerInput : ValvotixMonoBehaviour
    {
        /// <summary>
        /// Gain on the relative change from neutral: a ratio 20% above neutral gives 0.5 before
        /// dampening.
        /// </summary>
        private const float ForwardInputScaleFactor = 2.5f;
        
        [SerializeField] private TextMeshProUGUI _debugText;
        [SerializeField] private UnityEngine.UI.Button _button;
        
        private float _calibratedNeutralRatio;
        private const float CalibrationTimeWindow = 1f;
        private float _topLength;
        private float _bottomLength;
        private float _ratio;
        /// <summary>
        /// Divisor applied to ForwardInput on the latest frame; it is kept in a field so that
        /// OnGUI_Debug can show it.
        /// </summary>
        private float _dampenFactor;
        private PoseSkeleton Skeleton { get; set; }
        
        /// <summary>
        /// Ratio samples covering at most one second of skeleton time; Calibrate averages them.
        /// </summary>
        private readonly List<CalibrationDataPoint> _calibrationData = new List<CalibrationDataPoint>();
        public bool Calibrated => _calibratedNeutralRatio > 0;
        public float ForwardInput { get; private set; }
        public float LateralAngle { get; private set; }
        
        protected override void Awake()
        {
            base.Awake();
            // The skeleton is read only once, so the InputManager singleton must already exist in
            // Awake.
            Skeleton = Globals.Singleton<InputManager>.Instance.Skeleton;
            // A click replaces the neutral ratio with the average of the current window.
            _button.onClick.AddListener(Calibrate);
            _button.GetComponentInChildren<TextMeshProUGUI>().text = $"CALIBRATE with last {CalibrationTimeWindow}s";
        }

        private void Update()
        {
            var builder = new System.Text.StringBuilder();
            
            var leftShoulder = Skeleton.GetPosition(MoveNet.BodyPart.ShoulderLeft);
            var rightShoulder = Skeleton.GetPosition(MoveNet.BodyPart.ShoulderRight);
            var leftEar = Skeleton.GetPosition(MoveNet.BodyPart.EarLeft);
            var rightEar = Skeleton.GetPosition(MoveNet.BodyPart.EarRight);
            // Both lines are difference vectors, so only their direction and length matter, not
            // where the body sits in the frame.
            var topLine = leftEar - rightEar;
            var hipLeft = Skeleton.GetPosition(MoveNet.BodyPart.HipLeft);
            var hipRight = Skeleton.GetPosition(MoveNet.BodyPart.HipRight);
            var bottomLine = hipLeft - hipRight;
            
            // Projection keeps only the part of the ear line that runs parallel to the hips. Ears
            // 0.2 apart at 60 degrees to the hip line give 0.2 * cos 60 = 0.1.
            var topLineProjectedOntoBottomLine = Vector3.Project(topLine, bottomLine);
            _topLength =  topLineProjectedOntoBottomLine.magnitude;
            // When the hip points coincide, Vector3.Project returns a zero vector and both lengths
            // become 0, so the ratio and the forward input both end up 0.
            _bottomLength = bottomLine.magnitude;
            // For example, a projected length of 0.1 over a hip width of 0.25 gives a ratio of
            // 0.4.
            _ratio = _bottomLength > 0f ? _topLength / _bottomLength : 0f;
            
            var skeletonTime = Skeleton.Timestamp;
            // Removes samples whose timestamp is more than one second behind the current skeleton
            // timestamp.
            _calibrationData.RemoveAll(p => p.TimeStamp < skeletonTime - CalibrationTimeWindow);
            var newDataPoint = new CalibrationDataPoint()
            {
                Ratio = _ratio,
                TimeStamp = skeletonTime,
            };
            // A sample is added only when the skeleton timestamp differs from the last sample's,
            // so repeated frames of one pose do not weight the average.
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
            // Near-zero lengths are treated as no data; otherwise a ratio of 0 would give 2.5 * (0
            // - 1) = -2.5.
            if (calibrated)
            {
                // With a neutral ratio of 0.4 and a current ratio of 0.44, this gives 2.5 * 0.1 =
                // 0.25 before dampening.
                ForwardInput = ForwardInputScaleFactor * (_ratio / _calibratedNeutralRatio - 1f); // subtract 1 to set neutral to 0.
            }
            else
            {
                ForwardInput = 0f;
            }
            
            // The negated angle, in degrees, of the left-to-right shoulder vector: a rise of 1
            // over a run of 1 gives -45.
            LateralAngle = -Mathf.Atan2(
                rightShoulder.y - leftShoulder.y,
                rightShoulder.x - leftShoulder.x) * Mathf.Rad2Deg;

            // The absolute shoulder tilt is turned into a divisor through the shared range helper,
            // so the forward input shrinks according to how much the user leans sideways.
            _dampenFactor = GameMath.ScaleRangeWithLimiter(Mathf.Abs(LateralAngle), 5f, 20f, 1f, 2f);
            // The divisor applies after the zero case too, so an uncalibrated frame stays at 0; a
            // factor of 2 halves 0.25 to 0.125.
            ForwardInput /= _dampenFactor;
            
            if (_debugText == null) return;
            _debugText.text = builder.ToString();
        }

        /// <summary>
        /// Formats the last stored values and the current sample average for the on-screen watch
        /// log.
        /// </summary>
        public void OnGUI_Debug()
        {
            var strBuilder = new StringBuilder();
            strBuilder.AppendLine($"TopLen : {_topLength:F3}");
            strBuilder.AppendLine($"BotLen: {_bottomLength:F3}");
            strBuilder.AppendLine($"TopToBot Ratio : {_ratio:F3}");
            strBuilder.AppendLine($"AvgLength last {CalibrationTimeWindow}s: {GetAverageShoulderToHipRatioOverTime():F3} [{_calibrationData.Count} data points]");
            strBuilder.AppendLine($"CalibratedRatio : {_calibratedNeutralRatio:F3}");
            strBuilder.AppendLine($"FWD Input: {ForwardInput:F3} | dampenFactor: {_dampenFactor:F2}");
            strBuilder.AppendLine($"Lateral Angle: {LateralAngle:F1}");
            DebugToScreen.OnGUIWatchLog(strBuilder.ToString());
        }

        /// <summary>
        /// Replaces any earlier neutral ratio with the present window average.
        /// </summary>
        public void Calibrate()
        {
            _calibratedNeutralRatio = GetAverageShoulderToHipRatioOverTime();
        }

        /// <summary>
        /// Mean of the kept ratios. It needs at least one prior Update, because Enumerable.Average
        /// throws on an empty list.
        /// </summary>
        private float GetAverageShoulderToHipRatioOverTime()
        {
            return _calibrationData.Average(p => p.Ratio);
        }

        /// <summary>
        /// A ratio tagged with the skeleton timestamp that produced it.
        /// </summary>
        private struct CalibrationDataPoint
        {
            public float Ratio { get; set; }
            public float TimeStamp { get; set; }
        }
    }
}
