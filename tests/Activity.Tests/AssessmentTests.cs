using System;
using System.Collections.Generic;
using System.Reflection;
using AIAgent;
using Assessment.FirstTimeAssessment;
using General;
using General.Configuration;
using General.Globals;
using GlobalBehaviours;
using InputValvotix;
using InputValvotix.MoveNet;
using UnityEngine;
using Xunit;

namespace Activity.Tests
{
    /// <summary>
    /// The first-time assessment: the sit-to-stand count and when the assessment is offered again.
    /// </summary>
    [Collection("Engine")]
    public class AssessmentTests : IDisposable
    {
        public AssessmentTests()
        {
            PoseCamera.ResetWorld();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
        }

        /// <summary>
        /// The sit-to-stand detector as the assessment scene holds it, reading the controller's
        /// InputOn. The controller's own start-up needs the global prefabs the stand-in lacks, so it
        /// is left inactive and handed to the detector as the scene lookup would.
        /// </summary>
        private static SitToStandInput SitToStandDetector(out FirstTimeAssessmentController controller)
        {
            var controllerObject = new GameObject("Assessment");
            controllerObject.SetActive(false);
            controller = controllerObject.AddComponent<FirstTimeAssessmentController>();
            var detector = new GameObject("SitToStand").AddComponent<SitToStandInput>();
            typeof(SitToStandInput).GetField("_uxController", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(detector, controller);
            return detector;
        }

        internal static Dictionary<BodyPart, Vector2> Raised(float height)
        {
            var body = PoseCamera.Body();
            foreach (BodyPart part in BodyPartHelper.BodyPartList)
            {
                if (part < BodyPart.HipLeft)
                {
                    body[part] += new Vector2(0f, height);
                }
            }

            return body;
        }

        [Fact]
        public void Sit_to_stand_reps_are_counted_from_the_camera_while_input_is_on()
        {
            var camera = new PoseCamera();
            SitToStandInput detector = SitToStandDetector(out FirstTimeAssessmentController controller);
            int reps = 0;
            detector.OnSitToStandDetected += () => reps++;

            void Hold(Dictionary<BodyPart, Vector2> body, int frames)
            {
                for (int i = 0; i < frames; i++)
                {
                    camera.Frame(body);
                }
            }

            // Standing up with input off counts nothing.
            Hold(PoseCamera.Body(), 30);
            Hold(Raised(0.5f), 30);
            Assert.Equal(0, reps);

            controller.InputOn = true;
            Hold(PoseCamera.Body(), 90);
            // Half-rising is not standing: the rise must pass three quarters of the shoulder width.
            Hold(Raised(0.2f), 30);
            Assert.Equal(0, reps);
            Hold(Raised(0.5f), 30);
            Assert.Equal(1, reps);
            // Staying up, or dipping a little, is the same rep.
            Hold(Raised(0.4f), 30);
            Hold(Raised(0.5f), 30);
            Assert.Equal(1, reps);

            Hold(PoseCamera.Body(), 30);
            Hold(Raised(0.5f), 30);
            Assert.Equal(2, reps);
        }

        [Fact]
        public void A_completed_assessment_is_offered_again_on_its_schedule_and_not_while_a_skip_holds()
        {
            Assert.True(Global.HasUserSettings);
            var save = new AssessmentSaveData();
            save.SetAssessmentAsIncomplete();

            Assert.False(save.GetAssessmentComplete());
            Assert.Equal(0, save.GetNumSitToStandsForLastAssessment());
            Assert.False(save.ShouldRepeatAssessment());
            // The post-game offer retires after two skips.
            Assert.True(save.GetShowPostGamePrompt());
            save.ReportPostGamePromptSkipped();
            Assert.True(save.GetShowPostGamePrompt());
            save.ReportPostGamePromptSkipped();
            Assert.False(save.GetShowPostGamePrompt());

            save.SetAssessmentAsIncomplete();
            save.SetAssessmentComplete(12);
            Assert.True(save.GetAssessmentComplete());
            Assert.Equal(12, save.GetNumSitToStandsForLastAssessment());
            Assert.False(save.GetShowPostGamePrompt());

            var done = new DateTime(2026, 1, 31, 10, 0, 0, DateTimeKind.Utc);
            Assert.Equal(done.AddDays(14), save.GetAssessmentRepeatDate(AssessmentFrequency.EveryTwoWeeks, done));
            Assert.Equal(new DateTime(2026, 2, 28, 10, 0, 0, DateTimeKind.Utc), save.GetAssessmentRepeatDate(AssessmentFrequency.Monthly, done));
            Assert.Equal(done.AddMonths(2), save.GetAssessmentRepeatDate(AssessmentFrequency.EveryTwoMonths, done));
            Assert.Equal(DateTime.MaxValue, save.GetAssessmentRepeatDate(AssessmentFrequency.None, done));
            Assert.Throws<ArgumentOutOfRangeException>(() => save.GetAssessmentRepeatDate((AssessmentFrequency)99, done));

            // Just completed, it is not due; a month on it is, for a user on the default two-week
            // schedule, until a skip holds it off for eight hours.
            Assert.Equal(AssessmentFrequency.EveryTwoWeeks, Global.UserSettings.PlayingUser.AssessmentFrequency);
            Assert.False(save.ShouldRepeatAssessment());
            Global.SyncedUserSaveData.Data.Assessment.IsCompleteDate = DateTime.UtcNow.AddDays(-30);
            Assert.True(save.ShouldRepeatAssessment());
            save.SetSkipAssessmentDate();
            Assert.False(save.ShouldRepeatAssessment());

            save.SetShowAssessmentPrompt(false);
            Assert.False(save.GetShowAssessmentPrompt());
            save.SetAssessmentAsIncomplete();
            Assert.True(save.GetShowAssessmentPrompt());
        }
    }
}
