/*
 * Arithmetic and rounding helpers for TimeSpan. Round rebuilds the span from its whole components
 * down to the chosen unit. It then adds one unit, through the Add helpers, when the next smaller
 * component is at least half of that unit.
 */
using System;

namespace General.Extensions
{
    public static class TimeSpanExtensions
    {
        public enum RoundTo
        {
            Second,
            Minute,
            Hour,
            Day
        }
        
        /// <summary>
        /// Each Add helper converts the double into a span and returns a new value; TimeSpan is
        /// immutable, so callers must assign the result.
        /// </summary>
        public static TimeSpan AddSeconds(this TimeSpan ts, double value)
        {
            var addition = TimeSpan.FromSeconds(value);
            return ts.Add(addition);
        }
     
        public static TimeSpan AddMinutes(this TimeSpan ts, double value)
        {
            var addition = TimeSpan.FromMinutes(value);
            return ts.Add(addition);
        }
     
        public static TimeSpan AddHours(this TimeSpan ts, double value)
        {
            var addition = TimeSpan.FromHours(value);
            return ts.Add(addition);
        }
     
        public static TimeSpan AddDays(this TimeSpan ts, double value)
        {
            var addition = TimeSpan.FromDays(value);
            return ts.Add(addition);
        }

        // https://www.fluentagency.com/seconds-minutes-hours-etc/
        public static TimeSpan Round(this TimeSpan ts, RoundTo roundTo)
        {
            var result = new TimeSpan();
            switch (roundTo)
            {
                case RoundTo.Second:
                    result = new TimeSpan(ts.Days, 
                        ts.Hours, 
                        ts.Minutes, 
                        ts.Seconds);
                    if (ts.Milliseconds >= 500)
                    {
                        result = result.AddSeconds(1);
                    }
                    break;
                case RoundTo.Minute:
                    result = new TimeSpan(
                        ts.Days,
                        ts.Hours,
                        ts.Minutes,
                        0);
                    // Only whole seconds count, so 1:29:30.600 rounds to 1:30:00 while 29 seconds
                    // 999 ms still rounds down.
                    if (ts.Seconds >= 30)
                    {
                        result = result.AddMinutes(1);
                    }
                    break;
                case RoundTo.Hour:
                    result = new TimeSpan(
                        ts.Days, 
                        ts.Hours, 
                        0, 
                        0);
                    // Seconds are ignored here, so 1:29:59 rounds to 1:00:00 because its minutes
                    // are only 29.
                    if (ts.Minutes >= 30)
                    {
                        result = result.AddHours(1);
                    }
                    break;
                case RoundTo.Day:
                    // Whole days are kept, so 2 days 12 hours becomes 3 days.
                    result = new TimeSpan(ts.Days, 0, 0, 0);
                    if (ts.Hours >= 12)
                    {
                        result = result.AddDays(1);
                    }
                    break;
            }
            return result;
        }
        
        public static TimeSpan Multiply(this TimeSpan multiplicand, float multiplier) 
        {
            // Ticks are scaled in float arithmetic and the cast truncates toward zero, so 10 ticks
            // times 0.25 gives 2.
            return TimeSpan.FromTicks((long)(multiplicand.Ticks * multiplier));
        }
    }
}
