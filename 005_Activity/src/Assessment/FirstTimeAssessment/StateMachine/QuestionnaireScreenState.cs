/*
 * Runs the three-question onboarding questionnaire as one state of the first-time assessment state
 * machine. On entry it resets answers and flags, shows an intro and activates a voice prompt. The
 * continue button or the agent's continue action then starts a coroutine that reveals question
 * one. Every answer, tapped or spoken, goes through HandleAnswer, which records the option index
 * and runs a coroutine that confirms it and then shows the next question or, after the last one,
 * calls Submit. Submit saves the answers to the assessment level, the metrics and the user save
 * data, and moves to the results state. The _started, _transitioning and _submitting flags drop
 * input that arrives while a coroutine is running, and Out unsubscribes the handlers and stops any
 * running coroutine.
 */
using System.Collections;
using System.Text;
using Activity.Configs;
using AIAgent;
using Assessment.FirstTimeAssessment.Screens;
using General;
using General.ChallengeLevel;
using General.Extensions;
using General.JaltadorAnalytics;
using GlobalBehaviours;
using JetBrains.Annotations;
using Metrics;
using UnityEngine;

namespace Assessment.FirstTimeAssessment.StateMachine
{
    [FirstTimeAssessmentState]
    public class QuestionnaireScreenState : AssessmentBaseState
    {
        /// <summary>
        /// Must equal the length of every key array and of _answers; ConfirmAndAdvanceRoutine
        /// compares against it to detect the last question.
        /// </summary>
        private const int NumQuestions = 3;
        private const string ForegroundTag = "Questionnaire";
        private const string AppContextTag = "[Screen: Questionnaire]";

        /// <summary>
        /// Entry i of each key array belongs to question i; ActivateQuestionPrompt indexes these
        /// with the current question.
        /// </summary>
        private static readonly string[] PromptNarratorKeys =
        {
            "Audio/Questionnaire/Q1Prompt",
            "Audio/Questionnaire/Q2Prompt",
            "Audio/Questionnaire/Q3Prompt"
        };

        private static readonly string[] PromptDisplayKeys =
        {
            "Questionnaire/Q1Prompt",
            "Questionnaire/Q2Prompt",
            "Questionnaire/Q3Prompt"
        };

        /// <summary>
        /// Localized into the agent's context text by BuildQuestionContext.
        /// </summary>
        private static readonly string[] QuestionTermKeys =
        {
            "SitToStand/Q1",
            "SitToStand/Q2",
            "SitToStand/Q3"
        };

        /// <summary>
        /// The length of each row bounds the valid answer index in HandleAnswer and OnVoiceAnswer,
        /// and the order of a row defines the index that SaveResults casts to an enum.
        /// </summary>
        private static readonly string[][] AnswerTermKeys =
        {
            new[] { "SitToStand/Q1A1", "SitToStand/Q1A2", "SitToStand/Q1A3", "SitToStand/Q1A4" },
            new[] { "SitToStand/Q2A1", "SitToStand/Q2A2", "SitToStand/Q2A3", "SitToStand/Q2A4" },
            new[] { "SitToStand/Q3A1", "SitToStand/Q3A2", "SitToStand/Q3A3", "SitToStand/Q3A4" }
        };

        // The line spoken on entry to orient the user before they are invited to start.
        private const string IntroAiOnNarratorKey = "Audio/Questionnaire/IntroAiOn";
        /// <summary>
        /// Used instead of the AI-on line when the agent is inactive at the time the prompt is
        /// built.
        /// </summary>
        private const string IntroAiOffNarratorKey = "Audio/Questionnaire/IntroAiOff";
        private const string IntroDisplayKey = "Questionnaire/Intro";
        /// <summary>
        /// The agent is told to call continue_to_next_step, which BuildIntroPrompt binds to
        /// StartQuestionnaire.
        /// </summary>
        private const string IntroContext =
            AppContextTag + " The final onboarding step. A line has ALREADY told the user this is the last step, a short questionnaire, and asked them to say when they're ready. " +
            "The question is already posed; do NOT restate it. When the user is ready (yes, ready, let's go, continue), call continue_to_next_step.";

        /// <summary>
        /// At most one prompt is live; it is cleaned up before being replaced and on exit, so
        /// actions from an earlier prompt cannot fire.
        /// </summary>
        [CanBeNull] private AIScreenPrompt _activePrompt;
        /// <summary>
        /// Kept so Out can stop a running coroutine; each routine clears it when it finishes.
        /// </summary>
        [CanBeNull] private Coroutine _flowRoutine;
        /// <summary>
        /// Zero-based index of the question on screen.
        /// </summary>
        private int _current;
        /// <summary>
        /// Reset only in In, so once the questionnaire has started, a second start from button or
        /// voice is ignored.
        /// </summary>
        private bool _started;
        /// <summary>
        /// True while a confirmation or back animation runs; it blocks HandleAnswer and
        /// OnBackPressed.
        /// </summary>
        private bool _transitioning;
        /// <summary>
        /// Set by Submit; blocks any further answers or back presses after the results are saved.
        /// </summary>
        private bool _submitting;

        // Selected option index per question, -1 until answered. Stored as indices so the result
        // can be mapped back onto the activity-level enums when saving.
        private readonly int[] _answers = { -1, -1, -1 };

        public QuestionnaireScreenState(FirstTimeAssessmentController context) : base(context)
        {
        }

        #region State Overrides

        /// <summary>
        /// Resets all per-visit state, so a repeated entry into this state starts again from
        /// question one with no answers.
        /// </summary>
        public override void In()
        {
            base.In();

            for (int i = 0; i < _answers.Length; i++)
            {
                _answers[i] = -1;
            }

            _current = 0;
            _started = false;
            _transitioning = false;
            _submitting = false;

            AnalyticsManager.Instance.StartTimer(AnalyticsManager.ScreenName.Questionnaire);
            if (IsOnboarding)
                OnboardingFunnel.Shown(OnboardingStep.Questionnaire);
            SensorRelatedSettings.SetSensorStateAndSettings(false);

            QuestionnaireScreen screen = Context.questionnaireScreen;
            screen.Show();
            // Hidden on question one because OnBackPressed ignores presses when _current is 0.
            screen.SetBackButtonVisible(false);
            // Each subscription here is paired with a removal in Out; without the removals,
            // repeated entries would stack duplicate handlers.
            screen.AnswerSelected += HandleAnswer;
            if (screen.ContinueButton != null) screen.ContinueButton.onClick.AddListener(StartQuestionnaire);
            if (screen.BackButton != null) screen.BackButton.onClick.AddListener(OnBackPressed);

            screen.ShowStepIntro();
            SetActivePrompt(BuildIntroPrompt());
        }

        public override void Update()
        {
            base.Update();
            // Advances the questionnaire metrics by the frame time on each frame while the state
            // is active.
            Context.QuestionnaireMetricManager.Update(Time.deltaTime);
        }

        public override void Out()
        {
            AnalyticsManager.Instance.StopTimer(AnalyticsManager.ScreenName.Questionnaire);

            QuestionnaireScreen screen = Context.questionnaireScreen;
            if (screen != null)
            {
                screen.AnswerSelected -= HandleAnswer;
                if (screen.ContinueButton != null) screen.ContinueButton.onClick.RemoveListener(StartQuestionnaire);
                if (screen.BackButton != null) screen.BackButton.onClick.RemoveListener(OnBackPressed);
            }

            // Stopping the coroutine prevents a pending routine from calling Submit or activating
            // a prompt after the state has been left.
            if (_flowRoutine != null)
            {
                Context.StopCoroutine(_flowRoutine);
                _flowRoutine = null;
            }

            _activePrompt?.Cleanup();
            _activePrompt = null;

            if (screen != null) screen.HideImmediate();
        }

        #endregion

        #region Flow

        // Entry point shared by both ways of going from the intro question to Q1: the continue
        // button and the voice command.
        private void StartQuestionnaire()
        {
            if (_started) return;
            _started = true;
            _activePrompt?.Cleanup();
            _activePrompt = null;
            _flowRoutine = Context.StartCoroutine(StartQuestionnaireRoutine());
        }

        private IEnumerator StartQuestionnaireRoutine()
        {
            // The question prompt is activated only after the intro has hidden and question one is
            // shown.
            yield return Context.questionnaireScreen.HideStepIntroRoutine();
            yield return Context.questionnaireScreen.ShowQuestionRoutine(0);
            _flowRoutine = null;
            ActivateQuestionPrompt(0);
        }

        // Optimised for quick onboarding: a tap confirms the choice (no separate continue button),
        // and the next question is offered to the agent the moment the current one finishes.
        private void HandleAnswer(int questionIndex, int answerIndex)
        {
            // The guards drop a stale or invalid answer: a tap for question 0 while _current is 2
            // is ignored, and answerIndex 4 is rejected because each row holds indices 0 to 3.
            if (_submitting || _transitioning) return;
            if (questionIndex != _current) return;
            if (answerIndex < 0 || answerIndex >= AnswerTermKeys[_current].Length) return;

            _answers[_current] = answerIndex;
            // Set before the coroutine starts so that repeated taps during confirmation are
            // ignored; on the last question it is never cleared, and input stays blocked until the
            // state changes.
            _transitioning = true;

            _activePrompt?.Cleanup();
            _activePrompt = null;
            _flowRoutine = Context.StartCoroutine(ConfirmAndAdvanceRoutine(answerIndex));
        }

        private IEnumerator ConfirmAndAdvanceRoutine(int answerIndex)
        {
            QuestionnaireScreen screen = Context.questionnaireScreen;
            yield return screen.ConfirmSelectionRoutine(_current, answerIndex);

            // With NumQuestions of 3, _current 2 is the last question: the whole panel fades out
            // and Submit runs instead of advancing.
            if (_current >= NumQuestions - 1)
            {
                yield return screen.FadeOutPanelRoutine();
                _flowRoutine = null;
                Submit();
                yield break;
            }

            yield return screen.FadeOutQuestionRoutine(_current);
            _current++;
            // The back button appears from question two onward.
            screen.SetBackButtonVisible(_current > 0);
            yield return screen.ShowQuestionRoutine(_current);

            // Input is released only once the next question is fully shown.
            _transitioning = false;
            _flowRoutine = null;
            ActivateQuestionPrompt(_current);
        }

        private void OnBackPressed()
        {
            if (_submitting || _transitioning || _current == 0) return;
            _activePrompt?.Cleanup();
            _activePrompt = null;
            _flowRoutine = Context.StartCoroutine(BackRoutine());
        }

        private IEnumerator BackRoutine()
        {
            _transitioning = true;
            // _current keeps the old value until the transition ends; the answer already stored
            // for the earlier question stays until it is answered again.
            int next = _current - 1;
            yield return Context.questionnaireScreen.TransitionRoutine(_current, next, forward: false);
            _current = next;
            _transitioning = false;
            _flowRoutine = null;
            Context.questionnaireScreen.SetBackButtonVisible(_current > 0);
            ActivateQuestionPrompt(_current);
        }

        private void Submit()
        {
            // The guard keeps results from being saved twice.
            if (_submitting) return;
            _submitting = true;
            _activePrompt?.Cleanup();
            _activePrompt = null;
            SaveResults();
            if (IsOnboarding)
                OnboardingFunnel.Passed(OnboardingStep.Questionnaire, OnboardingOutcome.Completed);
            StateMachine.SetState(StateMachine.ResultsScreenState);
        }

        private void SaveResults()
        {
            // Each stored index is cast directly to its enum, so the option order in
            // AnswerTermKeys must match the enum values. All three are set here, because advancing
            // requires an answer and Submit follows the third answer.
            WalkFrequency walkFrequency = (WalkFrequency) _answers[0];
            WalkAmountPerDay walkAmountPerDay = (WalkAmountPerDay) _answers[1];
            HowTheyGetUpFromChair howTheyGetUpFromChair = (HowTheyGetUpFromChair) _answers[2];

            Context.AssessmentLevel.SaveQuestionnaireResults(walkFrequency, walkAmountPerDay, howTheyGetUpFromChair);
            Context.QuestionnaireMetricManager.WalkFrequency = walkFrequency;
            Context.QuestionnaireMetricManager.WalkAmountPerDay = walkAmountPerDay;
            Context.QuestionnaireMetricManager.HowTheyGetUpFromChair = howTheyGetUpFromChair;
            Context.QuestionnaireMetricManager.SaveResultsIfValid(ResultType.IsFinished);

            // Marks the assessment complete, passing the sit-to-stand rep count.
            Context.SaveData.SetAssessmentComplete(Context.SitToStandMetricManager.SitToStandReps);
            UpdateActivityConfigs();
            // Persisted last, after the assessment level, metrics and activity levels are updated.
            Global.SyncedUserSaveData.SaveUserSaveData();
        }
        private void UpdateActivityConfigs()
        {
            // Activity levels change only in FirstTime mode; any other mode logs a warning and
            // leaves them as they are.
            if (FirstTimeAssessmentController.AssessmentMode != AssessmentMode.FirstTime)
            {
                Debug.LogWarningFormat("Not updating activity configs, unexpected assessment mode {0} at questionnaire", FirstTimeAssessmentController.AssessmentMode);
                return;
            }

            // The same starting level is applied to every module in ActivityLevelList.AllLevels.
            int level = Context.AssessmentLevel.GetActivityStartingLevel();

            foreach (ActivityLevel activityLevel in ActivityLevelList.AllLevels)
            {
                ChallengeLevelManager.Instance.SetLevelAndMax(activityLevel.ModuleType, level, General.Configuration.UserType.Clinician);
            }
        }

        #endregion

        #region AI

        /// <summary>
        /// The previous prompt is cleaned up before the new one is activated; prompt must not be
        /// null.
        /// </summary>
        private void SetActivePrompt(AIScreenPrompt prompt)
        {
            _activePrompt?.Cleanup();
            _activePrompt = prompt;
            _activePrompt.Activate(true);
        }

        private AIScreenPrompt BuildIntroPrompt()
        {
            // The agent state is read when the prompt is built, which chooses between the two
            // intro lines.
            bool aiOn = AIAgentManager.IsAgentActive;

            return new AIScreenPrompt(Context, new AIScreenPromptConfig
            {
                ForegroundTag = ForegroundTag,
                ContextDescription = IntroContext,
                NarratorKey = aiOn ? IntroAiOnNarratorKey : IntroAiOffNarratorKey,
                CannedDisplayTextKey = IntroDisplayKey,
                ListenAfter = true,
                InterruptCurrent = true,
                VoiceOnlyWhenAiOff = true,
                Actions = new()
                {
                    new()
                    {
                        Key = "continue_to_next_step",
                        Hint =
                            "Begins the questionnaire. Use ONLY when the user is ready to start (yes, ready, let's go, continue). Do NOT call if the user asks a question.",
                        Callback = _ => StartQuestionnaire()
                    }
                }
            });
        }

        // The question and its options are given to the AI so it can map a spoken answer like
        // "far" to the right option even though the user has no way of knowing the enum terms.
        private void ActivateQuestionPrompt(int index)
        {
            // A new prompt is built for each question, so the agent's context always describes the
            // question on screen.
            SetActivePrompt(new AIScreenPrompt(Context, new AIScreenPromptConfig
            {
                ForegroundTag = ForegroundTag,
                ContextDescription = BuildQuestionContext(index),
                NarratorKey = PromptNarratorKeys[index],
                CannedDisplayTextKey = PromptDisplayKeys[index],
                ListenAfter = true,
                InterruptCurrent = true,
                VoiceOnlyWhenAiOff = true,
                Actions = new()
                {
                    new()
                    {
                        // The agent sends a 1-based option number; OnVoiceAnswer converts it to
                        // the 0-based index.
                        Key = "select_questionnaire_answer",
                        Hint =
                            "Records the user's answer (option number 1-4) to the current question. Do NOT call if the user asks a question.",
                        Callback = OnVoiceAnswer
                    }
                }
            }));
        }

        private string BuildQuestionContext(int index)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(AppContextTag);
            // For index 1 this produces "Question 2 of 3 is being asked".
            sb.Append(" Question ").Append(index + 1).Append(" of ").Append(NumQuestions).Append(" is being asked: \"");
            sb.Append(QuestionTermKeys[index].GetLocalizedText());
            sb.Append("\". Map the user's spoken answer to the option number and call select_questionnaire_answer: ");
            string[] options = AnswerTermKeys[index];
            // Options are listed as "1 = text, 2 = text, …" so that the agent's number maps to
            // position i.
            for (int i = 0; i < options.Length; i++)
            {
                if (i > 0) sb.Append(", ");
                sb.Append(i + 1).Append(" = ").Append(options[i].GetLocalizedText());
            }
            sb.Append('.');
            return sb.ToString();
        }

        private void OnVoiceAnswer(string value)
        {
            // "3" becomes HandleAnswer(_current, 2); "0", "5" and non-numeric text are ignored. It
            // always answers the question currently shown.
            if (int.TryParse(value, out int answer)
                && answer >= 1
                && answer <= AnswerTermKeys[_current].Length)
            {
                HandleAnswer(_current, answer - 1);
            }
        }

        #endregion
    }
}
