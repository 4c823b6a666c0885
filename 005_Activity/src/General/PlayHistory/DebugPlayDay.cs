using System;

namespace General.PlayHistory
{
    /// <summary>
    /// Picks the calendar day a debug run is marked on, so calendar testing can spread its results
    /// across more than today. Routes through TimeProvider rather than DateTime.Now.
    /// </summary>
    public static class DebugPlayDay
    {
        /// <summary>
        /// One shared generator, since new Random instances made in quick succession can repeat
        /// values.
        /// </summary>
        private static readonly Random Days = new Random();
        private static DebugPlaySpan _span = DebugPlaySpan.Today;

        /// <summary>
        /// Raised when the span changes, so a panel that displays it can refresh.
        /// </summary>
        public static event Action SpanChanged;

        public static DebugPlaySpan Span
        {
            get => _span;
            set
            {
                // Setting the same span again raises no event.
                if (_span == value)
                {
                    return;
                }
                _span = value;
                SpanChanged?.Invoke();
            }
        }

        /// <summary>
        /// A random day from the start of the current span through today.
        /// </summary>
        public static DateTime Pick()
        {
            return PickAsOf(TimeProvider.LocalNow, Span);
        }

        public static DateTime PickAsOf(DateTime localNow, DebugPlaySpan span)
        {
            var today = localNow.Date;
            var start = StartOfAsOf(localNow, span);
            // Counts days inclusively, so Next returns 0 to days-1 and the pick can land on today
            // but never after it; a Today span always gives today.
            var span2 = (today - start).Days + 1;
            return start.AddDays(Days.Next(span2));
        }

        /// <summary>
        /// The earliest day the span allows, as of a given time.
        /// </summary>
        public static DateTime StartOfAsOf(DateTime localNow, DebugPlaySpan span)
        {
            var today = localNow.Date;
            switch (span)
            {
                case DebugPlaySpan.Week:
                    // Week spans start on the same week boundary the Activity totals use.
                    return WeekActivity.WeekStartFor(today);
                case DebugPlaySpan.Month:
                    return new DateTime(today.Year, today.Month, 1);
                case DebugPlaySpan.Year:
                    return new DateTime(today.Year, 1, 1);
                default:
                    return today;
            }
        }
    }
}
