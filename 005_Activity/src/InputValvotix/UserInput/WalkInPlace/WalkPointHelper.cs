/*
 * Extension methods that classify a walk level, given as a WalkPoint or as an int, as speeding up
 * or slowing down.
 */
using System;

namespace InputValvotix.UserInput.WalkInPlace
{
    public static class WalkPointHelper
    {
        /// <summary>
        /// The int is cast without a range check, so an int matching no WalkPoint member reaches
        /// the enum overload's switch and throws there.
        /// </summary>
        public static bool IsSpeedUp(this int point)
        {
            return IsSpeedUp((WalkPoint) point);
        }
        
        /// <summary>
        /// True only for the three speed-up points; any undefined value throws.
        /// </summary>
        public static bool IsSpeedUp(this WalkPoint point)
        {
            switch (point)
            {
                case WalkPoint.One_SlowDownSlowly:
                case WalkPoint.Zero_SlowDownQuickly:
                    return false;
                case WalkPoint.Two_SpeedUpLow:
                case WalkPoint.Three_SpeedUpMedium:
                case WalkPoint.Four_SpeedUpHigh:
                    return true;
                default:
                    throw new ArgumentOutOfRangeException(nameof(point), point, null);
            }
        }
    }
}
