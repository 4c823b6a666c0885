/*
 * Classifies a 2D input vector as one of eight flex directions or None and counts each new flexion
 * through the activity's metric and message managers. Input y is scaled by 0.75 first. Leaving
 * None needs a magnitude of 30, while staying out of None only needs 20, which keeps small wobbles
 * near the threshold from counting twice. A change between a straight direction and its
 * neighbouring diagonal (for example Forward to ForwardLeft) does not count, and neither does a
 * return to None. Any other change counts as one flexion.
 */
using Activity.BallMaze;
using General;
using General.Attributes;
using UnityEngine;

public class BallMazeTrunkFlexDetector : ValvotixMonoBehaviour
{
    [FindInScene] private BallMazeActivityController _activityController;

    private enum FlexDirection
    {
        None,
        Forward,
        Backward,
        Left,
        Right,
        ForwardLeft,
        ForwardRight,
        BackLeft,
        BackRight
    }

    private const float MagnitudeCutoff = 30f;
    private const float ReturnMagnitudeCutoff = 20f;
    private const float ForwardMultiplier = 0.75f;
    private const float CornerHSensitivity = 0.6f;
    private const float VertCornerSensitivity = 0.3f;

    private FlexDirection _currentFlexDir;

    public void RegisterInputVector(Vector2 unmodifiedInputVector)
    {
        // A forward lean needs more raw input than a sideways one. For example, (0, 40) becomes
        // (0, 30) and only just reaches the cutoff from None.
        unmodifiedInputVector.y *= ForwardMultiplier;
        FlexDirection newDir = GetFlexDirection(unmodifiedInputVector);

        if (newDir == _currentFlexDir)
        {
            return;
        }

        switch (_currentFlexDir)
        {
            case FlexDirection.None:
                RegisterTrunkFlexion(newDir);
                break;
            case FlexDirection.Forward:
                if (newDir != FlexDirection.ForwardLeft && newDir != FlexDirection.ForwardRight)
                {
                    RegisterTrunkFlexion(newDir);
                }
                break;
            case FlexDirection.Backward:
                if (newDir != FlexDirection.BackLeft && newDir != FlexDirection.BackRight)
                {
                    RegisterTrunkFlexion(newDir);
                }
                break;
            case FlexDirection.Left:
                switch (newDir)
                {
                    case FlexDirection.ForwardLeft:
                    case FlexDirection.BackLeft:
                        break;
                    default:
                        RegisterTrunkFlexion(newDir);
                        break;
                }
                break;
            case FlexDirection.Right:
                switch (newDir)
                {
                    case FlexDirection.ForwardRight:
                    case FlexDirection.BackRight:
                        break;
                    default:
                        RegisterTrunkFlexion(newDir);
                        break;
                }
                break;
            case FlexDirection.ForwardLeft:
                if (newDir  != FlexDirection.Left
                    && newDir != FlexDirection.Forward)
                {
                    RegisterTrunkFlexion(newDir);
                }
                break;
            case FlexDirection.ForwardRight:
                if (newDir  != FlexDirection.Right
                    && newDir != FlexDirection.Forward)
                {
                    RegisterTrunkFlexion(newDir);
                }
                break;
            case FlexDirection.BackLeft:
                if (newDir  != FlexDirection.Left
                    && newDir != FlexDirection.Backward)
                {
                    RegisterTrunkFlexion(newDir);
                }
                break;
            case FlexDirection.BackRight:
                if (newDir  != FlexDirection.Right
                    && newDir != FlexDirection.Backward)
                {
                    RegisterTrunkFlexion(newDir);
                }
                break;
        }

        // Updated even when the change was not counted, so the next comparison is made against the
        // latest direction.
        _currentFlexDir = newDir;
    }

    void RegisterTrunkFlexion(FlexDirection dir)
    {
        _currentFlexDir = dir;

        // Returning to None updates state without counting a flexion.
        if (dir == FlexDirection.None)
        {
            return;
        }

        _activityController.BallMazeMetricManager.IncrementTrunkFlexions();
        _activityController.MessageManager.RecordTrunkFlexion();
    }
    
    /// <summary>
    /// The Vector2 argument converts implicitly with z = 0.
    /// </summary>
    FlexDirection GetFlexDirection(Vector3 inputVector)
    {
        float reqMagnitude = (_currentFlexDir == FlexDirection.None) ? MagnitudeCutoff : ReturnMagnitudeCutoff;
        
        if (inputVector.magnitude < reqMagnitude)
        {
            return FlexDirection.None;
        }

        Vector3 normalizedVector = inputVector.normalized;

        // Handles a purely sideways vector before the division below, which would otherwise divide
        // by about zero.
        if (Mathf.Approximately(normalizedVector.y, 0f))
        {
            return (normalizedVector.x < 0f) ? FlexDirection.Left : FlexDirection.Right;
        }

        // |ratio| above 0.6 (more than about 31° from the vertical axis) gives Left or Right.
        // Between 0.3 and 0.6 (about 17° to 31°) gives a diagonal, and below 0.3 gives Forward or
        // Backward. For example, (0.5, 0.866) gives about 0.577, which is ForwardRight.
        float hVerticalRatio = normalizedVector.x / Mathf.Abs(normalizedVector.y);

        if (hVerticalRatio < CornerHSensitivity * -1f)
        {
            return FlexDirection.Left;
        }

        if (hVerticalRatio > CornerHSensitivity)
        {
            return FlexDirection.Right;
        }

        if (hVerticalRatio < VertCornerSensitivity * -1f)
        {
            return (normalizedVector.y >= 0f) ? FlexDirection.ForwardLeft : FlexDirection.BackLeft;
        }

        if (hVerticalRatio > VertCornerSensitivity)
        {
            return (normalizedVector.y >= 0f) ? FlexDirection.ForwardRight : FlexDirection.BackRight;
        }

        // A y of zero or more counts as forward.
        return (normalizedVector.y >= 0f) ? FlexDirection.Forward : FlexDirection.Backward;
    }
}
