using System;

namespace General.PlayHistory
{
    /// <summary>
    /// The span of months the activity calendar can be browsed across: month one is the month of
    /// the first recorded play, and the current month is the last one that can be shown.
    /// </summary>
    public class CalendarMonths
    {
        public DateTime First { get; }
        public DateTime Current { get; }

        /// <summary>
        /// True when there is at least one recorded play to anchor the calendar to.
        /// </summary>
        public bool HasPlayed { get; }

        /// <summary>
        /// Inclusive month count, for example November 2023 to February 2024 is 2*... rather
        /// (2024-2023)*12 + 2 - 11 + 1 = 4.
        /// </summary>
        public int Count => (Current.Year - First.Year) * 12 + Current.Month - First.Month + 1;

        private CalendarMonths(DateTime first, DateTime current, bool hasPlayed)
        {
            First = first;
            Current = current;
            HasPlayed = hasPlayed;
        }

        public static CalendarMonths From(PlayDays days, DateTime today, int minimumMonthsBack = 0)
        {
            return FromFirstPlayed(days?.FirstPlayedDate, today, minimumMonthsBack);
        }

        /// <summary>
        /// The same span, anchored on a given first play date.
        /// </summary>
        /// <param name="minimumMonthsBack">
        /// The calendar always reaches back at least this far.
        /// </param>
        public static CalendarMonths FromFirstPlayed(DateTime? firstPlayed, DateTime today, int minimumMonthsBack = 0)
        {
            var current = MonthOf(today);
            // With no play recorded the span is the current month alone.
            var first = firstPlayed.HasValue ? MonthOf(firstPlayed.Value) : current;
            // A first play dated after today is pulled back, so First never passes Current and
            // Count is at least one.
            if (first > current)
            {
                first = current;
            }
            if (minimumMonthsBack > 0)
            {
                // minimumMonthsBack can only widen the span backwards, never narrow it.
                var anchor = current.AddMonths(-minimumMonthsBack);
                if (anchor < first)
                {
                    first = anchor;
                }
            }
            // HasPlayed depends on the date given, not on the widened span.
            return new CalendarMonths(first, current, firstPlayed.HasValue);
        }

        public static DateTime MonthOf(DateTime date)
        {
            return new DateTime(date.Year, date.Month, 1);
        }

        public static DateTime YearOf(DateTime date)
        {
            return new DateTime(date.Year, 1, 1);
        }

        public bool Contains(DateTime month)
        {
            var value = MonthOf(month);
            return value >= First && value <= Current;
        }

        public bool CanGoBack(DateTime month)
        {
            // Compares month starts, so any day within the first month counts as being at the
            // start.
            return MonthOf(month) > First;
        }

        public bool CanGoForward(DateTime month)
        {
            return MonthOf(month) < Current;
        }

        public DateTime Clamp(DateTime month)
        {
            var value = MonthOf(month);
            if (value < First)
            {
                return First;
            }
            return value > Current ? Current : value;
        }

        public DateTime Back(DateTime month)
        {
            // Stepping past either end stays on the end month instead of leaving the span.
            return Clamp(MonthOf(month).AddMonths(-1));
        }

        public DateTime Forward(DateTime month)
        {
            return Clamp(MonthOf(month).AddMonths(1));
        }

        public bool CanGoBackYear(DateTime month)
        {
            // Asks only whether an earlier year overlaps the span; BackYear then clamps to First
            // if a full year back would overshoot.
            return First.Year < MonthOf(month).Year;
        }

        public bool CanGoForwardYear(DateTime month)
        {
            return Current.Year > MonthOf(month).Year;
        }

        public DateTime BackYear(DateTime month)
        {
            return Clamp(MonthOf(month).AddYears(-1));
        }

        public DateTime ForwardYear(DateTime month)
        {
            return Clamp(MonthOf(month).AddYears(1));
        }
    }
}
