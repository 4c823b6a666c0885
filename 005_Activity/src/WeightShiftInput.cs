/*
 * Computes a sideways weight-shift axis from pose tracking: the horizontal offsets of both knees
 * from their hips, summed and divided by half the hip distance. Raw values come from the skeleton,
 * the filtered value lerps toward them each frame, and a separate method reads the filtered
 * skeleton instead. When there is no pose or a knee is below the confidence threshold, the last
 * value is held.
 */
using General.Globals;
using General.Utilities;
using InputValvotix;
using InputValvotix.MoveNet;
using UnityEngine;

public class WeightShiftInput : InputValvotix.UserInput.AxisInput
{
    #region Private Vars
    private const float LerpFactor = 15f;
    private float _prevRawShiftForFilter = 0.0f;
    private const float MaxShift = 1f;
    private const float MinConfidence = 0.4f;
    /// <summary>
    /// Last value from GetKalmanFilteredValue, returned while tracking is missing.
    /// </summary>
    private float _heldValue;
    #endregion

    public override float Min => -MaxShift;
    public override float Max => MaxShift;

    protected override float GetRawValue()
    {
        if (!Singleton<InputManager>.Instance.Sensor.HasActivePose)
        {
            // Only UpdateFilteredValue writes this field, so the held value is the last one it
            // computed.
            return _prevRawShiftForFilter;
        }
        
        bool isLeftKneeVisible = Singleton<InputManager>.Instance.Skeleton.GetConfidence(BodyPart.KneeLeft) > MinConfidence;
        bool isRightKneeVisible = Singleton<InputManager>.Instance.Skeleton.GetConfidence(BodyPart.KneeRight) > MinConfidence;

        // Knees at confidence 0.4 or below count as unseen.
        if (!isLeftKneeVisible || !isRightKneeVisible)
        {
            return _prevRawShiftForFilter;
        }

        Vector2 positionHipLeft = Singleton<InputManager>.Instance.Skeleton.GetPosition(BodyPart.HipLeft);
        Vector2 positionHipRight = Singleton<InputManager>.Instance.Skeleton.GetPosition(BodyPart.HipRight);

        // The name says width, but this is half the hip distance, and if the hips coincide the
        // last good value is held.
        float hipWidth = Vector3.Distance(positionHipLeft, positionHipRight) / 2;
        if (Mathf.Approximately(hipWidth, 0f))
        {
            return _prevRawShiftForFilter;
        }

        float positionKneeLeftX = positionHipLeft.x - Singleton<InputManager>.Instance.Skeleton.GetPosition(BodyPart.KneeLeft).x;
        float positionKneeRightX = positionHipRight.x - Singleton<InputManager>.Instance.Skeleton.GetPosition(BodyPart.KneeRight).x;

        // Example: hips at x 0.4 and 0.6 give a half-distance of 0.1; knees at 0.38 and 0.58 give
        // offsets of 0.02 each, so 0.04 / 0.1 = 0.4. Knees toward lower x raise the value.
        float shiftRaw = (positionKneeLeftX + positionKneeRightX) / hipWidth;

        return shiftRaw;
    }

    protected override float UpdateFilteredValue(float rawValue)
    {
        float shiftRaw;
        if (Singleton<InputManager>.Instance.Sensor.HasActivePose)
        {
            // Recomputes the raw shift and stores it so later hold cases return it.
            shiftRaw = GetRawValue();
            _prevRawShiftForFilter = shiftRaw;
        }
        else
        {
            shiftRaw = _prevRawShiftForFilter;
        }
        
        if (!Mathf.Approximately(LerpFactor, 0))
        {
            // At 60 frames a second the step is 1/60 × 15 = 0.25, moving a quarter of the way from
            // PreviousValue each frame; a step of 1 or more jumps straight to the target.
            shiftRaw = Mathf.Lerp(PreviousValue, shiftRaw, Time.unscaledDeltaTime * LerpFactor);
        }
        
        return shiftRaw;
    }

    public float GetKalmanFilteredValue()
    {
        if (!Singleton<InputManager>.Instance.Sensor.HasActivePose)
        {
            return _heldValue;
        }

        bool isLeftKneeVisible = Singleton<InputManager>.Instance.Skeleton.GetConfidence(BodyPart.KneeLeft) > MinConfidence;
        bool isRightKneeVisible = Singleton<InputManager>.Instance.Skeleton.GetConfidence(BodyPart.KneeRight) > MinConfidence;

        if (!isLeftKneeVisible || !isRightKneeVisible)
        {
            return _heldValue;
        }

        // Positions come from SkeletonFiltered, while the confidence checks above still use
        // Skeleton.
        Vector2 positionHipLeft = Singleton<InputManager>.Instance.SkeletonFiltered.GetPosition(BodyPart.HipLeft);
        Vector2 positionHipRight = Singleton<InputManager>.Instance.SkeletonFiltered.GetPosition(BodyPart.HipRight);

        float hipWidth = Vector3.Distance(positionHipLeft, positionHipRight) / 2;

        float positionKneeLeftX = positionHipLeft.x - Singleton<InputManager>.Instance.SkeletonFiltered.GetPosition(BodyPart.KneeLeft).x;
        float positionKneeRightX = positionHipRight.x - Singleton<InputManager>.Instance.SkeletonFiltered.GetPosition(BodyPart.KneeRight).x;

        float knee = positionKneeLeftX + positionKneeRightX;

        _heldValue = knee / hipWidth;

        return _heldValue;
    }
}
