/*
 * Orders colours by the length of their RGB vector and ignores alpha. Grey (0.5, 0.5, 0.5) scores
 * about 0.87, so it sorts before pure red at 1.
 */
using System.Collections.Generic;
using UnityEngine;

namespace General.Extensions
{
    public class ColorComparer : IComparer<Color>
    {
        public int Compare(Color a, Color b)
        {
            var aMagnitude = Mathf.Sqrt(a.r * a.r + a.g * a.g + a.b * a.b);
            var bMagnitude = Mathf.Sqrt(b.r * b.r + b.g * b.g + b.b * b.b);
     
            return aMagnitude.CompareTo(bMagnitude);
        }
    }
}
