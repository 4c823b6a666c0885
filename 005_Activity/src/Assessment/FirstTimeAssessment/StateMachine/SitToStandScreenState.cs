using UI.General;
using System;
using System.Collections;
using System.Collections.Generic;
using Assessment.FirstTimeAssessment.Screens;
using AIAgent;
using General.Extensions;
using General.Globals;
using General.JaltadorAnalytics;
using Sirenix.OdinInspector;
using SceneControllers;
using UnityEngine;

namespace Assessment.FirstTimeAssessment.StateMachine
{
    public class SitToStandScreenState : AssessmentBaseState
    {
        private const string TutorialContext = "[Screen: Sit-To-Stand Tutorial] The sit-to-stand explanation step. A line has ALREADY told the user about the sit-to-stand test and asked if they're ready to continue. The question is already posed; do NOT ask it again or restate it.";

        private const string CameraRetryContext = "[Screen: Sit-To-Stand Tutorial] The camera could not be turned on (permission denied, no webcam, or it timed out). The user has just been told TelmeVia needs a camera to count their repetitions. Encourage them to enable it and try again.";

        // First step's own prompt: its line already asks if the user's ready, so a
        // "yes" continues to the explanation.
        private const string IntroAiOnNarratorKey = "Audio/SitToStandTutorial/Intro";
        private const string IntroAiOffNarratorKey = "Audio/SitToStandTutorial/IntroAiOff";
        private const string IntroDisplayKey = "SitToStandTutorial/Intro";

        // Repeat-entry recap foreground, separate from the shared cascade foreground
        // owned by the explanation beats.
        private const string RecapForegroundTag = "SitToStandRecap";

        // Recap prompt: asks if the user is ready to re-take the test, with
        // begin_test / watch_tutorial tools.
        private const string RecapAiOnNarratorKey = "Audio/SitToStandTutorial/RecapAiOn";
        private const string RecapAiOffNarratorKey = "Audio/SitToStandTutorial/RecapAiOff";
        private const string RecapDisplayKey = "SitToStandTutorial/Recap";

        // Recap context: the line itself already offers the test and the refresher,
        // so the context only tells the AI how to act on the reply.
        private const string RecapContext = "[Screen: Sit-To-Stand Recap] A returning user is about to re-take the sit-to-stand test to update their result. A line has ALREADY told them the test is ready and offered to go through how it works again. The message is already delivered; do NOT restate it. When the user is ready to begin (yes, ready, let's go, begin, start), call begin_test. When they want to see how it works again (show me, how does it work, watch the tutorial, refresher), call watch_tutorial. A message that asks a question or is not a clear choice is NEVER a go-signal: answer briefly and call NO tool.";

        private const string CameraRetryNarratorKey = "Audio/SitToStandTutorial/CameraRetry";
        private const string CameraRetryDisplayKey = "SitToStandTutorial/CameraRetry";

        private const string GetReadyNarratorKey = "Audio/SitToStandTutorial/GetReady";
        private const string GetReadyDisplayKey = "SitToStandTutorial/GetReady";

        private const string PracticeRepNarratorKey = "Audio/SitToStandTutorial/PracticeRep";
        private const string PracticeRepDisplayKey = "SitToStandTutorial/PracticeRep";

        private const string PracticeNudgeNarratorKey = "Audio/SitToStandTutorial/PracticeNudge";
        private const string PracticeNudgeDisplayKey = "SitToStandTutorial/PracticeNudge";

        private const string TestCelebrationNarratorKey = "Audio/SitToStandTutorial/TestCelebration";
        private const string TestCelebrationDisplayKey = "SitToStandTutorial/TestCelebration";

        private const string TestBeginNarratorKey = "Audio/SitToStandTutorial/TestBegin";
        private const string TestBeginDisplayKey = "SitToStandTutorial/TestBegin";

        private const string TestStartNarratorKey = "Audio/SitToStandTutorial/TestStart";

        // Generic rep-milestone cheer queued for every 5th rep (NO specific numbers).
        private const string MilestoneGenericNarratorKey = "Audio/SitToStandTutorial/MilestoneGeneric";

        // Low-time clock callouts.
        private const string ClockTenNarratorKey = "Audio/SitToStandTutorial/ClockTen";
        private const string ClockFiveNarratorKey = "Audio/SitToStandTutorial/ClockFive";

        private const string FinaleCongratsNarratorKey = "Audio/SitToStandTutorial/FinaleCongrats";
        private const string FinaleTtsTermKey = "SitToStandTutorial/FinaleTts";
        private const string FinaleContext = "[Screen: Sit-To-Stand Tutorial] The sit-to-stand test is finished and the user's rep count has been shown. A line has ALREADY congratulated them and asked if they're ready to keep going. The question is already posed; do NOT restate it. When the user is ready to continue (yes, ready, let's go, continue, next), call continue_to_next_step. A message that asks a question or is not a clear go-signal is NEVER a go-signal: answer briefly and call NO tool.";

        private const string CascadeForegroundTag = "SitToStandTutorialCascade";

        private const int NumPracticeReps = 1;
        private const float PracticeNudgeDelay = 5f;
        private const float TestDuration = 30f;
        private const float DebugTestDuration = 3f;
        private const float CelebrationDelay = 1f;

        // Mid-test coach talk: one line at a time, with at least EncourageInterval
        // between encouragements.
        private const float EncourageInterval = 5f;
        private const int MilestoneEvery = 5;
        private const float ClockTenAt = 10f;
        private const float ClockFiveAt = 5f;

        private static readonly string[] EncourageLines =
        {
            "Audio/SitToStandTutorial/Encourage1",
            "Audio/SitToStandTutorial/Encourage2",
            "Audio/SitToStandTutorial/Encourage3",
            "Audio/SitToStandTutorial/Encourage4"
        };

        private static readonly int ArmsCrossedParam = Animator.StringToHash("ArmsCrossed");
        private static readonly int LoopSitStandParam = Animator.StringToHash("LoopSitStand");

        // Model rig parts: the animated person (the rig's Animator) and the chair prop.
        private Animator _modelAnimator;
        private GameObject _modelCoach;
        private GameObject _modelChair;

        private AIScreenPrompt _introPrompt;
        private AIScreenPrompt _cameraRetryPrompt;
        private AIScreenPrompt _recapPrompt;
        private AIScreenPrompt _activePrompt;

        // Repeat-entry recap state. Back on the recap opens a skip-assessment
        // confirmation instead of navigating; while it is up the recap's begin and
        // tutorial paths are blocked.
        private bool _inRecap;  // Whether the user is on the Repeat-mode recap
        private bool _leavingRecap;  // Guards against double transitions from the recap
        private bool _recapConfirmOpen;  // Back pressed - skip-assessment confirmation is showing

        // Activates the recap prompt after a short delay.
        private Coroutine _activateRecapPromptRoutine;
        private const float RecapPromptActivationDelay = 0.5f;

        private Coroutine _flowRoutine;
        private Coroutine _nudgeRoutine;
        private bool _lineFinished;
        private bool _cascadeSubscribed;
        private bool _cameraOn;
        private bool _advancing;

        private bool _skipped;

        // Camera + seated ready-check state: camera active, bullets gone, ready
        // line plays. The seated check then runs via the CameraRenderer's
        // position helper (ends when it finishes or on Skip).
        private bool _inReadyCheck;
        private bool _skipReadyCheck;
        private bool _skipPractice;
        private bool _finaleReached;
        private bool _leavingFinale;

        // The test proper: one practice rep, then a 30-second countdown. Reps only
        // count while the matching phase is active.
        private int _practiceReps;

        private Phase _phase;

        private int _testReps;
        private float _testTimeRemaining;
        private bool _testStarted;  // First rep of the test begins the countdown

        // Mid-test coach: a finished 5th rep queues a milestone cheer, and the
        // update plays it (or a generic encouragement) whenever the coach is free;
        // the 10s and 5s clock callouts take over near the end.
        private bool _coachBusy;
        private float _nextEncourageAt;
        private int _pendingMilestone;
        private bool _clockTenSaid;
        private bool _clockFiveSaid;
        private int _encourageIndex;
        private Coroutine _coachFreeRoutine;

        public SitToStandScreenState(FirstTimeAssessmentController context) : base(context) { }

        public override void In()
        {
            base.In();

            _cameraOn = false;
            _advancing = false;
            _skipped = false;
            _inReadyCheck = false;
            _skipReadyCheck = false;
            _skipPractice = false;
            _finaleReached = false;
            _leavingFinale = false;
            _practiceReps = 0;
            _phase = Phase.None;
            _testReps = 0;
            _testStarted = false;
            _inRecap = false;
            _leavingRecap = false;
            _recapConfirmOpen = false;

            var screen = Context.sitToStandScreen;
            // Missing screen references are filled in from the controller before ResolveModelParts
            // and Show use them.
            if (screen.CameraRenderer == null) screen.CameraRenderer = Context.cameraRenderer;
            if (screen.ModelRig == null && Context.sitToStandModelRig != null)
                screen.ModelRig = Context.sitToStandModelRig.gameObject;
            ResolveModelParts();
            screen.Show();

            screen.SkipButton.onClick.AddListener(OnSkipPressed);

            if (screen.ContinueButton != null)
                screen.ContinueButton.onClick.AddListener(OnContinuePressed);

            // A denied / missing / timed-out camera cues an encouragement prompt;
            // the camera coming on drops the prompt again.
            if (screen.CameraRenderer != null)
            {
                screen.CameraRenderer.OnCameraFailed += HandleCameraFailed;
                screen.CameraRenderer.OnCameraOn += HandleCameraOn;
            }
            else
            {
                Debug.LogError("SitToStandScreen is missing its CameraRenderer reference.");
            }

            Context.input.OnSitToStandDetected += OnStandDetected;

            AnalyticsManager.Instance.StartTimer(AnalyticsManager.ScreenName.AssessmentTutorial);
            
            if (IsOnboarding)
                OnboardingFunnel.Shown(OnboardingStep.SitToStand);

            // Repeat-selected sessions open on the recap instead of the explanation:
            // the previous result is shown, and once the recap prompt activates the
            // user can re-take the test or replay the explanation.
            if (FirstTimeAssessmentController.AssessmentMode == AssessmentMode.Repeat)
            {
                _inRecap = true;
                screen.ShowPreviousRecap(Context.SaveData.GetNumSitToStandsForLastAssessment());

                if (screen.BackButton != null)
                    screen.BackButton.onClick.AddListener(OnRecapBack);

                if (screen.TutorialButton != null)
                    screen.TutorialButton.onClick.AddListener(OnRecapTutorial);

                // Prompts are built once and reused when the state is entered again; AI on or off
                // is read only when the prompt is built.
                _recapPrompt ??= BuildRecapPrompt();
                _activateRecapPromptRoutine = Context.StartCoroutine(ActivateRecapPromptAfterDelay());
                return;
            }

            // First step: show the step-intro screen and prompt until the user says
            // they're ready.
            screen.ShowStepIntro();

            _introPrompt ??= BuildIntroPrompt();
            SetActivePrompt(_introPrompt);
        }

        public override void Out()
        {
            var screen = Context.sitToStandScreen;

            if (screen != null)
            {
                screen.SkipButton.onClick.RemoveListener(OnSkipPressed);

                if (screen.ContinueButton != null)
                    screen.ContinueButton.onClick.RemoveListener(OnContinuePressed);

                if (screen.BackButton != null)
                    screen.BackButton.onClick.RemoveListener(OnRecapBack);

                if (screen.TutorialButton != null)
                    screen.TutorialButton.onClick.RemoveListener(OnRecapTutorial);

                if (screen.CameraRenderer != null)
                {
                    screen.CameraRenderer.OnCameraFailed -= HandleCameraFailed;
                    screen.CameraRenderer.OnCameraOn -= HandleCameraOn;
                }
            }

            if (Context.input != null)
                Context.input.OnSitToStandDetected -= OnStandDetected;

            // Input is turned off on exit so stands detected after leaving are not counted.
            Context.InputOn = false;

            // The flow is stopped before the prompt is cleaned up, so no coroutine can start a new
            // line once the state has been left.
            EndFlow();
            StopActivateRecapPrompt();

            _activePrompt?.Cleanup();
            _activePrompt = null;

            if (!AnalyticsManager.ApplicationIsQuitting)
                AnalyticsManager.Instance.StopTimer(AnalyticsManager.ScreenName.AssessmentTutorial);

            if (screen != null)
                screen.HideImmediate();
        }

        private void OnContinuePressed()
        {
            if (_finaleReached)
                GoToNextStep();
            else
            {
                if (_inRecap)
                {
                    LeaveRecapToReadyCheck();
                    return;
                }

                AdvanceFromStepIntro();
            }
        }

        private void GoToNextStep()
        {
            // Both the Continue button and the finale prompt's tool lead here; the flag lets only
            // the first one change state.
            if (_leavingFinale)
                return;

            _leavingFinale = true;

            // Repeat sessions write the new result as the completed assessment and go to results;
            // first-time sessions go on to the questionnaire.
            if (FirstTimeAssessmentController.AssessmentMode == AssessmentMode.Repeat)
            {
                Context.SaveData.SetAssessmentComplete(_testReps);
                GlobalBehaviours.Global.SyncedUserSaveData.SaveUserSaveData();
                StateMachine.SetState(StateMachine.ResultsScreenState);
                return;
            }
            
            if (IsOnboarding)
                OnboardingFunnel.Passed(OnboardingStep.SitToStand, OnboardingOutcome.Completed);

            StateMachine.SetState(StateMachine.QuestionnaireScreenState);
        }

        private void AdvanceFromStepIntro()
        {
            // A running flow or an advance already in progress blocks this, so a button press and
            // the intro tool firing together cannot start two flows.
            if (_advancing || _flowRoutine != null) return;

            _advancing = true;
            Context.audioSource.Stop();

            // The step-intro prompt's job ends with the advance.
            _activePrompt?.Cleanup();
            _activePrompt = null;

            _flowRoutine = Context.StartCoroutine(LeaveStepIntroThenRun());
        }

        private IEnumerator LeaveStepIntroThenRun()
        {
            yield return Context.sitToStandScreen.HideStepIntroRoutine();
            // _advancing covers only the intro hide; OnSkipPressed reads it to tell whether the
            // step intro is still on screen.
            _advancing = false;
            yield return RunExplanationFlow();
        }

        // Recap exits: _leavingRecap guards the transition, and the recap's own
        // prompt is cleaned up with it.

        // Re-take the test: hide the recap and go straight to the ready-check.
        private void LeaveRecapToReadyCheck()
        {
            // Re-taking the test and watching the tutorial are both blocked while the
            // skip-assessment confirmation is open, so a voice tool cannot leave behind the
            // dialog.
            if (_leavingRecap || _recapConfirmOpen)
                return;

            _leavingRecap = true;
            // Clearing _inRecap sends later Continue presses to the step-intro path, where the
            // running flow blocks them.
            _inRecap = false;
            StopActivateRecapPrompt();
            Context.audioSource.Stop();

            _activePrompt?.Cleanup();
            _activePrompt = null;

            Context.sitToStandScreen.HidePreviousRecap();

            _flowRoutine = Context.StartCoroutine(RunFromReadyCheck());
        }

        // Watch the explanation first: hide the recap, then play the explanation
        // flow, which ends at the ready-check.
        private void OnRecapTutorial()
        {
            if (_leavingRecap || _recapConfirmOpen)
                return;

            _leavingRecap = true;
            _inRecap = false;
            StopActivateRecapPrompt();
            Context.audioSource.Stop();

            _activePrompt?.Cleanup();
            _activePrompt = null;

            Context.sitToStandScreen.HidePreviousRecap();

            _flowRoutine = Context.StartCoroutine(RunExplanationFlow());
        }

        // Back on the recap shows a skip-assessment confirmation first.
        private void OnRecapBack()
        {
            // Back is ignored once a recap exit has started.
            if (_leavingRecap)
                return;

            _recapConfirmOpen = true;
            Context.sitToStandScreen.ShowSkipConfirm(ConfirmRecapBack, CancelRecapBack);
        }

        private void CancelRecapBack()
        {
            _recapConfirmOpen = false;
        }

        // Confirming records the skip date, saves, and returns to the activity list.
        private void ConfirmRecapBack()
        {
            // Rechecked here because the user may have started the test through voice while the
            // dialog was open.
            if (_leavingRecap)
                return;

            _leavingRecap = true;
            StopActivateRecapPrompt();
            Context.audioSource.Stop();

            _activePrompt?.Cleanup();
            _activePrompt = null;

            Context.SaveData.SetSkipAssessmentDate();
            GlobalBehaviours.Global.SyncedUserSaveData.SaveUserSaveData();

            Singleton<SceneFlowManager>.Instance.NextActivityData = null;
            Singleton<SceneFlowManager>.Instance.GoToActivitySelectScreen(FirstTimeAssessmentController.ReturnToMenuState);
        }

        private IEnumerator ActivateRecapPromptAfterDelay()
        {
            yield return new WaitForSeconds(RecapPromptActivationDelay);
            // The handle is cleared before the prompt is activated, so StopActivateRecapPrompt
            // does not try to stop a coroutine that has already finished.
            _activateRecapPromptRoutine = null;
            SetActivePrompt(_recapPrompt);
        }

        private void StopActivateRecapPrompt()
        {
            if (_activateRecapPromptRoutine == null)
                return;

            Context.StopCoroutine(_activateRecapPromptRoutine);
            _activateRecapPromptRoutine = null;
        }

        private IEnumerator RunExplanationFlow()
        {
            BeginCascade();

            // Each explanation line runs its visual setup, then plays through
            // before the next one starts.
            foreach (var (narratorKey, displayKey, onStart) in CascadeLines)
            {
                onStart?.Invoke(this);
                yield return PlayLine(narratorKey, displayKey);
            }

            yield return RunFromReadyCheck();
            _flowRoutine = null;
        }

        /// <summary>
        /// The tail of the flow, entered from the recap and from Skip as well as
        /// the end of the explanation.
        /// </summary>
        private IEnumerator RunFromReadyCheck()
        {
            BeginCascade();
            var screen = Context.sitToStandScreen;
            // The skip flag is reset on every entry, since this tail is reached from the
            // explanation, the recap and Skip.
            _skipReadyCheck = false;
            _inReadyCheck = true;

            // Camera "ready check": Skip button, split layout, bullets cleared,
            // camera fading in and switched on, then the ready line over it.
            screen.ShowSkipButton();
            screen.ShowSplitLayout();
            screen.HideVisuals();
            Context.StartCoroutine(screen.HideBulletsRoutine());
            if (screen.CameraRenderer != null)
            {
                Context.StartCoroutine(screen.CameraRenderer.AnimateInRoutine());
                screen.CameraRenderer.TurnOnCamera();
                screen.CameraRenderer.ShowSkeleton(true);
            }

            yield return PlayLine(GetReadyNarratorKey, GetReadyDisplayKey, interruptWhen: () => _skipReadyCheck);

            // Waits until the camera is on; a failed camera keeps the flow here, with the retry
            // prompt up, until the camera comes on or Skip is pressed.
            yield return new WaitUntil(() => _cameraOn || _skipReadyCheck);

            if (!_skipReadyCheck)
            {
                if (screen.CameraRenderer != null && screen.CameraRenderer.HasPositionHelper)
                {
                    // The seated-start check: the overlay shows over the camera
                    // until the position helper finishes, or Skip is pressed.
                    screen.CameraRenderer.BeginPositionHelper(
                        UI.PositionHelperUI.PositionHelperOverlay.LogicMode.SitToStandSeated,
                        allowCountdown: true);

                    yield return new WaitUntil(() =>
                        screen.CameraRenderer.PositionHelperFinished || _skipReadyCheck);

                    screen.CameraRenderer.EndPositionHelper();
                }
                else
                {
                    Debug.LogWarning("CameraRenderer has no PositionHelperOverlay wired - skipping the seated ready-check.");
                }
            }

            _inReadyCheck = false;
            // Skipping the ready-check skips the practice rep too.
            _skipPractice = _skipReadyCheck;

            // The camera moves to the right for the test.
            screen.CameraRenderer?.MoveToRight();

            if (!_skipPractice)
            {
                screen.ShowRepsPanel(NumPracticeReps);

                _phase = Phase.Practice;
                Context.InputOn = true;

                yield return PlayPracticeLineUntilRep(PracticeRepNarratorKey, PracticeRepDisplayKey);

                // The nudge starts only if the practice line finished without a rep; it ends early
                // by itself if the rep arrives during its delay.
                if (_practiceReps < NumPracticeReps && !_skipPractice)
                {
                    _nudgeRoutine = Context.StartCoroutine(PracticeNudgeRoutine());
                    yield return new WaitUntil(() => _practiceReps >= NumPracticeReps || _skipPractice);
                }

                // Input is turned off between practice and test so a stand in the gap is not
                // counted in either phase.
                Context.InputOn = false;
                _phase = Phase.None;
                StopNudge();
            }

            screen.HideSkipButton();

            if (!_skipPractice)
                screen.PlayRepCelebration();

            yield return RunTestFlow();
            _flowRoutine = null;
        }

        private IEnumerator RunTestFlow()
        {
            var screen = Context.sitToStandScreen;

            if (!_skipPractice)
            {
                yield return new WaitForSeconds(CelebrationDelay);
                yield return PlayLine(TestCelebrationNarratorKey, TestCelebrationDisplayKey, speakDisplayViaTts: true);
            }

            // Speed mode shortens the test to 3 seconds; the 10 s and 5 s callouts then fall
            // inside it from the first frame, so only the five-second one is said.
            var duration = Context.DebugHelper.SpeedMode ? DebugTestDuration : TestDuration;

            _testReps = 0;
            _testStarted = false;
            _testTimeRemaining = duration;
            _phase = Phase.Test;
            ResetCoach();

            // The narrator announces the test; the first rep starts the countdown.
            screen.ShowTestHud();
            Context.InputOn = true;

            PlayCoachWidgetLine(TestBeginNarratorKey, TestBeginDisplayKey, interrupt: true);
            // The countdown does not run until the first test rep lands (or starts at once when the
            // camera never came on), so time spent listening to the announcement never eats into
            // the 30 seconds.
            yield return new WaitUntil(() => _testStarted || !_cameraOn);

            // Time is taken off per frame, so the last frame can take the remainder below zero;
            // the clock fill is forced to 0 after the loop so the HUD never shows a sliver left.
            while (_testTimeRemaining > 0f)
            {
                _testTimeRemaining -= Time.deltaTime;
                // The metric manager is only ticked while the countdown runs, with the same frame
                // delta, so its elapsed time matches the test clock and not the wait before the
                // first rep.
                Context.SitToStandMetricManager.Update(Time.deltaTime);
                // Fill is the fraction of time left; for example, 12 s left of 30 gives 0.4, and
                // in speed mode 1.5 s left of 3 gives 0.5.
                screen.SetClockFill(_testTimeRemaining / duration);
                UpdateCoach();
                yield return null;
            }

            screen.SetClockFill(0f);
            Context.InputOn = false;
            _phase = Phase.None;
            StopCoachFree();
            SaveTestResults();

            yield return RunFinale(screen);
        }

        /// <summary>
        /// The final beats: fade the test visuals and the camera out, reveal the
        /// rep count, show the Continue button and narrate the congrats.
        /// </summary>
        private IEnumerator RunFinale(SitToStandScreen screen)
        {
            // The camera fade-out is started as its own coroutine so it runs at the same time as
            // the HUD fade; the finale waits for both before the rep count is revealed.
            var cameraOut = screen.CameraRenderer != null ? Context.StartCoroutine(screen.CameraRenderer.AnimateOutRoutine()) : null;
            yield return screen.FadeOutTestHudRoutine();
            if (cameraOut != null)
                yield return cameraOut;
            yield return screen.RevealFinaleRoutine(_testReps);

            // The flag is set before the Continue button appears, so a press goes to GoToNextStep
            // and not to the step-intro or recap handlers.
            _finaleReached = true;
            screen.ShowContinueButton();
            yield return PlayFinaleNarration(_testReps);
        }

        /// <summary>
        /// The congrats beat: with AI on, a finale prompt speaks the rep count and
        /// offers the `continue_to_next_step` tool; with AI off the agent shows the
        /// congrats as a subtitle line, or, with no manager in the scene, the clip
        /// plays locally.
        /// </summary>
        private IEnumerator PlayFinaleNarration(int reps)
        {
            if (AIAgentManager.IsAgentActive)
            {
                // With the agent on, the cascade listener is released before the finale prompt
                // starts, so the prompt's own message-finished events do not go to the cascade
                // handler.
                StopCascadeListening();
                SetActivePrompt(BuildFinalePrompt(reps));
                // The prompt stays active and waits for the user; leaving happens through
                // continue_to_next_step or the Continue button, both of which go through
                // GoToNextStep.
                yield break;
            }

            var manager = Singleton<AIAgentManager>.Instance;
            if (manager != null)
            {
                // Without AI, the congrats is shown as a subtitle line, and the wait ends on the
                // cascade's message-finished event, which is still subscribed on this path.
                _lineFinished = false;
                manager.ShowSubtitleLine(new AIScreenPromptConfig
                {
                    ForegroundTag = CascadeForegroundTag,
                    ContextDescription = TutorialContext,
                    NarratorKey = FinaleCongratsNarratorKey,
                    ListenAfter = false,
                    InterruptCurrent = true
                });
                yield return new WaitUntil(() => _lineFinished);
            }
            else
            {
                var clip = NarratorAudio.GetClip(FinaleCongratsNarratorKey);
                if (clip != null)
                {
                    Context.audioSource.Stop();
                    Context.audioSource.clip = clip;
                    Context.audioSource.Play();
                    yield return new WaitWhile(() => Context.audioSource.isPlaying);
                }
            }
        }

        #region Coach (mid-test talk)

        private void ResetCoach()
        {
            StopCoachFree();
            _coachBusy = false;
            _nextEncourageAt = float.MaxValue;
            _pendingMilestone = 0;
            _clockTenSaid = false;
            _clockFiveSaid = false;
            _encourageIndex = 0;
        }

        private void UpdateCoach()
        {
            // The five-second check comes before the ten-second one and both return early, so near
            // the end the clock callouts take the place of encouragement and milestones, and a
            // milestone queued then is never played.
            if (_testTimeRemaining <= ClockFiveAt)
            {
                // A callout waits for the coach to be free instead of cutting in, so it can be
                // said late, or not at all if the coach is still busy when the clock runs out.
                if (!_clockFiveSaid && !_coachBusy)
                {
                    _clockFiveSaid = true;
                    PlayCoachLine(ClockFiveNarratorKey);
                }
                return;
            }
            if (_testTimeRemaining <= ClockTenAt)
            {
                if (!_clockTenSaid && !_coachBusy)
                {
                    _clockTenSaid = true;
                    PlayCoachLine(ClockTenNarratorKey);
                }
                return;
            }

            // _nextEncourageAt stays at float.MaxValue until the first rep sets it, so no
            // encouragement plays before the countdown starts.
            if (_coachBusy || Time.time < _nextEncourageAt) return;

            // The next slot is booked from the moment a line starts, not when it ends, so a line
            // longer than EncourageInterval is followed by the next one as soon as the coach is
            // free.
            _nextEncourageAt = Time.time + EncourageInterval;

            // A queued milestone takes the slot before a generic encouragement.
            if (_pendingMilestone > 0)
            {
                // Only one milestone is kept: if reps 5 and 10 both finish before a slot opens, a
                // single cheer plays for them.
                _pendingMilestone = 0;
                PlayMilestone();
                return;
            }

            var line = EncourageLines[_encourageIndex];
            // Lines cycle in order and wrap around; with four lines the fifth encouragement is the
            // first one again.
            _encourageIndex = (_encourageIndex + 1) % EncourageLines.Length;
            PlayCoachLine(line);
        }

        private void PlayMilestone()
        {
            _coachBusy = true;
            // The milestone and clock lines always take the local clip path, even when an agent
            // manager is present, so they never wait on the cascade's message-finished event.
            PlayCoachClipAiOff(MilestoneGenericNarratorKey);
        }

        /// <summary>
        /// Coach line through the agent's display widget when an agent manager is
        /// present, otherwise as a local clip. The coach stays busy until the line
        /// finishes.
        /// </summary>
        private void PlayCoachWidgetLine(string narratorKey, string displayKey, bool interrupt = false)
        {
            // The coach is marked busy before delivery so UpdateCoach cannot start another line in
            // the same frame.
            _coachBusy = true;

            var manager = Singleton<AIAgentManager>.Instance;
            if (manager != null)
            {
                manager.DeliverScreenLine(new AIScreenPromptConfig
                {
                    ForegroundTag = CascadeForegroundTag,
                    ContextDescription = TutorialContext,
                    NarratorKey = narratorKey,
                    CannedDisplayTextKey = displayKey,
                    ListenAfter = false,
                    InterruptCurrent = interrupt
                });
                return;
            }

            PlayCoachClipAiOff(narratorKey);
        }

        private void PlayCoachLine(string narratorKey)
        {
            _coachBusy = true;
            PlayCoachClipAiOff(narratorKey);
        }

        /// <summary>
        /// Clears the coach display widget.
        /// </summary>
        private void SilenceCoachWidget()
        {
            var manager = Singleton<AIAgentManager>.Instance;
            if (manager == null)
                return;

            if (AIAgentManager.IsAgentActive)
            {
                manager.CancelCurrentMessage();
            }
            else
            {
                manager.CloseSubtitle();
            }
        }

        // Local clip path: frees the coach once the clip has played (or at once
        // when there is no clip).
        private void PlayCoachClipAiOff(string narratorKey)
        {
            var clip = NarratorAudio.GetClip(narratorKey);
            if (clip == null)
            {
                // With no clip the coach is freed at once; otherwise the busy flag would never
                // clear and every later coach line would be blocked.
                FreeCoachNow();
                return;
            }

            Context.audioSource.Stop();
            Context.audioSource.clip = clip;
            Context.audioSource.Play();

            // Any earlier free-timer is stopped first, so an older, shorter timer cannot free the
            // coach while this clip is still playing.
            StopCoachFree();
            // The coach is freed on a timer of the clip's length and not on the audio source
            // stopping, because another clip started on the shared source would otherwise free the
            // coach early.
            _coachFreeRoutine = Context.StartCoroutine(FreeCoachAfter(clip.length));
        }

        private IEnumerator FreeCoachAfter(float seconds)
        {
            yield return new WaitForSeconds(seconds);
            _coachFreeRoutine = null;
            FreeCoachNow();
        }

        private void FreeCoachNow()
        {
            _coachBusy = false;
        }

        private void StopCoachFree()
        {
            if (_coachFreeRoutine == null)
                return;

            Context.StopCoroutine(_coachFreeRoutine);
            _coachFreeRoutine = null;
        }

        #endregion

        private void SaveTestResults()
        {
            Context.AssessmentLevel.SaveNumSitToStand(_testReps);
            Context.SitToStandMetricManager.SitToStandReps = _testReps;
            Context.SitToStandMetricManager.SaveResultsIfValid(Metrics.ResultType.IsFinished);
        }

        // Counting is gated to input being on and to the current phase.
        private void OnStandDetected()
        {
            // Input being on and the phase together decide what a stand counts towards; outside
            // both phases a detection is ignored.
            if (!Context.InputOn) return;

            switch (_phase)
            {
                case Phase.Practice:
                    _practiceReps++;
                    // The displayed count is capped at the target, so extra stands during practice
                    // still show 1 of 1.
                    Context.sitToStandScreen.SetReps(Mathf.Min(_practiceReps, NumPracticeReps), NumPracticeReps);
                    break;

                case Phase.Test:
                    _testReps++;
                    Context.sitToStandScreen.SetTestReps(_testReps);
                    if (!_testStarted)
                    {
                        _testStarted = true;
                        // The first encouragement is due one interval after the clock starts,
                        // which leaves the start cue room to play.
                        _nextEncourageAt = Time.time + EncourageInterval;
                        // The clock starts with this rep, so the test-start cue
                        // speaks now and clears any coach line still showing.
                        SilenceCoachWidget();
                        // In the test phase, the first rep starts the clock and plays the start
                        // cue; later reps only add to the count.
                        PlayCoachLine(TestStartNarratorKey);
                    }
                    else if (_testReps % MilestoneEvery == 0)
                    {
                        // Only the nonzero value matters; UpdateCoach clears it when it plays the
                        // cheer.
                        _pendingMilestone = _testReps;
                    }
                    break;
            }
        }

        private IEnumerator PracticeNudgeRoutine()
        {
            float elapsed = 0f;
            while (elapsed < PracticeNudgeDelay)
            {
                if (_practiceReps >= NumPracticeReps)
                    yield break;
                elapsed += Time.deltaTime;
                yield return null;
            }

            var manager = Singleton<AIAgentManager>.Instance;
            if (manager != null)
            {
                manager.DeliverScreenLine(new AIScreenPromptConfig
                {
                    ForegroundTag = CascadeForegroundTag,
                    ContextDescription = TutorialContext,
                    NarratorKey = PracticeNudgeNarratorKey,
                    CannedDisplayTextKey = PracticeNudgeDisplayKey,
                    ListenAfter = false,
                    InterruptCurrent = true
                });
            }
            else
            {
                var nudge = NarratorAudio.GetClip(PracticeNudgeNarratorKey);
                if (nudge != null)
                {
                    Context.audioSource.clip = nudge;
                    Context.audioSource.Play();
                }
            }

            _nudgeRoutine = null;
        }

        private void StopNudge()
        {
            if (_nudgeRoutine == null) return;
            Context.StopCoroutine(_nudgeRoutine);
            _nudgeRoutine = null;
        }

        // Camera ready check: the encouragement prompt for a denied / missing /
        // timed-out camera, and the backstop that ends it once the camera is on.
        private void HandleCameraOn()
        {
            _cameraOn = true;

            _activePrompt?.Cleanup();
            _activePrompt = null;
        }

        private void HandleCameraFailed()
        {
            // Each failure brings the same retry prompt back; SetActivePrompt cleans it up first
            // and then activates it again.
            _cameraRetryPrompt ??= BuildCameraRetryPrompt();
            SetActivePrompt(_cameraRetryPrompt);
        }

        #region 3D model

        /// <summary>
        /// Resolves the model parts from the wired rig: the Animator's object is the
        /// person, and the rig's Chair is the prop.
        /// </summary>
        private void ResolveModelParts()
        {
            var rig = Context.sitToStandModelRig;
            // Inactive children are searched too, because the person object can be hidden while
            // the chair is shown alone.
            _modelAnimator = rig != null ? rig.GetComponentInChildren<Animator>(true) : null;
            _modelCoach = _modelAnimator != null ? _modelAnimator.gameObject : null;
            _modelChair = rig != null ? rig.Chair : null;

            // A rig with no Animator counts as no model, and each beat then shows its static image
            // instead.
            if (rig != null && _modelCoach == null)
                Debug.LogWarning("Sit-to-stand model rig has no Animator - tutorial falls back to the static images.");
        }

        private bool HasModel => _modelCoach != null;

        // Chair bullet: the clock hides, then the chair prop is shown.
        private void BeginChairReveal()
        {
            var screen = Context.sitToStandScreen;
            // Runs on the screen's MonoBehaviour, so stopping the flow coroutine does not cancel a
            // reveal already in progress.
            screen.StartCoroutine(ChairRevealRoutine(screen));
        }

        // The chair waits for the clock to finish fading out.
        private IEnumerator ChairRevealRoutine(SitToStandScreen screen)
        {
            screen.HideClock();
            // The chair appears only after the clock has fully faded out, so the two visuals never
            // overlap.
            yield return new WaitForSeconds(screen.VisualFadeDuration);
            ShowModelChairOnly();
        }

        // The chair prop alone: the person is hidden until the arms-crossed bullet.
        // Without a model the static chair visual is shown.
        private void ShowModelChairOnly()
        {
            var screen = Context.sitToStandScreen;
            if (!HasModel)
            {
                screen.ShowVisual(SitToStandScreen.Visual.Chair);
                return;
            }

            _modelCoach.SetActive(false);
            if (_modelChair != null)
                _modelChair.SetActive(true);

            screen.ShowVisual(SitToStandScreen.Visual.Model);
        }

        // Arms-crossed bullet: the person fades in with crossed arms. Without a model
        // the static arms-crossed visual is shown.
        private void RevealModelPerson()
        {
            var screen = Context.sitToStandScreen;
            if (!HasModel)
            {
                screen.ShowVisual(SitToStandScreen.Visual.ArmsCrossed);
                return;
            }

            screen.StartCoroutine(RevealModelPersonRoutine(screen));
        }

        // Fade the model view out, activate the person, fade back in, cross the arms.
        private IEnumerator RevealModelPersonRoutine(SitToStandScreen screen)
        {
            yield return screen.FadeModelViewRoutine(0f);
            _modelCoach.SetActive(true);
            yield return screen.FadeModelViewRoutine(1f);
            
            // The arms are crossed only after the fade back in has finished.
            _modelAnimator.SetBool(ArmsCrossedParam, true);
        }

        private void StartModelSitStandLoop()
        {
            if (!HasModel) return;
            _modelAnimator.SetBool(LoopSitStandParam, true);
        }

        #endregion

        private void OnSkipPressed()
        {
            // Readiness check: skipping skips the seated-start check, not the test.
            if (_inReadyCheck)
            {
                // Each skip kind is handled once; extra presses do nothing, so no duplicate
                // analytics events are sent.
                if (_skipReadyCheck)
                    return;

                _skipReadyCheck = true;
                AnalyticsManager.Instance.SendButtonClickedEvent("Assessment Position Helper Skip");
                return;
            }

            // During the practice rep, skipping it moves on to the test.
            if (_phase == Phase.Practice)
            {
                if (_skipPractice)
                    return;

                _skipPractice = true;
                AnalyticsManager.Instance.SendButtonClickedEvent("Assessment Practice Rep Skip");
                return;
            }

            // The explanation skip works only once per entry, because _skipped is reset only in
            // In().
            if (_skipped)
                return;

            _skipped = true;
            AnalyticsManager.Instance.SendButtonClickedEvent("Assessment Explanation Skip");
            Context.audioSource.Stop();
            _activePrompt?.Cleanup();
            _activePrompt = null;

            // Skipping the explanation jumps to the ready-check; the step intro is
            // hidden first when the user is still on it.
            var wasInStepIntro = _flowRoutine == null || _advancing;

            if (_flowRoutine != null)
            {
                // The running flow is stopped before the ready-check tail starts, so two flows
                // never drive the screen together.
                Context.StopCoroutine(_flowRoutine);
                _flowRoutine = null;
            }

            StopNudge();
            _advancing = false;
            _flowRoutine = Context.StartCoroutine(SkipToReadyCheck(wasInStepIntro));
        }

        private IEnumerator SkipToReadyCheck(bool fromStepIntro)
        {
            if (fromStepIntro)
                yield return Context.sitToStandScreen.HideStepIntroRoutine();

            yield return RunFromReadyCheck();
        }

        private void SetActivePrompt(AIScreenPrompt prompt)
        {
            _activePrompt?.Cleanup();
            _activePrompt = prompt;
            // The new prompt is assumed to be non-null; the old one is always cleaned up first, so
            // only one prompt listens at a time.
            _activePrompt.Activate();
        }

        private AIScreenPrompt BuildRecapPrompt()
        {
            bool aiOn = AIAgentManager.IsAgentActive;

            return new AIScreenPrompt(Context,
                new AIScreenPromptConfig
                {
                    ForegroundTag = RecapForegroundTag,
                    ContextDescription = RecapContext,
                    NarratorKey = aiOn ? RecapAiOnNarratorKey : RecapAiOffNarratorKey,
                    CannedDisplayTextKey = RecapDisplayKey,
                    ListenAfter = true,
                    InterruptCurrent = true,
                    Actions = new List<AIScreenPromptAction>
                    {
                        new AIScreenPromptAction
                        {
                            Key = "begin_test",
                            Hint = "Begins the sit-to-stand test (one practice rep, then the 30-second test). Use ONLY when the user clearly agrees to begin (yes, ready, let's go, begin, start). Do NOT call if the user asks a question.",
                            Callback = _ => LeaveRecapToReadyCheck()
                        },
                        new AIScreenPromptAction
                        {
                            Key = "watch_tutorial",
                            Hint = "Replays the explanation of how the sit-to-stand test works. Use when the user wants a refresher (show me, how does it work, watch the tutorial, again). Do NOT call if the user asks a question.",
                            Callback = _ => OnRecapTutorial()
                        }
                    }
                });
        }

        private AIScreenPrompt BuildIntroPrompt()
        {
            bool aiOn = AIAgentManager.IsAgentActive;

            return new AIScreenPrompt(Context,
                new AIScreenPromptConfig
                {
                    ForegroundTag = "SitToStandTutorial",
                    ContextDescription = TutorialContext,
                    NarratorKey = aiOn ? IntroAiOnNarratorKey : IntroAiOffNarratorKey,
                    CannedDisplayTextKey = IntroDisplayKey,
                    ListenAfter = true,
                    InterruptCurrent = true,
                    Actions = new List<AIScreenPromptAction>
                    {
                        new AIScreenPromptAction
                        {
                            Key = "continue_to_next_step",
                            Hint = "Continues to the sit-to-stand explanation. Use ONLY when the user clearly agrees to continue (yes, let's go, I'm ready, continue, next). Do NOT call if the user asks a question.",
                            Callback = _ => AdvanceFromStepIntro()
                        }
                    }
                });
        }

        private AIScreenPrompt BuildCameraRetryPrompt()
        {
            return new AIScreenPrompt(Context,
                new AIScreenPromptConfig
                {
                    ForegroundTag = "SitToStandTutorial",
                    ContextDescription = CameraRetryContext,
                    NarratorKey = CameraRetryNarratorKey,
                    CannedDisplayTextKey = CameraRetryDisplayKey,
                    ListenAfter = true,
                    InterruptCurrent = true,
                    Actions = new List<AIScreenPromptAction>
                    {
                        new AIScreenPromptAction
                        {
                            Key = "turn_on_camera",
                            Hint = "Retries turning on the user's camera. Use when the user agrees or asks to turn it on / try again. Do NOT call if the user asks a question.",
                            Callback = _ => Context.sitToStandScreen.CameraRenderer?.TurnOnCamera()
                        }
                    }
                });
        }

        // Finale prompt: speaks the localized rep count and offers the tool that
        // leaves the screen.
        private AIScreenPrompt BuildFinalePrompt(int reps)
        {
            // The localized term must contain a {0} slot for the rep count; the [happy] tag goes
            // in front of the spoken text.
            var spokenCounter = $"[happy] {string.Format(FinaleTtsTermKey.GetLocalizedText(), reps)}";

            return new AIScreenPrompt(Context,
                new AIScreenPromptConfig
                {
                    ForegroundTag = CascadeForegroundTag,
                    ContextDescription = FinaleContext,
                    NarratorKey = FinaleCongratsNarratorKey,
                    CannedDisplayText = spokenCounter,
                    SpeakDisplayTextViaTts = true,
                    ListenAfter = true,
                    InterruptCurrent = true,
                    Actions = new List<AIScreenPromptAction>
                    {
                        new AIScreenPromptAction
                        {
                            Key = "continue_to_next_step",
                            Hint = "Leaves the sit-to-stand test and continues the setup. Use ONLY when the user is ready to move on (yes, ready, let's go, continue, next). Do NOT call if the user asks a question.",
                            Callback = _ => GoToNextStep()
                        }
                    }
                });
        }

        // Fire-and-wait over whichever delivery path is active - the agent's displayed
        // subtitle when a manager is present, the local clip otherwise. `interruptWhen`
        // ends the wait early AND silences the line.
        private IEnumerator PlayLine(string narratorKey, string displayKey, bool speakDisplayViaTts = false, Func<bool> interruptWhen = null)
        {
            var manager = Singleton<AIAgentManager>.Instance;

            if (manager != null)
            {
                // The flag is cleared before delivery because OnCascadeLineFinished is the only
                // thing that sets it, and a stale true from an earlier line would end this wait at
                // once.
                _lineFinished = false;
                manager.DeliverScreenLine(BuildLineConfig(narratorKey, displayKey, speakDisplayViaTts));

                // The wait ends when the agent reports the line finished or when the interrupt
                // condition turns true, whichever comes first.
                yield return new WaitUntil(() => _lineFinished || (interruptWhen != null && interruptWhen()));

                // The agent may still be voicing its canned text (e.g. on skip).
                if (!_lineFinished && interruptWhen != null && interruptWhen())
                    manager.StopMessageAudio();
            }
            else
            {
                var clip = NarratorAudio.GetClip(narratorKey);
                if (clip != null)
                {
                    Context.audioSource.clip = clip;
                    Context.audioSource.Play();
                    // With a clip the wait also ends when the interrupt condition turns true; with
                    // no clip the line is skipped straight away.
                    yield return new WaitWhile(() => Context.audioSource.isPlaying && (interruptWhen == null || !interruptWhen()));
                    if (interruptWhen != null && interruptWhen())
                        Context.audioSource.Stop();
                }
            }
        }

        // Practice line that also gives way the instant the practice rep lands or
        // the practice is skipped; the line is silenced only if it is still playing.
        private IEnumerator PlayPracticeLineUntilRep(string narratorKey, string displayKey)
        {
            var manager = Singleton<AIAgentManager>.Instance;

            if (manager != null)
            {
                _lineFinished = false;
                manager.DeliverScreenLine(BuildLineConfig(narratorKey, displayKey, speakDisplayViaTts: false));

                // The practice line yields as soon as the rep is counted or the practice is
                // skipped, so the user is not held up by narration once the rep is done.
                yield return new WaitUntil(() => _lineFinished || _practiceReps >= NumPracticeReps || _skipPractice);

                if (!_lineFinished && (_practiceReps >= NumPracticeReps || _skipPractice))
                    manager.StopMessageAudio();
            }
            else
            {
                var clip = NarratorAudio.GetClip(narratorKey);
                if (clip != null)
                {
                    Context.audioSource.clip = clip;
                    Context.audioSource.Play();
                    // Reps are counted while this clip plays because input is already on, so the
                    // wait can end with the clip still running; it is stopped only in that case.
                    yield return new WaitWhile(() => Context.audioSource.isPlaying && _practiceReps < NumPracticeReps && !_skipPractice);
                    if (_practiceReps >= NumPracticeReps || _skipPractice)
                        Context.audioSource.Stop();
                }
            }
        }

        private AIScreenPromptConfig BuildLineConfig(string narratorKey, string displayKey, bool speakDisplayViaTts)
        {
            return new AIScreenPromptConfig
            {
                ForegroundTag = CascadeForegroundTag,
                ContextDescription = TutorialContext,
                NarratorKey = narratorKey,
                CannedDisplayTextKey = displayKey,
                SpeakDisplayTextViaTts = speakDisplayViaTts,
                ListenAfter = false,
                InterruptCurrent = true
            };
        }

        // Lines are delivered one at a time in cascade mode; each finished message
        // marks the current line as done.
        private void BeginCascade()
        {
            var manager = Singleton<AIAgentManager>.Instance;
            // Subscribing is guarded by _cascadeSubscribed because RunExplanationFlow and
            // RunFromReadyCheck both call this, and a second subscription would fire the handler
            // twice per line.
            if (manager == null || _cascadeSubscribed) return;

            manager.CascadeMode = true;
            manager.OnMessageFinished += OnCascadeLineFinished;
            _cascadeSubscribed = true;
        }

        // Stops the flow and releases the foreground cascade (also on scene exit mid-flow).
        private void EndFlow()
        {
            StopNudge();
            StopCoachFree();

            if (_flowRoutine != null)
            {
                Context.StopCoroutine(_flowRoutine);
                _flowRoutine = null;
            }

            StopCascadeListening();
        }

        private void StopCascadeListening()
        {
            if (!_cascadeSubscribed) return;
            // The flag is cleared before the manager check so that with no manager present the
            // next BeginCascade can still subscribe again.
            _cascadeSubscribed = false;

            var manager = Singleton<AIAgentManager>.Instance;
            if (manager == null) return;

            manager.OnMessageFinished -= OnCascadeLineFinished;
            // Cascade mode is switched off and the shared foreground and subtitle are closed
            // together, so no cascade line is left showing after the flow stops.
            manager.CascadeMode = false;
            manager.CloseScreenPrompt(CascadeForegroundTag);
            manager.CloseSubtitle();
        }

        private void OnCascadeLineFinished()
        {
            _lineFinished = true;

            // During the test a finished line also frees the coach.
            if (_phase == Phase.Test)
                FreeCoachNow();
        }

        // The explanation lines with the visual setup each one starts with.
        private static readonly (string narratorKey, string displayKey, Action<SitToStandScreenState> onStart)[] CascadeLines =
            new (string, string, Action<SitToStandScreenState>)[]
            {
                ("Audio/SitToStandTutorial/ThirtySeconds", "SitToStandTutorial/ThirtySeconds",
                    st =>
                    {
                        var screen = st.Context.sitToStandScreen;
                        screen.ShowSplitLayout();
                        screen.ShowClock();
                        // The prop clock's countdown runs over the length of this line.
                        var clip = NarratorAudio.GetClip("Audio/SitToStandTutorial/ThirtySeconds");
                        // Six seconds is used when the narration clip is missing, so the prop
                        // clock still counts down.
                        screen.PlayClockCountdown(clip != null ? clip.length : 6f);
                        screen.AddBullet(SitToStandScreen.Bullet.ThirtySeconds);
                    }),
                ("Audio/SitToStandTutorial/LowerBody", "SitToStandTutorial/LowerBody",
                    st => st.Context.sitToStandScreen.AddBullet(SitToStandScreen.Bullet.LowerBody)),
                ("Audio/SitToStandTutorial/Chair", "SitToStandTutorial/Chair",
                    st =>
                    {
                        st.BeginChairReveal();  // Clock out, chair in
                        st.Context.sitToStandScreen.AddBullet(SitToStandScreen.Bullet.Chair);
                    }),
                ("Audio/SitToStandTutorial/ArmsCrossed", "SitToStandTutorial/ArmsCrossed",
                    st =>
                    {
                        var screen = st.Context.sitToStandScreen;
                        screen.HideClock();

                        st.RevealModelPerson();
                        screen.AddBullet(SitToStandScreen.Bullet.ArmsCrossed);
                    }),
                ("Audio/SitToStandTutorial/FullReps", "SitToStandTutorial/FullReps",
                    st =>
                    {
                        st.StartModelSitStandLoop();
                    })
            };

        private enum Phase
        {
            None,
            Practice,
            Test
        }
    }
}
