using System;
using System.Collections.Generic;

namespace General.PlayHistory
{
    // One month of a calendar year, as the Home screen's year-at-a-time calendar needs
    // to show it. A small immutable record.
    public readonly struct YearMonth
    {
        public DateTime         Month       { get; }
        public int              ActiveDays  { get; }
        public int              Minutes     { get; }
        public MonthStanding    Standing    { get; }

        public bool HasPlayed => Standing == MonthStanding.Played;

        public YearMonth(DateTime month, int activeDays, int minutes, MonthStanding standing)
        {
            Month      = month;
            ActiveDays = activeDays;
            Minutes    = minutes;
            Standing   = standing;
        }
    }

    // One calendar year, on the Home screen's year-at-a-time calendar: its twelve months
    // in order, and the year's figures gathered from the same PlayDays.
    public class YearActivity
    {
        public const int MonthsInYear = 12;

        // January 1st of the year shown.
        public DateTime Year { get; }

        // All twelve months in order; a month after the current one reads as to come,
        // and any month before the first recorded play reads as before the start.
        public IReadOnlyList<YearMonth> Months { get; }

        // The year's figures.
        public CalendarFigures Figures { get; }

        // Whether any day of the year had play at all.
        public bool HasPlayed => Figures.ActiveDays > 0;

        private YearActivity(DateTime year, IReadOnlyList<YearMonth> months, CalendarFigures figures)
        {
            Year    = year;
            Months  = months;
            Figures = figures;
        }

        // The year containing the given date, "today" passed in so the standing can be
        // computed against a fixed date. Null days reads as no play for every month.
        public static YearActivity For(DateTime year, PlayDays days, DateTime today)
        {
            DateTime  yearStart         = CalendarMonths.YearOf(year);
            DateTime  currentMonth      = CalendarMonths.MonthOf(today);
            // Stays null when there is no PlayDays or no recorded play, and then no month can read
            // as before the start.
            DateTime? firstPlayedMonth  = days?.FirstPlayedDate is { } first
                ? CalendarMonths.MonthOf(first)
                : null;

            YearMonth[] months = new YearMonth[MonthsInYear];
            // Collects every played day of the year; its Minutes feeds the year's figures.
            TypicalDay  typicalDay = new TypicalDay(today);
            int  activeDays   = 0;
            int  minutes      = 0;
            // Despite its name, this holds the highest count of active days in any single month,
            // not minutes on a single day.
            int  bestDay      = 0;

            for (int i = 0; i < MonthsInYear; i++)
            {
                DateTime month   = yearStart.AddMonths(i);
                int      inMonth = DateTime.DaysInMonth(month.Year, month.Month);

                // Built from the same PlayDays as the year's figures, so a month can
                // never disagree with the year it belongs to.
                int monthActiveDays = 0;
                int monthMinutes    = 0;
                // Walks every calendar day; February gets 28 or 29 iterations depending on the
                // year.
                for (int d = 0; d < inMonth; d++)
                {
                    DateTime date = month.AddDays(d);
                    int dayMinutes = days?.MinutesOn(date) ?? 0;
                    // Zero-minute days count as not played, so they add nothing to activeDays or
                    // the typical day.
                    if (dayMinutes > 0)
                    {
                        monthActiveDays++;
                        monthMinutes += dayMinutes;
                        typicalDay.Add(date, dayMinutes);
                    }
                }

                months[i] = new YearMonth(month, monthActiveDays, monthMinutes,
                    StandingOf(month, monthActiveDays, currentMonth, firstPlayedMonth));

                activeDays += monthActiveDays;
                minutes    += monthMinutes;
                // Strictly greater, so on a tie the earlier month's count is kept; the value is
                // the same either way.
                if (monthActiveDays > bestDay)
                    bestDay = monthActiveDays;
            }

            return new YearActivity(yearStart, months, new CalendarFigures(activeDays, minutes, typicalDay.Minutes, bestDay));
        }

        // A month's standing, judged at month precision: played, still to come,
        // before the first recorded play, or without activity.
        private static MonthStanding StandingOf(
            DateTime month, int activeDays, DateTime currentMonth, DateTime? firstPlayedMonth)
        {
            // Played is checked first, so a month with play always reads as played even if it is
            // in the future or before the first recorded play.
            if (activeDays > 0)
                return MonthStanding.Played;

            // Month precision: the current month is never to come, even on its first day.
            if (month > currentMonth)
                return MonthStanding.ToCome;

            if (firstPlayedMonth.HasValue && month < firstPlayedMonth.Value)
                return MonthStanding.BeforeStart;

            return MonthStanding.NoActivity;
        }
    }
}
