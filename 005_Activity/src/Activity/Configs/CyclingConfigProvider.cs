/*
 * Converts cycling's single reaction-time level into seconds, both for play and for display, using
 * the same level table. Higher levels give shorter times.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Activity.Configs
{
    public class CyclingConfigProvider : ConfigProvider
    {
        public CyclingConfigProvider(IActivityLevel configLevel) : base(configLevel)
        {
        }

        /// <summary>
        /// Seconds per level, shrinking from 5 at level 1 to 1 at level 10; only keys 1..10 exist.
        /// </summary>
        private readonly Dictionary<int, float> _mapLevelToReactionTime = new Dictionary<int, float>()
        {
            {1, 5},
            {2, 4},
            {3, 3.66f},
            {4, 3.33f},
            {5, 3.0f},
            {6, 2.66f},
            {7, 2.33f},
            {8, 2f},
            {9, 1.5f},
            {10, 1f},
        };

        public override List<ConfigName> GetActivityConfigNames()
        {
            var activityConfigNames = new List<ConfigName>();
            activityConfigNames.Add(ConfigName.ReactionTime);
            return activityConfigNames;
        }

        /// <summary>
        /// Invariant culture keeps a dot as the decimal separator; any other name throws.
        /// </summary>
        public override string GetConfigValue(ConfigName configName)
        {
            return configName switch
            {
                ConfigName.ReactionTime => ReactionTime.ToString(CultureInfo.InvariantCulture),
                _ => throw new ArgumentOutOfRangeException(nameof(configName), configName, null)
            };
        }

        /// <summary>
        /// Formats the given level rather than the saved one, so level 9 shows "1.5s"; a level
        /// outside 1..10 throws.
        /// </summary>
        public override string GetConfigValueDisplayString(ConfigName configName, int level)
        {
            return configName switch
            {
                ConfigName.ReactionTime => $"{(_mapLevelToReactionTime[level]).ToString(CultureInfo.InvariantCulture)}s",
                _ => throw new ArgumentOutOfRangeException(nameof(configName), configName, null)
            };
        }

        public float ReactionTime
        {
            get
            {
                // Read through the activity level on each access, so a saved change takes effect
                // on the next read.
                var level = GetConfigLevel(ConfigName.ReactionTime);
                return _mapLevelToReactionTime[level];
            }
        }
    }
}
