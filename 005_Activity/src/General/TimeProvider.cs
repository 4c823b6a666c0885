/*
 * Gives the current UTC and local time from DateTime.UtcNow, or from a delegate set through
 * SetOverride; LocalNow converts that UTC value to the machine's zone.
 */
using System;

namespace General
{
    public static class TimeProvider {
        public static DateTime UtcNow => _utcNowOverride?.Invoke() ?? DateTime.UtcNow;
        public static DateTime LocalNow => TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(UtcNow, DateTimeKind.Utc), TimeZoneInfo.Local);
        
        private static Func< DateTime > _utcNowOverride;
        
        public static void SetOverride(Func< DateTime > utcNowFunc) {
            _utcNowOverride = utcNowFunc;
        }
    }
}
