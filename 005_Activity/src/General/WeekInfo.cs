/*
 * Finds the start of the current week from the current culture's first weekday, and the expiry one
 * week later.
 */
using System;
using System.Globalization;

namespace General
{
    public static class WeekInfo
    {
        public const int NumDaysPerWeek = 7;

        private static DayOfWeek FirstDayOfWeek => CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;

        public static DateTime FirstDateOfWeek => GetStartOfWeek(DateTime.Now, FirstDayOfWeek);

        private static DateTime GetStartOfWeek(DateTime dt, DayOfWeek startOfWeek)
        {
            // Adding 7 keeps the difference non-negative: Sunday with a Monday start gives (7 - 1)
            // % 7 = 6 days back.
            var diff = (7 + (dt.DayOfWeek - startOfWeek)) % 7;
            return dt.AddDays(-1 * diff)
                     .Date;
        }

        public static DateTimeOffset GetExpiryDate()
        {
            return FirstDateOfWeek.AddDays(NumDaysPerWeek);
        }
    }
}
