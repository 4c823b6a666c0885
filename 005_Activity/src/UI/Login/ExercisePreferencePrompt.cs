/*
 * Runs a sign-up screen where the user picks a seated or standing stance, which arm or arms to
 * play with and, when a selector is wired, range of motion, by toggles or by voice actions routed
 * through an AIScreenPrompt. Show seeds the toggles from saved settings, and AnimateIn then
 * decides whether to run a voice introduction. That introduction is a coroutine that polls the
 * agent manager, opens microphone settings and speaks escalation lines until speech is heard, the
 * user accepts, voice gives up or a ceiling passes. HandleContinueClick saves the choices locally
 * and to the portal, then AnimateOut tears everything down and raises OnComplete.
 */
using System;
using System.Collections;
using AIAgent;
using AIAgent.WakeWord;
using General;
using General.Globals;
using SimpleStance = General.Globals.SimpleStance;
using General.JaltadorAnalytics;
using OBTENEX.Portal.Lib;
using TMPro;
using UI.AIAgent;
using UnityEngine;
using UnityEngine.UI;
using WCF;

namespace UI.Login
{
    public class ExercisePreferencePrompt : MonoBehaviour
    {
        [Header("Animation")]
        [SerializeField] private float _fadeDuration = 0.3f;
        /// <summary>
        /// Horizontal offset in anchored units: entering starts this far right of the rest
        /// position, and leaving slides this far left.
        /// </summary>
        [SerializeField] private float _slideDistance = 60f;
        [SerializeField] private CanvasGroup _contentCanvasGroup;
        [SerializeField] private RectTransform _contentRect;

        [Header("Audio")]
        [SerializeField] private AudioSource _audioSource;
        /// <summary>
        /// Also pressed by Enter in Update, but only while interactable.
        /// </summary>
        [SerializeField] private Button _continueButton;
        /// <summary>
        /// Optional: every use checks for null, and SetButtonSlot falls back to showing Continue
        /// when it is missing.
        /// </summary>
        [SerializeField] private Button _continueWithoutVoiceButton;

        [Header("Stance")]
        [SerializeField] private Toggle _seatedToggle;
        [SerializeField] private Toggle _standingToggle;

        [Header("Playing Side")]
        [SerializeField] private Toggle _bothArmsToggle;
        [SerializeField] private Toggle _leftArmToggle;
        [SerializeField] private Toggle _rightArmToggle;

        [Header("RoM")]
        [SerializeField] private ActivitySelection.ExerciseOptions.RangeOfMotionSelector _romSelector;

        private AIScreenPrompt _aiPrompt;
        /// <summary>
        /// Kept as a field so ConfigureOpeningLine can change the opening line keys after the
        /// prompt is built in Awake.
        /// </summary>
        private AIScreenPromptConfig _promptConfig;
        /// <summary>
        /// Null until Show; HandleContinueClick refuses to proceed while it is null.
        /// </summary>
        private LoginInfo _info;
        private SimpleStance _stance;
        private Side _playingSide = Side.Both;
        /// <summary>
        /// Captured once in Awake; both animations move relative to it, and AnimateOut restores it.
        /// </summary>
        private Vector2 _contentStartPos;

        private const string ExercisePreferenceAudioKey = "Audio/Onboarding/ExercisePreference";
        private const string ExercisePreferenceDisplayKey = "Login/NewUser/AI/ExercisePreference";
        private const string AcceptPreferencesAction = "accept_preferences";

        /// <summary>
        /// Widget wait cap; the 20 s value is listening time with nothing heard before escalation;
        /// the 300 s ceiling at 0.5 s polls allows 600 polls.
        /// </summary>
        private const float WidgetSettleSeconds = 0.5f;
        private const float NothingHeardSeconds = 20f;
        private const float IntroCeilingSeconds = 300f;
        private const float PollSeconds = 0.5f;

        private enum ButtonSlot { Continue, ContinueWithoutVoice }

        /// <summary>
        /// Set from IntroShouldRun after the fade-in and cleared by TeardownIntro; it also decides
        /// whether continuing marks the intro as spent.
        /// </summary>
        private bool _introRunning;
        /// <summary>
        /// One-way latch set by ConcludeIntro and reset only by BeginIntro.
        /// </summary>
        private bool _introConcluded;
        private bool _heardSomething;
        /// <summary>
        /// Non-null while RunIntro is running, which stops BeginIntro from starting a second copy.
        /// </summary>
        private Coroutine _introRoutine;

        /// <summary>
        /// Raised after the hide animation, with the LoginInfo that was passed to Show.
        /// </summary>
        public event Action<LoginInfo> OnComplete;

        private void Awake()
        {
            // Read before any animation moves the rect, so it is the true rest position.
            _contentStartPos = _contentRect.anchoredPosition;
            _continueButton.onClick.AddListener(HandleContinueClick);
            if (_continueWithoutVoiceButton != null)
            {
                _continueWithoutVoiceButton.onClick.AddListener(HandleContinueWithoutVoiceClick);
                // Hidden until AnimateIn chooses a button slot.
                _continueWithoutVoiceButton.gameObject.SetActive(false);
            }

            // The config is built first because the prompt takes it in its constructor.
            _promptConfig = BuildPromptConfig();
            _aiPrompt = new AIScreenPrompt(this, _promptConfig, _audioSource);
        }

        private void OnDisable()
        {
            // Removes the manager event handlers and stops the intro. AnimateOut does the same,
            // and repeating it is harmless: removing an absent handler does nothing and
            // StopIntroRoutine checks for null.
            TeardownIntro();
            _aiPrompt?.Cleanup();
        }

        private void Update()
        {
            // Ignored during the fade-in, while only the without-voice button shows, and after a
            // click has disabled the button.
            if (UI.General.InputHelper.IsEnterPressed() && _continueButton.interactable)
                _continueButton.onClick.Invoke();
        }

        private void SetDefaultValues()
        {
            // A saved Sitting stance selects the seated toggle; any other value selects standing.
            Toggle stanceToggle = GlobalBehaviours.Global.UserSettings.PlayingUser.SavedStance == SimpleStance.Sitting
                ? _seatedToggle : _standingToggle;
            stanceToggle.isOn = true;

            var playingSide = GlobalBehaviours.Global.UserSettings.PlayingUser.SavedPlayingSide;
            // Anything other than Left or Right, Both included, falls through to the both-arms
            // toggle.
            if (playingSide == SideExtensions.ToUnity(SimpleSide.Left))
                _leftArmToggle.isOn = true;
            else if (playingSide == SideExtensions.ToUnity(SimpleSide.Right))
                _rightArmToggle.isOn = true;
            else
                _bothArmsToggle.isOn = true;

            _romSelector?.ShowRomSelector();
        }

        public void Show(LoginInfo info)
        {
            _info = info;
            // Defaults are applied before activation, so the first visible frame already shows the
            // saved values.
            SetDefaultValues();
            gameObject.SetActive(true);
            OnboardingFunnel.Shown(OnboardingStep.ExercisePreference);
            StartCoroutine(AnimateIn());
        }

        private void Hide(Action onComplete = null) =>
            StartCoroutine(AnimateOut(onComplete));

        private IEnumerator AnimateIn()
        {
            // Stays disabled through the fade and is re-enabled only when SetButtonSlot picks
            // Continue.
            _continueButton.interactable = false;

            _contentCanvasGroup.alpha = 0f;
            _contentRect.anchoredPosition = _contentStartPos + Vector2.right * _slideDistance;

            float elapsed = 0f;
            while (elapsed < _fadeDuration)
            {
                elapsed += Time.deltaTime;
                // SmoothStep clamps and eases the ratio: with a 0.3 s duration, 0.075 s elapsed
                // gives 0.25, eased to 0.15625.
                float t = Mathf.SmoothStep(0f, 1f, elapsed / _fadeDuration);
                _contentCanvasGroup.alpha = Mathf.Lerp(0f, 1f, t);
                _contentRect.anchoredPosition =
                    Vector2.Lerp(_contentStartPos + Vector2.right * _slideDistance, _contentStartPos, t);
                yield return null;
            }

            // Final values are set explicitly, which also covers a zero duration where the loop
            // never runs.
            _contentCanvasGroup.alpha = 1f;
            _contentRect.anchoredPosition = _contentStartPos;

            // Decided only after the fade, from the agent's state and the saved "already spent"
            // flag.
            _introRunning = IntroShouldRun;
            ConfigureOpeningLine(_introRunning);
            // During the intro only Continue without voice shows; Continue returns once speech is
            // heard or the intro concludes.
            SetButtonSlot(_introRunning ? ButtonSlot.ContinueWithoutVoice : ButtonSlot.Continue);

            // Activated after ConfigureOpeningLine has written the opening line into the shared
            // config.
            _aiPrompt.Activate(true);

            if (_introRunning)
            {
                // The accept action starts disabled in the config; it is enabled only for the
                // intro, and ConcludeIntro disables it again.
                _aiPrompt.SetActionEnabled(AcceptPreferencesAction, true);
                BeginIntro();
            }
        }

        private IEnumerator AnimateOut(Action onComplete = null)
        {
            // Intro, prompt and audio stop before the slide, so nothing can speak or act while the
            // screen leaves.
            _continueButton.interactable = false;
            TeardownIntro();
            _aiPrompt.Cleanup();
            _audioSource.Stop();

            Vector2 slideTarget = _contentStartPos + Vector2.left * _slideDistance;
            float elapsed = 0f;
            while (elapsed < _fadeDuration)
            {
                elapsed += Time.deltaTime;
                float t = Mathf.SmoothStep(0f, 1f, elapsed / _fadeDuration);
                _contentCanvasGroup.alpha = Mathf.Lerp(1f, 0f, t);
                _contentRect.anchoredPosition = Vector2.Lerp(_contentStartPos, slideTarget, t);
                yield return null;
            }

            _contentCanvasGroup.alpha = 0f;
            if (gameObject != null)
            {
                gameObject.SetActive(false);
            }
            // Position and alpha are restored after deactivation, so the next Show starts from
            // known values.
            _contentRect.anchoredPosition = _contentStartPos;
            _contentCanvasGroup.alpha = 1f;
            onComplete?.Invoke();
        }

        private AIScreenPromptConfig BuildPromptConfig()
        {
            AIScreenContext.ScreenDefinition screenDefinition = AIScreenContext.SignUpPreferences;

            var config = new AIScreenPromptConfig
            {
                ForegroundTag = "SignUpPreferences",
                ContextDescription = screenDefinition.AppContextTag,
                PromptBlockKeys = screenDefinition.ScreenBlocks,
                Context = AIAgentContext.UserPrompt,
                ListenAfter = true,
                VoiceOnlyWhenAiOff = true,
                ForceAgentOff = true
            };
            // Each action is matched by its key and its callback gets the spoken value as a
            // string; change_stance expects the numeric index read by ParseStance.
            config.Actions.Add(new AIScreenPromptAction
            {
                Key = "change_stance",
                Hint = string.Empty,
                Callback = SetStanceFromAI,
                AllowSpokenReply = true
            });
            config.Actions.Add(new AIScreenPromptAction
            {
                Key = "change_arms",
                Hint = string.Empty,
                Callback = SetArmsFromAI,
                AllowSpokenReply = true
            });
            // Range-of-motion actions exist only when a selector is wired, so the agent is never
            // offered a control that is absent.
            if (_romSelector != null)
            {
                config.Actions.Add(new AIScreenPromptAction
                {
                    Key = "change_rom_left",
                    Hint = string.Empty,
                    Callback = value => SetRoMFromAI(value, Side.Left),
                    AllowSpokenReply = true
                });
                config.Actions.Add(new AIScreenPromptAction
                {
                    Key = "change_rom_right",
                    Hint = string.Empty,
                    Callback = value => SetRoMFromAI(value, Side.Right),
                    AllowSpokenReply = true
                });
            }
            // Starts disabled and ignores its value; AnimateIn enables it only while the intro
            // runs.
            config.Actions.Add(new AIScreenPromptAction
            {
                Key = AcceptPreferencesAction,
                Hint = string.Empty,
                Callback = _ => HandleAcceptFromAI(),
                StartsDisabled = true
            });
            // Goes through the same path as the button, including its guard against a null _info.
            config.Actions.Add(new AIScreenPromptAction
            {
                Key = "continue_to_next_step",
                Hint = string.Empty,
                Callback = _ => HandleContinueClick()
            });
            return config;
        }

        private void ConfigureOpeningLine(bool introducing)
        {
            // The intro speaks the tutorial opening; otherwise the screen's own preference line is
            // used.
            _promptConfig.NarratorKey = introducing
                ? "Audio/Onboarding/VoiceTutorial/Opening"
                : ExercisePreferenceAudioKey;
            _promptConfig.CannedDisplayTextKey = introducing
                ? SignUpVoiceIntroPolicy.DisplayKeyFor("Audio/Onboarding/VoiceTutorial/Opening")
                : ExercisePreferenceDisplayKey;
        }

        private void SetStanceFromAI(string value)
        {
            // Values that are not recognised are ignored, leaving the toggles unchanged.
            SimpleStance? stance = ParseStance(value);
            if (stance == null) return;
            Toggle toggle = stance.Value == SimpleStance.Sitting ? _seatedToggle : _standingToggle;
            toggle.isOn = true;
            AIChangeHighlighter.Flash(this, toggle);
        }

        private void SetArmsFromAI(string value)
        {
            // Parsing ignores case, so "left" selects Left; any parsed value other than Left or
            // Right selects both arms, and an unparseable value changes nothing.
            if (!Enum.TryParse(value, ignoreCase: true, out Side side)) return;
            Toggle toggle = side switch
            {
                Side.Left => _leftArmToggle,
                Side.Right => _rightArmToggle,
                _ => _bothArmsToggle
            };
            toggle.isOn = true;
            AIChangeHighlighter.Flash(this, toggle);
        }

        private void SetRoMFromAI(string value, Side side)
        {
            if (_romSelector == null) return;
            // An unparseable value changes nothing; otherwise only the given side is set and then
            // flashed.
            if (!Enum.TryParse(value, ignoreCase: true, out RangeOfMotion rom)) return;
            _romSelector.SetRoM(side, rom);
            AIChangeHighlighter.Flash(this, _romSelector.GetRoMToggle(side));
        }

        /// <summary>
        /// "1" maps to Standing and "2" to Sitting; "0", "3" or "abc" give null.
        /// </summary>
        private static SimpleStance? ParseStance(string value)
        {
            if (!int.TryParse(value, out int index)) return null;
            return index switch
            {
                1 => SimpleStance.Standing,
                2 => SimpleStance.Sitting,
                _ => null
            };
        }

        /// <summary>
        /// False when no user settings exist; otherwise the policy decides from whether the agent
        /// is active and whether the intro was already spent.
        /// </summary>
        private bool IntroShouldRun =>
            GlobalBehaviours.Global.HasUserSettings
            && SignUpVoiceIntroPolicy.ShouldRunIntro(
                _aiPrompt.IsAgentActive,
                GlobalBehaviours.Global.UserSettings.SignUpVoiceIntroAlreadySpent);

        private void BeginIntro()
        {
            if (_introRoutine != null) return;
            // Clears state from any earlier run, so a fresh intro can detect speech and conclude
            // again.
            _introConcluded = false;
            _heardSomething = false;
            _introRoutine = StartCoroutine(RunIntro());
        }

        private IEnumerator RunIntro()
        {
            AIAgentManager manager = Singleton<AIAgentManager>.Instance;
            // Subscribed here but removed only in TeardownIntro, so the handlers stay attached
            // after the loop ends until the prompt hides or is disabled.
            manager.OnUserSpeechTranscribed += HandleSpeechHeard;
            manager.OnVoiceAssistanceDisabled += HandleVoiceAssistanceDisabled;

            yield return WaitForWidgetReady();

            // Without a capture device, the intro speaks its no-microphone exit and ends.
            if (!MicrophoneDevice.HasCaptureDevice)
            {
                yield return RunNoVoiceExit("Audio/Onboarding/VoiceTutorial/NoMicrophone");
                _introRoutine = null;
                yield break;
            }

            // elapsedSeconds counts every poll, but listeningSeconds counts only polls where the
            // manager is listening, so the 20 s threshold measures listening time rather than wall
            // time.
            float elapsedSeconds = 0f;
            float listeningSeconds = 0f;
            bool namedTheProblem = false;
            bool openedTheDrawer = false;

            while (!_introConcluded && elapsedSeconds < IntroCeilingSeconds)
            {
                yield return new WaitForSeconds(PollSeconds);
                elapsedSeconds += PollSeconds;

                // Checked again after the wait, because a handler may have concluded the intro
                // during it.
                if (_introConcluded) break;

                if (manager.IsListening())
                {
                    listeningSeconds += PollSeconds;
                    // On the first listening poll before any speech, microphone settings open
                    // once.
                    if (!openedTheDrawer && !_heardSomething)
                    {
                        openedTheDrawer = true;
                        manager.OpenMicrophoneSettings();
                    }
                }

                // Null means nothing to say. Passing namedTheProblem or _heardSomething as true
                // tells the policy a line was already spoken or speech arrived.
                string escalation = SignUpVoiceIntroPolicy.SelectEscalationLine(
                    MicrophoneDevice.HasCaptureDevice,
                    IsMicrophonePermissionDenied,
                    listeningSeconds,
                    NothingHeardSeconds,
                    namedTheProblem || _heardSomething);

                if (escalation != null)
                {
                    // A terminal line speaks the no-voice exit and ends the routine.
                    if (SignUpVoiceIntroPolicy.EscalationEndsTheIntro(escalation))
                    {
                        yield return RunNoVoiceExit(escalation);
                        _introRoutine = null;
                        yield break;
                    }
                    // A non-terminal line is remembered, settings reopen, and listening resumes
                    // after the line.
                    namedTheProblem = true;
                    manager.OpenMicrophoneSettings();
                    SpeakIntroLine(escalation, listenAfter: true);
                }
                else if (!manager.IsListening() && !manager.IsProcessing() && !manager.HasMessage())
                {
                    manager.ReopenScreenMicrophone();
                }
            }

            // Reached only after the 600-poll ceiling with nothing concluding the intro.
            if (!_introConcluded)
            {
                Debug.Log("[ExercisePreference] Nothing heard for five minutes - ending the voice introduction.");
                manager.StopAIFlow(releaseForeground: false);
                ConcludeIntro();
            }

            // Clearing the handle lets BeginIntro start a new run.
            _introRoutine = null;
        }

        private void HandleAcceptFromAI()
        {
            // Accepting outside a live intro, or after it concluded, does nothing.
            if (!_introRunning || _introConcluded) return;
            // Polling stops first, so no escalation line can talk over the closing line.
            StopIntroRoutine();
            StartCoroutine(RunClosingLine());
        }

        private IEnumerator RunClosingLine()
        {
            // Concluded before the manager check, so buttons and the accept action reset even when
            // no manager exists.
            ConcludeIntro();

            AIAgentManager manager = Singleton<AIAgentManager>.Instance;
            if (manager == null) yield break;

            // The flow stops but keeps the foreground; the closing line depends on wake word
            // availability, and the bubble is dismissed only after the line finishes.
            manager.StopAIFlow(releaseForeground: false);
            SpeakIntroLine(
                SignUpVoiceIntroPolicy.SelectClosingLine(WakeWordIsAvailable),
                listenAfter: false);
            yield return WaitForLineToFinish();
            manager.DismissToIdleBubble();
        }

        private IEnumerator RunNoVoiceExit(string narratorKey)
        {
            // Analytics record a refused permission for the permission-denied line and a give-up
            // for any other line.
            OnboardingFunnel.Failed(
                OnboardingStep.ExercisePreference,
                narratorKey == "Audio/Onboarding/VoiceTutorial/PermissionDenied"
                    ? OnboardingFailReason.VoicePermissionRefused
                    : OnboardingFailReason.VoiceEscalationGaveUp);
            SpeakIntroLine(narratorKey, listenAfter: false);
            // Concluded before waiting, so Continue is usable while the line plays.
            ConcludeIntro();
            yield return WaitForLineToFinish();

            // After the permission-denied line finishes, the AI mode is switched off.
            if (narratorKey == "Audio/Onboarding/VoiceTutorial/PermissionDenied"
                && Singleton<AIAgentManager>.Instance != null)
            {
                Singleton<AIAgentManager>.Instance.CurrentAIMode = AIFeaturePreference.Off;
            }
        }

        private void ConcludeIntro()
        {
            // Repeated calls return here, so closing settings and swapping buttons happen once per
            // run.
            if (_introConcluded) return;
            _introConcluded = true;
            Singleton<AIAgentManager>.Instance?.CloseMicrophoneSettings();
            _aiPrompt?.SetActionEnabled(AcceptPreferencesAction, false);
            SetButtonSlot(ButtonSlot.Continue);
        }

        private void SetButtonSlot(ButtonSlot slot)
        {
            // Continue shows whenever it is requested or no alternative button exists, so there is
            // always a way forward; for example ContinueWithoutVoice with that button null still
            // shows an interactable Continue.
            bool showContinue = slot == ButtonSlot.Continue || _continueWithoutVoiceButton == null;
            _continueButton.gameObject.SetActive(showContinue);
            _continueButton.interactable = showContinue;

            if (_continueWithoutVoiceButton != null)
            {
                _continueWithoutVoiceButton.gameObject.SetActive(slot == ButtonSlot.ContinueWithoutVoice);
            }
        }

        private void HandleContinueWithoutVoiceClick()
        {
            // Disabled at once to block repeat clicks.
            if (_continueWithoutVoiceButton != null)
                _continueWithoutVoiceButton.interactable = false;
            // Played directly on the audio source because the AI flow is stopped right after.
            PlayNarratorClip("Audio/Onboarding/VoiceTutorial/VoiceDisabled");
            AIAgentManager manager = Singleton<AIAgentManager>.Instance;
            // Without a manager, the intro is concluded here; otherwise the flow is stopped and AI
            // mode set to Off.
            if (manager == null)
            {
                HandleVoiceAssistanceDisabled();
                return;
            }
            manager.StopAIFlow(releaseForeground: true);
            manager.CurrentAIMode = AIFeaturePreference.Off;
        }

        private void HandleSpeechHeard(string transcript)
        {
            // Speech enables Continue immediately, stops the drawer opening, and is passed to the
            // escalation policy.
            _heardSomething = true;
            SetButtonSlot(ButtonSlot.Continue);
            Singleton<AIAgentManager>.Instance?.CloseMicrophoneSettings();
        }

        private void HandleVoiceAssistanceDisabled()
        {
            StopIntroRoutine();
            ConcludeIntro();
        }

        private void SpeakIntroLine(string narratorKey, bool listenAfter = true)
        {
            // The display key always comes from the narrator key through the policy.
            _aiPrompt.Speak(
                narratorKey,
                SignUpVoiceIntroPolicy.DisplayKeyFor(narratorKey),
                listenAfter);
        }

        // Direct AudioSource play for lines outside the AI flow.
        private void PlayNarratorClip(string narratorKey)
        {
            // A missing clip is skipped silently; the source is stopped before its clip is
            // swapped.
            AudioClip clip = NarratorAudio.GetClip(narratorKey);
            if (clip == null) return;
            _audioSource.Stop();
            _audioSource.clip = clip;
            _audioSource.Play();
        }

        private static IEnumerator WaitForWidgetReady()
        {
            AIAgentManager manager = Singleton<AIAgentManager>.Instance;
            float elapsed = 0f;
            // Uses unscaled time, so the wait still ends when time scale is zero; it returns early
            // once the widget is ready or when there is no manager.
            while (manager != null && !manager.IsWidgetReady && elapsed < WidgetSettleSeconds)
            {
                elapsed += Time.unscaledDeltaTime;
                yield return null;
            }
        }

        private static IEnumerator WaitForLineToFinish()
        {
            AIAgentManager manager = Singleton<AIAgentManager>.Instance;
            if (manager == null) yield break;
            // Waits at least one frame, then until the manager has no pending message; returns at
            // once when there is no manager.
            yield return null;
            while (manager.HasMessage())
                yield return null;
        }

        /// <summary>
        /// Needs both device support and the app setting.
        /// </summary>
        private static bool WakeWordIsAvailable =>
            WakeWordListener.IsSupportedOnThisDevice(out _)
            && Singleton<AppSettings>.Instance.WakeWordEnabled;

        private static bool IsMicrophonePermissionDenied =>
            MicrophoneDevice.IsPermissionDenied;

        private void StopIntroRoutine()
        {
            // Does nothing when no intro is running.
            if (_introRoutine == null) return;
            StopCoroutine(_introRoutine);
            _introRoutine = null;
        }

        private void TeardownIntro()
        {
            AIAgentManager manager = Singleton<AIAgentManager>.Instance;
            if (manager != null)
            {
                manager.OnUserSpeechTranscribed -= HandleSpeechHeard;
                manager.OnVoiceAssistanceDisabled -= HandleVoiceAssistanceDisabled;
            }
            StopIntroRoutine();
            // Clearing this means a later Continue will not mark the intro as spent.
            _introRunning = false;
        }

        private void HandleContinueClick()
        {
            // Continue can also come from Enter or the agent, so the missing-Show case is caught
            // here.
            if (_info == null)
            {
                Debug.LogError("[ExercisePreference] Continue pressed before Show() - ignoring. " +
                    "This prompt is active without LoginFlow having opened it.", this);
                return;
            }

            // Concluding first closes microphone settings and disables the accept action before
            // the values are saved.
            ConcludeIntro();
            _continueButton.interactable = false;
            // The seated toggle being on means Sitting; any other state means Standing.
            _stance = _seatedToggle.isOn ? SimpleStance.Sitting : SimpleStance.Standing;
            _playingSide = GetSelectedPlayingSide();
            RangeOfMotionContainer rom = _romSelector != null ? _romSelector.RoM : new RangeOfMotionContainer();

            // Saved locally, queued to the portal, and copied onto the login response as its
            // service form.
            GlobalBehaviours.Global.UserSettings.PlayingUser.SavedStance = _stance;
            GlobalBehaviours.Global.UserSettings.PlayingUser.SavedPlayingSide = _playingSide;
            GlobalBehaviours.Global.UserSettings.PlayingUser.SavedRoM = rom;
            Singleton<PortalService>.Instance.QueueSetPlayingSideAndStanceSetting(_playingSide, _stance, rom);
            _info.LoginResponse.User.Stance = _stance.ToWcf();

            // The intro is marked spent only when it actually ran on this screen.
            if (_introRunning)
            {
                GlobalBehaviours.Global.UserSettings?.MarkSignUpVoiceIntroSpent();
            }

            OnboardingFunnel.Passed(OnboardingStep.ExercisePreference, OnboardingOutcome.Completed);

            // OnComplete fires only after the exit animation finishes.
            Hide(() => OnComplete?.Invoke(_info));
        }

        private Side GetSelectedPlayingSide()
        {
            // Left wins if both single-arm toggles are on; with neither on, Both is returned.
            if (_leftArmToggle.isOn) return Side.Left;
            if (_rightArmToggle.isOn) return Side.Right;
            return Side.Both;
        }
    }
}
