using System;
using General.Configuration;
using GlobalBehaviours;

namespace Assessment.FirstTimeAssessment
{
    public class AssessmentSaveData
    {
        private General.Save.UserSaveData.AssessmentSaveData Data
        {
            // Reads through the synced user save each time, so changes here land in the synced
            // data rather than in a local copy.
            get => Global.SyncedUserSaveData.Data.Assessment;
            set => Global.SyncedUserSaveData.Data.Assessment = value;
        }

        public bool GetAssessmentComplete()
        {
            return Data.IsComplete;
        }

        public void SetAssessmentComplete(int numReps)
        {
            Data.IsComplete = true;
            // Stored in UTC; repeat dates below are compared against DateTime.UtcNow, so both
            // sides must stay UTC.
            Data.IsCompleteDate = DateTime.UtcNow;
            Data.LastNumSitToStands = numReps;
        }

        public void SetShowAssessmentPrompt(bool show)
        {
            Data.AssessmentPromptShown = show;
        }

        public bool GetShowAssessmentPrompt()
        {
            return Data.AssessmentPromptShown;
        }

        /// <summary>
        /// Whether to offer the post-game assessment prompt after an exergame session.
        /// Offered only while the assessment is incomplete, and retired after two skips
        /// so an uninterested user isn't nagged forever.
        /// </summary>
        public bool GetShowPostGamePrompt()
        {
            // With the limit of 2, the prompt shows after skip counts 0 and 1 and stops once the
            // count reaches 2.
            return !Data.IsComplete && Data.TimesPostGamePromptSkipped < 2;
        }

        public void ReportPostGamePromptSkipped()
        {
            Data.TimesPostGamePromptSkipped++;
        }

        public void SetSkipAssessmentDate()
        {
            Data.SkipDate = DateTime.UtcNow;
        }

        private DateTime GetSkipAssessmentDate()
        {
            return Data.SkipDate;
        }

        // Call this if a test fails so that it will offer the opportunity again next session.
        public void SetAssessmentAsIncomplete()
        {
            // Reset the assessment data to a fresh state.
            Data = new General.Save.UserSaveData.AssessmentSaveData();
        }

        private DateTime GetAssessmentCompleteTime()
        {
            return Data.IsCompleteDate;
        }

        public bool ShouldRepeatAssessment()
        {
            var frequency = Global.UserSettings.PlayingUser.AssessmentFrequency;
            return ShouldRepeatAssessment(frequency);
        }

        // Should repeat the assessment, regardless of if you just did one or not.
        private bool ShouldRepeatAssessment(AssessmentFrequency frequency)
        {
            // An incomplete assessment is never "repeated"; the first-time flow handles it
            // instead.
            if (!GetAssessmentComplete())
            {
                return false;
            }

            // A skip holds off the repeat for 8 hours: skipped at 10:00 UTC, it isn't offered
            // again until after 18:00 UTC.
            if (GetSkipAssessmentDate().AddHours(8.0) > DateTime.UtcNow)
            {
                return false;
            }

            var lastCompleteTime = GetAssessmentCompleteTime();
            var repeatDate = GetAssessmentRepeatDate(frequency, lastCompleteTime);

            // Due on or after the repeat date; with None the date is DateTime.MaxValue, so this is
            // never true.
            return DateTime.UtcNow >= repeatDate;
        }

        public DateTime GetAssessmentRepeatDate(AssessmentFrequency frequency, DateTime lastCompleteTime)
        {
            return frequency switch
            {
                AssessmentFrequency.EveryTwoWeeks => lastCompleteTime.AddDays(14),
                AssessmentFrequency.Monthly => lastCompleteTime.AddMonths(1),
                AssessmentFrequency.EveryTwoMonths => lastCompleteTime.AddMonths(2),
                AssessmentFrequency.None => DateTime.MaxValue,
                _ => throw new ArgumentOutOfRangeException(nameof(frequency), frequency, null)
            };
        }

        public int GetNumSitToStandsForLastAssessment()
        {
            // Returns 0 when no complete assessment is held, so 0 also stands for "no result".
            if (!GetAssessmentComplete())
            {
                return 0;
            }

            return Data.LastNumSitToStands;
        }
    }
}
