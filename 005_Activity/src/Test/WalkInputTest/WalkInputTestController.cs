/*
 * Test scene for walk-in-place input that adds a rolling-data walk input component, turns on its
 * verbose logging and raises one physics cube per input event to the highest points value seen.
 * Each walk event is stored together with the jog input's raw velocity at that moment. Every frame
 * Update polls the walk input, shows its debug text and prints the average points and average
 * velocity rounded to two places. The reset button clears both lists but leaves cube heights
 * alone. The level, config provider and round hooks are null or empty, and the metric manager is
 * the empty one.
 */
using System.Collections.Generic;
using System.Linq;
using Activity;
using Activity.Configs;
using General.Globals;
using GlobalBehaviours;
using InputValvotix;
using InputValvotix.MoveNet;
using InputValvotix.UserInput;
using InputValvotix.UserInput.WalkInPlace;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Test.WalkInputTest
{
    public class WalkInputTestController : BaseActivityController
    {
        private IWalkInput _walkInput;

        /// <summary>
        /// Both lists grow only in OnWalk and are cleared together, so they always hold the same
        /// number of entries.
        /// </summary>
        private readonly List<WalkPoint> _points = new List<WalkPoint>();
        private readonly List<float> _velocities = new List<float>();

        [SerializeField]
        private TextMeshProUGUI _inputDebugText;

        [SerializeField]
        private Rigidbody _leftKneeCube;

        [SerializeField]
        private Rigidbody _rightKneeCube;

        [SerializeField]
        private Rigidbody _walkCube;

        [SerializeField]
        private Rigidbody _shoulderCube;

        [SerializeField]
        private Activity.Cycling.Controllers.CharacterInput _jogInput;

        [SerializeField]
        private TMP_Text _averagePointsText;

        [SerializeField]
        private TMP_Text _averageVelocityText;

        [SerializeField]
        private Button _resetMeasurementsButton;

        protected override ActivityLevel CreateActivityLevel()
            => null;

        protected override IConfigProvider CreateConfigProvider(ActivityLevel activityLevel)
            => null;

        protected override ActivityMetricManager CreateMetricManager()
            => new EmptyActivityMetricManager();

        protected override void LoadRoundParameters()
        {
        }

        public override void ResetGameObjects()
        {
        }

        protected override void Awake()
        {
            base.Awake();

            // Created in code and wired to the handlers here, before any Update polls it.
            _walkInput = gameObject.AddComponent<RollingDataWalkInput>();
            _walkInput.EnableVerboseLogging = true;
            _walkInput.OnLeftKneeUp += OnLeftKneeUp;
            _walkInput.OnRightKneeUp += OnRightKneeUp;
            _walkInput.OnShoulderInput += OnShoulderInput;
            _walkInput.OnWalk += OnWalk;

            _resetMeasurementsButton.onClick.AddListener(ResetMeasurements);

            var sensor = Singleton<InputManager>.Instance.Sensor;
            sensor.ToggleDebugSensorFPS(sensor is MoveNetSensor ? 3 : 8);

            TargetFramerateSetter.SetFPSLockMode(TargetFramerateSetter.Mode.Default30);
        }

        protected override void Update()
        {
            base.Update();
            // Polled before DebugText is read, so the text shown reflects this frame's update.
            _walkInput.UpdateInput();

            _inputDebugText.text = _walkInput.DebugText;
            // Each WalkPoint is cast to int before averaging; for example, values 1, 2 and 2 show
            // 1.67. An empty list shows 0, because Average throws on an empty sequence.
            var averagePoints = _points.Count == 0 ? 0d : System.Math.Round(_points.Average(points => (int)points), 2);
            _averagePointsText.text = $"Average points: {averagePoints}";
            var averageVelocity =
                _velocities.Count == 0 ? 0d : System.Math.Round(_velocities.Average(), 2);
            _averageVelocityText.text = $"Average velocity: {averageVelocity}";
        }

        private void OnLeftKneeUp(int points)
            => SetDebugCubePosition(_leftKneeCube, points);

        private void OnRightKneeUp(int points)
            => SetDebugCubePosition(_rightKneeCube, points);

        private void OnShoulderInput(int points)
            => SetDebugCubePosition(_shoulderCube, points);

        private void OnWalk(WalkPoint points)
        {
            SetDebugCubePosition(_walkCube, (int)points);
            _points.Add(points);
            // The velocity is one sample taken at the moment of the walk event, not a value
            // averaged over time.
            _velocities.Add(_jogInput.RawVelocity);
        }

        private void SetDebugCubePosition(Rigidbody cube, int points)
        {
            var currentPosition = cube.position;
            // Cubes only move up, so each cube marks the peak value seen. For example, a cube at y
            // 3 stays put for 2 and moves to 5 for 5.
            if (points <= currentPosition.y)
                return;

            cube.transform.position = new Vector3(currentPosition.x, points, currentPosition.z);
        }

        /// <summary>
        /// Clears only the data behind the two averages; the cubes keep their peak heights.
        /// </summary>
        private void ResetMeasurements()
        {
            _points.Clear();
            _velocities.Clear();
        }
    }
}
