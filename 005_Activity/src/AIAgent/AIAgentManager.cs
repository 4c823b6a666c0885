/*
 * Speaks a short canned acknowledgement while a reply is being prepared, and captures the user's
 * turn for a live voice session that streams microphone audio. TryStartAcknowledgement picks a
 * random line, hands it to the normal message delivery and starts WatchAcknowledgement. The
 * watcher ends the ack when its clip stops, or when it never starts. EndAcknowledgement then swaps
 * in any reply held meanwhile, prefixed with the ack text, while ResetAcknowledgement abandons the
 * ack and stashes the held clip. Live listening opens a user turn, starts the session task before
 * awaiting the microphone, buffers resampled audio until the session is open, then flushes and
 * streams it; CloseLiveUserTurn ends capture and records timings. The remaining fields are
 * settings, prompt texts and per-turn telemetry shared with the rest of the class.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UI.ActivitySelection;
using UI.AIAgent;
using General.Globals;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using General;
using OBTENEX.Portal.Lib;
using TensorFlowLite;
using Newtonsoft.Json.Linq;
using System.Threading;
using Newtonsoft.Json;
using I2.Loc;
using System.Text;
using Unity.Services.Analytics;
using Action = System.Action;
using Object = System.Object;
using SimpleStance = General.Globals.SimpleStance;
using Cysharp.Threading.Tasks;

namespace AIAgent
{
    public partial class AIAgentManager : Singleton<AIAgentManager>
    {
        /// <summary>
        /// Reads the config flag on every access, so the label follows ToggleAcknowledge without
        /// any refresh step.
        /// </summary>
        public string AcknowledgeDebugLabel =>
            $"Acknowledge: {(PromptConfigs.AcknowledgeWhileWorking ? "On" : "Off")}";

        /// <summary>
        /// Flips the shared config flag, logs the new value, and pushes the matching filler rule
        /// into an open live session. Local acks and the live model's own filler behaviour
        /// therefore stay on the same setting.
        /// </summary>
        public void ToggleAcknowledge()
        {
            PromptConfigs.AcknowledgeWhileWorking = !PromptConfigs.AcknowledgeWhileWorking;
            LogSettingChanged("acknowledge", PromptConfigs.AcknowledgeWhileWorking ? "On" : "Off");
            SteerLiveAcknowledgement();
        }

        public const bool IsFeatureEnabled = true;
        private const AIFeaturePreference DefaultAIMode = AIFeaturePreference.TextAndVoice;
        private const AIAgentVoices DefaultAIVoice = AIAgentVoices.Female;

        private const string TerminalFailureLocalizationKey = "AIAgent/TerminalFailure";
        private const string TerminalFailureNarratorKey = "Audio/AIAgent/TerminalFailure";
        private const string STTFailureLocalizationKey = "AIAgent/STTFailure";
        private const string STTFailureNarratorKey = "Audio/AIAgent/STTFailure";
        internal const string NotTheUserAction = "stop_listening_not_user";
        private const string NotTheUserLocalizationKey = "AIAgent/NotTheUser";
        private const string NotTheUserNarratorKey = "Audio/AIAgent/NotTheUser";
        private const string ConnectionDegradedLocalizationKey = "AIAgent/ConnectionDegraded";
        private const string ConnectionDegradedNarratorKey = "Audio/AIAgent/ConnectionDegraded";
        private const string HomeScreenGreetingNarratorKey = "Audio/Onboarding/HomeScreenGreeting";
        public const string SetupCompleteNarratorKey = "Audio/AIIntro/SetupComplete";
        private const string SetupCompleteTextKey = "AIIntro/SetupComplete";
        private bool _setupCompleteGreetingOwed;

        private const int MaxSTTAttempts = 3;
        private int _sttAttempt;

        private const float MicStartPollSeconds = 0.25f;
        private const float MicStartHoldSeconds = 10f;
        private bool _micHoldActive;
        private float _micHoldStartedAt;
        private bool _micPermissionAskedThisRun;
        private int _listenGeneration;
        private bool _isMicStartRetry;

        private AIAgentContext _currentAIContext;
        private AIFeaturePreference? _pendingPreferenceOverride;

        [Header("Debug — AI Failure Simulation")]
        [Tooltip("0 = off, 1 = every attempt fails. Injects synthetic 429s into AIHttp to exercise retry/backoff.")]
        [SerializeField, Range(0f, 1f)] private float _aiFailureSimulationChance;

        [SerializeField]
        public SOAIAgentPromptConfigurations PromptConfigs;

        private string _rawMessageText;
        private AudioClip _messageAudioBacking;
        private int _messageDeliveryId;
        private string _injectedMessage;

        private AIAgentWidget _widget;
        private Canvas _widgetCanvas;
        private const int DefaultWidgetSortingOrder = 22001;

        private bool _isListening;
        private bool _isProcessing;
        private bool _isDisplayingMessage;
        private TaskCompletionSource<bool> _typewriterStartedTcs;

        private string _pendingAgentLogContent;
        private Guid _pendingAgentLogId;
        private bool _pendingAgentLogSent;
        private bool _pendingAgentLogFlagged;
        private Guid _lastFlushedLogId;
        private bool _memorySnapshotLogged;

        private bool _suppressAutoListenAfterMessage;
        private bool _keepMicClosedAfterMessage;
        private string _lastUserTranscript;
        private List<AIAgentAppContext> _currentAppContexts;

        private int _activeTask;
        private int _taskCounter;
        private int _activeTtsTask;
        private int _ttsTaskCounter;
        private string _prefetchedTtsText;
        private bool _isStreamingTTS;
        private float _streamedAudioDuration;
        private bool _streamingTTSComplete;
        private CancellationTokenSource _streamingTtsCts;
        private CancellationTokenSource _turnCts;
        private bool _latencyTimeoutHandled;
        private bool _ttsDeliveryFailed;
        private bool _heldForTools;
        private AudioClip _heldTtsClip;
        private string _heldStreamingText;
        private string _chatLogPath;
        private string _lastCompletedActivityName;
        private bool _lastActivityWasPremature;

        // --------------------------------------------------------------
        // Acknowledge-while-working. A short canned line — "Sure.", "One
        // moment." — is spoken as soon as the user's turn is committed, and
        // the real reply is appended to it when it lands.
        // --------------------------------------------------------------
        private const float AckStartTimeoutSeconds = 3f;

        /// <summary>
        /// True from a successful TryStartAcknowledgement until EndAcknowledgement or
        /// ResetAcknowledgement sets it false. The watcher loop exits as soon as it is false.
        /// </summary>
        private bool _ackActive;
        /// <summary>
        /// EndAcknowledgement leaves this set, so WithAckPrefix still prepends it to the reply
        /// released afterwards. Only ResetAcknowledgement clears it.
        /// </summary>
        private string _ackPrefixText;
        private AudioClip _ackClip;

        // The real reply's clip and text, held while the ack plays.
        private AudioClip _ackHeldClip;
        /// <summary>
        /// EndAcknowledgement treats a non-null value as the finished reply: it shows it with the
        /// ack prefix and clears _isProcessing. ResetAcknowledgement discards it.
        /// </summary>
        private string _ackHeldText;

        // Advanced by every start and reset, so the watcher can tell whether its
        // ack is still the one playing.
        private int _ackGeneration;

        // The last acknowledgement used, +1 so 0 means none was used yet.
        private int _ackLastIndexPlusOne;

        // Whether an acknowledgement started this turn.
        private bool _ackUsedThisTurn;

        // The missing-line warning is only emitted once.
        private bool _ackMissingWarned;

        /// <summary>
        /// Clears _ackUsedThisTurn before any check, so each early return leaves it false. It
        /// becomes true only once a line actually starts. Nothing starts when the setting is off,
        /// when not in text-and-voice mode, without a widget, or while a message is already being
        /// displayed.
        /// </summary>
        private void TryStartAcknowledgement()
        {
            _ackUsedThisTurn = false;
            if (!PromptConfigs.AcknowledgeWhileWorking)
            {
                return;
            }
            if (CurrentAIMode != AIFeaturePreference.TextAndVoice || _widget == null || _isDisplayingMessage)
            {
                return;
            }

            // Picks a random line but steps past the one used last time. Example with 4 keys: last
            // index 3 is stored as 4; if Range returns 3 it becomes (3+1)%4 = 0. With a single key
            // the check is skipped and the same line repeats.
            int index = UnityEngine.Random.Range(0, AcknowledgementKeys.Length);
            if (AcknowledgementKeys.Length > 1 && index == _ackLastIndexPlusOne - 1)
            {
                index = (index + 1) % AcknowledgementKeys.Length;
            }
            string key = AcknowledgementKeys[index];

            AudioClip clip = NarratorAudio.GetClip(key);
            string text   = LocalizationManager.GetTranslation(
                key, true, 0, true, false, null, null, true, false);

            // A missing clip or translation skips the ack for this turn. It logs the warning only
            // the first time for this manager, and _ackUsedThisTurn stays false.
            if (clip == null || string.IsNullOrEmpty(text))
            {
                if (!_ackMissingWarned)
                {
                    _ackMissingWarned = true;
                    Debug.LogWarning($"[AIAgent] Acknowledge is on but \"{key}\" has no clip or text — run "
                                   + "Jaltador/AIAgent/Seed + Generate Acknowledgement Lines. Skipping acknowledgements.");
                }
                return;
            }

            // Stores index+1 so the default 0 means no line used yet. Bumping the generation makes
            // any watcher from an earlier ack stop on its next frame.
            _ackLastIndexPlusOne = index + 1;
            _ackGeneration += 1;
            _ackActive      = true;
            _ackPrefixText  = text;
            _ackClip        = clip;
            _ackUsedThisTurn = true;

            // Sends the canned line through the ordinary message path. The clip is flagged as not
            // owned, which matches EndAcknowledgement only detaching it rather than destroying it.
            _messageToShow      = text;
            _messageAudio       = clip;
            _messageAudioIsOwned = false;
            BeginMessageDelivery();
            // The watcher is bound to this generation, so a later start or reset retires it
            // without it calling EndAcknowledgement.
            StartCoroutine(WatchAcknowledgement(_ackGeneration));
        }

        // Ends the ack once its clip has finished, or when it never started
        // playing within the timeout.
        private IEnumerator WatchAcknowledgement(int generation)
        {
            // Uses realtimeSinceStartup so the timeout runs in real seconds regardless of
            // Time.timeScale. Example: started at 10.0 and the widget never reports audio; at any
            // frame past 13.0 the ack is ended.
            float startedAt = Time.realtimeSinceStartup;
            bool playing    = false;
            // Polls once per frame. Once the widget has reported audio, the first frame without
            // audio ends the ack. Without audio ever, only the 3-second timeout ends it.
            while (generation == _ackGeneration && _ackActive)
            {
                if (_widget != null && _widget.IsAudioPlaying)
                {
                    playing = true;
                }
                else if (playing || Time.realtimeSinceStartup - startedAt > AckStartTimeoutSeconds)
                {
                    EndAcknowledgement();
                    yield break;
                }
                yield return null;
            }
        }

        private void EndAcknowledgement()
        {
            // Clears the active flag first, so a watcher still looping on this generation exits on
            // its next check.
            _ackActive = false;

            // The canned clip is not owned, so it is only detached, never destroyed.
            if (ReferenceEquals(_messageAudioBacking, _ackClip))
            {
                // Resets the ownership flag to true, so a clip placed in the backing later is
                // treated as owned again.
                _messageAudioBacking = null;
                _messageAudioIsOwned = true;
            }
            _ackClip = null;

            // Resets the widget's playback state so the canned clip's playback does not carry over
            // to the reply.
            _widget?.ResetTTSPlaybackState();

            // Release the reply that was held while the ack played.
            if (_ackHeldClip != null)
            {
                // A reply clip that arrived during the ack becomes the message audio only now,
                // after the canned clip has finished.
                _messageAudio = _ackHeldClip;
                _ackHeldClip = null;
            }
            if (_ackHeldText != null)
            {
                // Example: ack "Sure." and held reply "Opening the game." gives "Sure. Opening the
                // game.". _isProcessing is cleared only when text was held; a held clip alone
                // leaves it unchanged.
                _messageToShow  = WithAckPrefix(_ackHeldText);
                _ackHeldText    = null;
                _isProcessing   = false;
            }
        }

        /// <summary>
        /// Returns early when there is no active ack, no prefix and no held clip, so the generation
        /// is not bumped needlessly. Unlike EndAcknowledgement, it discards the held text and
        /// prefix. The held clip goes into _messageAudioBacking as owned rather than into
        /// _messageAudio.
        /// </summary>
        private void ResetAcknowledgement()
        {
            if (!_ackActive && _ackPrefixText == null && _ackHeldClip == null)
                return;

            // Bumping the generation retires the running watcher without letting it call
            // EndAcknowledgement.
            _ackGeneration += 1;
            _ackActive      = false;
            _ackPrefixText  = null;
            _ackHeldText    = null;

            if (ReferenceEquals(_messageAudioBacking, _ackClip))
            {
                _messageAudioBacking  = null;
                _messageAudioIsOwned  = true;
            }
            _ackClip = null;

            if (_ackHeldClip != null)
            {
                _messageAudioBacking = _ackHeldClip;
                _messageAudioIsOwned = true;
                _ackHeldClip         = null;
            }
        }

        /// <summary>
        /// Destroys a held reply clip that was never handed over. Only _ackHeldClip is touched; the
        /// canned clip is left alone.
        /// </summary>
        private void DropAcknowledgementHeldAudio()
        {
            if (_ackHeldClip == null)
            {
                return;
            }
            UnityEngine.Object.Destroy(_ackHeldClip);
            _ackHeldClip = null;
        }

        /// <summary>
        /// Prefixes only when both the stored ack text and the reply are non-empty; otherwise the
        /// reply is returned as is, including null.
        /// </summary>
        private string WithAckPrefix(string text)
        {
            return !string.IsNullOrEmpty(_ackPrefixText) && !string.IsNullOrEmpty(text)
                ? _ackPrefixText + " " + text
                : text;
        }

        // --------------------------------------------------------------
        // Live voice pipeline. While a session is open the user's voice is
        // streamed to it directly; a failure falls back to the local pipeline.
        // --------------------------------------------------------------
        private const float LiveReplySentenceEndSilenceSeconds = 1.5f;
        private const float LiveReplyMidSentenceSilenceSeconds = 4f;
        private const float LiveReplyTailSeconds = 0.15f;
        private const float LiveJitterBufferSeconds = 0.7f;
        private const float LivePlayheadMarginSeconds = 0.1f;
        private const int LiveUnderrunFadeInSamples = 240;
        private const int LiveGuardFadeSamples = 480;
        private const float LiveMaxReplySeconds = 90f;
        private const float LiveSpeechTimeoutSeconds = 15f;
        private const float LiveNoReplyTimeoutSeconds = 12f;
        private const string ChangeVoiceAction = "change_voice";
        private const string SwitchFemaleNarratorKey = "Audio/Onboarding/SwitchFemale";
        private const string SwitchMaleNarratorKey = "Audio/Onboarding/SwitchMale";
        private const float LiveBackendTimeoutSeconds = 8f;
        private const float LiveBackendSpeakGraceSeconds = 1.5f;
        private const float LiveStartTimeoutSeconds = 5f;

        /// <summary>
        /// All five conditions must hold; any one failing routes the turn to the local pipeline.
        /// After a failed connect, the live path stays off while realtimeSinceStartup is below
        /// _liveUnavailableUntil.
        /// </summary>
        private bool UseLivePipeline =>
            PromptConfigs != null
            && PromptConfigs.VoicePipeline == VoicePipeline.GPTLive
            && CurrentAIMode == AIFeaturePreference.TextAndVoice
            && !SuppressUserTurnReply
            && Time.realtimeSinceStartup >= _liveUnavailableUntil;

        /// Why the live pipeline is not usable right now, for logs only.
        private string LivePipelineBlocker
        {
            // Checks the mode, scripted-conversation and cooldown conditions in that order. A null
            // config or a non-live pipeline setting is not checked here and reports as "unknown".
            get
            {
                if (CurrentAIMode != AIFeaturePreference.TextAndVoice)
                {
                    return $"AI mode is {CurrentAIMode}";
                }
                if (SuppressUserTurnReply)
                {
                    return "a screen is scripting the conversation";
                }
                if (Time.realtimeSinceStartup < _liveUnavailableUntil)
                {
                    return "cooling down after a failed connect";
                }
                return "unknown";
            }
        }

        private AIAgentLiveSession _live;
        private Task<bool> _liveOpening;
        private TaskCompletionSource<bool> _liveStartedTcs;
        private Coroutine _liveTick;

        // --- user-turn capture ---
        // Chunks are resampled to 24 kHz PCM16 before they are sent.
        private Action<byte[]> _liveMicSink;
        /// <summary>
        /// Sample rate the microphone actually delivered, read once per subscription. It is the
        /// source rate for resampling each chunk to 24 kHz.
        /// </summary>
        private int _liveMicRate;
        /// <summary>
        /// Caps the pre-open buffer; each chunk beyond 100 drops the oldest, so only the most
        /// recent audio is kept.
        /// </summary>
        private const int LiveMicBufferMaxChunks = 100;
        private bool _liveMicLive;                       // false until the session is open

        private float _liveSilenceClock;

        // Buffered while the WebSocket is still opening, flushed once it is.
        private List<byte[]> _liveMicBufferBacking;
        /// <summary>
        /// Created on first use. StopLiveMic goes through the backing field with ?. so it never
        /// allocates just to clear.
        /// </summary>
        private List<byte[]> LiveMicBuffer => _liveMicBufferBacking ?? (_liveMicBufferBacking = new List<byte[]>());

        // --- live health ---
        private string _liveBackendFingerprint;
        // After a failed connect, stop trying for a while.
        private float _liveUnavailableUntil;
        private const float LiveFallbackCooldownSeconds = 60f;
        private string _liveVoice;
        private int _liveVoicedTask;
        private bool _liveScriptedLinePending;
        private bool _liveReplyIsScripted;

        /// <summary>
        /// Zero means no turn was voiced live. The property is true only while the voiced task id
        /// is still the active one, so starting a newer task turns it false.
        /// </summary>
        private bool IsLiveVoicedTurn => _liveVoicedTask != 0 && _liveVoicedTask == _activeTask;

        private const string DefaultLiveInstructions =
            "You are the TelmeVia Guide, the warm, calm voice of an exercise app for " +
            "older adults and rehabilitation patients. Speak plainly and briefly: one " +
            "or two short sentences. People may speak slowly, pause mid-sentence, or " +
            "have an accent; let them finish. Stay silent while they are speaking: no " +
            "backchannels, no \"mm-hmm\", no interjections.\n\n" +
            "You cannot see or change the app yourself. A backend controls the app and " +
            "knows the patient's screen, activities, progress and settings. Delegate to it " +
            "whenever the patient asks to start, open, play, stop or change anything in the " +
            "app, asks about an activity, their progress or their exercise plan, or asks " +
            "anything about the app you are not sure of. Delegate immediately, without " +
            "asking for confirmation first. A bare activity name counts as a request to " +
            "open it.\n\n" +
            "Never say that something is opening, starting, changing or done unless you " +
            "delegated it in this turn.\n\n" +
            "When the app hands you a line to say, it is already written: say it exactly " +
            "as written, word for word, add nothing, then wait for the patient.\n\n" +
            "Answer small talk and questions about how the patient feels yourself, warmly, " +
            "without delegating. You are not a clinician: never diagnose or name medications. " +
            "For chest pain, trouble breathing, sudden weakness, severe dizziness or a fall " +
            "with injury, tell them to seek urgent care.";

        /// <summary>
        /// SteerLiveAcknowledgement sends this rule when acknowledgements are off, and
        /// LiveFillerAllowed when they are on.
        /// </summary>
        private const string LiveFillerForbidden =
            "While the backend works, say nothing at all: no acknowledgement, no filler such " +
            "as \"sure\", \"one moment\" or \"checking that now\". Stay silent until the " +
            "backend's result arrives, then say only the result.";

        private const string LiveFillerAllowed =
            "While the backend works you may give a very short acknowledgement, then say what " +
            "it did.";

        private const string EnglishLiveLanguageLock =
            "Always speak English, whatever language the patient's accent or words sound like.";
        private const string FrenchLiveLanguageLock =
            "Parle toujours en français, quelle que soit la langue que semblent avoir l'accent ou les mots du patient.";

        // Open while the user's turn is being captured.
        private bool _liveUserTurnOpen;
        private System.Text.StringBuilder _liveUserTextBacking;
        private System.Text.StringBuilder LiveUserText => _liveUserTextBacking ?? (_liveUserTextBacking = new System.Text.StringBuilder());
        /// <summary>
        /// Set by StartLiveListening and consumed by CommitLiveUserText, so each listening turn
        /// adds its transcript to history at most once.
        /// </summary>
        private bool _liveUserTextPending;
        private float _liveListenStart;
        private float _liveSpeechTimeout;
        /// <summary>
        /// Zero means no input was seen this turn; CloseLiveUserTurn then uses the close time as
        /// the turn end instead.
        /// </summary>
        private float _liveLastInputTime;
        private float _liveTurnEndTime;

        // --- live reply ---
        private AIAgentLiveReplyTracker _liveReplyBacking;
        /// <summary>
        /// Built lazily with a 1.5-second silence after sentence ends and a 4-second silence
        /// mid-sentence.
        /// </summary>
        private AIAgentLiveReplyTracker LiveReply => _liveReplyBacking ?? (_liveReplyBacking =
            new AIAgentLiveReplyTracker(LiveReplySentenceEndSilenceSeconds, LiveReplyMidSentenceSilenceSeconds));
        private System.Text.StringBuilder _liveReplyTextBacking;
        private System.Text.StringBuilder LiveReplyText => _liveReplyTextBacking ?? (_liveReplyTextBacking = new System.Text.StringBuilder());
        private int _liveReplyCommittedLength;
        private bool _liveReplyActive;
        private bool _liveIgnoreOutput;
        private AudioClip _liveClip;
        private int _liveWriteSample;
        private int _liveLastVoicedSample;
        private float[] _livePreRoll;
        private string _liveDropLogged;
        private bool _liveLineGenerating;
        private bool _liveClipFullWarned;
        private int _liveUnderruns;
        private int _liveUnderrunSamples;
        private const float LiveUnderrunWarnSeconds = 0.5f;

        // --- live backend calls ---
        private HashSet<string> _liveHandledCallsBacking;
        /// <summary>
        /// Created on first use, like the other lazily built collections here.
        /// </summary>
        private HashSet<string> LiveHandledCalls => _liveHandledCallsBacking ?? (_liveHandledCallsBacking = new HashSet<string>());
        private bool _liveBackendPending;
        private int _liveCallsSinceDone;
        private float _liveBackendEventAt;
        private float _liveBackendDoneAt;

        // --- live telemetry ---
        private float _liveListenReadyMs;
        private float _liveMicStartMs;
        private float _liveCaptionLagSum;
        private float _liveCaptionLagMax;
        private int _liveCaptionLagCount;
        private float _liveFirstCaptionMs;
        private bool _liveTelemetryPending;
        private bool _turnSpokenByLive;
        private float _liveDelegateAt;
        private float _liveToolAt;
        private float _liveSpeaksAt;

        // True while the backend works with acknowledgements off and no reply is playing yet.
        private bool IsLiveFillerWindow =>
            !PromptConfigs.AcknowledgeWhileWorking
            && (_liveBackendPending || _liveLineGenerating)
            && !_liveReplyActive;

        /// <summary>
        /// Does nothing without an open session. Otherwise it appends the current rule worded as a
        /// replacement, so toggling mid-session switches the session's filler behaviour.
        /// </summary>
        private void SteerLiveAcknowledgement()
        {
            if (_live == null || !_live.IsOpen)
            {
                return;
            }
            string rule = PromptConfigs.AcknowledgeWhileWorking ? LiveFillerAllowed : LiveFillerForbidden;
            _live.Send(AIAgentLiveProtocol.BuildInstructionsAppend("Change of rule, replacing the earlier one: " + rule));
        }

        /// <summary>
        /// Resets all per-turn state before listening. The -1 telemetry values mean not measured
        /// yet. _liveMicLive is false so incoming chunks are buffered until the session is
        /// confirmed open. RunLiveListeningAsync is not awaited; its errors are handled inside it.
        /// </summary>
        private void StartLiveListening(float speechTimeoutSeconds)
        {
            _liveUserTurnOpen = true;
            _liveDropLogged = null;
            LiveUserText.Clear();
            _liveUserTextPending = true;
            _liveListenStart = Time.realtimeSinceStartup;
            _liveSpeechTimeout = speechTimeoutSeconds;
            _liveLastInputTime = 0f;
            _liveListenReadyMs = _liveMicStartMs = _liveFirstCaptionMs = -1f;
            _liveCaptionLagSum = _liveCaptionLagMax = 0f;
            _liveCaptionLagCount = 0;
            _liveMicLive = false;
            LiveMicBuffer.Clear();
            _live?.ResetQueueStats();
            RunLiveListeningAsync();
        }

        /// <summary>
        /// Starts the session task before awaiting the microphone, so connecting and mic start
        /// overlap. A failed session falls back only if the turn is still open. A turn closed or a
        /// session gone in the meantime ends quietly. Cancellation is ignored; any other exception
        /// logs and falls back.
        /// </summary>
        private async Task RunLiveListeningAsync()
        {
            try
            {
                Task<bool> session = EnsureLiveSessionAsync();
                await StartLiveMicIfNeededAsync();
                if (!await session)
                {
                    if (_liveUserTurnOpen)
                    {
                        FallBackFromLive("the session did not open");
                    }
                    return;
                }
                if (!_liveUserTurnOpen || _live == null)
                {
                    return;
                }
                PushLiveBackendContextIfChanged();
                // From this point new chunks go straight to SendLiveAudio, and the audio buffered
                // while connecting is sent next.
                _liveMicLive = true;
                FlushLiveMicBuffer();
                // Milliseconds from StartLiveListening to ready. Example: start at 5.00 s and
                // ready at 5.42 s gives 420.
                _liveListenReadyMs = (Time.realtimeSinceStartup - _liveListenStart) * 1000f;
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                Debug.LogError("[AIAgentLive] Could not start listening: " + e.Message);
                FallBackFromLive(e.Message);
            }
        }

        /// <summary>
        /// Skips the restart when a sink is already subscribed and capture is running, which is the
        /// case in full duplex where CloseLiveUserTurn leaves the mic on. If the turn closed while
        /// capture was starting, it stops capture and does not subscribe.
        /// </summary>
        private async Task StartLiveMicIfNeededAsync()
        {
            MicrophoneCapture capture = MicrophoneCapture.Instance;
            if (_liveMicSink != null && capture.IsCapturing)
            {
                return;
            }
            _liveMicSink = null;
            float micStart = Time.realtimeSinceStartup;
            await capture.StartCaptureAsync();
            _liveMicStartMs = (Time.realtimeSinceStartup - micStart) * 1000f;
            if (!_liveUserTurnOpen)
            {
                capture.StopCapture();
                return;
            }
            _liveMicRate = capture.ActualSampleRate;
            _liveMicSink = OnLiveMicChunk;
            capture.Subscribe(_liveMicSink, true);
        }

        /// <summary>
        /// Every chunk is resampled to 24 kHz before buffering, so buffered audio is already in
        /// send format when FlushLiveMicBuffer replays it. Chunks arriving before the session is
        /// live or while it is closed are buffered, never sent.
        /// </summary>
        private void OnLiveMicChunk(byte[] chunk)
        {
            byte[] pcm = AIAgentLiveProtocol.ResamplePcm16(chunk, _liveMicRate, 24000);
            if (!_liveMicLive || _live == null || !_live.IsOpen)
            {
                LiveMicBuffer.Add(pcm);
                if (LiveMicBuffer.Count > LiveMicBufferMaxChunks)
                {
                    LiveMicBuffer.RemoveAt(0);
                }
                return;
            }
            SendLiveAudio(pcm);
        }

        private void FlushLiveMicBuffer()
        {
            foreach (byte[] pcm in LiveMicBuffer)
            {
                SendLiveAudio(pcm);
            }
            LiveMicBuffer.Clear();
        }

        private void SendLiveAudio(byte[] pcm)
        {
            // Treats the data as one channel of 16-bit samples at 24 kHz. Example: 4800 bytes / 2
            // = 2400 samples, × 1000 = 2,400,000, / 24000 = 100 ms. Multiplying before the final
            // divide keeps short chunks from rounding to zero.
            int durationMs = pcm.Length / 2 * 1000 / 24000;
            _live.SendAudio(AIAgentLiveProtocol.BuildAudioAppend(pcm), durationMs);
        }

        /// <summary>
        /// Always clears the buffer and stops live sending. It unsubscribes and stops capture only
        /// when this manager holds a sink.
        /// </summary>
        private void StopLiveMic()
        {
            _liveMicLive = false;
            _liveMicBufferBacking?.Clear();
            if (_liveMicSink == null)
            {
                return;
            }
            MicrophoneCapture.Instance.Unsubscribe(_liveMicSink);
            _liveMicSink = null;
            MicrophoneCapture.StopIfActive();
        }

        /// <summary>
        /// Runs once per turn; later calls return at the first check. In full-duplex mode the
        /// microphone keeps running after the turn closes. The turn's end time is the last input
        /// time when one was seen, otherwise the close time.
        /// </summary>
        private void CloseLiveUserTurn()
        {
            if (!_liveUserTurnOpen)
            {
                return;
            }
            float now = Time.realtimeSinceStartup;
            _liveUserTurnOpen = false;
            _isListening = false;
            UserRecordingText = string.Empty;
            if (!PromptConfigs.GPTLive_FullDuplex)
            {
                StopLiveMic();
            }
            LogLiveTurnTelemetry("replaced");
            _liveTurnEndTime = _liveLastInputTime > 0f ? _liveLastInputTime : now;
            // The context stays None when it already is None; any other context becomes
            // ReplyingToUser.
            if (_currentAIContext != AIAgentContext.None)
            {
                _currentAIContext = AIAgentContext.ReplyingToUser;
            }
            _liveDelegateAt = _liveToolAt = _liveSpeaksAt = -1f;
            _liveTelemetryPending = true;
            // Seconds from _sttStartTime to this close. The request clock restarts here, so later
            // request timings are measured from the end of the user's turn.
            LastSTTDuration = now - _sttStartTime;
            _requestStartTime = now;
            _perceivedCaptured = false;
            _isProcessing = true;
            string transcript = LiveUserText.ToString().Trim();
            // An empty or whitespace-only transcript neither marks the microphone as having worked
            // nor raises OnUserSpeechTranscribed.
            if (transcript.Length > 0)
            {
                if (!Singleton<AppSettings>.Instance.HasMicrophoneEverWorked)
                {
                    Singleton<AppSettings>.Instance.HasMicrophoneEverWorked = true;
                }
                OnUserSpeechTranscribed?.Invoke(transcript);
            }
        }

        /// <summary>
        /// Consumes the pending flag even when the transcript is empty, so an empty turn cannot be
        /// committed later. History gets the trimmed text.
        /// </summary>
        private void CommitLiveUserText()
        {
            if (!_liveUserTextPending)
            {
                return;
            }
            _liveUserTextPending = false;
            string transcript = LiveUserText.ToString().Trim();
            if (transcript.Length > 0)
            {
                AddUserMessageToHistory(transcript);
            }
        }

        private bool _pendingGreeting;
        private bool _suppressPromptBlockQueue;
        private AIAgentCapability _aiVoiceCapability;
        private AIAgentCapability _aiFeaturesEnabledCapability;
        private AIAgentCapability _goIdleCapability;

        private Coroutine _idleTimerCoroutine;
        private float _idleTimerMinutes;

        private bool _disablePending;
        private bool _restoreBackgroundAfterWake;
        private HashSet<string> _foregroundRequests;
        private bool _widgetActivated;

        private List<AIAgentCapability> _aiCapabilities;

        // --------------------------------------------------------------
        // AI Memory — slot model (A-C session, 1-5 persistent)
        // --------------------------------------------------------------
        [Header("AI Memory — Session (slots A-C, runtime only)")]
        [SerializeField, TextArea] private string _sessionSlotA;
        [SerializeField, TextArea] private string _sessionSlotB;
        [SerializeField, TextArea] private string _sessionSlotC;

        [Header("AI Memory — Persistent (slots 1-5, synced with Portal)")]
        [SerializeField, TextArea] private string _persistentSlot1;
        [SerializeField, TextArea] private string _persistentSlot2;
        [SerializeField, TextArea] private string _persistentSlot3;
        [SerializeField, TextArea] private string _persistentSlot4;
        [SerializeField, TextArea] private string _persistentSlot5;

        private AIMemoryStore _memory;
        private bool _memoryFetchPending;
        private int _memoryFetchUserId;
        private bool _memoryPullAwaitingSignIn;
        private bool _convLogSkipWarned;

        [Header("Performance Timings (seconds)")]

        [Tooltip("Login greeting only; every other turn reports 0. Time from the greeting being owed (login) "
               + "to generation starting. NOT time the user spends looking at a silent assistant: most of it is the "
               + "login screen handing over to the home screen and the home story round, both behind the loading "
               + "wipe. Read it as 'how late the greeting starts', not 'how long the user waits' - what the user "
               + "waits through is req_to_perceived")]
        [SerializeField] private float LastGreetingGateWait;
        [Tooltip("Time spent inside the turn waiting for the master prompt. Should be ~0 once the disk "
               + "cache is warm; anything else means the prompt is still on the critical path")]
        [SerializeField] private float LastMasterPromptWait;
        /// <summary>
        /// For live turns, CloseLiveUserTurn sets this to the seconds from _sttStartTime to the
        /// close of the user's turn.
        /// </summary>
        [SerializeField] public float LastSTTDuration;
        [Tooltip("Time from text gen start to first streaming delta (when widget can start showing text)")]
        [SerializeField]         public float LastTextGenFirstDeltaDuration;
        [Tooltip("Total time for text generation to complete")]
        [SerializeField]         public float LastTextGenDuration;
        [Tooltip("Time from TTS start to first audio chunk (when playback can begin)")]
        [SerializeField]         public float LastTTSDuration;
        [Tooltip("Total time for all TTS audio to be fully generated")]
        [SerializeField]         public float LastTTSTotalDuration;
        [Tooltip("Time from request start to the message being handed to the widget")]
        [SerializeField]         public float LastRequestToWidgetDuration;
        [Tooltip("Time from request start to the user first seeing output (typewriter start)")]
        [SerializeField]         public float LastRequestToPerceivedDuration;
        [Tooltip("Wall-clock from request start to message-display-finished (full turn)")]
        [SerializeField]         public float LastTotalTurnDuration;

        private float _sttStartTime;
        private float _textGenStartTime;
        private float _ttsStartTime;
        private float _requestStartTime;
        private bool _textGenFirstDeltaCaptured;
        /// <summary>
        /// CloseLiveUserTurn resets this at each turn close, so the perceived-latency time can be
        /// captured again for the new request.
        /// </summary>
        private bool _perceivedCaptured;
        private bool _turnTelemetryPending;
        private float _speechEndToTextDuration;
        private float _turnMicPeak;
        private float _greetingPendingStart;

        public const string BadgeActivitiesPlaceholder = "{badge_activities}";

        private bool _holdingGreetingForHomeStory;

        private const string ProfileLineIndent = "\n                      ";
        private ActivityDataList _activityPlanDataRef;
        private bool _playHistorySubscribed;
        private bool _planUserDataSubscribed;
        private SimpleStance? _planStance;

        private string _pendingNavigationNote;

        private bool _executingToolCallback;

        /// <summary>
        /// The three directives differ in scope. This one allows switching activities and explicit
        /// navigation through each destination's own tool. DefaultPopupDirective forbids bringing
        /// up activities at all. WidenedPopupDirective allows only explicitly asked navigation and
        /// no unprompted suggestions.
        /// </summary>
        public const string PreActivityPopupDirective =
            "A popup is open. Keep your response focused on the popup. If the user asks for a DIFFERENT " +
            "activity, call that activity's open tool to switch to its setup popup. To BEGIN the activity " +
            "whose setup popup is already open, call start_activity - never call that activity's own open " +
            "tool again. When mentioning adjustable settings, name ONLY settings that are available in your " +
            "current tools for THIS popup. If you just set values in the popup, ask the user to confirm. " +
            "Navigation out of this popup happens ONLY on an explicit ask, and always via the destination's " +
            "own tool: all games / browse the list -> free_play; home -> go_home; a place on the home " +
            "screen (badges, this week, the mountain, a calendar) -> open_home_screen with that destination; " +
            "a different activity -> its open tool. When the user names a destination, call that tool - NOT " +
            "close_popup (the destination tool closes this popup itself). A QUESTION about which activities " +
            "exist, or which one works on something (like 'what games do you have?' or 'what do you have " +
            "for memory?'), is not a navigation ask - answer it from the activity catalog in your context, " +
            "which says what each activity works on, without calling free_play or opening anything. Never " +
            "suggest leaving or mention other destinations unprompted; your suggestions stay on this " +
            "activity's settings or starting it.";
        public const string DefaultPopupDirective =
            "A popup is open. Your response must ONLY address the popup: answer a direct question briefly, " +
            "but do not suggest or bring up exercises, activities, or sessions on your own. If you just set " +
            "values in the popup, ask the user to confirm.";
        public const string WidenedPopupDirective =
            "A popup is open. Keep your response focused on the popup: answer a direct question briefly, " +
            "and do not suggest activities, navigation, or other destinations on your own. If the user " +
            "explicitly asks to go somewhere or do something else, call that destination's own tool - NOT " +
            "close_popup (the destination tool closes this popup itself). If you just set values in the " +
            "popup, ask the user to confirm.";
        public const string ActivityCatalogLead =
            "The full activity catalog (all openable, with what each one works on): ";

        private string _activityGoalsSource;
        private Dictionary<string, string> _activityGoals;
        private string _cachedMasterPrompt;
        private int? _cachedMasterPromptId;
        private const float MasterPromptFetchTimeoutSeconds = 20f;
        private Task<bool> _masterPromptPrefetch;
        private int _masterPromptVersion;
        private int _masterPromptFetchGeneration;

        private static System.Random _greetingCloserRandom;
        private static HashSet<string> _activityOpenActionKeys;

        // --------------------------------------------------------------
        // Scaffold Test Mode: Regeneration Actions
        // --------------------------------------------------------------
        public const string ActivityKnowledgeScaffoldBlock = "activity_knowledge_regen";
        public const string ProgressScaffoldBlock = "progress_report_regen";
        public const string ScreenChangeRegenBlock = "screen_change_regen";
        public const string ProgressReferenceTitle = "THE USER'S RECORD (answer only from this)";

        private const int CompactionMaxTokens = 256;

        private bool _resumeActivityAfterWake;
        private string _pendingPauseMenuOrigin;

        public const string WakeWordGreetingNarratorKey = "Audio/AIAgent/WakeWordGreeting";
        public const string WakeWordGreetingDisplayKey = "AIAgent/WakeWordGreeting";
        private const string WakeWordGreetingFallback = "I'm here, how can I help?";

        // --------------------------------------------------------------
        // Performance timings (per-request, filled in as each pipeline stage completes)
        // --------------------------------------------------------------
        private string _pendingAgentTimingsJson;

        private TurnDiagnosticsBlob _pendingTurnDiagnostics;

        // STT dispatch path taken on this turn.
        private STTProvider? _lastDispatchedSttProvider;

        private string _pendingTurnContextOwner;

        private AIAgentCapability _nextMountainCapability;
        private AIAgentAppContext _mountainSummitAppContext;
        /// <summary>
        /// Tells the model to call next_mountain only on a confirmation and to answer questions
        /// instead. MonthlyBadgeSummaryContextDescription follows the same rule for
        /// close_monthly_badge_summary.
        /// </summary>
        private const string MountainSummitContextDescription =
            "[Screen: Mountain Summit] The user just reached the summit of a mountain. " +
            "The congrats panel is showing. Ask if they're ready to continue to the next mountain. " +
            "If they confirm (yes, next, continue, let's go, sure, etc.), call next_mountain. " +
            "Do NOT call next_mountain if the user asks a question — answer the question instead.";

        private AIAgentCapability _closeMonthlyBadgeSummaryCapability;
        private AIAgentAppContext _monthlyBadgeSummaryAppContext;
        private const string MonthlyBadgeSummaryContextDescription =
            "[Screen: Monthly Badge Summary] The user just completed a monthly badge set. The recap panel is " +
            "showing their earned badges and new badges to aim for. Ask if they're ready to continue when " +
            "they've taken it in. If they confirm (yes, ready, continue, let's go, etc.), call " +
            "close_monthly_badge_summary. Do NOT call close_monthly_badge_summary if the user asks a " +
            "question — answer the question instead.";
        public const string MonthlyBadgeSummaryIntroMessage =
            "You've completed a monthly badge set! Here are some of your accomplishments. Take it all in and let me know when you'd like to close it.";
        public const string MonthlyBadgeSummaryNarratorKey = "Audio/AIAgent/MonthlyBadgeSummaryIntro";

        private const float FirstTimeMicTimeoutSeconds = 120f;
    }
}
