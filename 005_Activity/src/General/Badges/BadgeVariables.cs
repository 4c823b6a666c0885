/*
 * Fixed badge rules: the minutes each rung needs to reach the next, the colour shown for each
 * rung, and which categories each module trains. Module lookups reduce a module to its main module
 * type first, so variants share their main type's categories. Slalom's primary category also
 * depends on stance. The per-category activity list is built by running every activity through the
 * primary mapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using General.Configuration;
using General.Globals;
using UnityEngine;
using UnityEngine.Assertions;

namespace General.Badges
{
    public static class BadgeVariables
    {
        #region Color

        private static Color NoBadgeColor => new Color(.6392157f, .6392157f, .6392157f); //163, 163, 163

        private static Color BronzeBadgeColor => new Color(.627451f, .2980392f, .07450981f); //160, 76, 19

        private static Color SilverBadgeColor => new Color(.3490196f, .3921569f, .4f); //89, 100, 102

        private static Color GoldBadgeColor => new Color(.9019608f, .6078432f, .04313726f); //230, 155, 11

        private static Color PlatinumBadgeColor => new Color(0.3805538f, 0.4700763f, 0.6144084f); //97, 120, 147

        private static Color DiamondBadgeColor => new Color(.4196078f, .6156863f, .6941177f); //107, 157, 177

        #endregion

        /// <summary>
        /// Minutes are counted within the current rung, not from the start. For example, New needs
        /// 10 minutes to step up, and every later rung needs 20.
        /// </summary>
        public static TimeSpan TimeRequiredToUpgradeBadge(BadgeType type)
        {
            return TimeSpan.FromMinutes(NumMinutesForBadgeUpgrade(type));
        }

        private static int NumMinutesForBadgeUpgrade(BadgeType type)
        {
            switch (type)
            {
                case BadgeType.New:
                    return 10;
                case BadgeType.Bronze:
                    return 20;
                case BadgeType.Silver:
                    return 20;
                case BadgeType.Gold:
                    return 20;
                case BadgeType.Platinum:
                // Diamond and any unnamed value fall through to the same 20 minutes.
                case BadgeType.Diamond:
                default:
                    return 20;
            }
        }

        /// <summary>
        /// Gets the primary category for a module based on stance settings.
        /// Slalom counts as Legs when standing and as Core otherwise.
        /// </summary>
        public static BadgeCategory GetPrimaryCategoryForModule(ModuleType moduleType, Globals.SimpleStance stance)
        {
            // Variants are mapped to their main module type first, so they get the same category
            // as it.
            ModuleType mainModuleType = ModuleTypeHelper.GetMainModuleType(moduleType);

            switch (mainModuleType)
            {
                case ModuleType.Cycling:
                    // Legs
                    return BadgeCategory.Legs;
                case ModuleType.Rafting:
                    // Arms
                    return BadgeCategory.Arms;
                case ModuleType.Slalom:
                    // Standing: Legs, otherwise: Core
                    if (stance == SimpleStance.Standing)
                    {
                        return BadgeCategory.Legs;
                    }
                    return BadgeCategory.Core;
                case ModuleType.Temple:
                    return BadgeCategory.Cognitive;
                case ModuleType.BallMaze:
                    return BadgeCategory.Core;
                case ModuleType.Pickleball:
                    // Arms
                    return BadgeCategory.Arms;
                case ModuleType.RockClimb:
                    // Legs
                    return BadgeCategory.Legs;
                case ModuleType.SitToStand:
                    // Legs
                    return BadgeCategory.Legs;
                // Modules not listed have no primary category.
                default:
                    return BadgeCategory.None;
            }
        }

        /// <summary>
        /// Builds a new list on each call, so callers may change it. Modules without secondaries,
        /// such as BallMaze and SitToStand, get an empty list.
        /// </summary>
        public static List<BadgeCategory> GetSecondaryCategoriesForModule(ModuleType moduleType)
        {
            ModuleType mainModuleType = ModuleTypeHelper.GetMainModuleType(moduleType);

            switch (mainModuleType)
            {
                case ModuleType.Cycling:
                    return new List<BadgeCategory> {BadgeCategory.Arms};
                case ModuleType.Rafting:
                    return new List<BadgeCategory> {BadgeCategory.Core};
                case ModuleType.Slalom:
                    return new List<BadgeCategory> {BadgeCategory.Core};
                case ModuleType.Temple:
                    return new List<BadgeCategory>
                        {BadgeCategory.Legs, BadgeCategory.Arms, BadgeCategory.Core,};
                case ModuleType.RockClimb:
                    return new List<BadgeCategory> {BadgeCategory.Arms};
                case ModuleType.Pickleball:
                    return new List<BadgeCategory> {BadgeCategory.Legs};
                default:
                    return new List<BadgeCategory>();
            }
        }

        public static Color GetUIColorForBadgeType(BadgeType type)
        {
            switch (type)
            {
                case BadgeType.New:
                    return NoBadgeColor;
                case BadgeType.Bronze:
                    return BronzeBadgeColor;
                case BadgeType.Silver:
                    return SilverBadgeColor;
                case BadgeType.Gold:
                    return GoldBadgeColor;
                case BadgeType.Platinum:
                    return PlatinumBadgeColor;
                case BadgeType.Diamond:
                    return DiamondBadgeColor;
                // Values outside the six named rungs throw rather than getting a colour.
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        /// <summary>
        /// Walks every ModuleType, keeps only those ModuleTypeHelper calls activities, and matches
        /// their stance-dependent primary category. For example, Slalom joins Legs when standing
        /// and Core otherwise.
        /// </summary>
        public static List<ModuleType> GetActivitiesForPrimaryCategory(BadgeCategory primaryCategory, SimpleStance stance)
        {
            var activities = new List<ModuleType>();

            var types = Enum.GetValues(typeof(ModuleType)).Cast<ModuleType>();
            foreach (ModuleType type in types)
            {
                if (!ModuleTypeHelper.IsActivity(type))
                {
                    continue;
                }

                BadgeCategory category = GetPrimaryCategoryForModule(type, stance);
                if (category != BadgeCategory.None && primaryCategory == category)
                {
                    activities.Add(type);
                }
            }

            // Flags a category with no activity under this stance. Asking for None always finds
            // nothing, because None is filtered out above.
            Assert.IsTrue(activities.Count > 0);

            return activities;
        }
    }
}
