/*
 * Contains with an explicit StringComparison; an empty toCheck matches at index 0.
 */
using System;

namespace OBTENEX.Windows.ClientCommon.Logic
{
    public static class StringExtensions
    {
        public static bool Contains(this string source, string toCheck, StringComparison comp) => source.IndexOf(toCheck, comp) >= 0;
    }
}
