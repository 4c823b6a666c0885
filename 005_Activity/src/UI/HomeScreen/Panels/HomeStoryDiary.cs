using System;
using System.Collections.Generic;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// Records the day each story was last told, so a home-screen round can tell a new story from one already told.
    /// </summary>
    /// <remarks>
    /// <para>
    /// <b>Entries are days, not instants</b>, so a story told yesterday is new again today.
    /// </para>
    /// <para>
    /// <b>Entries are kept per user</b>, together with the day each user first reached the home screen.
    /// </para>
    /// </remarks>
    public class HomeStoryDiary
    {
        /// <summary>
        /// The diary key for the arrival fact itself: the day a user last reached the home screen.
        /// </summary>
        private const string ArrivalEntry = "Arrival";

        private readonly Dictionary<string, DateTime> _days;
        private readonly Action<Dictionary<string, DateTime>> _save;

        /// <summary>
        /// Builds a diary over previously saved days.
        /// </summary>
        /// <param name="days">The days saved by an earlier run.</param>
        /// <param name="save">Called whenever a day actually changes - never for a repeat write of the same day.</param>
        public HomeStoryDiary(
            Dictionary<string, DateTime> days = null,
            Action<Dictionary<string, DateTime>> save = null)
        {
            _days = days ?? new Dictionary<string, DateTime>();
            _save = save;
        }

        /// <summary>
        /// Whether <paramref name="user"/> has ever reached the home screen.
        /// </summary>
        public bool HasEverArrived(int user) =>
            Read(user, ArrivalEntry) != default;

        /// <summary>
        /// Whether <paramref name="user"/>'s arrival at the home screen on <paramref name="today"/> is their first this day.
        /// </summary>
        public bool IsFirstArrivalToday(int user, DateTime today) =>
            Read(user, ArrivalEntry) != today.Date;

        /// <summary>
        /// Records that <paramref name="user"/> reached the home screen on <paramref name="today"/>.
        /// </summary>
        public void MarkArrival(int user, DateTime today) => Write(user, ArrivalEntry, today.Date);

        /// <summary>
        /// Whether <paramref name="story"/> was told to <paramref name="user"/> on <paramref name="today"/>.
        /// </summary>
        public bool WasToldToday(int user, string story, DateTime today) =>
            Read(user, story) == today.Date;

        /// <summary>
        /// Whether <paramref name="story"/> was last told to <paramref name="user"/> within the <paramref name="days"/> days up to <paramref name="today"/>.
        /// </summary>
        /// <remarks>
        /// A story with no record was never told.
        /// </remarks>
        public bool WasToldWithin(int user, string story, DateTime today, int days)
        {
            var last = Read(user, story);

            if (last == default)
            {
                return false;
            }

            // A last-told date in the future gives a negative elapsed count, which counts as not
            // within.
            var elapsed = (today.Date - last).Days;

            // With days = 3, stories told today or on either of the two previous days are within;
            // days of zero or less matches nothing.
            return elapsed >= 0 && elapsed < days;
        }

        /// <summary>
        /// The day <paramref name="story"/> was last told to <paramref name="user"/>, or <c>default</c> when it never was.
        /// </summary>
        public DateTime LastTold(int user, string story) => Read(user, story);

        /// <summary>
        /// Records that <paramref name="story"/> was told to <paramref name="user"/> on <paramref name="today"/>.
        /// </summary>
        public void MarkTold(int user, string story, DateTime today) => Write(user, story, today.Date);

        /// <summary>
        /// The day recorded against <paramref name="entry"/> for <paramref name="user"/>, or <c>default</c> when there is none.
        /// </summary>
        private DateTime Read(int user, string entry)
        {
            // Stored days are compared without time, because every write stores .Date.
            return _days.TryGetValue(Key(user, entry), out var day) ? day : default;
        }

        /// <summary>
        /// Records <paramref name="day"/> for <paramref name="entry"/>, saving immediately when it changed.
        /// </summary>
        private void Write(int user, string entry, DateTime day)
        {
            var key = Key(user, entry);

            // A repeat write of the same day does not save again.
            if (_days.TryGetValue(key, out var saved) && saved == day)
            {
                return;
            }

            _days[key] = day;
            // The saver gets the live dictionary itself, so it must copy the dictionary if it
            // keeps it.
            _save?.Invoke(_days);
        }

        /// <summary>
        /// Keyed per user and per entry, with the arrival record sharing the story namespace.
        /// </summary>
        private static string Key(int user, string entry) => $"{user}|{entry}";
    }
}
