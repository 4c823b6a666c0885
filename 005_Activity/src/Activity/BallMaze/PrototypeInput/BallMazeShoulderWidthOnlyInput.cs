/*
 * Derives ball-maze steering from shoulder width alone. Forward input is the difference between
 * the reciprocals of the calibrated neutral shoulder width and the current shoulder width, and the
 * lateral angle is the tilt of the shoulder line. Update keeps a one-second buffer of width
 * samples keyed by skeleton timestamp, and Calibrate, wired to the button, stores the buffer's
 * average as the neutral width. The same Update fills the optional debug label.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using General;
using UnityEngine;
using InputValvotix;
using InputValvotix.MoveNet;
using InputValvotix.Skeleton;
using TMPro;
using UnityEngine.UI;
using Globals = General.Globals;

namespace Activity.BallMaze.PrototypeInput
{
    public class BallMazeShoulderWidthOnlyInput : ValvotixMonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _debugText;
        [SerializeField] private Button _button;

        private PoseSkeleton Skeleton { get; set; }

        private readonly List<CalibrationDataPoint> _calibrationData = new();
        private float _calibratedNeutralShoulderLength;
        private const float CalibrationTimeWindow = 1.0f; // seconds

        public bool Calibrated => _calibratedNeutralShoulderLength > 0;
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
            float shoulderLength = Vector2.Distance(shoulderLeft, shoulderRight);

            float currentTime = Skeleton.Timestamp;
            // Drops samples more than one second older than the current skeleton time.
            _calibrationData.RemoveAll(p => p.TimeStamp < currentTime - CalibrationTimeWindow);

            var newCalibrationPoint = new CalibrationDataPoint
            {
                ShoulderLength = shoulderLength,
                TimeStamp = currentTime
            };

            if (_calibrationData.Count > 0)
            {
                // A new sample is added only when the skeleton timestamp has changed, so a
                // repeated pose is not counted twice.
                if (!Mathf.Approximately(_calibrationData.Last().TimeStamp, currentTime))
                {
                    _calibrationData.Add(newCalibrationPoint);
                }
            }
            else
            {
                _calibrationData.Add(newCalibrationPoint);
            }

            // Both widths must be nonzero, which also keeps the reciprocals below finite.
            bool calibratedAvailable = !Mathf.Approximately(_calibratedNeutralShoulderLength, 0) &&
                                       !Mathf.Approximately(shoulderLength, 0);
            // Example: a neutral width of 0.2 and a current width of 0.25 give 5 − 4 = 1, a
            // current width of 0.16 gives 5 − 6.25 = -1.25, and equal widths give 0.
            ForwardInput = calibratedAvailable
                ? (1 / _calibratedNeutralShoulderLength - 1 / shoulderLength)
                : 0;
            LateralAngle = -Mathf.Atan2(shoulderRight.y - shoulderLeft.y, shoulderRight.x - shoulderLeft.x) * Mathf.Rad2Deg;

            // Without a debug label, the text formatting is skipped.
            if (_debugText == null)
            {
                return;
            }

            builder.AppendLine($"ShouldersLength : {shoulderLength:F3}");
            builder.AppendLine($"AvgLength last {CalibrationTimeWindow}s: {GetAverageLengthOverTime():F3} [{_calibrationData.Count} data points]");
            builder.AppendLine($"CalibratedLength : {_calibratedNeutralShoulderLength:F3}");
            builder.AppendLine($"FWD Input: {ForwardInput:F3}");
            builder.AppendLine($"Lateral Angle: {LateralAngle:F1}");
            _debugText.text = builder.ToString();
        }

        public void Calibrate()
        {
            // Replaces any earlier calibration, and a zero average leaves Calibrated false.
            _calibratedNeutralShoulderLength = GetAverageLengthOverTime();
        }

        private float GetAverageLengthOverTime()
        {
            // Average throws on an empty buffer, so this needs at least one Update to have run
            // first.
            return _calibrationData.Average(p => p.ShoulderLength);
        }

        private struct CalibrationDataPoint
        {
            public float ShoulderLength { get; set; }
            public float TimeStamp { get; set; }
        }
    }
}
