/*
 * How the MoveNet predictor runs: decoupled or lockstep.
 */
namespace InputValvotix.MoveNet
{
    public enum MoveNetPredictorKind
    {
        Decoupled,
        Lockstep
    }
}
