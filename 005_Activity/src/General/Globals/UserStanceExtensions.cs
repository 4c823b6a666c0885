/*
 * Stance helpers: a sitting-or-standing test and text form for UserStance, plus mapping, flipping
 * and tests for SimpleStance against the portal library's enum.
 */
using System;
using JetBrains.Annotations;

namespace General.Globals
{
    public static class UserStanceExtensions
    {
        /// <summary>
        /// Only Sitting and Standing pass; None and any other UserStance value give false.
        /// </summary>
        public static bool IsSittingOrStanding(this UserStance stance) => stance is UserStance.Sitting or UserStance.Standing;

        [CanBeNull]
        public static string ToStringNoneIsNull(this UserStance stance) => stance == UserStance.None
            ? null
            : stance.ToString();

        /// <summary>
        /// Only Standing and Sitting map, in both directions; anything else throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static OBTENEX.Portal.Lib.SimpleStance ToWcf(this SimpleStance stance) => stance switch
        {
            SimpleStance.Standing => OBTENEX.Portal.Lib.SimpleStance.Standing,
            SimpleStance.Sitting => OBTENEX.Portal.Lib.SimpleStance.Sitting,
            _ => throw new ArgumentOutOfRangeException(nameof(stance), actualValue: stance, message: null)
        };

        public static SimpleStance ToUnity(this OBTENEX.Portal.Lib.SimpleStance stance) => stance switch
        {
            OBTENEX.Portal.Lib.SimpleStance.Standing => SimpleStance.Standing,
            OBTENEX.Portal.Lib.SimpleStance.Sitting => SimpleStance.Sitting,
            _ => throw new ArgumentOutOfRangeException(nameof(stance), actualValue: stance, message: null)
        };

        /// <summary>
        /// Sitting gives Standing, while Standing or any other value gives Sitting.
        /// </summary>
        public static SimpleStance Other(this SimpleStance stance) => stance == SimpleStance.Sitting
            ? SimpleStance.Standing
            : SimpleStance.Sitting;

        public static bool IsStanding(this SimpleStance stance) => stance == SimpleStance.Standing;

        public static bool IsSitting(this SimpleStance stance) => stance == SimpleStance.Sitting;
    }
}
