using System;
using System.Collections.Generic;
using System.Linq;
using General.Badges;
using General.Configuration;
using General.Extensions;
using General.Globals;
using General.PlayHistory;
using GlobalBehaviours;
using Jaltador.Serializable;
using UI.ActivitySelection;

namespace UI.ActivitySelection.ActivityProgram
{
    /// <summary>
    /// Builds and persists the daily plan of three activities for one stance. A plan is reused only
    /// while both its local date and its stance match, so changing stance mid-day replaces today's
    /// plan.
    /// </summary>
    public class DailyProgramManager
    {
        private const int NumActivitiesInProgram = 3;
        private readonly ActivityDataList _dataList;
        private readonly SimpleStance _stance;

        public DailyProgramManager(ActivityDataList dataList, SimpleStance stance)
        {
            _dataList = dataList;
            _stance = stance;
        }

        public SimpleStance Stance => _stance;

        private readonly BadgeManager _badgeManager = SingletonC<BadgeManager>.Instance;
        private readonly bool _isSubscribed = Singleton<GlobalBehaviour>.Instance.IAPManager.IsPremium;
        private readonly PlayHistoryData _playHistory = new(Singleton<PlayHistoryManager>.Instance);

        public List<ModuleType> GetRemainingActivitiesForToday()
        {
            var todayActivities = GetAllActivitiesForToday();
            var remainingActivities = new List<ModuleType>();

            foreach (var activity in todayActivities)
                if (!_playHistory.GetActivityPlayedToday(activity))
                    remainingActivities.Add(activity);

            return remainingActivities;
        }

        /// <summary>
        /// Modifies SaveData!
        /// Used for single source of truth for all activities for today.
        /// If the daily program we loaded differs from the current date or stance (or never created one), creates & saves a new full daily program of all 3 activities.
        /// </summary>
        public List<ModuleType> GetAllActivitiesForToday()
        {
            var dailyProgram = Global.SyncedUserSaveData.Data.DailyProgram;

            // The saved time is UTC and is compared by local calendar day, so the plan rolls over
            // at local midnight, not at UTC midnight.
            var dailyProgramIsFromToday = dailyProgram.DateTimeUtc.ToLocalTime().Date == DateTime.Today;
            var dailyProgramHasMatchingStance = dailyProgram.Stance == _stance;

            // If daily program exists and has today's date AND the same stance, return the current set of activities.
            if (dailyProgramIsFromToday && dailyProgramHasMatchingStance)
                return dailyProgram.Activities;

            // If we reach here, make a new daily program, save it and return that program's list of activities.
            var newDailyProgram = GetNewDailyProgram();
            // This writes to the synced save data, so any stance change or new day overwrites the
            // stored plan before returning it.
            Global.SyncedUserSaveData.Data.DailyProgram = newDailyProgram;

            return newDailyProgram.Activities;
        }

        /// <summary>
        /// Returns a new daily program of all 3 activities matching the program state.
        /// </summary>
        public DailyProgram GetNewDailyProgram()
        {
            var dailyProgramActivities = new List<ModuleType>();

            // If the user has never played any activities, return first time program.
            var playHistory = _playHistory.GetAllActivityResults();

            // A player with no recorded results gets the fixed starter plan, which skips posture
            // and subscription filtering entirely.
            if (playHistory.Count == 0)
                return DetermineFirstTimeProgram();

            var sortedBadges = _badgeManager.GetSnapshotOfAllBadges();

            // Least total time first, so the least-practised badge categories fill the plan. Each
            // category contributes at most one activity, so a plan has three distinct categories
            // when at least three yield an eligible pick.
            foreach (var badge in sortedBadges.OrderBy(s => s.TotalTime).Select(s => s.BadgeCategory))
            {
                var activities = BadgeVariables.GetActivitiesForPrimaryCategory(badge, _stance);

                var picked = DetermineBestEligibleActivity(activities);

                // Categories with nothing eligible are skipped rather than padded, so the plan can
                // hold fewer than three activities if too few categories qualify.
                if (picked != ModuleType.None)
                    dailyProgramActivities.Add(picked);

                if (dailyProgramActivities.Count == NumActivitiesInProgram)
                    break;
            }

            return new DailyProgram(dailyProgramActivities, _stance);
        }

        private DailyProgram DetermineFirstTimeProgram()
        {
            var activities = new List<ModuleType>();

            activities.Add(ModuleType.Slalom);
            activities.Add(ModuleType.Rafting);
            activities.Add(ModuleType.Temple);

            return new DailyProgram(activities, _stance);
        }

        /// <returns>Returns a random activity that is playable and available in the current stance, or ModuleType.None if there is none.</returns>
        private ModuleType DetermineBestEligibleActivity(List<ModuleType> activities)
        {
            var eligible = new List<ModuleType>();

            foreach (var activity in activities)
            {
                // With stance Standing every playable tile qualifies; with Sitting a tile must also be
                // marked available in sitting. Any other stance value matches nothing, giving
                // None.
                var hasActivity = _dataList.TileDataList.Any(d => d.Type == activity && d.IsPlayable(_isSubscribed) &&
                                                         (_stance == SimpleStance.Standing ||
                                                          (_stance == SimpleStance.Sitting && d.AvailableInSitting)));

                // Only keep activities that are playable and available in the current stance.
                if (hasActivity)
                    eligible.Add(activity);
            }

            // If there are no valid activities, return None.
            if (eligible.Count == 0)
                return ModuleType.None;

            // A random pick means regenerating the plan on the same day can produce different
            // activities; persisting it keeps the day stable.
            return eligible.Random();
        }
    }
}
