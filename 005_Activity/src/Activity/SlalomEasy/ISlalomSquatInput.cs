/*
 * Slalom squat input: a Value refreshed by Update, with depth, gate-timing and history controls.
 */
namespace Activity.SlalomEasy
{
    public interface ISlalomSquatInput
    {
        float Value { get; }

        void Update();
        void DebugOnGUI();
        void ResetYPosHistory();
        void SetSquatDepthRatio(float ratio);
        void CheckSquatGateTimeThreshold(float maxTimeBetweenSquats);
        void NotifySquatObstacleEncountered();
    }
}
