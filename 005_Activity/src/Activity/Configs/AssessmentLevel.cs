/*
 * Chooses the starting difficulty level for a config with no saved level and records the
 * assessment inputs it uses. Seated users start at a fixed level. Standing users need both a
 * non-zero sit-to-stand count and saved questionnaire answers before the calculator is used;
 * otherwise they get the lowest default.
 */
using General.Extensions;
using General.Globals;
using static General.Save.UserSaveData;
using GlobalBehaviours;
using UnityEngine;

namespace Activity.Configs
{
    public class AssessmentLevel : IStartingActivityLevel
    {
        /// <summary>
        /// Read fresh on each access from the synced save data, so the saves below write straight
        /// into it.
        /// </summary>
        AssessmentSaveData Data => Global.SyncedUserSaveData.Data.Assessment;

        private const int DefaultActivityStartingLevelStandingMode = 1;
        private const int DefaultActivityStartingLevelSeatedMode = 3;
        
        public int GetActivityStartingLevel()
        {
            // Stance takes priority: a seated user gets 3 even when assessment data exists.
            if (Global.UserSettings.Stance.IsSitting())
            {
                return DefaultActivityStartingLevelSeatedMode;
            }
            
            // A count of 0 is treated the same as no assessment at all.
            if (Data.NumSitToStand == 0 || Data.QuestionnaireResults == null)
            {
                return DefaultActivityStartingLevelStandingMode;
            }

            StartingActivityLevelCalculator calculator = new StartingActivityLevelCalculator();
            return calculator.CalculateStartingLevel(Data.NumSitToStand, 
                Data.QuestionnaireResults.WalkFrequency, 
                Data.QuestionnaireResults.WalkAmountPerDay, 
                Data.QuestionnaireResults.HowTheyGetUpFromChair);
        }
        
        public void SaveNumSitToStand(int numSitToStands)
        {
            const int expectedMax = 40;
            // Out-of-range counts are logged and clamped, so 45 is stored as 40 and -3 as 0.
            if (numSitToStands < 0 || numSitToStands > expectedMax)
            {
                Debug.LogErrorFormat("Unexpected num 30s sit-to-stand: {0}", numSitToStands);
                numSitToStands = numSitToStands.Clamp(0, expectedMax);
            }
            
            Data.NumSitToStand = numSitToStands;
        }

        public void SaveQuestionnaireResults(WalkFrequency walkFrequency, WalkAmountPerDay walkAmountPerDay, HowTheyGetUpFromChair howTheyGetUpFromChair)
        {
            // Replaces any earlier answers as a whole.
            Data.QuestionnaireResults = new AssessmentQuestionnaireResults()
            {
                WalkFrequency = walkFrequency,
                WalkAmountPerDay = walkAmountPerDay,
                HowTheyGetUpFromChair = howTheyGetUpFromChair
            };
        }
    }
}
