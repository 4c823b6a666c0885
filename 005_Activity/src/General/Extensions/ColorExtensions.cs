using JetBrains.Annotations;
using UnityEngine;

namespace General.Extensions
{
    [PublicAPI]
    public static class ColorExtensions
    {
        /// <summary>
        /// Darken a color by a specified 'factor'.
        /// 
        /// A factor of 0 means no change, while a factor of 1 means full black.
        /// </summary>
        /// <param name="color">Color</param>
        /// <param name="factor">Darkening factor, from 0 to 1.</param>
        public static Color Darken(this Color color, float factor)
        {
            var diff = 1f - factor;
            // Alpha is not passed on, so the result is always opaque.
            return new Color(r: color.r * diff, g: color.g * diff, b: color.b * diff);
        }

        /// <summary>
        /// Multiplies each channel by 1 + factor, for example 0.6 with a factor of 0.5 gives 0.9;
        /// values over 1 are not clamped and alpha resets to 1.
        /// </summary>
        public static Color Lighten(this Color color, float factor)
        {
            var diff = 1f + factor;
            return new Color(r: color.r * diff, g: color.g * diff, b: color.b * diff);
        }
    }
}
