/*
 * Holds the calendar card's active days, total minutes, typical day's minutes and best span in
 * days as read-only values set once by the constructor.
 */
using Jaltador.Serializable;

namespace General.PlayHistory
{
    /// <summary>
    /// The calendar screen's summary card.
    /// </summary>
    public readonly struct CalendarFigures
    {
        public int ActiveDays { get; }
        public int TotalMinutes { get; }
        public int TypicalDayMinutes { get; }
        public int BestSpanDays { get; }

        public CalendarFigures(int activeDays, int totalMinutes, int typicalDayMinutes, int bestSpanDays)
        {
            ActiveDays = activeDays;
            TotalMinutes = totalMinutes;
            TypicalDayMinutes = typicalDayMinutes;
            BestSpanDays = bestSpanDays;
        }
    }
}
