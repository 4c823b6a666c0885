/*
 * Walk speed adjustments ordered zero to four, from slowing quickly to speeding up high.
 */
namespace InputValvotix.UserInput.WalkInPlace
{
    public enum WalkPoint
    {
        Zero_SlowDownQuickly,
        One_SlowDownSlowly,
        Two_SpeedUpLow,
        Three_SpeedUpMedium,
        Four_SpeedUpHigh
    }
}
