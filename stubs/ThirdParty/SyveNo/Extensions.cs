// Stand-in for the SyveNo extension library (SyveNo.Extensions): the vector check the cycling collision code calls.
using UnityEngine;

namespace SyveNo.Extensions
{
    public static class VectorExtensions
    {
        /// <summary>True when any component is NaN.</summary>
        public static bool IsNaN(this Vector3 v) => float.IsNaN(v.x) || float.IsNaN(v.y) || float.IsNaN(v.z);
    }
}
