using General.Globals;
using General.Utilities;
using InputValvotix;
using MoveNet = InputValvotix.MoveNet;
using UnityEngine;

public class SquatInput
{
    public float ValueRaw { get; private set; }
    public float Value { get; private set; }

    /// <summary>
    /// We use a lower number than zero because our tracking data is in a normalized space relative to the frame where -1.0 is the bottom of the frame, 1.0 is the top of the frame, & 0 is the center of the frame
    /// so since our approximate shoulder position when standing is at -.5 we want to map the range -.5 to 1 to our user usable range
    /// Because of that the approximate shoulder position when the user is crouching is at about -2.5 so we want to map -.5 to -2.5 to our range as well
    /// </summary>
    public const float Max = 0.0f;

    public const float Min = -0.5f;

    private const float MaxExpectedNormalizedPos = 0.0f;
    private const float MinExpectedNormalizedPos = -2.5f;
    
    /// <summary>
    /// MinValue marks that no calibration has happened, and HasCalibrationData checks against
    /// -100000.
    /// </summary>
    private float _calibratedPosY = float.MinValue;
    private const float LerpFactor = 15f;

    private const float OptimisticInputWhenOffBottomOfCameraFrameThreshold = -.95f;

    private readonly InputManager _inputManager;

    private float _shoulderLength;
    private float _smoothedPosYForCalibration;

    public SquatInput()
    {
        _inputManager = Singleton<InputManager>.Instance;
    }

    private bool HasCalibrationData => _calibratedPosY > -100000;

    public void Update()
    {
        // The calibration average and shoulder length are refreshed before the value is worked
        // out, so it uses this frame's data.
        UpdatePositionForCalibration();
        UpdateShoulderLength();
        UpdateInputValue(LerpFactor);
    }

    private void UpdatePositionForCalibration()
    {
        float rawPosY = GetCurrentPosY();
        // Slow smoothing at a rate of 2 per second means a calibration taken mid-movement records
        // a settled height, not a jump.
        _smoothedPosYForCalibration = Mathf.Lerp(_smoothedPosYForCalibration, rawPosY, Time.unscaledDeltaTime * 2);
    }
    
    private void UpdateShoulderLength()
    {
        Vector2 posShoulderLeft = Singleton<InputManager>.Instance.Skeleton
            .GetPosition(InputValvotix.MoveNet.BodyPart.ShoulderLeft);
        Vector2 posShoulderRight = Singleton<InputManager>.Instance.Skeleton
            .GetPosition(InputValvotix.MoveNet.BodyPart.ShoulderRight) - posShoulderLeft;
        _shoulderLength = posShoulderRight.magnitude;
    }

    private void UpdateInputValue(float lerpFactor)
    {
        float rawPosY = GetCurrentPosY();
        // Height relative to the calibrated standing shoulders is negative when lower.
        float rawInputValue = rawPosY - _calibratedPosY;

        //normalizedInput ranges from -2.5 to 0 (standing)
        //Pose tracking data is technically ranged from -1 to 1 so our normalized input is not at the top of that range since the user doesn't physically need to shrug (could, but with this calculation there's an optimistic scenario)
        //If hips are off screen (time-warp or anywhere in-game feels like the best interface for the game so we show only the upper body) we optimistically assume the user is squatting perfectly
        float normalizedInput = _shoulderLength > 0 ? rawInputValue / _shoulderLength : 0;
       
        // Shoulders below -0.95 count as a full squat.
        if (rawPosY < OptimisticInputWhenOffBottomOfCameraFrameThreshold)
        {
            normalizedInput = MinExpectedNormalizedPos;
        }
        
        // Maps -2.5..0 onto -0.5..0. For example, -1.0 becomes -0.2. The input is not clamped, so
        // standing above the calibration goes above Max.
        float outputValue = GameMath.ScaleRange(normalizedInput, MinExpectedNormalizedPos, MaxExpectedNormalizedPos, Min, Max);
        
        // Before calibration both outputs stay at zero.
        if (!HasCalibrationData) 
        {
            ValueRaw = 0;
            Value = 0;
            return;
        }

        if (!Mathf.Approximately(lerpFactor, 0)) 
        {
            // Frame-rate-scaled smoothing toward the target, and a factor above 1 (delta over 1/15
            // s) jumps straight to it.
            rawInputValue = Mathf.Lerp(ValueRaw, rawInputValue, Time.unscaledDeltaTime * lerpFactor);
            outputValue = Mathf.Lerp(Value, outputValue, Time.unscaledDeltaTime * lerpFactor);
        }

        ValueRaw = rawInputValue;
        Value = outputValue;
    }

    public void CalibratePosY()
    {
        _calibratedPosY = _smoothedPosYForCalibration;
    }

    private float GetCurrentPosY()
    {
        Vector2 posShoulderLeft = Singleton<InputManager>.Instance.Skeleton
            .GetPosition(InputValvotix.MoveNet.BodyPart.ShoulderLeft);
        Vector2 posShoulderRight = Singleton<InputManager>.Instance.Skeleton
            .GetPosition(InputValvotix.MoveNet.BodyPart.ShoulderRight);

        // Vertical height is the mean of the two shoulders' y values.
        return (posShoulderLeft.y + posShoulderRight.y) / 2;
    }
}
