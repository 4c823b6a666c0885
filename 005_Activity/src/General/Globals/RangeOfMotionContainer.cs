/*
 * Pairs a left and right RangeOfMotion with value equality and a combined rating, and maps
 * RangeOfMotion to and from the portal library's SimpleRangeOfMotion enum.
 */
using System;

namespace General.Globals
{
    [Serializable]
    public class RangeOfMotionContainer
    {
        public RangeOfMotion Left;
        public RangeOfMotion Right;

        /// <summary>
        /// Full only when both sides are Full, so Left Full with Right Limited gives Limited.
        /// </summary>
        public RangeOfMotion AggregateRom => (Left != RangeOfMotion.Full || Right != RangeOfMotion.Full)
            ? RangeOfMotion.Limited
            : RangeOfMotion.Full;

        public RangeOfMotionContainer()
        {
        }

        /// <summary>
        /// Copies both sides; a null input throws NullReferenceException.
        /// </summary>
        public RangeOfMotionContainer(RangeOfMotionContainer input)
        {
            Left = input.Left;
            Right = input.Right;
        }

        public static bool operator ==(RangeOfMotionContainer a, RangeOfMotionContainer b)
        {
            // Covers the same object and two nulls. After that, one null side gives false;
            // otherwise both fields are compared.
            if (ReferenceEquals(objA: a, objB: b))
            {
                return true;
            }

            return a is not null && b is not null && a.Left == b.Left && a.Right == b.Right;
        }

        public static bool operator !=(RangeOfMotionContainer a, RangeOfMotionContainer b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is RangeOfMotionContainer other && this == other;
        }

        public override int GetHashCode()
        {
            // Hashes the same two fields that == compares, so equal containers hash alike.
            return (Left, Right).GetHashCode();
        }
    }

    public static class RangeOfMotionExtensions
    {
        /// <summary>
        /// Only Full and Limited map; any other numeric value throws ArgumentOutOfRangeException,
        /// and so does the reverse mapping.
        /// </summary>
        public static OBTENEX.Portal.Lib.SimpleRangeOfMotion ToWcf(this RangeOfMotion rangeOfMotion) => rangeOfMotion switch
        {
            RangeOfMotion.Full => OBTENEX.Portal.Lib.SimpleRangeOfMotion.Full,
            RangeOfMotion.Limited => OBTENEX.Portal.Lib.SimpleRangeOfMotion.Limited,
            _ => throw new ArgumentOutOfRangeException(nameof(rangeOfMotion), rangeOfMotion, null)
        };

        public static RangeOfMotion ToUnity(this OBTENEX.Portal.Lib.SimpleRangeOfMotion rangeOfMotion) => rangeOfMotion switch
        {
            OBTENEX.Portal.Lib.SimpleRangeOfMotion.Full => RangeOfMotion.Full,
            OBTENEX.Portal.Lib.SimpleRangeOfMotion.Limited => RangeOfMotion.Limited,
            _ => throw new ArgumentOutOfRangeException(nameof(rangeOfMotion), rangeOfMotion, null)
        };
    }
}
