using System;
using System.Linq;
using System.Reflection;
using Activity.Configs;
using Assessment.FirstTimeAssessment;
using General;
using General.ChallengeLevel;
using General.Configuration;
using General.Globals;
using GlobalBehaviours;
using UI.Agenda.Loading;
using UI.General;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Activity.Tests
{
    /// <summary>
    /// The first-time assessment scene: its state machine from the intro to the end, driven by the screens'
    /// buttons and the camera, and what it saves.
    /// </summary>
    [Collection("Engine")]
    public class AssessmentFlowTests : IDisposable
    {
        private readonly FirstTimeAssessmentController _scene;
        private readonly Button[][] _answers = new Button[3][];

        public AssessmentFlowTests()
        {
            UIRig.Reset();
            UIRig.StartGlobals();
            FirstTimeAssessmentController.AssessmentMode = AssessmentMode.FirstTime;

            // The scene as authored: the controller with its screens, the timer it finds in the scene, the
            // sit-to-stand detector reading the controller, and the questionnaire's three questions of four answers.
            new GameObject("Timer").AddComponent<ActivityTimeController>();
            _scene = UIRig.Build<FirstTimeAssessmentController>(null, "input");
            _scene.input = new GameObject("SitToStand").AddComponent<SitToStandInput>();
            UIRig.Set(_scene.input, "_uxController", _scene);
            UIRig.Set(_scene.questionnaireScreen, "_questionRoots", Enumerable.Range(0, 3).Select(q =>
            {
                var root = new GameObject("Question" + q, typeof(RectTransform));
                var list = new GameObject("Answers");
                list.transform.SetParent(root.transform);
                _answers[q] = Enumerable.Range(0, 4).Select(a => new GameObject("Answer" + a).AddComponent<Button>()).ToArray();
                foreach (var answer in _answers[q]) answer.transform.SetParent(list.transform);
                return root;
            }).ToArray());
            UIRig.Set(_scene.questionnaireScreen, "_cached", false);
        }

        public void Dispose()
        {
            UIRig.Reset();
        }

        private object State => _scene.AssessmentStateMachine.CurrentState;

        private void Press(Button button, object until)
        {
            button.onClick.Invoke();
            Assert.True(EngineLoop.RunUntil(() => State == until, 300), $"still in {State}");
        }

        /// <summary>The scene hands over to the loading screen, which loads the activity selection.</summary>
        private static bool LeftForTheMenu()
        {
            var loader = UnityEngine.Object.FindObjectOfType<LoadingScreenController>();
            return loader != null && UIRig.Get<string>(loader, "_loadedSceneName") == "ActivitySelect";
        }

        [Fact]
        public void The_assessment_counts_the_stands_of_its_test_and_saves_the_level_the_answers_give()
        {
            var camera = new PoseCamera();
            var states = _scene.AssessmentStateMachine;
            Assert.Same(states.IntroState, State);

            Press(_scene.introPanel.StartButton, states.SitToStandScreenState);
            // Past the step intro and the explanation, then past the seated check: straight to the 30-second test.
            var sitToStand = _scene.sitToStandScreen;
            // The camera is on from here to the end of the test.
            void Hold(int frames) { for (int i = 0; i < frames; i++) camera.Frame(PoseCamera.Body()); }
            sitToStand.ContinueButton.onClick.Invoke();
            Hold(30);
            sitToStand.SkipButton.onClick.Invoke();
            Hold(60);
            Assert.True(UIRig.Get<bool>(states.SitToStandScreenState, "_inReadyCheck"));
            sitToStand.SkipButton.onClick.Invoke();
            Hold(60);

            // Ten stands in front of the camera; the first starts the clock.
            for (int i = 0; i < 600; i++)
            {
                camera.Frame(i % 60 < 30 ? PoseCamera.Body() : AssessmentTests.Raised(0.5f));
            }

            Assert.True(EngineLoop.RunUntil(() => UIRig.Get<bool>(states.SitToStandScreenState, "_finaleReached"), 2400));
            Assert.Equal(10, _scene.SitToStandMetricManager.SitToStandReps);
            Press(sitToStand.ContinueButton, states.QuestionnaireScreenState);

            Press(_scene.questionnaireScreen.ContinueButton, states.QuestionnaireScreenState);
            EngineLoop.RunFrames(60);
            foreach (var (question, answer) in new[] { (0, 3), (1, 2), (2, 1) })
            {
                _answers[question][answer].onClick.Invoke();
                EngineLoop.RunFrames(120);
            }

            Assert.Same(states.ResultsScreenState, State);
            var saved = Global.SyncedUserSaveData.Data.Assessment;
            Assert.True(_scene.SaveData.GetAssessmentComplete());
            Assert.Equal(10, _scene.SaveData.GetNumSitToStandsForLastAssessment());
            Assert.Equal((WalkFrequency)3, saved.QuestionnaireResults.WalkFrequency);
            Assert.Equal((HowTheyGetUpFromChair)1, saved.QuestionnaireResults.HowTheyGetUpFromChair);
            // Every game now starts at the level the test and the answers give.
            int level = new StartingActivityLevelCalculator().CalculateStartingLevel(10, (WalkFrequency)3, (WalkAmountPerDay)2, (HowTheyGetUpFromChair)1);
            Assert.Equal(level, _scene.AssessmentLevel.GetActivityStartingLevel());
            Assert.Equal(level, ChallengeLevelManager.Instance.GetChallengeLevelForModule(ModuleType.BallMaze).GetSelectedDifficulty(UserType.Clinician));

            _scene.resultsScreen.ContinueButton.onClick.Invoke();
            Assert.True(LeftForTheMenu());
        }

        [Fact]
        public void Skipping_at_the_intro_asks_first_then_leaves_without_offering_the_assessment_again()
        {
            Assert.True(_scene.SaveData.GetShowAssessmentPrompt());
            var popup = _scene.skipConfirmPopup;
            var dialog = UIRig.Get<DialogBox>(popup, "_dialogBox");

            // Choosing to stay keeps the user on the intro.
            _scene.introPanel.BackButton.onClick.Invoke();
            Assert.True(popup.gameObject.activeSelf);
            UIRig.Get<Button>(dialog, "_noButton").onClick.Invoke();
            EngineLoop.RunFrames(30);
            Assert.False(popup.gameObject.activeSelf);
            Assert.Same(_scene.AssessmentStateMachine.IntroState, State);
            Assert.True(_scene.SaveData.GetShowAssessmentPrompt());

            _scene.introPanel.BackButton.onClick.Invoke();
            UIRig.Get<Button>(dialog, "_yesButton").onClick.Invoke();
            Assert.False(_scene.SaveData.GetShowAssessmentPrompt());
            Assert.True(LeftForTheMenu());
        }
    }
}
