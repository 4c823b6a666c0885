/*
 * Derives ball-maze steering from the pose skeleton on every frame. Forward input comes from
 * comparing the shoulder-to-hip width ratio with a calibrated neutral ratio, and the lateral angle
 * comes from the tilt of the shoulder line. Update keeps a rolling one-second buffer of ratio
 * samples keyed by skeleton timestamp, and Calibrate, wired to the button, takes the buffer's
 * average as the neutral ratio. Forward input stays at zero until calibration, and OnGUI_Debug
 * writes the current values to a watch log.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using General;
using General.Debugging;
using UnityEngine;
using InputValvotix;
using InputValvotix.MoveNet;
using InputValvotix.Skeleton;
using TMPro;
using UnityEngine.UI;
using Globals = General.Globals;

namespace Activity.BallMaze.PrototypeInput
{
    public class BallMazeShoulderToHipsWidthInput : ValvotixMonoBehaviour
    {
        private const float ForwardInputScaleFactor = 5.0f;
        [SerializeField] private TextMeshProUGUI _debugText;
        [SerializeField] private Button _button;

        /// <summary>
        /// Taken from the input manager in Awake, so that manager's instance must exist before this
        /// component wakes.
        /// </summary>
        private PoseSkeleton Skeleton { get; set; }

        private readonly List<CalibrationDataPoint> _calibrationData = new();
        private float _calibratedNeutralRatio;
        private const float CalibrationTimeWindow = 1.0f; // seconds

        private float _shouldersLength;
        private float _hipsLength;
        private float _shoulderToHipsRatio;

        public bool Calibrated => _calibratedNeutralRatio > 0;
        public float ForwardInput { get; private set; }
        public float LateralAngle { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            Skeleton = Globals.Singleton<InputManager>.Instance.Skeleton;
            _button.onClick.AddListener(Calibrate);
            _button.GetComponentInChildren<TextMeshProUGUI>().text = $"CALIBRATE with last {CalibrationTimeWindow}s";
        }

        private void Update()
        {
            var builder = new StringBuilder();
            var shoulderLeft = Skeleton.GetPosition(BodyPart.ShoulderLeft);
            var shoulderRight = Skeleton.GetPosition(BodyPart.ShoulderRight);
            _shouldersLength = Vector2.Distance(shoulderLeft, shoulderRight);

            var hipLeft = Skeleton.GetPosition(BodyPart.HipLeft);
            var hipRight = Skeleton.GetPosition(BodyPart.HipRight);
            _hipsLength = Vector2.Distance(hipLeft, hipRight);

            // A zero hip width gives a ratio of 0 instead of dividing by zero.
            _shoulderToHipsRatio = _hipsLength > 0 ? _shouldersLength / _hipsLength : 0;

            float currentTime = Skeleton.Timestamp;
            // Drops samples more than one second older than the current skeleton time.
            _calibrationData.RemoveAll(p => p.TimeStamp < currentTime - CalibrationTimeWindow);

            var newCalibrationPoint = new CalibrationDataPoint
            {
                ShoulderToHipsRatio = _shoulderToHipsRatio,
                TimeStamp = currentTime
            };

            if (_calibrationData.Count > 0)
            {
                // A sample is added only when the skeleton timestamp has moved, so repeated frames
                // of the same pose do not weigh more in the average.
                if (!Mathf.Approximately(_calibrationData.Last().TimeStamp, currentTime))
                {
                    _calibrationData.Add(newCalibrationPoint);
                }
            }
            else
            {
                _calibrationData.Add(newCalibrationPoint);
            }

            // Forward input needs a calibration and nonzero shoulder and hip widths in this frame.
            if (!Mathf.Approximately(_calibratedNeutralRatio, 0) &&
                !Mathf.Approximately(_shouldersLength, 0) &&
                !Mathf.Approximately(_hipsLength, 0))
            {
                // Example: with a neutral ratio of 1.0, a current ratio of 1.1 gives 5 × 0.1 =
                // 0.5; a ratio equal to neutral gives 0.
                ForwardInput = ForwardInputScaleFactor * ((_shoulderToHipsRatio / _calibratedNeutralRatio) - 1);
            }
            else
            {
                ForwardInput = 0;
            }

            // Level shoulders give 0, and a right shoulder 10 units further in both x and y gives
            // -45 degrees.
            LateralAngle = -Mathf.Atan2(shoulderRight.y - shoulderLeft.y, shoulderRight.x - shoulderLeft.x) * Mathf.Rad2Deg;

            if (_debugText == null)
            {
                return;
            }

            _debugText.text = builder.ToString();
        }

        public void OnGUI_Debug()
        {
            var builder = new StringBuilder();
            builder.AppendLine($"ShouldersLength : {_shouldersLength:F3}");
            builder.AppendLine($"HipsLength : {_hipsLength:F3}");
            builder.AppendLine($"ShoulderToHip Ratio : {_shoulderToHipsRatio:F3}");
            builder.AppendLine(
                $"AvgLength last {CalibrationTimeWindow}s: {GetAverageShoulderToHipRatioOverTime():F3} [{_calibrationData.Count} data points]");
            builder.AppendLine($"CalibratedShoulderToHipRatio : {_calibratedNeutralRatio:F3}");
            builder.AppendLine($"FWD Input: {ForwardInput:F3}");
            builder.AppendLine($"Lateral Angle: {LateralAngle:F1}");
            DebugToScreen.OnGUIWatchLog(builder.ToString());
        }

        /// <summary>
        /// Calibrated becomes true once the stored average is above zero.
        /// </summary>
        public void Calibrate()
        {
            _calibratedNeutralRatio = GetAverageShoulderToHipRatioOverTime();
        }

        private float GetAverageShoulderToHipRatioOverTime()
        {
            // Average throws on an empty buffer; after any Update the buffer holds at least one
            // sample, so Calibrate must run after the first Update.
            return _calibrationData.Average(p => p.ShoulderToHipsRatio);
        }

        private struct CalibrationDataPoint
        {
            public float ShoulderToHipsRatio { get; set; }
            public float TimeStamp { get; set; }
        }
    }
}
