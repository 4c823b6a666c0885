/*
 * Exposes pickleball's one activity config, exertion difficulty, whose value is the saved level
 * itself rather than a table lookup. A 0.1..1 factor is derived from that level.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Activity;

namespace Activity.Configs {
    public class PickleballConfigProvider : ConfigProvider {
        public PickleballConfigProvider(IActivityLevel configLevel)
            : base(configLevel) { }

        public override List<ConfigName> GetActivityConfigNames() {
            var activityConfigNames = new List<ConfigName> {
                ConfigName.ExertionDifficulty
            };
            return activityConfigNames;
        }

        public override string GetConfigValue(ConfigName configName) {
            return configName switch {
                ConfigName.ExertionDifficulty => ExertionDifficulty.ToString(CultureInfo.InvariantCulture),
                _ => throw new ArgumentOutOfRangeException(nameof(configName), configName, null)
            };
        }

        public override string GetConfigValueDisplayString(ConfigName configName, int level) {
            // Exertion difficulty is shown as the bare level, so 4 becomes "4".
            string configValue = configName == ConfigName.ExertionDifficulty
                ? level.ToString(CultureInfo.InvariantCulture)
                : GetConfigValue(configName);
            return configName switch {
                ConfigName.TimeOfPlay => $"{configValue:F0} min",
                _ => configValue
            };
        }

        public int ExertionDifficulty => GetConfigLevel(ConfigName.ExertionDifficulty);

        /// <summary>
        /// Divides the level by 10, so level 1 gives 0.1 and level 10 gives 1.0, unlike the
        /// activity level's 0-based mod.
        /// </summary>
        public float DifficultyFactor => ExertionDifficulty / 10f;
    }
}
