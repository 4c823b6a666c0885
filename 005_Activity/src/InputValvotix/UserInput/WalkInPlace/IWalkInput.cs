/*
 * Walk-in-place input exposing UpdateInput, an OnWalk event carrying a WalkPoint, knee and
 * shoulder events carrying an int, and debug text with verbose logging.
 */
using System;

namespace InputValvotix.UserInput.WalkInPlace
{
    public interface IWalkInput
    {
        event Action<WalkPoint> OnWalk;
        event Action<int> OnLeftKneeUp;
        event Action<int> OnRightKneeUp;
        event Action<int> OnShoulderInput;

        void UpdateInput();

        string LeftDebugText { get; }
        string RightDebugText { get; }
        string DebugText { get; }
        bool EnableVerboseLogging { get; set; }
    }
}
