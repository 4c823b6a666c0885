/*
 * Stores and adjusts per-config difficulty levels, from 1 to 10, for one activity. It reads and
 * writes them in the synced user save data, under the subclass's group name and each config's
 * name. A level missing from the save is seeded from the assessment-based starting level and
 * written back, so later reads return the same value. The subclass supplies the config provider
 * whose names define which configs belong to the activity. TimeOfPlay is stripped from that list
 * before bulk reads, sets or changes. Exertion ratings become a level delta that is applied to
 * every config at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using General.Configuration;
using General.Extensions;
using GlobalBehaviours;
using JetBrains.Annotations;
using UnityEngine;

namespace Activity.Configs
{
    public abstract class ActivityLevel : IActivityLevel
    {
        /// <summary>
        /// Supplies the level for configs that have no saved value yet.
        /// </summary>
        private readonly IStartingActivityLevel _startingLevel = new AssessmentLevel();
        private ActivityLevelAdjustmentAlgorithm LevelAdjuster { get; } = new ActivityLevelAdjustmentAlgorithm();
        protected abstract IConfigProvider ConfigProvider { get; }
        /// <summary>
        /// Live reference into the save data, nested as group name, then config name, then level;
        /// writes below mutate it directly.
        /// </summary>
        private Dictionary<string, Dictionary<string, int>> SavedConfigs => Global.SyncedUserSaveData.Data.ActivityConfigs.Configs;

        public const int MinLevel = 1;
        public const int MaxLevel = 10;
        public abstract ModuleType ModuleType { get; }
        public abstract string ConfigSaveKeyGroupName { get; }

        /// <summary>
        /// The first use of any activity level type fills the registry of levels; the registry's
        /// own guard keeps this from adding duplicates.
        /// </summary>
        static ActivityLevel()
        {
            ActivityLevelList.InitAndValidate();
        }

        public int GetConfigLevel(ConfigName config)
        {
            CheckConfigBelongsToActivity(config);
            
            int level;
            string configKey = config.ToString();
            // Both the group dictionary and the config entry must exist. A stored value outside
            // 1..10 is clamped on read (14 comes back as 10), which keeps the providers'
            // level-keyed lookups valid.
            if(SavedConfigs.TryGetValue(ConfigSaveKeyGroupName, out Dictionary<string, int> configs) &&
               configs.TryGetValue(configKey, out int savedLevel))
            {
                level = savedLevel.Clamp(MinLevel, MaxLevel);
            }
            else
            {
                // The seeded level is written back so the next read finds it instead of
                // recomputing the starting level.
                level = _startingLevel.GetActivityStartingLevel();
                SaveConfigLevel(config, level);
            }

            return level;
        }

        /// <summary>
        /// Maps the level linearly onto 0..1: level 1 gives 0, level 10 gives 1, and level 4 gives
        /// 3/9 ≈ 0.33.
        /// </summary>
        public float GetConfigLevelMod(ConfigName config)
        {
            // config in-range should be guaranteed by the config key
            return (GetConfigLevel(config) - MinLevel) / (float) (MaxLevel - MinLevel);
        }
        
        public int GetDifficultyLevel()
        {
            List<ConfigName> activityConfigNames = GetActivityConfigNames();
            if (activityConfigNames.Count == 0)
            {
                return MinLevel;
            }
            // Rounds the mean of the levels with Unity's round-half-to-even, so levels 3 and 4
            // give 4 but levels 2 and 3 give 2. Reading the levels may also seed and save missing
            // ones.
            return Mathf.RoundToInt((float)activityConfigNames.Average(GetConfigLevel));
        }

        public void SaveConfigLevel(ConfigName config, int level)
        {
            CheckConfigBelongsToActivity(config);
            
            // Out-of-range input is clamped rather than rejected, so 0 is stored as 1.
            level = level.Clamp(MinLevel, MaxLevel);

            // The config key should guarantee the config in SavedConfigs
            SavedConfigs.TryAdd(ConfigSaveKeyGroupName, new Dictionary<string, int>());
            SavedConfigs[ConfigSaveKeyGroupName][config.ToString()] = level;
        }
        
        public List<ConfigName> GetActivityConfigNames()
        {
            List<ConfigName> activityConfigNames = ConfigProvider.GetActivityConfigNames();
            // Remove drops only the first occurrence of TimeOfPlay.
            if (activityConfigNames.Any(c => c == ConfigName.TimeOfPlay))
            {
                activityConfigNames.Remove(ConfigName.TimeOfPlay);
            }

            return activityConfigNames;
        }

        protected virtual void ChangeConfigLevelsBy(int deltaLevel)
        {
            // This iterates the activity's names with TimeOfPlay removed.
            foreach(ConfigName configName in GetActivityConfigNames())
            {
                ChangeConfigLevelBy(configName, deltaLevel);
            }
        }

        /// <summary>
        /// Reads the current level, seeding it if absent, then adds the delta and clamps: level 2
        /// with delta -2 gives 0, which is stored as 1.
        /// </summary>
        protected void ChangeConfigLevelBy(ConfigName config, int deltaLevel)
        {
            CheckConfigBelongsToActivity(config);
            
            int level = GetConfigLevel(config);
            level = (level + deltaLevel).Clamp(MinLevel, MaxLevel);
            SaveConfigLevel(config, level);
        }

        /// <summary>
        /// Validate that the config key belongs to the activity
        /// </summary>
        private void CheckConfigBelongsToActivity(ConfigName config)
        {
            // AllConfigs is accepted without a provider check.
            if (config == ConfigName.AllConfigs)
                return;
            
            // Compares against the full name list, which includes TimeOfPlay, so TimeOfPlay
            // passes. An unlisted config only logs an error, and the caller carries on.
            var any = ConfigProvider.GetAllConfigNames().Any(c => c == config);
            if (!any)
            {
                Debug.LogErrorFormat("Config is not listed for this activity: {0}", config);
            }
        }

        /// <summary>
        /// Returns the requested delta, not the change actually applied: a config at 9 rated
        /// VeryEasy (+2) is saved as 10, yet 2 is returned.
        /// </summary>
        public int UpdateDifficultyLevel(RPEValue ratePerceivedExertion)
        {
            int adjustment = LevelAdjuster.GetLevelAdjustment(ratePerceivedExertion);
            ChangeConfigLevelsBy(adjustment);

            return adjustment;
        }
        
        public void SetDifficultyLevel(int difficultyLevel)
        {
            // Unlike SaveConfigLevel, an out-of-range overall level throws instead of being
            // clamped.
            if (difficultyLevel < MinLevel || difficultyLevel > MaxLevel)
            {
                throw new ArgumentOutOfRangeException($"{difficultyLevel} is not a valid difficulty level to set overall");
            }
            
            // Every activity config except TimeOfPlay gets the same level.
            foreach (ConfigName configName in GetActivityConfigNames())
            {
                SaveConfigLevel(configName, difficultyLevel);
            }
        }
    }
}
