// Stand-in for Curvy's tool library (FluffyUnderware.DevTools: FloatRegion; .Extensions: array helpers).
using System;

namespace FluffyUnderware.DevTools
{
    [Serializable]
    public struct FloatRegion
    {
        public float From;
        public float To;

        public FloatRegion(float from, float to)
        {
            From = from;
            To = to;
        }
    }
}

namespace FluffyUnderware.DevTools.Extensions
{
    public static class ArrayExt
    {
        public static int IndexOf<T>(this T[] array, T item) => Array.IndexOf(array, item);
    }
}
