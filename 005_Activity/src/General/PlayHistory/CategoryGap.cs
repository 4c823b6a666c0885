/*
 * Measures how long a badge category has gone without progress, counted in days on which the
 * player was active. It gathers the local dates of valid results and marks those on which some
 * result earned time in the category. It then walks back from the latest date until it reaches a
 * marked one.
 */
using System;
using System.Collections.Generic;
using General.Badges;
using Jaltador.Serializable;

namespace General.PlayHistory
{
    /// <summary>
    /// Counts the most recent active days on which a badge category earned nothing. Days without
    /// any valid play are not counted.
    /// </summary>
    public static class CategoryGap
    {
        public static int ActiveDaysWithout(IReadOnlyList<HomeResult> results, BadgeCategory category)
        {
            // No results, or the None category, count as no gap.
            if (results == null || category == BadgeCategory.None)
            {
                return 0;
            }

            var withCategory = new HashSet<DateTime>();
            var active = new HashSet<DateTime>();
            foreach (var result in results)
            {
                if (result == null || result.TimeToSuccess < PlayHistoryData.ValidResultTime)
                {
                    continue;
                }
                var date = result.LocalResultDate;
                active.Add(date);
                if (Touches(result, category))
                {
                    withCategory.Add(date);
                }
            }

            if (active.Count == 0)
            {
                return 0;
            }

            var days = new List<DateTime>(active);
            days.Sort();

            var gap = 0;
            // For example, active days 1, 2 and 4 with the category only on day 1 give 2. If no
            // day is marked, the gap equals the number of active days.
            for (var index = days.Count - 1; index >= 0; index--)
            {
                if (withCategory.Contains(days[index]))
                {
                    break;
                }
                gap++;
            }
            return gap;
        }

        private static bool Touches(HomeResult result, BadgeCategory category)
        {
            var progress = result.GetBadgeProgressOrFallback();
            if (progress == null)
            {
                return false;
            }

            foreach (var badge in progress)
            {
                // A badge counts only if it matches the category and its TimeEarned is above zero.
                if (badge != null && badge.Category == category && badge.TimeEarned > TimeSpan.Zero)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
