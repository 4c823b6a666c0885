using System;

namespace General.Extensions
{
    /// <summary>
    /// Range helpers for any comparable value, e.g. a level kept between 1 and 10.
    /// </summary>
    public static class ComparableExtensions
    {
        /// <summary>
        /// The value, raised to min or lowered to max when it lies outside them.
        /// </summary>
        public static T Clamp<T>(this T value, T min, T max) where T : IComparable<T>
        {
            if (value.CompareTo(min) < 0)
            {
                return min;
            }

            return value.CompareTo(max) > 0 ? max : value;
        }

        /// <summary>
        /// True when the value lies between min and max, both included.
        /// </summary>
        public static bool InRange<T>(this T value, T min, T max) where T : IComparable<T>
        {
            return value.CompareTo(min) >= 0 && value.CompareTo(max) <= 0;
        }
    }
}
