/*
 * Turns the player's sideways shoulder movement into a steering value from -1 to 1.
 * SlalomInputControl updates a CalibratedWeightShiftInput every frame and re-centres it when the
 * skeleton position helper starts to hide; PlayerControl reads the result. The calibrated input
 * takes the shoulder midpoint's X, subtracts the calibrated centre, divides by shoulder width,
 * rescales the result and smooths it.
 */
using General;
using General.Attributes;
using General.Utilities;
using InputValvotix;
using InputValvotix.MoveNet;
using InputValvotix.UserInput;
using UI.SkeletonDisplay;
using UnityEngine;
using Globals = General.Globals;

namespace Activity.SlalomNew
{
    public class SlalomInputControl : ValvotixMonoBehaviour
    {
        [FindInScene]
        private LateralLeanInput _leanInput;
        [FindInScene]
        private WeightShiftInput _shiftInput;

        private const float LeanOverrideValue = 15;
        private const float MaxLeanAngle = 45;
        private const float MaxShiftValue = .75f;
        [SerializeField]
        private AnimationCurve _turnCurve = new AnimationCurve();
        [SerializeField]
        private bool _useKalmanFilteredWeightShift = true;

        private CalibratedWeightShiftInput _calibratedInput;

        [FindInScene]
        private SkeletonOverlayPosHelperOwner _skeletonOverlayPosHelperOwner;

        protected override void Awake()
        {
            base.Awake();

            _calibratedInput = new CalibratedWeightShiftInput();

            _skeletonOverlayPosHelperOwner.OnPosHelperVisibleHasStartedChangingTo += OnPosHelperVisibleChangeTo;
        }

        private void OnDestroy()
        {
            if (_skeletonOverlayPosHelperOwner != null)
            {
                _skeletonOverlayPosHelperOwner.OnPosHelperVisibleHasStartedChangingTo -= OnPosHelperVisibleChangeTo;
            }
        }

        private void OnPosHelperVisibleChangeTo(bool isVisible)
        {
            // Calibration happens only when the helper starts hiding, and takes the shoulder
            // midpoint at that moment as zero lean.
            if (!isVisible)
            {
                _calibratedInput.CalibrateCenterPosition();
            }
        }

        private void Update()
        {
            _calibratedInput.Update();
        }

        public float GetWeightShiftRatio()
        {
            return _calibratedInput.Value;
        }
    }

    /// <summary>
    /// This is not a component, so its owner must call Update each frame. It reads the skeleton
    /// from the InputManager instance captured when it is built.
    /// </summary>
    public class CalibratedWeightShiftInput
    {
        private readonly InputManager _inputManager;

        public CalibratedWeightShiftInput()
        {
            _inputManager = Globals.Singleton<InputManager>.Instance;
        }

        public float ValueRaw { get; private set; }
        public float Value { get; private set; }
        public float ShoulderConfidence { get; private set; }

        private const float Max = 1f;
        private const float Min = -1f;
        private const float MaxExpectedNormalizedPos = .75f;
        private const float MinExpectedNormalizedPos = -.75f;
        private float _shoulderLength;
        /// <summary>
        /// The centre stays 0 until CalibrateCenterPosition runs.
        /// </summary>
        private float _calibratedCenter;
        private const float CalibratedInputLerp = 15f;

        public void Update()
        {
            UpdateShoulderLength();
            UpdateConfidence();
            UpdateInputValue(CalibratedInputLerp);
            UpdateDebugText();
        }

        private void UpdateInputValue(float lerpFactor)
        {
            float currentValueRaw = GetCurrentShoulderPosX();
            currentValueRaw -= _calibratedCenter;

            // The offset is expressed in shoulder widths; for example, 0.1 units off centre with
            // shoulders 0.4 apart gives 0.25. It is then passed with input range -0.75..0.75 and
            // output range -1..1. A zero width yields 0 rather than a division by zero.
            float scaledValue = GameMath.ScaleRange(
                _shoulderLength > 0f ? currentValueRaw / _shoulderLength : 0f, 
                MinExpectedNormalizedPos, 
                MaxExpectedNormalizedPos, 
                Min, 
                Max, 
                true);

            // Both values move toward the new reading by unscaledDeltaTime × 15, which is about
            // 25% per frame at 60 fps and unaffected by timeScale.
            if (!Mathf.Approximately(lerpFactor, 0))
            {
                // ValueRaw stays in skeleton units, offset from the centre but not divided by
                // width.
                currentValueRaw = Mathf.Lerp(ValueRaw, currentValueRaw, Time.unscaledDeltaTime * lerpFactor);
                scaledValue = Mathf.Lerp(Value, scaledValue, Time.unscaledDeltaTime * lerpFactor);
            }

            ValueRaw = currentValueRaw;
            Value = scaledValue;
        }

        private void UpdateConfidence()
        {
            float left = _inputManager.Skeleton.GetConfidence(BodyPart.ShoulderLeft);
            float right = _inputManager.Skeleton.GetConfidence(BodyPart.ShoulderRight);
            ShoulderConfidence = (left + right) / 2f;
        }

        private float GetCurrentShoulderPosX()
        {
            Vector2 leftShoulder = _inputManager.Skeleton.GetPosition(BodyPart.ShoulderLeft);
            Vector2 rightShoulder = _inputManager.Skeleton.GetPosition(BodyPart.ShoulderRight);

            return (leftShoulder.x + rightShoulder.x) / 2f;
        }

        public void CalibrateCenterPosition()
        {
            _calibratedCenter = GetCurrentShoulderPosX();
        }

        private void UpdateShoulderLength()
        {
            Vector2 leftShoulder = _inputManager.Skeleton.GetPosition(BodyPart.ShoulderLeft);
            Vector2 rightShoulder = _inputManager.Skeleton.GetPosition(BodyPart.ShoulderRight);

            Vector2 shoulderLengthVector = rightShoulder - leftShoulder;
            // The width is the 2D distance between the shoulders, so it shrinks when they appear
            // closer together, for example when the player turns sideways.
            _shoulderLength = shoulderLengthVector.magnitude;
        }

        private void UpdateDebugText()
        {
        }
    }
}
