using System;

namespace InputValvotix.UserInput.WalkInPlace
{
    public static class WalkPointHelper
    {
        /// <summary>
        /// Casts the int without checking, so values outside WalkPoint throw in the switch below.
        /// </summary>
        public static bool IsSpeedUp(this int point)
        {
            return IsSpeedUp((WalkPoint) point);
        }
        
        /// <summary>
        /// True only for Jog, Run and Sprint; any undefined value throws.
        /// </summary>
        public static bool IsSpeedUp(this WalkPoint point)
        {
            switch (point)
            {
                case WalkPoint.Walk:
                case WalkPoint.Stopped:
                    return false;
                case WalkPoint.Jog:
                case WalkPoint.Run:
                case WalkPoint.Sprint:
                    return true;
                default:
                    throw new ArgumentOutOfRangeException(nameof(point), point, null);
            }
        }
    }
}
