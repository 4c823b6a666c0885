/*
 * Rebuilds badge month history from stored activity results. Results are walked in the order play
 * history returns them, and a new month entry starts whenever a result's local year or month
 * differs from the one being filled. Each result's time to success is credited to its module's
 * primary category. That category comes from the playing user's current saved stance, read once
 * for every result.
 */
using System.Collections.Generic;
using Jaltador.Serializable;

namespace General.Badges
{
    public static class BadgeHistoryConverter
    {
        /// <summary>
        /// Rebuilt from each stored result's date and module.
        /// </summary>
        public static BadgeHistoryContainer GetBadgeHistoryFromPlayHistory()
        {
            var playHistory = new General.PlayHistory.PlayHistoryData(General.Globals.Singleton<PlayHistory.PlayHistoryManager>.Instance);
            List<HomeResult> results = playHistory.GetAllActivityResults();

            // The stance saved now is used for every result, including those played under another
            // stance.
            Globals.SimpleStance stance = GlobalBehaviours.Global.UserSettings.PlayingUser.SavedStance;

            var history = new List<BadgeMonthHistory>();
            BadgeMonthHistory currentMonth = null;

            foreach (HomeResult result in results)
            {
                // the local date is what the badges count by, so it is the one to group on
                System.DateTime date = result.LocalResultDate;

                if (currentMonth == null)
                {
                    currentMonth = new BadgeMonthHistory(date);
                }
                else if ((int) currentMonth.Month != date.Month || currentMonth.Year != date.Year)
                {
                    history.Add(currentMonth);
                    currentMonth = new BadgeMonthHistory(date);
                }

                BadgeCategory category = BadgeVariables.GetPrimaryCategoryForModule(result.ModuleType, stance);

                currentMonth.ReportTimeEarned(new BadgeProgress
                {
                    Category = category,
                    TimeEarned = result.TimeToSuccess
                });
            }

            // The last month is never closed inside the loop, so it is added here. With no
            // results, the container gets an empty list.
            if (currentMonth != null)
            {
                history.Add(currentMonth);
            }

            return new BadgeHistoryContainer(history);
        }
    }
}
