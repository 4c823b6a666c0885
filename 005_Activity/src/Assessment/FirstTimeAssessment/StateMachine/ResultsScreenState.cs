/*
 * Shows the assessment result, the sit-to-stand rep count and the starting level, and waits for
 * the user to continue by button or by voice before calling EndAndGoToNextScene. In sets up the
 * screen, the button listener and a single agent prompt, and Out removes them. The _leaving flag
 * makes OnContinue act only once, even if both the button and the agent fire.
 */
using AIAgent;
using Assessment.FirstTimeAssessment.Screens;
using General.ChallengeLevel;

using JetBrains.Annotations;
using UnityEngine;

namespace Assessment.FirstTimeAssessment.StateMachine
{
    [FirstTimeAssessmentState]
    public class ResultsScreenState : AssessmentBaseState
    {
        private const string ForegroundTag = "Results";
        private const string AppContextTag = "[Screen: Results]";

        private const string ReadyAiOnNarratorKey     = "Audio/Results/ReadyAiOn";
        private const string ReadyAiOffNarratorKey    = "Audio/Results/ReadyAiOff";
        private const string ReadyDisplayKey          = "Results/Ready";
        private const string ReadyContext =
            AppContextTag + " The final step of the assessment. A line has ALREADY told the user their challenge level has been determined for them and asked them to say when they're ready to continue. " +
            "Do NOT restate it. When the user is ready (yes, ready, let's go, continue), call continue_to_next_step.";

        /// <summary>
        /// Holds the one live prompt so that OnContinue or Out can clean it up.
        /// </summary>
        [CanBeNull] private AIScreenPrompt _activePrompt;
        /// <summary>
        /// Reset in In; set on the first continue so that later button or voice triggers are
        /// ignored.
        /// </summary>
        private bool _leaving;

        public ResultsScreenState(FirstTimeAssessmentController context) : base(context)
        {
        }

        #region State Overrides

        public override void In()
        {
            base.In();
            _leaving = false;
            int reps = Context.SitToStandMetricManager.SitToStandReps;
            // The same call QuestionnaireScreenState uses when it sets the activity levels.
            int level = Context.AssessmentLevel.GetActivityStartingLevel();

            ResultsScreen screen = Context.resultsScreen;
            screen.SetResult(reps, level);
            screen.Show();
            // Paired with the RemoveListener in Out, so re-entries do not add duplicate listeners.
            if (screen.ContinueButton != null) screen.ContinueButton.onClick.AddListener(OnContinue);

            SetActivePrompt(BuildReadyPrompt());
        }

        public override void Out()
        {
            ResultsScreen screen = Context.resultsScreen;
            if (screen != null)
            {
                if (screen.ContinueButton != null) screen.ContinueButton.onClick.RemoveListener(OnContinue);
                screen.HideImmediate();
            }

            _activePrompt?.Cleanup();
            _activePrompt = null;
        }

        #endregion

        #region Flow

        private void OnContinue()
        {
            // The button and the agent action can both arrive; only the first leaves.
            if (_leaving) return;
            _leaving = true;
            _activePrompt?.Cleanup();
            _activePrompt = null;
            EndAndGoToNextScene();
        }

        #endregion

        #region AI

        private void SetActivePrompt(AIScreenPrompt prompt)
        {
            _activePrompt?.Cleanup();
            _activePrompt = prompt;
            _activePrompt.Activate(true);
        }

        private AIScreenPrompt BuildReadyPrompt()
        {
            // Read when the prompt is built, to pick which narrated line plays.
            bool aiOn = AIAgentManager.IsAgentActive;

            return new AIScreenPrompt(Context, new AIScreenPromptConfig
            {
                ForegroundTag = ForegroundTag,
                ContextDescription = ReadyContext,
                NarratorKey = aiOn ? ReadyAiOnNarratorKey : ReadyAiOffNarratorKey,
                CannedDisplayTextKey = ReadyDisplayKey,
                ListenAfter = true,
                InterruptCurrent = true,
                Actions = new()
                {
                    new()
                    {
                        // The agent's continue action takes the same path as the button.
                        Key = "continue_to_next_step",
                        Hint =
                            "Leaves the assessment. Use ONLY when the user is ready to continue (yes, ready, let's go, continue). Do NOT call if the user asks a question.",
                        Callback = _ => OnContinue()
                    }
                }
            });
        }

        #endregion
    }
}
