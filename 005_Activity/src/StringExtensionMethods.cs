/*
 * Hashes a string with fixed constants, so the same text gives the same number on every run.
 */
using System;

public static class StringExtensionMethods
{
    /// <summary>
    /// Generate unique hashcode per string independent from AppDomain restart
    /// </summary>
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            var hash1 = 5381;
            var hash2 = hash1;

            // Even-index characters feed hash1 and odd ones hash2; reading stops at the end or at
            // the first null character.
            for (var i = 0; i < str.Length && str[i] != '\0'; i += 2)
            {
                hash1 = ((hash1 << 5) + hash1) ^ str[i];
                if (i == str.Length - 1 || str[i + 1] == '\0')
                    break;
                hash2 = ((hash2 << 5) + hash2) ^ str[i + 1];
            }

            return hash1 + hash2 * 1566083941;
        }
    }
}
