using System;
using System.Collections.Generic;

namespace General.PlayHistory
{
    /// <summary>
    /// One day of a month view: a date and what was played on it.
    ///
    /// A month is a block of days, not a row of them. The first week is padded out to the start of
    /// its week, which may lie in the month before; the last is padded out to the end of its week,
    /// into the month after.
    /// </summary>
    public readonly struct MonthDay
    {
        public DateTime Date { get; }
        public int Minutes { get; }

        /// <summary>False for a day shown only to finish off the month's first or last week.</summary>
        public bool InMonth { get; }

        public bool HasPlayed => Minutes > 0;

        public MonthDay(DateTime date, int minutes, bool inMonth)
        {
            Date = date;
            Minutes = minutes;
            InMonth = inMonth;
        }
    }

    /// <summary>
    /// What has been played in one month, laid out the way a month is read off a wall: six rows of
    /// seven days, one row for each week.
    ///
    /// Six rows always, so the view's height does not change from month to month.
    /// </summary>
    public class MonthActivity
    {
        public const int WeekRows = 6;

        /// <summary>42 days: six rows of seven, of which 28 to 31 are the month's own.</summary>
        public const int DaysInGrid = 42;

        /// <summary>The month shown, as its first day.</summary>
        public DateTime Month { get; }

        /// <summary>Always <see cref="DaysInGrid"/> days, in date order from the first row's first day.</summary>
        public IReadOnlyList<MonthDay> Grid { get; }

        public int ActiveDays { get; }
        public int TotalMinutes { get; }
        public int TypicalDayMinutes { get; }
        public int BestWeekDays { get; }
        public CalendarFigures Figures =>
            new CalendarFigures(ActiveDays, TotalMinutes, TypicalDayMinutes, BestWeekDays);

        public bool HasPlayed => ActiveDays > 0;

        private MonthActivity(DateTime month, IReadOnlyList<MonthDay> grid, int activeDays, int totalMinutes,
                              int typicalDayMinutes, int bestWeekDays)
        {
            Month = month;
            Grid = grid;
            ActiveDays = activeDays;
            TotalMinutes = totalMinutes;
            TypicalDayMinutes = typicalDayMinutes;
            BestWeekDays = bestWeekDays;
        }

        /// <summary>
        /// The month laid out over its weeks, with what was played on each of its days.
        /// </summary>
        public static MonthActivity For(DateTime month, PlayDays days, DateTime today)
        {
            DateTime first = CalendarMonths.MonthOf(month);
            // The first row starts on the week start that holds the 1st; with six rows, every
            // month fits.
            DateTime firstRow = WeekActivity.WeekStartFor(first);

            MonthDay[] grid = new MonthDay[DaysInGrid];
            for (int i = 0; i < DaysInGrid; i++)
            {
                DateTime date = firstRow.AddDays(i);
                // Compared on year and month, so padding days from the neighbouring months are
                // marked out of the month.
                bool inMonth = date.Year == first.Year && date.Month == first.Month;

                // A missing PlayDays gives an empty month rather than an error.
                grid[i] = new MonthDay(date, days?.MinutesOn(date) ?? 0, inMonth);
            }

            // Every figure counts in-month days only, so padding days never add to totals or to
            // the best week.
            return new MonthActivity(first, grid, CountActive(grid), SumMinutes(grid), Typical(grid, today.Date), BestWeek(grid));
        }

        /// <summary>The busiest week of the month: the most played days in any one row.</summary>
        private static int BestWeek(IReadOnlyList<MonthDay> grid)
        {
            int best = 0;
            for (int row = 0; row < WeekRows; row++)
            {
                int danced = 0;
                for (int day = 0; day < 7; day++)
                {
                    // The grid is row-major: cell row*7+day is that day of that week.
                    MonthDay cell = grid[row * 7 + day];
                    if (cell.InMonth && cell.HasPlayed)
                    {
                        danced++;
                    }
                }

                if (danced > best)
                {
                    best = danced;
                }
            }
            return best;
        }

        private static int CountActive(IReadOnlyList<MonthDay> grid)
        {
            int active = 0;
            foreach (MonthDay day in grid)
            {
                if (day.InMonth && day.HasPlayed)
                {
                    active++;
                }
            }
            return active;
        }

        private static int SumMinutes(IReadOnlyList<MonthDay> grid)
        {
            int minutes = 0;
            foreach (MonthDay day in grid)
            {
                if (day.InMonth)
                {
                    minutes += day.Minutes;
                }
            }
            return minutes;
        }

        /// <summary>
        /// The minutes a typical played day of the month runs to, as TypicalDay reckons it as of today.
        /// </summary>
        private static int Typical(IReadOnlyList<MonthDay> grid, DateTime today)
        {
            // The average is left to TypicalDay and reckoned as of today, so the same month can
            // give a different figure on another day.
            TypicalDay typical = new TypicalDay(today);
            foreach (MonthDay day in grid)
            {
                if (day.InMonth && day.HasPlayed)
                {
                    typical.Add(day.Date, day.Minutes);
                }
            }
            return typical.Minutes;
        }
    }
}
