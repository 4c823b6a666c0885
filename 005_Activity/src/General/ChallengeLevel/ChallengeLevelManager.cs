/*
 * Keeps one challenge-difficulty record per main module in the synced user save data, keyed by the
 * module's enum name. GetChallengeLevelForModule maps the module to its main module, loads the
 * record, and if none exists builds one from the activity level's default difficulty and saves it
 * at once. Each setter and each increase or decrease reads through that getter, changes the
 * container, and writes it back. ChallengeLevelSaveData keeps no copy of its own and goes to the
 * global save object on every access.
 */
using System.Collections.Generic;
using General.Configuration;
using Jaltador.Serializable;

namespace General.ChallengeLevel
{
    public class ChallengeLevelManager : SingletonC<ChallengeLevelManager>
    {
        private ChallengeLevelSaveData _saveData;

        /// <summary>
        /// Created on first use; the wrapper only forwards to the global save object, so a fresh
        /// instance sees the same data.
        /// </summary>
        private ChallengeLevelSaveData SaveData => _saveData ?? (_saveData = new ChallengeLevelSaveData());

        public ChallengeLevelContainer GetChallengeLevelForModule(ModuleType moduleType)
        {
            // Submodules collapse onto their main module here, so they share one stored record.
            moduleType = ModuleTypeHelper.GetMainModuleType(moduleType);
            var ret = SaveData.LoadChallengeLevel(moduleType);
            // A record whose ModuleType is None counts as unset and is replaced with a default
            // one.
            if (ret == null || ret.ModuleType == ModuleType.None)
            {
                ret = CreateChallengeLevelForModule(moduleType);
                SaveData.SaveChallengeLevel(ret);
            }

            return ret;
        }

        private ChallengeLevelContainer CreateChallengeLevelForModule(ModuleType moduleType)
        {
            var activityLevel = global::Activity.Configs.ActivityLevelList.GetActivityLevelForModule(moduleType);
            if (activityLevel == null)
            {
                // When no activity level is configured for the module, this exception reaches
                // every public method, since each one goes through the getter.
                throw new System.NotImplementedException(string.Format("No activity level found for {0}", moduleType));
            }
            var defaultDifficulty = activityLevel.GetDifficultyLevel();
            var ret = new ChallengeLevelContainer(moduleType, defaultDifficulty);
            return ret;
        }
        
        public void SetSelectedLevel(ModuleType moduleType, int level, UserType userType)
        {
            moduleType = ModuleTypeHelper.GetMainModuleType(moduleType);
            ChallengeLevelContainer challengeLevel = GetChallengeLevelForModule(moduleType);
            challengeLevel.SetSelectedDifficulty(level, userType);
            SaveData.SaveChallengeLevel(challengeLevel);
        }
        
        /// <summary>
        /// No module mapping happens here, but the getter maps it and the container carries the
        /// main ModuleType, so the save lands on the same key.
        /// </summary>
        public void SetLevelAndMax(ModuleType moduleType, int level, UserType userType)
        {
            ChallengeLevelContainer challengeLevel = GetChallengeLevelForModule(moduleType);
            challengeLevel.SetMaxUnlockedDifficulty(level);
            challengeLevel.SetSelectedDifficulty(level, userType);
            SaveData.SaveChallengeLevel(challengeLevel);
        }

        public void IncreaseChallengeLevel(ModuleType moduleType, UserType userType)
        {
            int level = GetChallengeLevelForModule(moduleType).GetSelectedDifficulty(userType);
            // Example: selected 3 becomes 4, and 4 is stored as both the unlocked maximum and the
            // selected level.
            level++;
            SetLevelAndMax(moduleType, level, userType);
        }

        public void DecreaseChallengeLevel(ModuleType moduleType, UserType userType)
        {
            int level = GetChallengeLevelForModule(moduleType).GetSelectedDifficulty(userType);
            // Example: selected 3 becomes 2; only the selection changes and the unlocked maximum
            // stays as it is.
            level--;
            SetSelectedLevel(moduleType, level, userType);
        }
    }

    public class ChallengeLevelSaveData
    {
        private General.Save.UserSaveData.ChallengeSaveData Data
        {
            get => GlobalBehaviours.Global.SyncedUserSaveData.Data.Challenge;
            set => GlobalBehaviours.Global.SyncedUserSaveData.Data.Challenge = value;
        }

        public ChallengeLevelContainer LoadChallengeLevel(ModuleType module)
        {
            // Returns null when the module has no entry, which the manager treats as "create a
            // default".
            return Data.Levels.GetValueOrDefault(module.ToString());
        }

        public void SaveChallengeLevel(ChallengeLevelContainer challengeLevel)
        {
            // Overwrites any existing entry under the same module name.
            Data.Levels[challengeLevel.ModuleType.ToString()] = challengeLevel;
        }
    }
}
