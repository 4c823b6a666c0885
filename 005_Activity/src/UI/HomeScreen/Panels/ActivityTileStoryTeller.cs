using General.PlayHistory;
using System;
using System.Collections.Generic;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// Remembers what this device has already <i>told</i> on the Activity tile — the week's day
    /// count and runs last told, and which beats were said today in the diary.
    /// </summary>
    public class ActivityTileStoryTeller : PanelStoryTeller<ActivityTileStory>
    {
        public override HomePanelId Panel => HomePanelId.Activity;

        /// <summary>
        /// Diary entry for the day-count beat.
        /// </summary>
        public const string CountEntry = "ActivityCount";

        /// <summary>
        /// Diary entry for today's minutes, kept apart from <see cref="CountEntry"/> so neither
        /// beat limits the other.
        /// </summary>
        public const string MinutesEntry = "ActivityMinutes";

        readonly HomeStoryDiary _diary;
        readonly int _user;

        /// <summary>
        /// MinValue means no week has been seen yet. SyncWeek reads it to treat the first week as a
        /// baseline.
        /// </summary>
        DateTime _toldWeekStart = DateTime.MinValue;
        int _toldDays;
        bool _hasSeenRuns;
        int _toldRunDays;
        int _toldRunWeeks;

        public ActivityTileStoryTeller(HomeStoryDiary diary = null, int user = 0)
        {
            _diary = diary ?? new HomeStoryDiary(null, null);
            _user = user;
        }

        /// <summary>
        /// The sentence to show. When <paramref name="spendNews"/> is true it is recorded as told in
        /// this user's diary; when false, the beat already on screen is kept if it ties for the top
        /// score. "Today" is device-local.
        /// </summary>
        public ActivityTileStory Tell(WeekActivity week, PlayStreaks runs, PlayDays days, DateTime localNow, bool spendNews = true,
            ActivityMoments moments = default)
        {
            // Both syncs run before Facts, so the baselines are in place for this arrival's facts.
            SyncWeek(week);
            SyncRuns(runs);
            var facts = Facts(week, runs, days, localNow);
            var candidates = ActivityTileStory.Candidates(in facts, moments);
            // The on-screen beat is only favored when nothing is being spent.
            var told = Draw(candidates, !spendNews && HasCurrent ? Current.Type : default(ActivityStoryType?));
            if (spendNews)
            {
                // Spend runs after Draw, so this arrival was weighed against the previously told
                // values.
                Spend(week, runs, told, localNow);
            }
            return Told(told, spendNews);
        }

        /// <summary>
        /// Picks among the top-scoring candidates, favoring <paramref name="keep"/> when it is among
        /// them and otherwise drawing at random.
        /// </summary>
        static ActivityTileStory Draw(IReadOnlyList<ActivityTileStory> candidates, ActivityStoryType? keep = null)
        {
            // candidates is never empty, because Candidates always holds Build's pick.
            int top = candidates[0].Score;
            foreach (var candidate in candidates)
            {
                if (candidate.Score > top)
                {
                    top = candidate.Score;
                }
            }
            var tied = new List<ActivityTileStory>(candidates.Count);
            foreach (var candidate in candidates)
            {
                if (candidate.Score == top)
                {
                    tied.Add(candidate);
                }
            }
            if (keep.HasValue)
            {
                foreach (var candidate in tied)
                {
                    if (candidate.Type == keep.Value)
                    {
                        return candidate;
                    }
                }
            }
            // Among the tied beats with no kept match, one is chosen at random.
            return tied[HomeStoryRandom.Pick(tied.Count)];
        }

        ActivityStoryFacts Facts(WeekActivity week, PlayStreaks runs, PlayDays days, DateTime localNow)
        {
            var today = localNow.Date;
            return new(
                week,
                runs,
                localNow.DayOfWeek,
                days?.MinutesOn(today) ?? 0,
                days?.HasPlayedOn(today) ?? false,
                days?.PlayedDates.Count > 0,
                _toldDays,
                _diary.IsFirstArrivalToday(_user, today),
                !_diary.HasEverArrived(_user),
                _diary.WasToldToday(_user, CountEntry, today),
                _diary.WasToldToday(_user, MinutesEntry, today),
                _toldRunDays,
                _toldRunWeeks);
        }

        void Spend(WeekActivity week, PlayStreaks runs, ActivityTileStory story, DateTime localNow)
        {
            if (week != null)
            {
                _toldDays = week.DaysActive;
            }
            // The runs are recorded as told whichever beat won. Growth not shown on this arrival
            // is not carried to a later one.
            _toldRunDays = runs.Days.Running;
            _toldRunWeeks = runs.Weeks.Running;
            _diary.MarkArrival(_user, localNow);
            // Only the count and minutes beats write diary entries. The once-per-day checks in
            // Facts depend on these.
            switch (story.Type)
            {
                case ActivityStoryType.DaysActive:
                    _diary.MarkTold(_user, CountEntry, localNow);
                    break;
                case ActivityStoryType.PlayedToday:
                    _diary.MarkTold(_user, MinutesEntry, localNow);
                    break;
            }
        }

        void SyncRuns(PlayStreaks runs)
        {
            if (_hasSeenRuns)
            {
                return;
            }
            // First sync: the runs on file become the baseline rather than news.
            _toldRunDays = runs.Days.Running;
            _toldRunWeeks = runs.Weeks.Running;
            _hasSeenRuns = true;
        }

        /// <summary>
        /// The first week seen adopts its count as already told rather than announcing it; a new
        /// week after that starts from nothing told.
        /// </summary>
        void SyncWeek(WeekActivity week)
        {
            if (week == null || week.WeekStart == _toldWeekStart)
            {
                return;
            }
            // Only the very first week adopts its count as told. A later new week resets to 0, so
            // its first played day is news.
            _toldDays = _toldWeekStart == DateTime.MinValue ? week.DaysActive : 0;
            _toldWeekStart = week.WeekStart;
        }
    }
}
