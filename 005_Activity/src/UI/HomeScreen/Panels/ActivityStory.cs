using General.PlayHistory;
using System;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// The score a story gets when nothing more specific ranks it: its salience plus its window.
    /// </summary>
    public static class ActivityStoryScore
    {
        /// <summary>
        /// This is a plain sum of the two enums' numeric values. Renumbering either enum shifts the
        /// score of every beat that falls back to it.
        /// </summary>
        public static int Total(ActivitySalience salience, ActivityWindow window) => (int)salience + (int)window;
    }

    /// <summary>
    /// What an arrival is weighed on — everything <see cref="ActivityTileStory.Candidates"/> needs
    /// beyond a week and the streaks riding it.
    /// </summary>
    public readonly struct ActivityStoryFacts
    {
        public WeekActivity Week { get; }
        public PlayStreaks Runs { get; }
        public DayOfWeek Today { get; }
        public int MinutesToday { get; }
        public bool PlayedToday { get; }
        public bool EverPlayed { get; }
        public int DaysAlreadyTold { get; }
        public bool FirstArrivalToday { get; }
        public bool FirstArrivalEver { get; }
        public bool CountSaidToday { get; }
        public bool MinutesSaidToday { get; }

        /// <summary>
        /// Run days the player has already been told about. A run rides a
        /// <see cref="ActivityStoryType.DayAdded"/> beat only once it has grown past this.
        /// </summary>
        public int RunDaysAlreadyTold { get; }
        public int RunWeeksAlreadyTold { get; }

        /// <summary>
        /// These are thirteen positional arguments of repeated int and bool types. Swapping two of
        /// them still compiles, so callers must keep this order.
        /// </summary>
        public ActivityStoryFacts(WeekActivity week, PlayStreaks runs, DayOfWeek today, int minutesToday, bool playedToday, bool everPlayed, int daysAlreadyTold, bool firstArrivalToday, bool firstArrivalEver, bool countSaidToday, bool minutesSaidToday, int runDaysAlreadyTold, int runWeeksAlreadyTold)
        {
            Week = week;
            Runs = runs;
            Today = today;
            MinutesToday = minutesToday;
            PlayedToday = playedToday;
            EverPlayed = everPlayed;
            DaysAlreadyTold = daysAlreadyTold;
            FirstArrivalToday = firstArrivalToday;
            FirstArrivalEver = firstArrivalEver;
            CountSaidToday = countSaidToday;
            MinutesSaidToday = minutesSaidToday;
            RunDaysAlreadyTold = runDaysAlreadyTold;
            RunWeeksAlreadyTold = runWeeksAlreadyTold;
        }
    }
}
