/*
 * Runs the Personalize screen. It shows the intro panel and wires the start and back buttons, and
 * after half a second it activates an AI voice prompt whose two actions call the same handlers as
 * the buttons. The _transitioning flag makes the first of button or voice win and ignores later
 * calls. Skipping goes through the confirm popup when one is assigned: cancelling reactivates the
 * prompt, and confirming records the skip, saves and leaves the scene. Out stops the pending
 * activation, removes the listeners and cleans up the prompt.
 */
using AIAgent;
using General;
using General.JaltadorAnalytics;
using GlobalBehaviours;
using System.Collections.Generic;
using UnityEngine;

namespace Assessment.FirstTimeAssessment.StateMachine
{
    /// <summary>
    /// Personalize step. The user can commit to calibration (sit-to-stand) or skip
    /// straight to their activity.
    /// </summary>
    public class IntroState : AssessmentBaseState
    {
        private const string IntroNarratorKey = "Audio/Assessment/IntroPrompt";
        private const string IntroDisplayKey = "Assessment/IntroPromptAiOn";
        /// <summary>
        /// Given to the AI prompt as its description of the screen.
        /// </summary>
        private const string IntroContext =
            "[Screen: Personalize] The user has set up their camera and picked an activity. "
            + "They're shown the remaining personalization steps (a sit-to-stand strength test and a short questionnaire) "
            + "and can continue to the calibration or skip straight to their activity.";

        private AIScreenPrompt _aiPrompt;
        /// <summary>
        /// Cleared on each In and set once a transition starts. Without it, double clicks, or a
        /// click plus a voice action, could change state twice.
        /// </summary>
        private bool _transitioning;
        /// <summary>
        /// Kept so that Out, or opening the skip popup, can cancel the activation before it fires.
        /// It is null once the activation has fired or been stopped.
        /// </summary>
        private Coroutine _activatePromptRoutine;

        private const float PromptActivationDelay = 0.5f;

        public IntroState(FirstTimeAssessmentController context) : base(context)
        {
        }

        public override void In()
        {
            base.In();

            // The state object is reused, so the guard must be cleared on every entry.
            _transitioning = false;

            Context.introPanel.Show();
            if (IsOnboarding)
            {
                OnboardingFunnel.Shown(OnboardingStep.Personalize);
            }

            // Listeners are added on every In and removed in Out. Each entry therefore needs a
            // matching Out, or a handler would run twice per click.
            Context.introPanel.StartButton.onClick.AddListener(GoToSitToStand);
            Context.introPanel.BackButton.onClick.AddListener(OnSkipToActivity);

            // The prompt is built only on the first entry and reused afterwards.
            _aiPrompt ??= BuildAiPrompt();
            // WaitForSeconds runs on scaled time, so the prompt activates only after 0.5 s of game
            // time.
            _activatePromptRoutine = Context.StartCoroutine(ActivatePromptAfterDelay());
        }

        public override void Out()
        {
            StopActivatePromptRoutine();

            Context.introPanel.StartButton.onClick.RemoveListener(GoToSitToStand);
            Context.introPanel.BackButton.onClick.RemoveListener(OnSkipToActivity);
            _aiPrompt?.Cleanup();
        }

        private System.Collections.IEnumerator ActivatePromptAfterDelay()
        {
            yield return new WaitForSeconds(PromptActivationDelay);
            // The handle is cleared before Activate, so a later StopActivatePromptRoutine does
            // nothing.
            _activatePromptRoutine = null;
            _aiPrompt.Activate();
        }

        private void StopActivatePromptRoutine()
        {
            if (_activatePromptRoutine == null)
            {
                return;
            }

            Context.StopCoroutine(_activatePromptRoutine);
            _activatePromptRoutine = null;
        }

        /// <summary>
        /// Entered from the start button or the voice action. The guard lets only the first call
        /// through.
        /// </summary>
        private void GoToSitToStand()
        {
            if (_transitioning)
            {
                return;
            }

            _transitioning = true;
            if (IsOnboarding)
            {
                OnboardingFunnel.Passed(OnboardingStep.Personalize, OnboardingOutcome.Completed);
            }
            Context.audioSource.Stop();
            // The state changes only when the panel's hide completes. Until then, _transitioning
            // blocks any other navigation.
            Context.introPanel.Hide(() => StateMachine.SetState(StateMachine.SitToStandScreenState, false));
        }

        private void OnSkipToActivity()
        {
            if (_transitioning)
            {
                return;
            }

            // With a popup, the prompt is stopped and cleaned up so it is not listening while the
            // popup is up. _transitioning stays unset here, so cancelling can return to the
            // screen.
            if (Context.skipConfirmPopup != null)
            {
                StopActivatePromptRoutine();
                _aiPrompt?.Cleanup();
                Context.skipConfirmPopup.Show(ConfirmSkipToActivity, OnSkipCancelled);
                return;
            }

            // Without a popup, the error is logged and the skip happens immediately.
            Debug.LogError("FirstTimeAssessmentController.skipConfirmPopup is not assigned; skipping without confirmation.");
            ConfirmSkipToActivity();
        }

        private void OnSkipCancelled()
        {
            if (_transitioning)
            {
                return;
            }

            // Does nothing if a transition already started. Otherwise the prompt is activated
            // again after a cancelled skip.
            _aiPrompt?.Activate(forceContinue: false);
        }

        /// <summary>
        /// Steps run in order: record the funnel outcome, stop the prompt and audio, turn off the
        /// assessment prompt flag, save the user data, and then navigate.
        /// </summary>
        private void ConfirmSkipToActivity()
        {
            if (_transitioning)
            {
                return;
            }

            _transitioning = true;

            if (IsOnboarding)
            {
                OnboardingFunnel.Passed(
                    OnboardingStep.Personalize,
                    OnboardingOutcome.Skipped);
                // Marks the two steps that were never shown, sit-to-stand and questionnaire, as
                // bypassed.
                OnboardingFunnel.Bypass(OnboardingStep.SitToStand, OnboardingStep.Questionnaire);
            }

            StopActivatePromptRoutine();
            _aiPrompt?.Cleanup();
            Context.audioSource.Stop();

            // Turning this off is what skipping records in the assessment save data. It happens
            // before the user save data is saved and the scene is left.
            Context.SaveData.SetShowAssessmentPrompt(false);

            Global.SyncedUserSaveData.SaveUserSaveData();
            
            EndAndGoToNextScene();
        }

        /// <summary>
        /// The prompt speaks its canned text through TTS, listens afterwards and interrupts
        /// whatever is playing. Its two action callbacks ignore their argument and call the button
        /// handlers, so voice and clicks share the same guard and confirm popup.
        /// </summary>
        private AIScreenPrompt BuildAiPrompt()
        {
            FirstTimeAssessmentController c = Context;

            AIScreenPromptConfig cfg = new AIScreenPromptConfig
            {
                ForegroundTag = "PersonalizeIntro",
                ContextDescription = IntroContext,
                NarratorKey = IntroNarratorKey,
                CannedDisplayTextKey = IntroDisplayKey,
                SpeakDisplayTextViaTts = true,
                ListenAfter = true,
                InterruptCurrent = true,
                Actions = new List<AIScreenPromptAction>
                {
                    new AIScreenPromptAction
                    {
                        Key = "continue_to_calibration",
                        Hint = "Continues to the calibration (the sit-to-stand strength test). "
                             + "Use ONLY when the user clearly agrees to continue (yes, I'm ready, let's go, continue, calibrate). "
                             + "Do NOT call if the user asks a question.",
                        Callback = _ => GoToSitToStand()
                    },
                    new AIScreenPromptAction
                    {
                        Key = "skip_to_activity",
                        Hint = "Skips the calibration and goes straight to the activity. "
                             + "Use ONLY when the user clearly wants to skip (skip, not now, go to the game, straight to the activity). "
                             + "Do NOT call if the user asks a question.",
                        Callback = _ => OnSkipToActivity()
                    },
                }
            };

            return new AIScreenPrompt(c, cfg);
        }
    }
}
