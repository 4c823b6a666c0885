using System;
using System.Collections.Generic;
using System.Linq;
using General.PlayHistory;
using GlobalBehaviours;
using Jaltador.Serializable;
using UnityEngine;

namespace General.Badges
{
    public class BadgeManager : SingletonC<BadgeManager>
    {
        /// <summary>
        /// Badge data lives in the synced user save, so replacing it here replaces what gets saved.
        /// </summary>
        private BadgeHistoryContainer Data
        {
            get => Global.SyncedUserSaveData.Data.Badges;
            set => Global.SyncedUserSaveData.Data.Badges = value;
        }

        public event Action BadgeProgressChanged;

        private BadgeDataList _dataList;

        /// <summary>
        /// Every month the activities have been played.
        /// </summary>
        public List<BadgeMonthHistory> GetHistory()
        {
            EnsureDataLoaded();
            return Data.History;
        }

        private void EnsureDataLoaded()
        {
            if (_dataList == null)
            {
                _dataList = ResourceList.Load<BadgeDataList>(ResourceList.Asset.BadgeData_BadgeDataList);
            }

            // Runs on every access so a month that began while the app was open is picked up.
            Data.SetCurrentMonth();
        }

        private BadgeInfoContainer GetCurrentBadgeForCategory(BadgeCategory category)
        {
            EnsureDataLoaded();

            BadgeInfoContainer badge = Data.CurrentMonth.GetBadgeForCategory(category);
            return badge;
        }

        public BadgeInfoContainer GetSnapshotOfBadge(BadgeCategory category)
        {
            // Returns a copy so callers can't change the saved badge.
            return new BadgeInfoContainer(GetCurrentBadgeForCategory(category));
        }

        public List<BadgeInfoContainer> GetSnapshotOfAllBadges()
        {
            var result = new List<BadgeInfoContainer>();

            // for every category in BadgeCategory
            var categories = Enum.GetValues(typeof(BadgeCategory)).Cast<BadgeCategory>();
            foreach (BadgeCategory category in categories)
            {
                // None is not a real category and gets no badge.
                if (category == BadgeCategory.None)
                {
                    continue;
                }

                BadgeInfoContainer badge = this.GetSnapshotOfBadge(category);
                result.Add(badge);
            }

            return result;
        }

        public void ReportTimeEarned(BadgeProgress progress)
        {
            // Unlike the other members this skips EnsureDataLoaded, so the current month is not
            // rolled over first.
            Global.SyncedUserSaveData.Data.Badges.CurrentMonth.ReportTimeEarned(progress);

            BadgeProgressChanged?.Invoke();

        }

        /// <summary>
        /// Tells listeners the badge figures have changed, without reporting more time.
        /// </summary>
        public void NotifyProgressChanged()
        {
            BadgeProgressChanged?.Invoke();
        }

        public void ResetCurrentMonth()
        {
            EnsureDataLoaded();

            Data.CurrentMonth.ResetBadges();

            BadgeProgressChanged?.Invoke();
        }

        /// <summary>
        /// Pulls up the previous month's badge info if a new month has started since using the app. Call this on app startup/launch.
        /// </summary>
        /// <returns>True while the new month has not been marked as read and a previous month exists.</returns>
        public bool GetWasNewMonthStarted(out BadgeMonthHistory prevMonth)
        {
            EnsureDataLoaded();

            prevMonth = Data.GetPreviousMonth();

            // Needs both a freshly added month and an earlier one, so a first-ever month shows no
            // recap.
            bool wasStarted = Data.NewlyAddedCurrentMonth && prevMonth != null;
            return wasStarted;
        }

        public void MarkReadMonthlyRecap()
        {
            // Not saved here; the flag stays cleared only once the user save is written.
            Data.NewlyAddedCurrentMonth = false;
        }
    }
}
