using General.PlayHistory;
using System;
using System.Collections.Generic;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// One sentence reading a <see cref="WeekActivity"/>, with the score and kind that
    /// <see cref="ActivityTileStoryTeller"/> weighs it by. The beats that fork on <i>when</i> do so
    /// in local time.
    /// </summary>
    public readonly struct ActivityTileStory : IPanelStory
    {
        private const string TermRoot = "HomeScreen/ActivityStage/Story/";

        /// <summary>
        /// <see cref="ActivityStoryType.PlayedToday"/> scores this less today's minutes. See
        /// <see cref="PlayedTodayScore"/>.
        /// </summary>
        const int PlayedTodayBase = 20;

        /// <summary>
        /// The lowest score <see cref="PlayedTodayScore"/> falls to.
        /// </summary>
        const int PlayedTodayFloor = 5;

        /// <summary>
        /// <see cref="ActivityStoryType.DaysActive"/>'s score once the count was already said today.
        /// </summary>
        const int CountSaidScore = 5;

        const int MinimumRunToPrompt = 2;

        public ActivityStoryType Type { get; }

        /// <summary>
        /// This week's day count, as it stands now.
        /// </summary>
        public int DaysActive { get; }
        public int TotalMinutes { get; }

        public HomeRoute Route => Type switch
        {
            ActivityStoryType.MonthDays => new(HomePanelId.Activity, HomeSubPageId.ActivityCalendar),
            ActivityStoryType.ActivitySessions => new(HomePanelId.Activity, HomeSubPageId.ActivityExerciseHistory),
            _ => new(HomePanelId.Activity, HomeSubPageId.None),
        };

        /// <summary>
        /// Draw picks by these scores. JustGettingStarted at 100 beats anything else in a candidate
        /// list. DayAdded, MonthDays, ActivitySessions and WeekStarted all score 30, so they tie
        /// and are drawn at random. For PlayedToday, 8 minutes today scores 12, and 15 or more
        /// minutes scores the floor of 5.
        /// </summary>
        public int Score => Type switch
        {
            ActivityStoryType.JustGettingStarted => 100,
            ActivityStoryType.RunPrompt => 35,

            ActivityStoryType.LastPush => 31,
            ActivityStoryType.DayAdded => 30,

            ActivityStoryType.MonthDays => 30,
            ActivityStoryType.ActivitySessions => 30,
            ActivityStoryType.WeekStarted => 30,

            ActivityStoryType.DayAhead => 26,
            ActivityStoryType.LastDay => 21,

            ActivityStoryType.PlayedToday => PlayedTodayScore,
            ActivityStoryType.DaysActive when CountSaidToday => CountSaidScore,
            _ => ActivityStoryScore.Total(Salience, Window),
        };

        // Shrinks as today's minutes grow, down to a floor.
        int PlayedTodayScore => Math.Max(PlayedTodayFloor, PlayedTodayBase - MinutesToday);

        /// <summary>
        /// Salience is always PlainCount here, so the fallback score differs only by window.
        /// </summary>
        ActivitySalience Salience => ActivitySalience.PlainCount;

        /// <summary>
        /// Only NothingYet gets the None window. Every other fallback beat scores as this week.
        /// </summary>
        ActivityWindow Window => Type != ActivityStoryType.NothingYet ? ActivityWindow.ThisWeek : ActivityWindow.None;

        public StoryKind Kind => Type switch
        {
            ActivityStoryType.DayAdded => StoryKind.New,
            ActivityStoryType.MonthDays => StoryKind.New,
            ActivityStoryType.ActivitySessions => StoryKind.New,

            ActivityStoryType.RunPrompt => StoryKind.Sticky,
            ActivityStoryType.WeekStarted => StoryKind.Sticky,
            ActivityStoryType.LastPush => StoryKind.Sticky,
            ActivityStoryType.LastDay => StoryKind.Sticky,
            ActivityStoryType.DayAhead => StoryKind.Sticky,
            _ => StoryKind.Default,
        };

        public bool IsNews => Kind == StoryKind.New;

        /// <summary>
        /// No beat of this tile carries a progress fraction.
        /// </summary>
        public float? Progress => null;

        /// <summary>
        /// DayAhead gets its ordinal appended, so two days played gives "DayAhead3". A single
        /// active day uses the singular key, which takes no argument.
        /// </summary>
        public string TermKey => Type switch
        {
            ActivityStoryType.JustGettingStarted => TermRoot + "JustGettingStarted",
            ActivityStoryType.RunPrompt => TermRoot + "RunPrompt",
            ActivityStoryType.WeekStarted => TermRoot + "WeekStarted",
            ActivityStoryType.LastPush => TermRoot + "LastPush",
            ActivityStoryType.LastDay => TermRoot + "LastDay",
            ActivityStoryType.DayAhead => TermRoot + "DayAhead" + DayAheadOrdinal,
            ActivityStoryType.PlayedToday => TodaySoFar.Term,
            ActivityStoryType.NothingYet => TermRoot + "NothingYet",
            ActivityStoryType.DayAdded => TermRoot + DayAddedKey,
            ActivityStoryType.MonthDays => TermRoot + "MonthDays",
            ActivityStoryType.ActivitySessions => TermRoot + "ActivitySessions",
            _ => TermRoot + (DaysActive == 1 ? "DaysActiveOne" : "DaysActiveMany"),
        };

        /// <summary>
        /// These arguments must match the keys TermKey picks. The singular DaysActive and DayAdded
        /// keys carry no number.
        /// </summary>
        public object[] FormatArgs => Type switch
        {
            ActivityStoryType.RunPrompt => new object[] { RunDays },
            ActivityStoryType.PlayedToday => TodaySoFar.Args,
            ActivityStoryType.DayAdded => DayAddedArgs,
            ActivityStoryType.MonthDays => new object[] { MonthDays },
            ActivityStoryType.ActivitySessions => new object[] { Sessions, new StoryTerm(ActivityTerm) },
            ActivityStoryType.DaysActive => DaysActive == 1 ? Array.Empty<object>() : new object[] { DaysActive },
            _ => Array.Empty<object>(),
        };

        /// <summary>
        /// A carried run with a positive length takes the key over the day count. The run's unit
        /// picks the days or weeks wording.
        /// </summary>
        string DayAddedKey => StreakCarried.Running > 0
            ? (StreakCarried.Unit == StreakUnit.Weeks ? "DayAddedStreakWeeks" : "DayAddedStreakDays")
            : (DaysActive == 1 ? "DayAddedOne" : "DayAddedMany");

        object[] DayAddedArgs => StreakCarried.Running > 0
            ? new object[] { StreakCarried.Running }
            : (DaysActive == 1 ? Array.Empty<object>() : new object[] { DaysActive });

        DurationFigure TodaySoFar => DurationFigure.Of(MinutesToday, TermRoot + "PlayedToday");

        public int RunDays { get; }
        public int MonthDays { get; }
        public string ActivityTerm { get; }
        public int Sessions { get; }
        public int MinutesToday { get; }
        public int DayAheadOrdinal { get; }
        public bool CountSaidToday { get; }
        public PlayStreak StreakCarried { get; }
        public int WeeksRunning { get; }

        /// <summary>
        /// The fact behind this beat, for the assistant's line to lead with. See
        /// <see cref="AssistantFactFor"/>.
        /// </summary>
        public string AssistantFact =>
            AssistantFactFor(Type, DaysActive, RunDays, WeeksRunning);

        /// <summary>
        /// The fact behind a beat of this tile, written out in plain words. Null for any beat with
        /// no such fact.
        /// </summary>
        public static string AssistantFactFor(ActivityStoryType type, int daysActive, int runDays, int weeksRunning)
        {
            switch (type)
            {
                case ActivityStoryType.WeekStarted:
                    // The line about past weeks is only added from two weeks running upward.
                    return weeksRunning >= 2
                        ? "A new week with nothing played yet. They have played in each of the last "
                            + weeksRunning + " weeks, and playing this week keeps that going."
                        : "A new week with nothing played yet.";

                case ActivityStoryType.DayAhead:
                    // daysActive + 1 matches the ordinal Build passes as dayAhead.
                    return daysActive + " " + (daysActive == 1 ? "day" : "days") + " played so far this week. "
                        + "Playing today would make it day " + (daysActive + 1) + ".";

                case ActivityStoryType.RunPrompt:
                    return "They have played " + runDays + " days in a row. Playing today keeps the run going.";

                case ActivityStoryType.DaysActive:
                    return "They have played on " + daysActive + " " + (daysActive == 1 ? "day" : "days")
                        + " this week so far.";

                case ActivityStoryType.LastPush:
                    return "Today is the last day of this week, and they have played on "
                        + daysActive + " " + (daysActive == 1 ? "day" : "days") + " of it so far.";

                case ActivityStoryType.LastDay:
                    return "Today is the last day of this week, and nothing has been played this week yet.";

                default:
                    return null;
            }
        }

        ActivityTileStory(ActivityStoryType type, int daysActive, int totalMinutes, int runDays = 0, int minutesToday = 0,
            int dayAhead = 0, bool countSaidToday = false, PlayStreak streakCarried = default, int weeksRunning = 0,
            int monthDays = 0, string activityTerm = null, int sessions = 0)
        {
            Type = type;
            DaysActive = daysActive;
            TotalMinutes = totalMinutes;
            RunDays = runDays;
            MinutesToday = minutesToday;
            DayAheadOrdinal = dayAhead;
            CountSaidToday = countSaidToday;
            StreakCarried = streakCarried;
            WeeksRunning = weeksRunning;
            MonthDays = monthDays;
            ActivityTerm = activityTerm;
            Sessions = sessions;
        }

        /// <summary>
        /// The longer of the runs that grew since last told — what rides along beneath a
        /// <see cref="ActivityStoryType.DayAdded"/> beat.
        /// </summary>
        static PlayStreak RunCarriedForward(in ActivityStoryFacts facts)
        {
            // If neither run grew, both sides are this zero run and the result has Running 0.
            // DayAdded then falls back to the day-count wording.
            var noRun = new PlayStreak(0, 0, StreakUnit.Days);
            var week = Grown(facts.Runs.Weeks, facts.RunWeeksAlreadyTold) ? facts.Runs.Weeks : noRun;
            var day = Grown(facts.Runs.Days, facts.RunDaysAlreadyTold) ? facts.Runs.Days : noRun;
            // Ties go to the weekly run.
            return week.Running >= day.Running ? week : day;
        }

        static bool Grown(PlayStreak run, int alreadyTold) =>
            run.Running > alreadyTold && run.Running >= ActivityStats.MinimumRunShown;

        /// <summary>
        /// The one sentence this arrival's facts call for.
        /// </summary>
        public static ActivityTileStory Build(in ActivityStoryFacts facts)
        {
            // A first arrival that has never played gets the welcome; without a week there is
            // nothing to say.
            var week = facts.Week;
            // The welcome is checked before the null week, so a brand-new player gets it even with
            // no week.
            if (facts.FirstArrivalEver && !facts.EverPlayed)
            {
                return new(ActivityStoryType.JustGettingStarted, 0, 0);
            }
            if (week == null)
            {
                // The default struct is returned, with every field zero or null.
                return default;
            }
            int daysActive = week.DaysActive;
            int totalMinutes = week.TotalMinutes;

            // A day added since last told, carrying whichever run grew with it.
            if (daysActive > facts.DaysAlreadyTold && facts.PlayedToday)
            {
                var carried = RunCarriedForward(in facts);
                return new(ActivityStoryType.DayAdded, daysActive, totalMinutes, streakCarried: carried);
            }

            if (!facts.PlayedToday)
            {
                // The run prompt comes only on the day's first arrival, and ahead of the Sunday
                // beats.
                if (facts.FirstArrivalToday && facts.Runs.Days.Running >= MinimumRunToPrompt)
                {
                    return new(ActivityStoryType.RunPrompt, daysActive, totalMinutes, runDays: facts.Runs.Days.Running);
                }
                // Sunday is handled as the week's last day.
                if (facts.Today == DayOfWeek.Sunday)
                {
                    // The last day of the week.
                    if (daysActive <= 0)
                    {
                        return new(ActivityStoryType.LastDay, 0, totalMinutes);
                    }
                    return new(ActivityStoryType.LastPush, daysActive, totalMinutes);
                }
                if (daysActive == 0)
                {
                    return new(ActivityStoryType.WeekStarted, 0, totalMinutes, weeksRunning: facts.Runs.Weeks.Running);
                }
                // With all 7 days played there is no day ahead, so this falls through to the
                // count.
                if (daysActive < 7)
                {
                    return new(ActivityStoryType.DayAhead, daysActive, totalMinutes, dayAhead: daysActive + 1);
                }
            }
            else if (!facts.MinutesSaidToday && facts.MinutesToday > 0)
            {
                // Today's minutes, once per day.
                return new(ActivityStoryType.PlayedToday, daysActive, totalMinutes, minutesToday: facts.MinutesToday);
            }

            // This is reached when the player played today but the week still counts no days.
            if (daysActive <= 0)
            {
                return new(ActivityStoryType.NothingYet, 0, totalMinutes);
            }

            return new(ActivityStoryType.DaysActive, daysActive, totalMinutes, countSaidToday: facts.CountSaidToday);
        }

        /// <summary>
        /// Every sentence worth drawing from on one arrival: the one <see cref="Build"/> picks, plus
        /// the month-days and sessions beats when <paramref name="moments"/> has them.
        /// </summary>
        public static IReadOnlyList<ActivityTileStory> Candidates(in ActivityStoryFacts facts, ActivityMoments moments = default)
        {
            var given = Build(in facts);
            // Build's pick always sits first, and Draw seeds its top score from index 0.
            var run = new List<ActivityTileStory> { given };

            // The welcome is told on its own.
            if (given.Type == ActivityStoryType.JustGettingStarted)
            {
                return run;
            }

            // The extra beats copy the given beat's counts, so DaysActive and TotalMinutes stay
            // consistent across candidates.
            if (moments.HasMonthDays)
            {
                run.Add(new(ActivityStoryType.MonthDays, given.DaysActive, given.TotalMinutes, monthDays: moments.MonthDays));
            }
            if (moments.HasSessions)
            {
                run.Add(new(ActivityStoryType.ActivitySessions, given.DaysActive, given.TotalMinutes, activityTerm: moments.ActivityTerm, sessions: moments.Sessions));
            }
            return run;
        }
    }
}
