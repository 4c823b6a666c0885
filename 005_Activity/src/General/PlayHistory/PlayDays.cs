using System;
using System.Collections.Generic;
using System.Linq;
using Jaltador.Serializable;

namespace General.PlayHistory
{
    /// <summary>
    /// Which days of the calendar the player has actually played on.
    /// </summary>
    /// <remarks>
    /// Built once from the local date of each session
    /// (<see cref="HomeResult.LocalResultDate"/>), so asking about a day is a dictionary
    /// lookup.
    /// </remarks>
    public class PlayDays
    {
        private readonly Dictionary<DateTime, DayTotal> _byDate;
        private readonly List<DateTime> _playedDates;

        /// <summary>
        /// The days with play, earliest first.
        /// </summary>
        public IReadOnlyList<DateTime> PlayedDates => _playedDates;

        /// <summary>
        /// Display minutes over the whole history: the sum of <see cref="MinutesOn"/> over
        /// every played day.
        /// </summary>
        public int TotalMinutes { get; }

        /// <summary>
        /// The earliest played local date, or <c>null</c> with no play at all.
        /// </summary>
        public DateTime? FirstPlayedDate =>
            _playedDates.Count > 0 ? _playedDates[0] : null;

        private PlayDays(Dictionary<DateTime, DayTotal> byDate)
        {
            _byDate = byDate;
            // Sorted once so PlayedDates and FirstPlayedDate read earliest first without sorting
            // on every call.
            _playedDates = new List<DateTime>(byDate.Keys);
            _playedDates.Sort();

            // Every played day is a whole number (MinutesOn), so this is the integer sum
            // of those.
            int total = 0;
            foreach (var day in _playedDates)
                total += MinutesOn(day);
            TotalMinutes = total;
        }

        /// <summary>
        /// Builds the index from every saved activity session. No history is no play at
        /// all: no dates, not an error.
        /// </summary>
        public static PlayDays From(PlayHistoryData history)
        {
            return FromResults(history?.GetAllActivityResults());
        }

        /// <summary>
        /// Builds the index from the given sessions, each placed on its local date
        /// (<see cref="HomeResult.LocalResultDate"/>).
        /// </summary>
        public static PlayDays FromResults(IReadOnlyList<HomeResult> results)
        {
            var byDate = new Dictionary<DateTime, DayTotal>();
            if (results != null)
            {
                foreach (var result in results)
                {
                    // Sessions shorter than the threshold are not counted as play.
                    if (result.TimeToSuccess < PlayHistoryData.ValidResultTime)
                        continue;

                    var date = result.LocalResultDate;
                    // A missing date gives a default DayTotal of 0 minutes and 0 sessions, so the
                    // first session starts the count at 1.
                    byDate.TryGetValue(date, out var total);
                    byDate[date] = total.Plus(result.TimeToSuccess);
                }
            }

            return new PlayDays(byDate);
        }

        /// <summary>
        /// Display minutes played on the given local date: the sum over that day's
        /// sessions. Zero minutes when nothing was played that day.
        /// </summary>
        /// <remarks>
        /// The sessions are summed exactly first, and only the day's total is rounded.
        /// </remarks>
        public int MinutesOn(DateTime localDate)
        {
            // Keys are taken as plain dates, so the time of day on the argument is dropped before
            // the lookup.
            if (!_byDate.TryGetValue(localDate.Date, out var day))
                return 0;

            return WholeMinutes(day.RawMinutes, day.Sessions);
        }

        /// <summary>
        /// Recorded sessions on the given local date - what <see cref="MinutesOn"/> sums.
        /// <c>SessionsOn(d) &gt; 0</c> exactly when <c>MinutesOn(d) &gt; 0</c>.
        /// </summary>
        public int SessionsOn(DateTime localDate)
        {
            return _byDate.TryGetValue(localDate.Date, out var day) ? day.Sessions : 0;
        }

        /// <summary>
        /// Did the player play at all on the given local calendar day?
        /// </summary>
        public bool HasPlayedOn(DateTime localDate)
        {
            return SessionsOn(localDate) > 0;
        }

        /// <summary>
        /// A day's exact minutes rounded to whole minutes: zero with no sessions, and at
        /// least one minute when there was any.
        /// </summary>
        public static int WholeMinutes(double rawMinutes, int sessions)
        {
            if (sessions <= 0)
                return 0;

            // Ties round away from zero, e.g. 2.5 to 3; a day with any valid session shows at
            // least 1 minute even if it rounds to 0.
            return Math.Max(1, (int)Math.Round(rawMinutes, MidpointRounding.AwayFromZero));
        }

        /// <summary>
        /// A day's play while it is still being added: the exact minutes, and the count.
        /// </summary>
        /// <remarks>
        /// Rounding happens once, at <see cref="WholeMinutes"/>. <see cref="Plus"/> mutates nothing.
        /// </remarks>
        private readonly struct DayTotal
        {
            public double RawMinutes { get; }
            public int Sessions { get; }

            private DayTotal(double rawMinutes, int sessions)
            {
                RawMinutes = rawMinutes;
                Sessions = sessions;
            }

            public DayTotal Plus(TimeSpan length)
            {
                return new DayTotal(RawMinutes + length.TotalMinutes, Sessions + 1);
            }
        }
    }
}
