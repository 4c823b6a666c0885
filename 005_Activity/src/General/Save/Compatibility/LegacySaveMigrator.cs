/*
 * Builds a new UserSaveData from an old SaveData store by running one migrate step per section and
 * assigning each result to the matching field. Each step reads fixed key group and key names. Most
 * steps go through LoadIfKeyExists, so a missing key leaves that section at its starting value: a
 * fresh object, a default field or, for the avatar, null. The steps share no state with one
 * another. The Temple step instead uses Load with a default object.
 */
using System.Collections.Generic;
using Activity.Configs;
using Activity.Temple;
using General.Avatars;
using General.Extensions;
using Jaltador.Serializable;

namespace General.Save.Compatibility {
    /// <summary>
    /// Reads every legacy save key group and builds a single UserSaveData from it.
    /// </summary>
    public static class LegacySaveMigrator {
        public static UserSaveData Migrate(SaveData oldSaveData) {
            var data = new UserSaveData();

            data.ActivityConfigs = MigrateActivityConfigs(oldSaveData);
            data.Assessment = MigrateAssessment(oldSaveData);
            data.Avatar = MigrateAvatar(oldSaveData);
            data.Badges = MigrateBadges(oldSaveData);
            data.DailyProgram = MigrateDailyProgram(oldSaveData);
            data.Slalom = MigrateSlalom(oldSaveData);
            data.Temple = MigrateTemple(oldSaveData);
            data.UserAppState = MigrateUserAppState(oldSaveData);

            return data;
        }

        // Old: key group "<ConfigSaveKeyGroupName>" with key names "<ConfigName>" → int.
        private static UserSaveData.ActivityConfigsSaveData MigrateActivityConfigs(SaveData oldSaveData) {
            var data = new UserSaveData.ActivityConfigsSaveData();

            // Only config keys of these six level types are migrated, so keys of a level type left
            // out of this list are dropped.
            var levels = new List<ActivityLevel> {
                new BallMazeActivityLevel(), new CyclingActivityLevel(), new RaftingActivityLevel(),
                new RockClimbActivityLevel(), new SlalomActivityLevel(), new TempleActivityLevel()
            };

            foreach (var level in levels) {
                string groupName = level.ConfigSaveKeyGroupName;
                foreach (var configName in level.GetActivityConfigNames()) {
                    string keyName = configName.ToString();
                    // Missing keys are skipped, so a group gets an inner dictionary only once at
                    // least one of its keys exists; a level with no saved configs adds no entry at
                    // all.
                    if (!oldSaveData.KeyExists(groupName, keyName)) continue;

                    // The inner dictionary is created once per group. The indexer assignment below
                    // overwrites, so if two config names gave the same string, the later one would
                    // win.
                    if (!data.Configs.ContainsKey(groupName)) {
                        data.Configs.TryAdd(groupName, new Dictionary<string, int>());
                    }
                    // Values are read as int, matching the old format noted above the method.
                    data.Configs[groupName][keyName] = oldSaveData.Load<int>(groupName, keyName);
                }
            }

            return data;
        }

        // Old: keyGroup "Assessment" keys IsComplete/IsCompleteDate/SkipDate/LastNumSitToStands/AssessmentPromptShown;
        //      keyGroup "SitToStand" keys NumSitToStand + the three answers.
        private static UserSaveData.AssessmentSaveData MigrateAssessment(SaveData oldSaveData) {
            var data = new UserSaveData.AssessmentSaveData();
            // IsComplete gates the whole section. Without it, every field stays default, even if
            // other Assessment or SitToStand keys exist.
            if (!oldSaveData.KeyExists("Assessment", "IsComplete")) return data;

            LoadIfKeyExists(oldSaveData, "Assessment", "IsComplete", ref data.IsComplete);
            LoadIfKeyExists(oldSaveData, "Assessment", "IsCompleteDate", ref data.IsCompleteDate);
            LoadIfKeyExists(oldSaveData, "Assessment", "SkipDate", ref data.SkipDate);
            LoadIfKeyExists(oldSaveData, "Assessment", "LastNumSitToStands", ref data.LastNumSitToStands);
            LoadIfKeyExists(oldSaveData, "Assessment", "AssessmentPromptShown", ref data.AssessmentPromptShown);
            LoadIfKeyExists(oldSaveData, "SitToStand", "NumSitToStand", ref data.NumSitToStand);

            var sitToStandGroup = "SitToStand";
            // Questionnaire results are built only when all three answers exist; with any one
            // missing, QuestionnaireResults keeps its default. Each stored int is converted with
            // the fallback value passed to ToEnumWithDefault.
            if (oldSaveData.KeyExists(sitToStandGroup, "WalkFrequency")
                && oldSaveData.KeyExists(sitToStandGroup, "WalkAmountPerDay")
                && oldSaveData.KeyExists(sitToStandGroup, "HowTheyGetUpFromChair")) {
                data.QuestionnaireResults = new UserSaveData.AssessmentQuestionnaireResults {
                    WalkFrequency = oldSaveData.Load<int>(sitToStandGroup, "WalkFrequency").ToEnumWithDefault(WalkFrequency.Never),
                    WalkAmountPerDay = oldSaveData.Load<int>(sitToStandGroup, "WalkAmountPerDay").ToEnumWithDefault(WalkAmountPerDay.LessThanOneHour),
                    HowTheyGetUpFromChair = oldSaveData.Load<int>(sitToStandGroup, "HowTheyGetUpFromChair").ToEnumWithDefault(HowTheyGetUpFromChair.WithHelpFromAnotherPerson),
                };
            }

            return data;
        }

        private static AvatarSettings MigrateAvatar(SaveData oldSaveData) {
            // Starting from null means a missing key yields a null Avatar, unlike the other
            // sections, which start from fresh objects.
            AvatarSettings avatarSettings = null;
            LoadIfKeyExists(oldSaveData, "AvatarInfo", "AvatarSettings", ref avatarSettings);
            return avatarSettings;
        }

        private static BadgeHistoryContainer MigrateBadges(SaveData oldSaveData) {
            // A fresh container is kept when no badge history was saved.
            var badgeHistoryContainer = new BadgeHistoryContainer();
            LoadIfKeyExists(oldSaveData, "Badges", "History", ref badgeHistoryContainer);
            return badgeHistoryContainer;
        }

        private static DailyProgram MigrateDailyProgram(SaveData oldSaveData) {
            // A fresh DailyProgram is kept when the old program key is missing.
            var program = new DailyProgram();
            LoadIfKeyExists(oldSaveData, "activityProgram", "program", ref program);
            return program;
        }

        private static UserSaveData.SlalomSaveData MigrateSlalom(SaveData oldSaveData) {
            var data = new UserSaveData.SlalomSaveData();
            // Each Slalom key is loaded on its own, so a partial old save fills only the fields it
            // has.
            LoadIfKeyExists(oldSaveData, "Slalom", "UsedStartPaths", ref data.UsedStartPaths);
            LoadIfKeyExists(oldSaveData, "Slalom", "AllUsedPaths", ref data.AllUsedPaths);
            LoadIfKeyExists(oldSaveData, "Slalom", "PathExpiryDate", ref data.PathExpiryDate);
            return data;
        }

        // If "Temple/TempleKey" is missing, Load returns the fresh TempleSaveData passed in, whose values are copied.
        private static UserSaveData.TempleSaveData MigrateTemple(SaveData oldSaveData) {
            var legacy = oldSaveData.Load("Temple", "TempleKey", new TempleSaveData());
            // Only these three values are carried into the new Temple section.
            return new UserSaveData.TempleSaveData {
                ShouldClueInstructionsFreezeTime = legacy.ShouldClueInstructionsFreezeTime,
                LastClueInstructionTimestamp = legacy.LastClueInstructionTimestamp,
                LastPuzzleHowToSolveTimestamp = legacy.LastPuzzleHowToSolveTimestamp,
            };
        }

        private static UserSaveData.UserAppStateData MigrateUserAppState(SaveData oldSaveData) {
            var data = new UserSaveData.UserAppStateData();
            // Each flag or date stays at its default when its key is absent.
            LoadIfKeyExists(oldSaveData, "UserAppState", "MaybeWroteReview", ref data.MaybeWroteReview);
            LoadIfKeyExists(oldSaveData, "UserAppState", "NextSpecialOfferPopupDate", ref data.NextSpecialOfferPopupDate);
            LoadIfKeyExists(oldSaveData, "UserAppState", "FirstLoginDate", ref data.FirstLoginDate);
            return data;
        }

        /// <summary>
        /// The ref parameter lets the caller supply the default: the value is untouched when the
        /// key is missing and replaced otherwise. T is inferred from the ref target, so Load
        /// decodes the stored value as the field's own type.
        /// </summary>
        private static void LoadIfKeyExists<T>(SaveData saveData, string keyGroup, string keyName, ref T value) {
            if (saveData.KeyExists(keyGroup, keyName)) {
                value = saveData.Load<T>(keyGroup, keyName);
            }
        }
    }
}
