using System;
using System.Globalization;
using UnityEngine;

namespace General.Utilities
{
    public static class ConvertNoThrow
    {
        /// <summary>
        ///     Convert a string representation of 'True', '0' to a Boolean equivalent.
        ///     Use case insensitive search and .Trim() to ensure correct comparison.
        ///     Here are the rules:
        ///     - "false" => false
        ///     - "0" => false
        ///     - "asdf" => true
        ///     - "" => true
        ///     - null => true
        ///     - "TrUE" => true
        ///     - "FaLSE" => false
        /// </summary>
        public static bool StringToBoolean(string str)
        {
            // Null and blank become empty, which is neither "False" nor "0", so they count as
            // true.
            var s = (str ?? "").Trim();

            if (string.Equals(s, "False", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            if (string.Equals(s, "True", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            // Anything not matched above is true unless it is exactly "0".
            var value = s != "0";
            return value;
        }

        public static int ToInt32(object value, int backup)
        {
            try
            {
                // Null arguments are not caught here and still reach the caller.
                return Convert.ToInt32(value);
            }
            catch (FormatException e)
            {
                Debug.LogError(e);
            }
            catch (InvalidCastException e)
            {
                Debug.LogError(e);
            }
            catch (OverflowException e)
            {
                Debug.LogError(e);
            }

            return backup;
        }

        // Converts a string to an int and returns default value if an error occurs (also logs an error)
        public static int ToInt32(string value, int backup)
        {
            // NumberStyles.Any also accepts thousands separators, currency signs and parentheses,
            // e.g. "(1,000)" parses as -1000.
            if (int.TryParse(
                    value,
                    NumberStyles.Any,
                    CultureInfo.InvariantCulture,
                    out var newValue))
            {
                return newValue;
            }

            Debug.LogErrorFormat(
                "Failed parsing value: {0} | Defaulting to backup value: {1}",
                value,
                backup);
            return backup;
        }

        public static float ToSingle(string value, float backup)
        {
            if (float.TryParse(
                    value,
                    NumberStyles.Any,
                    CultureInfo.InvariantCulture,
                    out var newValue))
            {
                return newValue;
            }

            // The failing input is not logged, unlike in ToInt32.
            Debug.LogErrorFormat(
                "Failed parsing value! Defaulting to backup value: {0}",
                backup);
            return backup;
        }

        public static T ToEnum<T>(string value, T backup, bool ignoreCase = true)
        {
            try
            {
                // A number string that does not match any member still parses as that numeric
                // value.
                return (T)Enum.Parse(typeof(T), value, ignoreCase);
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("Failed to parse enum {0}: {1}{2}{3}", typeof(T), value, Environment.NewLine, e.Message);
                return backup;
            }
        }
    }
}
