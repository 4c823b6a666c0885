/*
 * Tracks in-session time for a module's secondary badge categories, with one CategoryTimer per
 * secondary listed in BadgeVariables for the main module type. Callers add frame time to one or
 * several categories, read or overwrite totals, and ask whether a category is worth showing. That
 * check combines the session time with the live badge snapshot from BadgeManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using General.Configuration;
using Jaltador.Serializable;
using UnityEngine;

namespace General.Badges
{
    public class SecondaryCategoryManager
    {
        private TimeSpan MinTimeToDisplay => TimeSpan.FromSeconds(10);

        private readonly ModuleType _moduleType;
        private List<CategoryTimer> Timers { get; } = new List<CategoryTimer>();

        public SecondaryCategoryManager(ModuleType moduleType)
        {
            // Stored as the main module type so the secondaries match BadgeVariables' mapping.
            _moduleType = ModuleTypeHelper.GetMainModuleType(moduleType);

            List<BadgeCategory> categories = BadgeVariables.GetSecondaryCategoriesForModule(_moduleType);
            foreach (BadgeCategory category in categories)
            {
                Timers.Add(new CategoryTimer(category));
            }
        }

        public void UpdateTimerForCategory(BadgeCategory category)
        {
            // Time.deltaTime is read once, so each call adds a single frame's time.
            float time = Time.deltaTime;

            foreach (CategoryTimer timer in Timers.Where(t => t.Category == category))
            {
                timer.UpdateTimer(time);
                // Only the first matching timer is updated. A category with no timer falls through
                // to the throw.
                return;
            }

            throw new ArgumentException(
                $"{category} is not marked as a valid secondary for {this._moduleType}. Check that the secondaries are correctly defined in BadgeVariables");
        }

        public void UpdateTimersForCategories(List<BadgeCategory> categories)
        {
            float time = Time.deltaTime;

            // Categories without a timer are ignored here, unlike the single-category update.
            foreach (CategoryTimer timer in Timers.Where(c => categories.Contains(c.Category)))
            {
                timer.UpdateTimer(time);
            }
        }

        public TimeSpan GetTimeForCategory(BadgeCategory category)
        {
            CategoryTimer timer = Timers.FirstOrDefault(c => c.Category == category);
            if (timer == null)
            {
                throw new ArgumentException($"No timer found for {category}");
            }

            return timer.TotalTime;
        }

        public void SetTimeForCategory(BadgeCategory category, TimeSpan time)
        {
            foreach (CategoryTimer timer in Timers.Where(t => t.Category == category))
            {
                timer.TotalTime = time;
                return;
            }

            throw new ArgumentException(
                $"{category} is not marked as a valid secondary for {this._moduleType}. Check that the secondaries are correctly defined in BadgeVariables");
        }

        public bool ShouldDisplayCategory(BadgeCategory category)
        {
            BadgeInfoContainer badge = BadgeManager.Instance.GetSnapshotOfBadge(category);
            // Checks whether the session time would finish the current rung. For example, 15
            // minutes banked at a 20-minute rung plus 6 session minutes makes 21 > 20, so the
            // category shows. Exactly 20 does not pass this test.
            if (badge.TimeAccumulatedThisLevel + GetTimeForCategory(category) >
                BadgeVariables.TimeRequiredToUpgradeBadge(badge.BadgeType))
            {
                // the added time earns the badge a level up
                return true;
            }

            TimeSpan time = GetTimeForCategory(category);

            // the added time is large enough to count
            return time >= MinTimeToDisplay;
        }
    }
}
