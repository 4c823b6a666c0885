/*
 * Holds the authored badge and category data as an asset and looks entries up by their enum value.
 * Each lookup takes the first entry whose key matches and throws when none does, so every value
 * asked for needs an entry in the lists. The next-badge lookup relies on the badge enum's numeric
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

namespace General.Badges
{
    [CreateAssetMenu(menuName = "Jaltador/Badges/BadgeDataList")]
    public class BadgeDataList : ScriptableObject
    {
        [SerializeField] private List<BadgeData> _badgeData;
        [SerializeField] private List<BadgeCategoryData> _badgeCategoryData;

        public BadgeData GetDataForBadge(BadgeType type)
        {
            BadgeData data = _badgeData.FirstOrDefault(b => b.BadgeType == type);

            if (data == null)
            {
                throw new Exception($"No badge data found for {type.ToString()}");
            }

            return data;
        }

        private BadgeData GetDataForBadge(int badgeNumber)
        {
            return GetDataForBadge((BadgeType) badgeNumber);
        }

        [CanBeNull]
        public BadgeData GetNextBadgeAfterUpgrade(BadgeType currentBadge)
        {
            // The highest enum value ends the ladder and gives null. Any other value looks up the
            // value numbered one above it, which throws if the list has no entry for that value.
            BadgeType highestBadge = Enum.GetValues(typeof(BadgeType)).Cast<BadgeType>().Max();
            if (currentBadge == highestBadge)
            {
                return null;
            }

            return GetDataForBadge(((int) currentBadge) + 1);
        }

        public BadgeCategoryData GetDataForCategory(BadgeCategory category)
        {
            BadgeCategoryData data = _badgeCategoryData.FirstOrDefault(b => b.Category == category);

            if (data == null)
            {
                throw new Exception($"No category data found for {category.ToString()}");
            }

            return data;
        }
    }
}
