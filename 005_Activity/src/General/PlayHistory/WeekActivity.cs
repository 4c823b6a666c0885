using System;
using System.Collections.Generic;
using System.Linq;

namespace General.PlayHistory
{
    // What the Home screen's weekly activity row shows: the days of one week,
    // derived from PlayDays. Days that have not happened yet in the current week
    // (after Today) are included and flagged as upcoming, so the row shows the
    // whole week rather than stopping at Today.
    public class WeekActivity
    {
        public const int DaysInWeek = 7;

        // The Monday that opens the week.
        public DateTime WeekStart { get; }

        // All seven days, including days that are yet to come this week, in week order.
        public IReadOnlyList<DayActivity> Days { get; }

        // The headline number: how many of these days had play at all.
        public int DaysActive => Days.Count(d => d.HasPlayed);

        /// <summary>
        /// Sum of each day's minutes across all seven days; upcoming days contribute their
        /// MinutesOn value, which is 0 when nothing is recorded.
        /// </summary>
        public int TotalMinutes => Days.Sum(d => d.Minutes);

        private WeekActivity(DateTime weekStart, IReadOnlyList<DayActivity> days)
        {
            WeekStart = weekStart;
            Days      = days;
        }

        // The Home screen's default: the week containing today.
        public static WeekActivity Current(PlayHistoryData history)
            => ForWeekContaining(TimeProvider.LocalNow, history);

        // Same, but over an already-built PlayDays, so a caller need not rebuild
        // it each time. Null reads as no play.
        public static WeekActivity Current(PlayDays days)
            => ForWeekContaining(TimeProvider.LocalNow, days);

        public static WeekActivity ForWeekContaining(DateTime localDate, PlayHistoryData history)
            => ForWeekContaining(localDate, PlayDays.From(history));

        /// <summary>
        /// Null days gives seven zero days. "Today" is read from the clock here, not from
        /// localDate, so a past or future week still flags days against the real current date.
        /// </summary>
        public static WeekActivity ForWeekContaining(DateTime localDate, PlayDays days)
        {
            DateTime weekStart = WeekStartFor(localDate);
            // Only the date part is kept, so the == and > checks compare whole days and ignore the
            // time of day.
            DateTime today     = TimeProvider.LocalNow.Date;

            DayActivity[] all = new DayActivity[DaysInWeek];
            for (int i = 0; i < DaysInWeek; i++)
            {
                DateTime date = weekStart.AddDays(i);
                all[i] = new DayActivity(
                    date,
                    days?.MinutesOn(date)  ?? 0,
                    days?.SessionsOn(date) ?? 0,
                    isToday: date == today,
                    isFuture: date > today);
            }

            return new WeekActivity(weekStart, all);
        }

        public static DateTime WeekStartFor(DateTime localDate)
        {
            DateTime day = localDate.Date;
            // DayOfWeek counts Sunday as 0; adding 6 mod 7 gives Monday 0 through Sunday 6.
            // Example: Sunday (0) gives 6, so the week starts six days earlier.
            int daysFromMonday = ((int)day.DayOfWeek + 6) % DaysInWeek;
            return day.AddDays(-daysFromMonday);
        }
    }
}
