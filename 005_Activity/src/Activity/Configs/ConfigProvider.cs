/*
 * Base for per-activity config providers, each of which turns levels from an IActivityLevel into
 * concrete config values and strings. Subclasses list their activity configs and format their
 * values. This base appends TimeOfPlay and builds name/value LevelConfig lists, taking the play
 * time from the current program. A static helper builds a throwaway provider pinned to one level,
 * so the configs at that level can be listed for a logged event.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using General.Configuration;
using General.Extensions;
using General.ProgramLoader;
using Jaltador.Serializable;
using General.Globals;

namespace Activity.Configs
{
    public abstract class ConfigProvider : IConfigProvider
    {
        protected ConfigProvider(IActivityLevel configLevel)
        {
            ConfigLevel = configLevel;
        }

        /// <summary>
        /// Source of levels: an ActivityLevel subclass passes itself, while AtLevel passes a
        /// FixedLevel.
        /// </summary>
        private IActivityLevel ConfigLevel { get; }

        protected int GetConfigLevel(ConfigName name)
        {
            return ConfigLevel.GetConfigLevel(name);
        }

        const int DefaultTimeOfPlay = 5;

        /// <summary>
        /// Get a list of all the activity and default (e.g. TimeOfPlay) configs.
        /// </summary>
        public List<LevelConfig> GetAllConfigs()
        {
            return GetAllConfigs(TimeOfPlay);
        }

        public List<LevelConfig> GetAllConfigs(TimeSpan timeOfPlay)
        {
            var configNames = GetAllConfigNames();
            var configs = new List<LevelConfig>();
            foreach (var configName in configNames)
            {
                // TimeOfPlay has no level-based value, so it is written as total minutes (90
                // seconds becomes "1.5"); other names go to the subclass.
                string value = configName == ConfigName.TimeOfPlay
                    ? timeOfPlay.TotalMinutes.ToString(CultureInfo.InvariantCulture)
                    : GetConfigValue(configName);

                LevelConfig levelConfig = new LevelConfig(configName.ToString(), value);
                configs.Add(levelConfig);
            }
            return configs;
        }

        /// <summary>
        /// Get a Configcontext of a module we need to log an event for 
        /// </summary>
        public static List<LevelConfig> AtLevel(ModuleType moduleType, int level, TimeSpan timeOfPlay)
        {
            // A module type without a provider throws ArgumentOutOfRangeException from ForModule.
            return ForModule(moduleType, new FixedLevel(level)).GetAllConfigs(timeOfPlay);
        }

        /// <summary>
        /// Returns the same level for every config name, clamped on construction, so 12 becomes 10
        /// and 0 becomes 1.
        /// </summary>
        private sealed class FixedLevel : IActivityLevel
        {
            private readonly int _level;

            public FixedLevel(int level)
            {
                _level = level.Clamp(ActivityLevel.MinLevel, ActivityLevel.MaxLevel);
            }

            public int GetConfigLevel(ConfigName config)
            {
                return _level;
            }
        }

        private static ConfigProvider ForModule(ModuleType moduleType, IActivityLevel level)
        {
            // Sub-module types are first reduced to their main type.
            return moduleType.GetMainModuleType() switch
            {
                ModuleType.Cycling => new CyclingConfigProvider(level),
                ModuleType.RockClimb => new RockClimbConfigProvider(level),
                ModuleType.Slalom => new SlalomConfigProvider(level),
                ModuleType.BallMaze => new BallMazeConfigProvider(level),
                ModuleType.Rafting => new RaftingConfigProvider(level),
                ModuleType.Temple => new TempleConfigProvider(level),
                ModuleType.Pickleball => new PickleballConfigProvider(level),
                _ => throw new ArgumentOutOfRangeException(nameof(moduleType), moduleType, "Not an activity")
            };
        }

        /// <summary>
        /// Falls back to 5 minutes when the current program has no duration.
        /// </summary>
        public TimeSpan TimeOfPlay => Singleton<ProgramManager>.Instance.Program.Duration ?? TimeSpan.FromMinutes(DefaultTimeOfPlay);

        public abstract List<ConfigName> GetActivityConfigNames();

        public abstract string GetConfigValue(ConfigName configName);

        public List<ConfigName> GetAllConfigNames()
        {
            // The shown subclasses build a new list on each call, so appending TimeOfPlay here
            // does not change later results.
            var activityConfigNames = GetActivityConfigNames();
            activityConfigNames.Add(ConfigName.TimeOfPlay);
            return activityConfigNames;
        }

        public abstract string GetConfigValueDisplayString(ConfigName configName, int level);
    }
}
