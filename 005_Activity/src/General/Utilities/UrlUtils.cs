/*
 * Joins two URL parts with one slash between them: "a//" and "/b" give "a/b".
 */
using System;

namespace General.Utilities
{
    public static class UrlUtils
    {
        public static string Combine(string uri1, string uri2)
        {
            uri1 = uri1.TrimEnd('/');
            uri2 = uri2.TrimStart('/');
            return $"{uri1}/{uri2}";
        }
    }
}
