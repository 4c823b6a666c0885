/*
 * Turns the ball maze's single trunk-flexion level into the fraction used in play and into display
 * text. The live value and the display string look up the same level-to-fraction table. The live
 * value takes its level from the activity level passed to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Activity.Configs
{
    public class BallMazeConfigProvider : ConfigProvider
    {
        public BallMazeConfigProvider(IActivityLevel configLevel) : base(configLevel)
        {
        }

        /// <summary>
        /// Keyed by every level from 1 to 10; a level outside this range fails the lookup with
        /// KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<int, float> _mapLevelToTrunkFlexDifficulty = new Dictionary<int, float>()
        {
            //0-100% width size of the board. So 70% means it has to be within the middle 70% of the board
            {1, 0},
            {2, 0.1f},
            {3, 0.2f},
            {4, 0.3f},
            {5, 0.4f},
            {6, 0.5f},
            {7, 0.63f},
            {8, 0.75f},
            {9, 0.87f},
            {10, 1f},
        };

        public override List<ConfigName> GetActivityConfigNames()
        {
            var activityConfigNames = new List<ConfigName>();
            activityConfigNames.Add(ConfigName.TrunkFlexionDifficulty);
            return activityConfigNames;
        }

        /// <summary>
        /// Invariant culture keeps the decimal point a dot whatever the device locale; names other
        /// than trunk flexion throw.
        /// </summary>
        public override string GetConfigValue(ConfigName configName)
        {
            return configName switch
            {
                ConfigName.TrunkFlexionDifficulty => TrunkFlexionDifficulty.ToString(CultureInfo.InvariantCulture),
                _ => throw new ArgumentOutOfRangeException(nameof(configName), configName, null)
            };
        }

        /// <summary>
        /// Formats the level argument rather than the saved one, so any level can be shown, not
        /// only the current one. Level 1 shows "0%" and level 10 shows "100%".
        /// </summary>
        public override string GetConfigValueDisplayString(ConfigName configName, int level)
        {
            return configName switch
            {
                ConfigName.TrunkFlexionDifficulty => $"{(_mapLevelToTrunkFlexDifficulty[level] * 100).ToString(CultureInfo.InvariantCulture)}%",
                _ => throw new ArgumentOutOfRangeException(nameof(configName), configName, null)
            };
        }

        public float TrunkFlexionDifficulty
        {
            get
            {
                // Both ActivityLevel and FixedLevel clamp to 1..10, so this key is always in the
                // table.
                var level = GetConfigLevel(ConfigName.TrunkFlexionDifficulty);
                return _mapLevelToTrunkFlexDifficulty[level];
            }
        }
    }
}
