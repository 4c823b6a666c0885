using System;
using System.Collections;
using System.Collections.Generic;
using Assessment.FirstTimeAssessment.Screens;
using General.Globals;
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;

namespace Assessment.FirstTimeAssessment
{
    /// <summary>
    /// The first onboarding step: the intro line asks the user to turn their camera on, which
    /// they can do with the in-screen "Turn Camera On" button or through a <c>turn_on_camera</c>
    /// AI action; if the camera fails, a retry prompt is offered. Once the camera is on, a linear
    /// narrated cascade explains the skeleton tracking, the framing, the camera tilt, the space
    /// needed, the tablet set-up (on tablets only) and the position helper warm-up, ending with
    /// a "Great job" line. The skip button stays available throughout, and the step hands off
    /// to the pose tutorials when the cascade completes or the user skips.
    /// </summary>
    public class CameraBasicsTutorial
    {
        /// <summary>Intro-step context, also passed for the cascade lines so the agent stays on topic.</summary>
        private const string CameraTutorialContext =
            "[Screen: Camera Tutorial] The first onboarding step. A line has ALREADY told the user they "
          + "interact with the activities using their camera and asked them to turn theirs on (by "
          + "pressing the camera button or asking the agent). The question is already posed; "
          + "do NOT restate it.";

        /// <summary>Retry-step context once the turn-on attempt failed and another try is pending.</summary>
        private const string CameraRetryContext =
            "[Screen: Camera Tutorial] The camera could not be turned on (permission denied, no webcam, or it timed out). The user has "
          + "just been told TelmeVia needs a camera to track their movements. Encourage them to enable it and try again.";

        private const string IntroNarratorKey = "Audio/CameraTutorial/Intro";
        private const string IntroDisplayAiOnKey = "CameraTutorial/IntroLineAiOn";
        private const string CameraRetryNarratorKey = "Audio/CameraTutorial/CameraRetry";
        private const string CameraRetryDisplayKey = "CameraTutorial/CameraRetry";

        /// <summary>Index of the camera-on line in CascadeLines — played with the user's name folded in when available.</summary>
        private const int LineCameraOn = 0;

        /// <summary>
        /// These indices must match the row order of CascadeLines below; reordering either table
        /// breaks the other.
        /// </summary>
        private const int LineSkeleton = 1;
        private const int LineFraming = 2;
        private const int LineSpace = 3;
        private const int LinePositionHelper = 4;
        private const int LineTabletStand = 5;
        private const int LineTabletPosition = 6;
        private const int LineTabletSurface = 7;

        /// <summary>Index of the "Great job" line in CascadeLines — played as pure audio after the position helper finishes.</summary>
        private const int LineGreatJob = 8;

        /// <summary>Index of the position-helper tip line in CascadeLines — delivered before the countdown is allowed.</summary>
        private const int LinePositionTip = 9;

        /// <summary>
        /// LineTiltHint is the last row (10) although it plays third, after Framing; playback order
        /// is set by RunCascade, not by index.
        /// </summary>
        private const int LineTiltHint = 10;

        private enum CascadeImage { None, Framing, Tilt, TabletTilt, Space, TabletStand, TabletPosition, TabletSurface }

        /// <summary>
        /// Tag the cascade lines are delivered under.
        /// </summary>
        private const string CascadeForegroundTag = "CameraTutorialCascade";

        private readonly MonoBehaviour _host;
        private readonly CameraTutorialScreen _screen;
        private readonly AudioSource _audioSource;
        private readonly bool _countsForOnboarding;
        private readonly bool _forceAgentOff;

        private AIAgent.AIScreenPrompt _introPrompt;
        private AIAgent.AIScreenPrompt _cameraRetryPrompt;
        private AIAgent.AIScreenPrompt _activePrompt;
        private Coroutine _cascadeRoutine;
        private Coroutine _activateIntroRoutine;
        private bool _lineFinished;
        private bool _cascadeSubscribed;
        /// <summary>
        /// Set while the animate-out hand-off runs so a second skip or the cascade's own end can't
        /// start another hand-off.
        /// </summary>
        private bool _handingOff;

        
        /// <summary>
        /// Localisation key of the camera-on line with a slot for the user's first name.
        /// </summary>
        private const string CameraOnNamedDisplayKey = "CameraTutorial/CameraOnLineNamed";

        /// <summary>
        /// Max time to wait for the named greeting before falling back to the stock recording.
        /// Bounded so a hung synthesis request can never stall the start of the cascade.
        /// </summary>
        private const float NamedLineMaxWaitSeconds = 3f;

        /// <summary>
        /// Synthesised greeting clip once ready; null means use the recording.
        /// </summary>
        private AudioClip _namedLineClip;

        /// <summary>
        /// The text paired with <see cref="_namedLineClip"/>, shown as the subtitle while the voice
        /// speaks the user's name.
        /// </summary>
        private string _namedLineText;

        /// <summary>
        /// True while the greeting synthesis is outstanding.
        /// </summary>
        private bool _namedLinePending;

        /// <summary>
        /// Bumped on every release so a synthesis callback that lands afterwards can tell it's
        /// stale and destroy its clip instead of adopting it.
        /// </summary>
        private int _namedLineRun;

        /// <summary>
        /// Delay after the step begins before the intro prompt is activated.
        /// </summary>
        private const float IntroPromptActivationDelay = 0.5f;

        /// <summary>
        /// How long the position helper's align cue stays muted once its countdown is allowed.
        /// </summary>
        private const float AlignCueMuteSeconds = 5f;

        /// <summary>
        /// Fires once the tutorial has handed off - after the cascade completes, or after
        /// the user taps Skip. Consumers proceed to the pose tutorials.
        /// </summary>
        public event Action Finished;

        /// <summary>
        /// </summary>
        /// <param name="host">MonoBehaviour used to run coroutines.</param>
        /// <param name="screen">The camera tutorial screen to drive.</param>
        /// <param name="audioSource">Plays the recorded narration lines.</param>
        /// <param name="countsForOnboarding">
        /// Whether to emit the onboarding funnel events (shown/failed/passed).
        /// </param>
        /// <param name="forceAgentOff">
        /// Passed to every prompt and line this step delivers.
        /// </param>
        public CameraBasicsTutorial(
            MonoBehaviour host,
            CameraTutorialScreen screen,
            AudioSource audioSource,
            bool countsForOnboarding,
            bool forceAgentOff)
        {
            _host = host;
            _screen = screen;
            _audioSource = audioSource;
            _countsForOnboarding = countsForOnboarding;
            _forceAgentOff = forceAgentOff;
        }

        /// <summary>
        /// Shows the screen, wires the skip and camera buttons and the camera events, prepares the
        /// named greeting and activates the intro prompt after a short delay.
        /// </summary>
        public void Begin()
        {
            // Reset so an instance reused after a completed hand-off can begin again.
            _handingOff = false;

            if (_countsForOnboarding)
            {
                General.JaltadorAnalytics.OnboardingFunnel.Shown(
                    General.JaltadorAnalytics.OnboardingStep.CameraBasics);
            }

            _screen.Show();

            // Added on every Begin; Abort removes these listeners, otherwise repeat runs would add
            // one more handler each time.
            _screen.SkipButton.onClick.AddListener(SkipTutorial);

            if (_screen.StartCameraButton != null)
            {
                _screen.StartCameraButton.onClick.AddListener(TurnOnCameraFromButton);
            }

            if (_screen.CameraRenderer != null)
            {
                _screen.CameraRenderer.OnCameraFailed += HandleCameraFailed;
                _screen.CameraRenderer.OnCameraOn += HandleCameraOn;
            }
            else
            {
                Debug.LogError("CameraTutorialScreen is missing its CameraRenderer reference.");
            }

            // Built once and reused across runs.
            _introPrompt ??= BuildIntroPrompt();

            // Started before the intro delay so the synthesis has the whole intro and camera
            // turn-on time to finish before PlayCameraOnLine needs it.
            PrepareNamedCameraOnLine();

            _activateIntroRoutine = _host.StartCoroutine(ActivateIntroAfterDelay());
        }

        /// <summary>
        /// Tears the step down without handing off to the pose tutorials: unwires the buttons and
        /// camera events, stops the cascade and hides the screen immediately.
        /// </summary>
        public void Abort()
        {
            // Null-checked because Abort may run during teardown after the screen is destroyed.
            if (_screen != null)
            {
                RemoveScreenListeners();
            }

            // Order: stop the pending intro activation first so it can't activate a prompt after
            // the cleanup below.
            StopIntroActivation();
            EndCascade();

            _activePrompt?.Cleanup();
            _activePrompt = null;

            // Also bumps the run token so a synthesis callback still in flight destroys its clip
            // instead of parking it.
            ReleaseNamedCameraOnLine();

            if (_screen != null)
            {
                _screen.HideImmediate();
            }
        }

        /// <summary>
        /// Waits briefly, then activates the intro prompt. Cancelled if the camera gets turned on early.
        /// </summary>
        private IEnumerator ActivateIntroAfterDelay()
        {
            yield return new WaitForSeconds(IntroPromptActivationDelay);
            // Cleared before activating so StopIntroActivation won't try to stop a coroutine that
            // has already finished.
            _activateIntroRoutine = null;
            SetActivePrompt(_introPrompt);
        }

        /// <summary>
        /// Cancels a pending delayed intro activation (if any) - the camera came on before
        /// it fired, or the step was torn down.
        /// </summary>
        private void StopIntroActivation()
        {
            if (_activateIntroRoutine == null)
            {
                return;
            }

            // The host may already be destroyed during teardown; the handle is still cleared.
            if (_host != null)
            {
                _host.StopCoroutine(_activateIntroRoutine);
            }

            _activateIntroRoutine = null;
        }

        private void HandleCameraFailed()
        {
            if (_countsForOnboarding)
            {
                General.JaltadorAnalytics.OnboardingFunnel.Failed(
                    General.JaltadorAnalytics.OnboardingStep.CameraBasics,
                    General.JaltadorAnalytics.OnboardingFailReason.CameraDenied);
            }

            StopIntroActivation();

            // Built lazily on the first failure and reused for later failures.
            _cameraRetryPrompt ??= BuildCameraRetryPrompt();
            SetActivePrompt(_cameraRetryPrompt);
        }

        /// <summary>
        /// The user tapped the in-screen "Turn Camera On" button instead of answering the agent.
        /// </summary>
        private void TurnOnCameraFromButton()
        {
            _screen.CameraRenderer?.TurnOnCamera();
        }

        private void HandleCameraOn()
        {
            // The camera may come on before the 0.5 s delay fires; stopping it keeps the intro
            // prompt from appearing over the cascade.
            StopIntroActivation();

            // The user can no longer decline - everything that follows is explanation.
            _screen.SwapToSkipButton();

            _activePrompt?.Cleanup();
            _activePrompt = null;

            // OnCameraOn can fire more than once; only the first starts the cascade.
            if (_cascadeRoutine != null)
            {
                return;
            }

            _cascadeRoutine = _host.StartCoroutine(RunCascade());
        }

        private void SkipTutorial()
        {
            if (_countsForOnboarding)
            {
                General.JaltadorAnalytics.OnboardingFunnel.Passed(
                    General.JaltadorAnalytics.OnboardingStep.CameraBasics,
                    General.JaltadorAnalytics.OnboardingOutcome.Skipped);
            }

            // Skip doesn't release the named clip here; HandOffAfterTutorial does that after the
            // animation.
            EndTutorial();
        }


        /// <summary>
        /// Removes the button and camera listeners that Begin adds, so they don't accumulate
        /// across runs.
        /// </summary>
        private void RemoveScreenListeners()
        {
            _screen.SkipButton.onClick.RemoveListener(SkipTutorial);
            if (_screen.StartCameraButton != null)
            {
                _screen.StartCameraButton.onClick.RemoveListener(TurnOnCameraFromButton);
            }

            if (_screen.CameraRenderer != null)
            {
                _screen.CameraRenderer.OnCameraFailed -= HandleCameraFailed;
                _screen.CameraRenderer.OnCameraOn -= HandleCameraOn;
            }
        }

        /// <summary>
        /// Tears the step down and hands off toward the pose tutorials: the narration stops, the
        /// active prompt and cascade end, and the screen animates out; <see cref="Finished"/>
        /// fires once it has cleared. Ignored while a hand-off is already in progress.
        /// </summary>
        private void EndTutorial()
        {
            if (_handingOff)
            {
                return;
            }

            _handingOff = true;

            RemoveScreenListeners();

            StopIntroActivation();
            // Stops narration played on the tutorial's own source; agent-delivered lines are
            // closed through EndCascade.
            _audioSource.Stop();

            _activePrompt?.Cleanup();
            _activePrompt = null;

            // When reached from RunCascade's own end, _cascadeRoutine is already null, so the
            // running coroutine isn't stopped mid-call.
            EndCascade();

            _host.StartCoroutine(HandOffAfterTutorial());
        }

        private IEnumerator HandOffAfterTutorial()
        {
            // Let the screen animate out before handing off.
            yield return _screen.AnimateOut();

            // Cleared before Finished so a listener that calls Begin again starts from a clean
            // state.
            _handingOff = false;
            ReleaseNamedCameraOnLine();
            Finished?.Invoke();
        }

        private void SetActivePrompt(AIAgent.AIScreenPrompt prompt)
        {
            _activePrompt?.Cleanup();
            _activePrompt = prompt;
            // Activate is called without a null check, so callers must pass a built prompt.
            _activePrompt.Activate(true);
        }

        #region Line definitions

        private AIAgent.AIScreenPrompt BuildIntroPrompt()
        {
            // The line already poses the question, so the user's agreement is the consent that
            // turns the camera on. The button is the same route for users who'd rather tap.
            return new AIAgent.AIScreenPrompt(_host, new AIAgent.AIScreenPromptConfig
            {
                ForegroundTag = "CameraTutorial",
                ContextDescription = CameraTutorialContext,
                NarratorKey = IntroNarratorKey,
                CannedDisplayTextKey = IntroDisplayAiOnKey,
                SpeakDisplayTextViaTts = true,
                ListenAfter = true,
                InterruptCurrent = true,
                ForceAgentOff = _forceAgentOff,
                Actions = new List<AIAgent.AIScreenPromptAction>
                {
                    new AIAgent.AIScreenPromptAction
                    {
                        // The retry prompt uses the same action key, so the agent sees one action
                        // for both intro and retry.
                        Key = "turn_on_camera",
                        Hint = "Turns on the user's camera. Use ONLY when the user clearly agrees or asks to "
                             + "turn the camera on (yes, turn it on, go ahead, do it for me, please). "
                             + "Do NOT call if the user asks a question.",
                        Callback = _ => _screen.CameraRenderer?.TurnOnCamera(),
                    },
                }
            });
        }

        private AIAgent.AIScreenPrompt BuildCameraRetryPrompt()
        {
            return new AIAgent.AIScreenPrompt(_host, new AIAgent.AIScreenPromptConfig
            {
                ForegroundTag = "CameraTutorial",
                ContextDescription = CameraRetryContext,
                NarratorKey = CameraRetryNarratorKey,
                CannedDisplayTextKey = CameraRetryDisplayKey,
                SpeakDisplayTextViaTts = true,
                ListenAfter = true,
                InterruptCurrent = true,
                ForceAgentOff = _forceAgentOff,
                Actions = new List<AIAgent.AIScreenPromptAction>
                {
                    new AIAgent.AIScreenPromptAction
                    {
                        Key = "turn_on_camera",
                        Hint = "Retries turning on the user's camera. Use when the user agrees or asks to "
                             + "turn it on / try again. Do NOT call if the user asks a question.",
                        Callback = _ => _screen.CameraRenderer?.TurnOnCamera(),
                    },
                }
            });
        }

        /// <summary>
        /// The linear post-camera-on lesson, one pass with no replies: the camera-on greeting,
        /// skeleton tracking, the framing preview, the tilt hint, the space needed, on tablets the
        /// stand/position/surface lines, then the position helper line and its countdown, and
        /// finally "Great job" as pure audio before handing off.
        /// </summary>
        private IEnumerator RunCascade()
        {
            BeginCascade();

            // The skeleton overlay appears only after the greeting so the greeting plays over the
            // plain feed.
            yield return PlayCameraOnLine();

            ShowSkeleton(true);

            yield return PlayLine(1);
            // The feed moves aside to make room for the illustrations and returns to center for
            // the position helper.
            _screen.CameraRenderer.MoveToRight();
            ShowCascadeImage(CascadeImage.Framing);
            yield return PlayLine(2);

            // Tablets get their own tilt image; the line spoken is the same.
            ShowCascadeImage(General.ApplicationValvotix.IsTablet ? CascadeImage.TabletTilt : CascadeImage.Tilt);
            yield return PlayLine(10);

            ShowCascadeImage(CascadeImage.Space);
            yield return PlayLine(3);

            if (General.ApplicationValvotix.IsTablet)
            {
                ShowCascadeImage(CascadeImage.TabletStand);
                yield return PlayLine(LineTabletStand);
                ShowCascadeImage(CascadeImage.TabletPosition);
                yield return PlayLine(LineTabletPosition);
                ShowCascadeImage(CascadeImage.TabletSurface);
                yield return PlayLine(LineTabletSurface);
            }

            ShowCascadeImage(CascadeImage.None);
            _screen.CameraRenderer.MoveToCenter();
            // Started before the position-helper line so the overlay is visible while it is
            // explained; the countdown stays blocked until RunPositionHelper allows it.
            _screen.CameraRenderer.BeginPositionHelper(false);
            yield return PlayLine(4);

            yield return RunPositionHelper();

            // Cascade mode ends before "Great job" because that line plays as pure audio on the
            // tutorial's own source, not through the agent.
            StopCascadeListening();
            yield return PlayClipPureAudio(LineGreatJob);

            // Cleared before EndTutorial so EndCascade doesn't stop this coroutine while it is
            // still running.
            _cascadeRoutine = null;

            if (_countsForOnboarding)
            {
                General.JaltadorAnalytics.OnboardingFunnel.Passed(
                    General.JaltadorAnalytics.OnboardingStep.CameraBasics,
                    General.JaltadorAnalytics.OnboardingOutcome.Completed);
            }

            EndTutorial();
        }

        #endregion

        /// <summary>
        /// Whether the camera-on line is synthesised with the user's first name.
        /// </summary>
        private static readonly bool NameInCameraOnLine = true;

        /// <summary>
        /// Kicks off the named greeting synthesis ahead of the cascade. Completion only parks the
        /// clip (PlayCameraOnLine picks it up); the user gets the recording unless the clip is ready
        /// in time. No-op without the agent or a usable first name.
        /// </summary>
        private void PrepareNamedCameraOnLine()
        {
            ReleaseNamedCameraOnLine();

            if (!NameInCameraOnLine)
            {
                return;
            }

            var agent = Singleton<AIAgent.AIAgentManager>.Instance;
            var firstName = GlobalBehaviours.Global.HasUserSettings
                ? GlobalBehaviours.Global.UserSettings.PlayingUser?.FirstName
                : null;
            if (agent == null || string.IsNullOrWhiteSpace(firstName))
            {
                return;
            }

            // The positional arguments follow I2's GetTranslation signature; an empty result means
            // no translation and the stock recording is used.
            string spoken = LocalizationManager.GetTranslation(
                CameraOnNamedDisplayKey, true, 0, true, true, null, null, true, false);
            if (string.IsNullOrEmpty(spoken))
            {
                return;
            }

            // The translation holds a slot for the user's first name.
            var text = string.Format(spoken, firstName.Trim());
            // Captures the current token; Release bumps it, so a callback that lands after a
            // release sees a mismatch.
            int run = _namedLineRun;
            _namedLinePending = true;
            agent.SynthesizeLine(
                "[happy] " + text,
                clip =>
                {
                    if (run != _namedLineRun)
                    {
                        // A stale clip belongs to no run, so it is destroyed here or it would
                        // leak.
                        if (clip != null) UnityEngine.Object.Destroy(clip);
                        return;
                    }
                    _namedLinePending = false;
                    _namedLineClip = clip;
                    _namedLineText = text;
                },
                error =>
                {
                    if (run != _namedLineRun) return;
                    _namedLinePending = false;
                    Debug.LogWarning($"[{nameof(CameraBasicsTutorial)}] Named camera-on line failed, using the recording: {error}");
                });
        }

        /// <summary>
        /// Bumps the prepare token and destroys any parked clip. Every reset also invalidates an
        /// outstanding synthesis callback (which checks the token on landing), so a clip can't
        /// outlive the run that asked for it.
        /// </summary>
        private void ReleaseNamedCameraOnLine()
        {
            // Bumped first so any in-flight callback is already stale before the clip below is
            // destroyed.
            _namedLineRun++;
            _namedLinePending = false;
            _namedLineText = null;
            if (_namedLineClip != null)
            {
                UnityEngine.Object.Destroy(_namedLineClip);
            }

            _namedLineClip = null;
        }

        /// <summary>
        /// Plays the camera-on greeting, preferring the named clip. Waits up to
        /// <see cref="NamedLineMaxWaitSeconds"/> for a still-pending synthesis first — bounded so a hung
        /// request degrades to the stock recording rather than stalling the cascade.
        /// </summary>
        private IEnumerator PlayCameraOnLine()
        {
            float waited = 0f;
            // Uses unscaled time so a paused or scaled timescale can't stretch the 3 s cap.
            while (_namedLinePending && waited < NamedLineMaxWaitSeconds)
            {
                // The wait ends early once the synthesis callback or error clears the pending
                // flag.
                waited += Time.unscaledDeltaTime;
                yield return null;
            }

            if (_namedLineClip != null)
            {
                // A clip that arrives after the 3 s wait is not used here; it stays parked until
                // the next release.
                yield return PlayLine(LineCameraOn, clip: _namedLineClip, text: _namedLineText);
            }
            else
            {
                yield return PlayLine(LineCameraOn);
            }
        }

        /// <summary>
        /// Plays one cascade line and waits for it to end. With the agent present, it goes
        /// through DeliverScreenLine and waits for the agent to report the message finished.
        /// Otherwise the recorded clip plays on the tutorial's own source.
        /// </summary>
        private IEnumerator PlayLine(int index, AudioClip clip = null, string text = null)
        {
            // A supplied clip speaks the user's name, so don't let the subtitle fall back to the
            // generic recording key.
            var (narratorKey, displayKey) = CascadeLines[index];
            if (clip != null)
            {
                // The keys are cleared so the agent uses the supplied clip and text rather than
                // the stock recording and its subtitle.
                narratorKey = null;
                displayKey = null;
            }

            var agent = Singleton<AIAgent.AIAgentManager>.Instance;
            if (agent != null)
            {
                // Reset before delivery; OnCascadeLineFinished sets it, which only happens after
                // BeginCascade has subscribed.
                _lineFinished = false;
                agent.DeliverScreenLine(new AIAgent.AIScreenPromptConfig
                {
                    ForegroundTag = CascadeForegroundTag,
                    ContextDescription = CameraTutorialContext,
                    NarratorKey = narratorKey,
                    CannedDisplayTextKey = displayKey,
                    CannedDisplayText = text,
                    NarratorClipOverride = clip,
                    ListenAfter = false,
                    InterruptCurrent = true,
                    ForceAgentOff = _forceAgentOff,
                });
                // With no finish event this waits forever; only the skip path or Abort stops the
                // cascade.
                yield return new WaitUntil(() => _lineFinished);
            }
            else
            {
                // Without the agent, a missing clip means the line is skipped silently instead of
                // waiting.
                if (clip == null) clip = AIAgent.NarratorAudio.GetClip(narratorKey);
                if (clip != null)
                {
                    _audioSource.clip = clip;
                    _audioSource.Play();
                    yield return new WaitWhile(() => _audioSource.isPlaying);
                }
            }
        }

        /// <summary>
        /// Plays the recorded clip on the tutorial's own audio source regardless of the agent —
        /// for the end-of-countdown "Great job!" line, which must play as pure audio.
        /// </summary>
        private IEnumerator PlayClipPureAudio(int index)
        {
            // Ignores the agent on purpose, so the line plays even after cascade mode has ended.
            var clip = AIAgent.NarratorAudio.GetClip(CascadeLines[index].Narrator);
            if (clip == null)
            {
                yield break;
            }

            _audioSource.clip = clip;
            _audioSource.Play();
            yield return new WaitWhile(() => _audioSource.isPlaying);
        }

        /// <summary>
        /// Cascade lines (narrator key, display key), indexed by the Line* constants above.
        /// </summary>
        private static readonly (string Narrator, string Display)[] CascadeLines =
        {
            ("Audio/CameraTutorial/CameraOn", "CameraTutorial/CameraOnLine"),
            ("Audio/CameraTutorial/Skeleton", "CameraTutorial/Skeleton"),
            ("Audio/CameraTutorial/Framing", "CameraTutorial/Framing"),
            ("Audio/CameraTutorial/Space", "CameraTutorial/Space"),
            ("Audio/CameraTutorial/PositionHelper", "CameraTutorial/PositionHelper"),
            ("Audio/CameraTutorial/TabletStand", "CameraTutorial/TabletStand"),
            ("Audio/CameraTutorial/TabletPosition", "CameraTutorial/TabletPosition"),
            ("Audio/CameraTutorial/TabletSurface", "CameraTutorial/TabletSurface"),
            ("Audio/CameraTutorial/GreatJob", "CameraTutorial/GreatJob"),
            ("Audio/CameraTutorial/PositionTip", "CameraTutorial/PositionTip"),
            ("Audio/CameraTutorial/TiltHint", "CameraTutorial/TiltHint"),
        };

        #region Cascade helpers

        /// <summary>
        /// Puts the agent into cascade mode and listens for each delivered line to finish.
        /// </summary>
        private void BeginCascade()
        {
            var agent = Singleton<AIAgent.AIAgentManager>.Instance;
            // The flag guards against a double subscription, which would make each finish event
            // fire twice.
            if (agent == null || _cascadeSubscribed)
            {
                return;
            }

            agent.CascadeMode = true;
            agent.OnMessageFinished += OnCascadeLineFinished;
            _cascadeSubscribed = true;
        }


        /// <summary>
        /// Stops the cascade coroutine (if running) and drops the cascade subscription.
        /// </summary>
        private void EndCascade()
        {
            if (_cascadeRoutine != null)
            {
                if (_host != null)
                {
                    _host.StopCoroutine(_cascadeRoutine);
                }

                _cascadeRoutine = null;
            }

            StopCascadeListening();
        }

        /// <summary>
        /// Drops the cascade subscription and puts the agent back under user control. Idempotent.
        /// </summary>
        private void StopCascadeListening()
        {
            if (!_cascadeSubscribed)
            {
                return;
            }

            // Cleared before the agent check so a missing agent still leaves the flag consistent.
            _cascadeSubscribed = false;

            var agent = Singleton<AIAgent.AIAgentManager>.Instance;
            if (agent == null)
            {
                return;
            }

            agent.OnMessageFinished -= OnCascadeLineFinished;

            // Leave cascade mode before closing the prompt and the subtitle.
            agent.CascadeMode = false;
            agent.CloseScreenPrompt(CascadeForegroundTag);
            agent.CloseSubtitle();
        }

        private void OnCascadeLineFinished()
        {
            _lineFinished = true;
        }

        /// <summary>
        /// Toggles the skeleton overlay over the live camera feed.
        /// </summary>
        private void ShowSkeleton(bool show)
        {
            _screen.CameraRenderer.ShowSkeleton(show);
        }

        /// <summary>
        /// Switches the illustration shown next to the camera feed for the current cascade line.
        /// </summary>
        private void ShowCascadeImage(CascadeImage image)
        {
            switch (image)
            {
                case CascadeImage.Framing: _screen.ShowFramingImage(); break;
                case CascadeImage.Tilt: _screen.ShowTiltImage(); break;
                case CascadeImage.TabletTilt: _screen.ShowTabletTiltImage(); break;
                case CascadeImage.Space: _screen.ShowSpaceImage(); break;
                case CascadeImage.TabletStand: _screen.ShowTabletStandImage(); break;
                case CascadeImage.TabletPosition: _screen.ShowTabletPositionImage(); break;
                case CascadeImage.TabletSurface: _screen.ShowTabletSurfaceImage(); break;
                case CascadeImage.None: _screen.HideCascadeImages(); break;
            }
        }

        /// <summary>
        /// The cascade's position helper: with the helper's cues suppressed, plays the position
        /// tip, then mutes the align cue briefly, allows the countdown and waits until the position
        /// helper reports it has finished before ending it.
        /// </summary>
        private IEnumerator RunPositionHelper()
        {
            UI.PositionHelperUI.CameraRenderer cameraRenderer = _screen.CameraRenderer;
            // Without a helper the countdown step is skipped and the cascade goes straight on to
            // "Great job".
            if (!cameraRenderer.HasPositionHelper)
            {
                Debug.LogWarning("CameraRenderer has no PositionHelperOverlay wired - skipping the countdown.");
                yield break;
            }

            // The helper's cues stay muted until the tip has finished being spoken.
            cameraRenderer.SuppressPositionHelperCues(true);

            yield return PlayLine(LinePositionTip);

            // The mute is set before the countdown is allowed so the align cue can't sound in the
            // gap between them.
            cameraRenderer.MutePositionHelperAlignCue(AlignCueMuteSeconds);
            cameraRenderer.AllowPositionHelperCountdown();

            cameraRenderer.SuppressPositionHelperCues(false);

            // Return only once the position helper has finished, so "Great job" plays once the
            // position is confirmed rather than off a fixed clock.
            yield return new WaitUntil(() => cameraRenderer.PositionHelperFinished);
            cameraRenderer.EndPositionHelper();
        }

        #endregion
    }
}
