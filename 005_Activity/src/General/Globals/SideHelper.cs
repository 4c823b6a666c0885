/*
 * Text forms, left/right tests and one-to-one conversions to and from the portal library's
 * SimpleSide for the Side enum.
 */
using System;
using JetBrains.Annotations;

namespace General.Globals
{
    public static class SideHelper
    {
        /// <summary>
        /// None becomes null and any other value becomes its enum name, so Left gives "Left".
        /// </summary>
        [CanBeNull]
        public static string ToStringNoneIsNull(this Side side) => side == Side.None
            ? null
            : side.ToString();

        /// <summary>
        /// Single-letter code per side; an undefined numeric value throws.
        /// </summary>
        public static string ToLetterSymbol(this Side side) => side switch
        {
            Side.None => "N",
            Side.Left => "L",
            Side.Right => "R",
            Side.Both => "B",
            _ => throw new ArgumentOutOfRangeException(nameof(side), actualValue: side, message: null)
        };

        /// <summary>
        /// Returns quietly for Left or Right; None and Both throw, with nameofVariable in the
        /// message.
        /// </summary>
        public static void AssertIsLeftOrRight(this Side side, string nameofVariable)
        {
            if (side.IsLeftOrRight())
            {
                return;
            }

            throw new ArgumentOutOfRangeException($@"{side} is not valid for {nameofVariable}");
        }

        public static bool IsLeftOrRight(this Side side) => side is Side.Right or Side.Left;

        /// <summary>
        /// Both counts toward left here and toward right in IncludesRight; None counts toward
        /// neither.
        /// </summary>
        public static bool IncludesLeft(this Side side) => side is Side.Left or Side.Both;

        public static bool IncludesRight(this Side side) => side is Side.Right or Side.Both;
    }

    public static class SideExtensions
    {
        /// <summary>
        /// Each of the four values maps to the member of the same name; anything else throws, in
        /// both directions.
        /// </summary>
        public static OBTENEX.Portal.Lib.SimpleSide ToWcf(this Side side) => side switch
        {
            Side.None => OBTENEX.Portal.Lib.SimpleSide.None,
            Side.Left => OBTENEX.Portal.Lib.SimpleSide.Left,
            Side.Right => OBTENEX.Portal.Lib.SimpleSide.Right,
            Side.Both => OBTENEX.Portal.Lib.SimpleSide.Both,
            _ => throw new ArgumentOutOfRangeException(nameof(side), actualValue: side, message: null)
        };

        public static Side ToUnity(this OBTENEX.Portal.Lib.SimpleSide side) => side switch
        {
            OBTENEX.Portal.Lib.SimpleSide.None => Side.None,
            OBTENEX.Portal.Lib.SimpleSide.Left => Side.Left,
            OBTENEX.Portal.Lib.SimpleSide.Right => Side.Right,
            OBTENEX.Portal.Lib.SimpleSide.Both => Side.Both,
            _ => throw new ArgumentOutOfRangeException(nameof(side), actualValue: side, message: null)
        };
    }
}
