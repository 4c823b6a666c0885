/*
 * Treats a null array the same as one with no elements.
 */
using System;

namespace General.Extensions
{
    static class ArrayExtensions
    {
        public static bool IsNullOrEmpty(this Array array) => array == null || array.Length == 0;
    }
}
