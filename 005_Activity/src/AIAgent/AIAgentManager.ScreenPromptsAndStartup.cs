/*
 * Drives how the agent opens, speaks and closes lines tied to UI screens, with a subtitle path for
 * when the agent is inactive or forced off, and holds the manager's startup wiring. Screen calls
 * set the active context, a widget foreground tag and the flag that decides whether the mic
 * reopens after a message; closing cleans up interaction state and releases the tag. Activation is
 * worked out on every read from the playing user's AI preference, backend enablement and admin
 * status. Awake loads configuration and finds or builds the widget, then Start on the surviving
 * instance subscribes to user and sync events and registers AI-callable actions. Memory slots
 * reach a lazily created store through read and write delegates.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cinemachine;
using I2.Loc;
using System.Threading.Tasks;
using System;
using Newtonsoft.Json;
using System.Linq;
using DG.Tweening;
using UI.AIAgent;
using General.Globals;
using GlobalBehaviours;
using General.Localization;

namespace AIAgent
{
    public partial class AIAgentManager : Singleton<AIAgentManager>
    {
        // Per-turn live telemetry, logged once per turn.
        private void LogLiveTurnTelemetry(string outcome = "completed") {
            // The pending flag is cleared before logging, so repeated calls for the same turn
            // produce a single event until the flag is set again.
            if (!_liveTelemetryPending) return;
            _liveTelemetryPending = false;
            // Example: 12000 underrun samples give 0.5 seconds, which reaches the warning
            // threshold below.
            float underrunSeconds = _liveUnderrunSamples / 24000f;
            // A value of -1 marks a measurement not captured this turn. speech_to_perceived is
            // only computed when replying to the user: it adds the gap from user turn end to
            // request start onto request-to-perceived latency, e.g. a request 0.3 s after turn end
            // heard 1.2 s later gives 1.5 s.
            var log = new General.Debugging.TelemetryEvent("AITelemetry", "ai_turn")
                .Add("pipeline", VoicePipeline.GPTLive.ToString())
                .Add("ctx", _currentAIContext.ToString())
                .Add("outcome", outcome)
                .Add("llm", "OpenAI/gpt-live-1").Add("tts", "GPTLive/gpt-live-1/" + _liveVoice)
                .Ms("delegate", _liveDelegateAt).Ms("tool", _liveToolAt).Ms("speaks", _liveSpeaksAt)
                .Ms("req_to_perceived", _perceivedCaptured ? LastRequestToPerceivedDuration : -1f)
                // User turn end → first audible sample of the reply.
                .Ms("speech_to_perceived", _perceivedCaptured && _currentAIContext == AIAgentContext.ReplyingToUser
                    ? _requestStartTime - _liveTurnEndTime + LastRequestToPerceivedDuration : -1f)
                .Seconds("reply_audio", _streamedAudioDuration)
                .Add("underruns", _liveUnderruns).Ms("underrun", underrunSeconds)
                .Add("full_duplex", PromptConfigs.GPTLive_FullDuplex)
                .MsFromMs("listen_ready", _liveListenReadyMs)
                .MsFromMs("mic_start", _liveMicStartMs)
                .MsFromMs("first_caption", _liveFirstCaptionMs)
                .MsFromMs("caption_lag_avg", _liveCaptionLagCount > 0 ? _liveCaptionLagSum / _liveCaptionLagCount : -1f)
                .MsFromMs("caption_lag_max", _liveCaptionLagCount > 0 ? _liveCaptionLagMax : -1f);
            // Without a live session the key is still added, with null, so every event carries the
            // same fields.
            if (_live != null) log.Add("send_q_max", _live.MaxQueueDepth);
            else log.Add("send_q_max", null);
            // Logged as a warning when at least half a second of underrun built up or the outcome
            // is timeout, otherwise as a normal log.
            log.Log(underrunSeconds >= 0.5f || outcome == "timeout" ? LogType.Warning : LogType.Log);
            StageAgentRowTimings(log);
        }

        /// <summary>Open <paramref name="config"/>'s behaviour with the given context/listen policy,
        /// then either deliver its content (canned or generated) or leave the widget open-but-silent
        /// (<c>deliverLine == false</c>).</summary>
        public void OpenScreenPrompt (AIScreenPromptConfig config, bool deliverLine = true) {
            // Nothing is changed while the agent is inactive; DeliverScreenLine is the entry point
            // that falls back to subtitles instead.
            if (!IsAgentActive) return;

            // Only configs that ask for it cut off an in-progress message; otherwise the new state
            // below is applied on top of it.
            if (config.InterruptCurrent) InterruptCurrentMessage();
            PushWidgetForeground(config.ForegroundTag);
            _currentAIContext = config.Context;
            // Suppression also empties anything already queued, and this method never clears the
            // suppression flag again.
            if (config.SuppressPromptBlockQueue) {
                _promptBlockQueue?.Clear();
                _suppressPromptBlockQueue = true;
            }
            // The flag is inverted: ListenAfter true leaves auto-listen enabled after the message,
            // false suppresses it.
            _suppressAutoListenAfterMessage = !config.ListenAfter;

            // Returning here keeps the context, foreground claim and listen policy set above but
            // delivers nothing.
            if (!deliverLine) return;

            // A generation prompt takes precedence over every canned source, and the reply is
            // generated with the config's prompt block keys.
            if (!string.IsNullOrEmpty(config.GenerationPrompt)) {
                MarkConversationStart($"ScreenPrompt ({config.ForegroundTag})");
                GenerateContextualMessage(config.GenerationPrompt, config.PromptBlockKeys);
                return;
            }
            // Canned text is resolved as literal text, then its localization key, then the
            // narrator transcript. The transcript step uses ??=, so it runs only while the text is
            // null; an empty literal with no key stays empty and skips the transcript.
            string displayText = config.CannedDisplayText;
            if (string.IsNullOrEmpty(displayText) && !string.IsNullOrEmpty(config.CannedDisplayTextKey)) {
                displayText = LocalizationManager.GetTranslation(config.CannedDisplayTextKey);
            }
            displayText ??= NarratorAudio.GetTranscript(config.NarratorKey);
            // Bails out only when there is neither text nor a narrator key, so a narrator key
            // alone lets delivery continue even with empty text.
            if (string.IsNullOrEmpty(displayText) && string.IsNullOrEmpty(config.NarratorKey)) return;

            MarkConversationStart($"ScreenPrompt ({config.ForegroundTag})");
            // The placeholder is filled with the playing user's first name, e.g. "Hi {0}!" becomes
            // "Hi " followed by that name and "!".
            if (displayText != null && displayText.Contains("{0}")) {
                displayText = string.Format(displayText, GlobalBehaviours.Global.UserSettings.PlayingUser.FirstName);
            }
            // When SpeakDisplayTextViaTts is set no narrator key is passed; otherwise the config's
            // key goes along with any clip override.
            InjectMessage(displayText,
                narratorKey: config.SpeakDisplayTextViaTts ? null : config.NarratorKey,
                clipOverride: config.NarratorClipOverride);
        }

        /// <summary>Opens the widget's microphone settings panel.</summary>
        public void OpenMicrophoneSettings () {
            _widget?.OpenMicrophoneSettings();
        }

        public void CloseMicrophoneSettings () => _widget?.CloseMicrophoneSettings();

        /// <summary>True once the widget is ready.</summary>
        public bool IsWidgetReady => _widget != null;

        /// <summary>Reopen the microphone for the current screen context via
        /// <see cref="StartListening"/>.</summary>
        public void ReopenScreenMicrophone () {
            // Ignored when no screen context is active, so the mic is only reopened for a screen
            // prompt.
            if (!IsAgentActive) return;
            if (_currentAIContext == AIAgentContext.None) return;
            // The suppression flag stays cleared afterwards, so auto-listen after later messages
            // is re-enabled as well.
            _suppressAutoListenAfterMessage = false;
            StartListening();
        }

        /// <summary>Delivers a canned line for a screen: interrupts whatever is in progress, claims the
        /// screen's foreground, and opens the mic afterwards when <paramref name="listenAfter"/> is set.</summary>
        public void SpeakScreenLine (AIScreenPromptConfig config, string narratorKey, string displayText, bool listenAfter) {
            if (!IsAgentActive) return;
            if (string.IsNullOrEmpty(displayText) && string.IsNullOrEmpty(narratorKey)) return;

            // Unlike OpenScreenPrompt, interruption here depends on actual activity (displaying,
            // processing, a running task or listening) rather than on the config's
            // InterruptCurrent flag.
            if (_isDisplayingMessage || _isProcessing || _activeTask != ActiveTaskType.None || _isListening) {
                InterruptCurrentMessage();
            }
            PushWidgetForeground(config.ForegroundTag);
            _currentAIContext = config.Context;
            // The listen policy comes from the argument instead of config.ListenAfter, and no
            // generation or subtitle fallback is attempted.
            _suppressAutoListenAfterMessage = !listenAfter;
            InjectMessage(displayText, narratorKey);
        }

        /// <summary>Close a screen-managed prompt: tear down conversation state, release this
        /// screen's foreground claim, and reset the widget to idle iff a message was being displayed.</summary>
        public void CloseScreenPrompt (string foregroundTag) {
            // Read before cleanup so the reset decision reflects whether a message was showing
            // when the close was requested.
            bool wasDelivered = _isDisplayingMessage;
            CleanupInteractionState();
            PopWidgetForeground(foregroundTag);
            // The reset is skipped in background mode, which includes the case where popping this
            // tag left no other foreground requests.
            if (wasDelivered && !IsBackgroundMode) _widget?.ResetToIdle();
        }

        /// <summary>Delivers a screen line through the agent when it is active, otherwise as a subtitle.</summary>
        public void DeliverScreenLine (AIScreenPromptConfig config) {
            // ForceAgentOff routes the line to subtitles even when the agent is active.
            if (IsAgentActive && !config.ForceAgentOff) OpenScreenPrompt(config);
            else ShowSubtitleLine(config);
        }

        /// <summary>Subtitle delivery without the agent: the config's display text with the
        /// resolved narration key and clip, no mic afterwards.</summary>
        public void ShowSubtitleLine (AIScreenPromptConfig config) {
            // Mirrors DeliverScreenLine's check, so a direct call shows nothing when the agent
            // would handle the line.
            if (IsAgentActive && !config.ForceAgentOff) return;
            string narratorKey = config.ResolveNarratorKey(false);
            // With neither a resolved narrator key nor a clip override there is nothing to play,
            // so no subtitle is shown.
            if (string.IsNullOrEmpty(narratorKey) && config.NarratorClipOverride == null) return;
            if (config.InterruptCurrent) InterruptCurrentMessage();
            // Subtitle mode stays on until CloseSubtitle, and while on it keeps
            // IsStaleForDisabledAgent false even when the AI mode is Off.
            SubtitleMode = true;
            _currentAIContext = config.Context;
            // The mic never opens automatically after a subtitle line.
            _suppressAutoListenAfterMessage = true;
            InjectMessage(ResolveSubtitleText(config), narratorKey: narratorKey, clipOverride: config.NarratorClipOverride);
        }

        /// <summary>Synthesizes a line through the active TTS provider after stripping emotion tags.</summary>
        public void SynthesizeLine (string text, Action<AudioClip> onSuccess, Action<string> onError) {
            // One provider keeps known emotion tags and only drops unknown ones; every other
            // provider gets all tags stripped.
            string clean = PromptConfigs.TTSProvider == TTSProvider.Inworld
                ? AIAgentEmotionTags.StripUnknownTags(text)
                : AIAgentEmotionTags.StripTags(text);
            RequestTTS(clean, onSuccess, onError);
        }

        /// <summary>Ends subtitle mode and hides the widget. No-op outside subtitle mode.</summary>
        public void CloseSubtitle () {
            // The guard keeps this from tearing down an agent conversation when no subtitle is
            // showing.
            if (!SubtitleMode) return;
            SubtitleMode = false;
            _suppressAutoListenAfterMessage = false;
            CleanupInteractionState();
            _widget?.ForceHide();
        }

        /// <summary>
        /// Order differs from OpenScreenPrompt: the agent-off localization key, then the narrator
        /// transcript, then the literal text, then the regular key, each tried only while the text
        /// is still null or empty. Tags are always stripped and null becomes empty, so the result
        /// is never null.
        /// </summary>
        private string ResolveSubtitleText (AIScreenPromptConfig config) {
            string displayText = null;
            if (!string.IsNullOrEmpty(config.CannedDisplayTextKeyAiOff)) {
                displayText = LocalizationManager.GetTranslation(config.CannedDisplayTextKeyAiOff);
            }
            if (string.IsNullOrEmpty(displayText)) displayText = NarratorAudio.GetTranscript(config.NarratorKey);
            if (string.IsNullOrEmpty(displayText)) displayText = config.CannedDisplayText;
            if (string.IsNullOrEmpty(displayText) && !string.IsNullOrEmpty(config.CannedDisplayTextKey)) {
                displayText = LocalizationManager.GetTranslation(config.CannedDisplayTextKey);
            }
            displayText = AIAgentEmotionTags.StripTags(displayText ?? string.Empty);
            if (displayText.Contains("{0}")) {
                displayText = string.Format(displayText, GlobalBehaviours.Global.UserSettings.PlayingUser.FirstName);
            }
            return displayText;
        }

        /// <summary>
        /// Loaded in Awake from Resources, and null if that asset is missing.
        /// </summary>
        public SOActivityKnowledge ActivityKnowledge { get; private set; }

        public StagedReference PendingReference { get; private set; }
        /// <summary>
        /// Returns the staged reference and resets it to default, so each staged value is handed
        /// out once.
        /// </summary>
        public StagedReference ConsumePendingReference () {
            var handoff = PendingReference;
            PendingReference = default;
            return handoff;
        }

        // While an acknowledgement is playing, a newly adopted clip is held back until the ack completes.
        private AudioClip _messageAudio {
            get => _messageAudioBacking;
            // While an ack plays, any non-null clip other than the ack is parked in _ackHeldClip
            // and the backing field keeps the ack; null still goes through. Every stored
            // assignment marks the clip as owned, so an unowned clip must have the flag cleared
            // after assigning.
            set {
                if (_ackActive && value != null && value != _ackClip) {
                    _ackHeldClip = value;
                    return;
                }
                _messageAudioBacking = value;
                _messageAudioIsOwned = true;
            }
        }

        public int MessageDeliveryId => _messageDeliveryId;

        /// <summary>
        /// The id only advances on the transition into displaying, e.g. 4 becomes 5 on the first
        /// call and stays 5 through repeated calls until the display flag is cleared.
        /// </summary>
        private void BeginMessageDelivery () {
            if (!_isDisplayingMessage) _messageDeliveryId++;
            _isDisplayingMessage = true;
        }

        /// <summary>
        /// A message counts as stale when user settings are not loaded, or when the AI mode is Off
        /// outside subtitle mode.
        /// </summary>
        private bool IsStaleForDisabledAgent () {
            return !GlobalBehaviours.Global.HasUserSettings
                || (CurrentAIMode == OBTENEX.Portal.Lib.AIFeaturePreference.Off && !SubtitleMode);
        }

        public void AbandonMessageDisplay () {
            // Does nothing with no message held; otherwise audio stops before the normal finish
            // path runs.
            if (!HasMessage()) return;
            StopMessageAudio();
            MessageDisplayFinished();
        }

        private void DestroyMessageAudioIfOwned () {
            // The ack clip is left alone while the ack plays, and the backing reference is kept
            // too. Owned clips are destroyed, others only have their audio data unloaded, and the
            // owned flag resets to true for the next assignment.
            if (_ackActive && _messageAudioBacking == _ackClip) return;
            if (_messageAudioBacking != null) {
                if (_messageAudioIsOwned) Destroy(_messageAudioBacking);
                else _messageAudioBacking.UnloadAudioData();
            }
            _messageAudioBacking = null;
            _messageAudioIsOwned = true;
        }

        public string CurrentAppContext { get; private set; }

        public OBTENEX.Portal.Lib.AIFeaturePreference CurrentAIMode {
            get {
                // Before user settings exist the mode reads as TextAndVoice, the same default used
                // when the playing user or its preference is missing.
                if (!GlobalBehaviours.Global.HasUserSettings) return OBTENEX.Portal.Lib.AIFeaturePreference.TextAndVoice;
                return GlobalBehaviours.Global.UserSettings?.PlayingUser?.AIFeaturePreference
                    ?? OBTENEX.Portal.Lib.AIFeaturePreference.TextAndVoice;
            }
            set {
                // Writes are dropped without user settings, without a playing user, or when the
                // value is unchanged, so the events below fire only on real changes.
                if (!GlobalBehaviours.Global.HasUserSettings) return;
                General.Configuration.User user = GlobalBehaviours.Global.UserSettings?.PlayingUser;
                if (user == null || user.AIFeaturePreference == value) return;
                Debug.Log($"[AIAgent] CurrentAIMode {user.AIFeaturePreference} -> {value} (user {user.ID})");
                user.AIFeaturePreference = value;
                // The value is applied locally, remembered as a pending override and queued to
                // PortalService before any event fires.
                _pendingPreferenceOverride = value;
                Singleton<WCF.PortalService>.Instance?.QueueSetAIFeaturePreference(value);
                // TextAndVoice starts speech for a message waiting for it; after
                // CurrentAIModeChanged, Off raises OnVoiceAssistanceDisabled and any other value
                // tries a greeting.
                if (value == OBTENEX.Portal.Lib.AIFeaturePreference.TextAndVoice) StartTTSForPendingMessage();
                CurrentAIModeChanged?.Invoke();
                if (value == OBTENEX.Portal.Lib.AIFeaturePreference.Off) OnVoiceAssistanceDisabled?.Invoke();
                if (value != OBTENEX.Portal.Lib.AIFeaturePreference.Off) TryStartGreeting();
            }
        }

        /// <summary>
        /// Evaluated on each read. CurrentAIMode defaults to TextAndVoice, so when UserSettings is
        /// null it is the backend check that keeps this false.
        /// </summary>
        public static bool IsAgentActive =>
            Instance != null
            && Instance.CurrentAIMode != OBTENEX.Portal.Lib.AIFeaturePreference.Off
            && IsBackendAIEnabled;

        public static bool IsBackendAIEnabled => IsBackendAIConfigured && !IsAdminContext;

        public static bool IsBackendAIConfigured {
            get {
                var settings = GlobalBehaviours.Global.UserSettings;
                if (settings == null) return false;
                return settings.PlayingUser?.AIFeaturesEnabled == true;
            }
        }

        /// <summary>
        /// An admin playing as a different user counts as admin context, which disables backend AI
        /// even if that user has AI features enabled.
        /// </summary>
        private static bool IsAdminContext =>
            GlobalBehaviours.Global.UserSettings != null
            && GlobalBehaviours.Global.UserSettings.LoggedInUserIsAdmin
            && !GlobalBehaviours.Global.UserSettings.PlayingUserIsLoggedInUser;

        public AIAgentVoices CurrentAIVoice {
            // Reads fall back to the enum default when synced save data is missing; writes are
            // dropped then and only save when the voice actually changes.
            get => GlobalBehaviours.Global.SyncedUserSaveData?.Data?.AIAgent?.Voice ?? default;
            set {
                var agentData = GlobalBehaviours.Global.SyncedUserSaveData?.Data?.AIAgent;
                if (agentData == null || agentData.Voice == value) return;
                agentData.Voice = value;
                GlobalBehaviours.Global.SyncedUserSaveData.SaveUserSaveData();
            }
        }

        public string AIVoiceKey => PromptConfigs.GetVoiceString(CurrentAIVoice);

        private string CurrentLanguageCode =>
            GlobalBehaviours.Global.UserSettings.PlayingUser?.Language == Language.French ? "fr" : "en";

        public string LanguageInstruction =>
            CurrentLanguageCode == "fr"
                ? "IMPORTANT: The user's language is French. You MUST respond entirely in French."
                : null;

        /// <summary>
        /// True if the display flag is set or the widget still reports audio playing.
        /// </summary>
        public bool IsDisplayingMessage => _isDisplayingMessage || (_widget != null && _widget.IsAudioPlaying);

        private void SetBaseBackgroundMode (bool value) {
            _baseBackgroundMode = value;
            // Setting the base mode directly cancels any restore armed for after wake.
            _restoreBackgroundAfterWake = false;
        }

        private void TryRestoreBackgroundAfterWake () {
            // The paused activity resumes first if requested; background mode is restored only if
            // a restore was armed, and the widget hides only when no foreground tag remains.
            if (_resumeActivityAfterWake) {
                _resumeActivityAfterWake = false;
                ActivityPauseMenu?.ResumeIfUntouched();
            }
            if (!_restoreBackgroundAfterWake) return;
            SetBaseBackgroundMode(true);
            if (IsBackgroundMode) _widget?.ForceHide();
        }

        /// <summary>
        /// Created on first use, so reads never hit a null set.
        /// </summary>
        private HashSet<string> ForegroundRequests => _foregroundRequests ??= new HashSet<string>();

        /// <summary>
        /// Example: base flag true with one tag still pushed gives false; it becomes true once that
        /// tag is popped.
        /// </summary>
        public bool IsBackgroundMode => _baseBackgroundMode && ForegroundRequests.Count == 0;

        public bool IsWidgetActivated => _widgetActivated;

        public bool SubtitleMode { get; private set; }

        private AIMemoryStore Memory => _memory ??= CreateMemoryStore();

        private AIMemoryStore CreateMemoryStore () {
            // The store is assigned to _memory before the user switch and server fetch run, so any
            // Memory access they trigger reuses this instance instead of creating another.
            var store = new AIMemoryStore(ReadSessionSlot, WriteSessionSlot, ReadPersistentSlot, WritePersistentSlot, PushPersistentMemoryToPortal);
            _memory = store;
            int userId = CurrentPlayingUserIdOrInvalid();
            store.HandleUserChanged(userId);
            RequestServerMemories(userId);
            return store;
        }

        private static int CurrentPlayingUserIdOrInvalid () {
            General.Configuration.User user = GlobalBehaviours.Global.UserSettings?.PlayingUser;
            // -1 stands for no playing user or an invalid ID.
            if (user == null || !user.HasValidID) return -1;
            return user.ID;
        }

        private void PushPersistentMemoryToPortal (int slotId, string memoryId, string text) {
            // Without a PortalService instance the write is logged as an error and not sent.
            if (Singleton<WCF.PortalService>.Instance == null) {
                Debug.LogError($"[AIAgent] PortalService unavailable; memory slot {slotId} write not pushed to Portal.");
                return;
            }
            Singleton<WCF.PortalService>.Instance.SetAIMemory(slotId, memoryId, text);
        }

        private static bool IsTokenExpired (OBTENEX.Portal.Contract.WCFModels.WCFResponse response) {
            return response?.ErrorCode == OBTENEX.Portal.Contract.WCFModels.WCFResponse.ErrorCodes.TOKEN_EXPIRED;
        }

        private static void LogPortalFailure (WCF.Status status, OBTENEX.Portal.Contract.WCFModels.WCFResponse response, string message) {
            // Token expiry and transient failures are logged as warnings; anything else as an
            // error.
            if (IsTokenExpired(response) || status == WCF.Status.TransientFailure) {
                Debug.LogWarning(message);
                return;
            }
            Debug.LogError(message);
        }

        private void ClearMemoryFetchPending () {
            _memoryFetchPending = false;
            // -1 matches the no-user id from CurrentPlayingUserIdOrInvalid.
            _memoryFetchUserId = -1;
        }

        private string ReadSessionSlot (string slot) {
            // Session slots are A, B and C; any other name reads as null.
            switch (slot) {
                case "A": return _sessionSlotA;
                case "B": return _sessionSlotB;
                case "C": return _sessionSlotC;
                default: return null;
            }
        }

        private void WriteSessionSlot (string slot, string value) {
            // Unknown slot names are ignored.
            switch (slot) {
                case "A": _sessionSlotA = value; break;
                case "B": _sessionSlotB = value; break;
                case "C": _sessionSlotC = value; break;
            }
        }

        private string ReadPersistentSlot (string slot) {
            // Persistent slots are 1 to 5; any other name reads as null.
            switch (slot) {
                case "1": return _persistentSlot1;
                case "2": return _persistentSlot2;
                case "3": return _persistentSlot3;
                case "4": return _persistentSlot4;
                case "5": return _persistentSlot5;
                default: return null;
            }
        }

        private void WritePersistentSlot (string slot, string value) {
            // Unknown slot names are ignored.
            switch (slot) {
                case "1": _persistentSlot1 = value; break;
                case "2": _persistentSlot2 = value; break;
                case "3": _persistentSlot3 = value; break;
                case "4": _persistentSlot4 = value; break;
                case "5": _persistentSlot5 = value; break;
            }
        }

        public string GetMemorySlotsBlock () {
            // Goes through Memory, so the first call creates the store and requests server
            // memories.
            return Memory.RenderSlots();
        }

        // Message display state
        [TextArea(3, 10)]
        [SerializeField] public string AIAgentUserData = string.Empty;

        private string _messageToShow = string.Empty;
        // Whether DestroyMessageAudioIfOwned destroys the clip; otherwise only its audio data is unloaded.
        private bool _messageAudioIsOwned = true;

        [SerializeField] public string UserRecordingText = string.Empty;

        // Settings / identity state
        private int _lastConfiguredUserId = -1;

        private List<ChatHistoryEntry> _chatHistory = new List<ChatHistoryEntry>();
        /// <summary>
        /// Starts as a completed task so it is never null.
        /// </summary>
        private Task _chatLogWriteTask = Task.CompletedTask;
        /// <summary>
        /// Cleared in OpenScreenPrompt when a config suppresses prompt blocks.
        /// </summary>
        private Queue<List<string>> _promptBlockQueue = new Queue<List<string>>();

        /// <summary>
        /// Raised when the AI feature preference changes or the remote save data finishes syncing.
        /// </summary>
        public event Action CurrentAIModeChanged = delegate { };

        /// <summary>
        /// Starts in background mode; the widget counts as foreground only once a foreground tag is
        /// pushed or the base flag is cleared.
        /// </summary>
        private bool _baseBackgroundMode = true;
        private string _homeStoryHighlight = string.Empty;

        // ===== State for Long-Term Exercise Plan Context =====
        public string ExercisePlanContext { get; set; } = "";

        // The engine creates the component through a parameterless constructor.
        public AIAgentManager () {
        }

        /// <summary>
        /// Sets the app context directly; the parameterless path leaves it null.
        /// </summary>
        public AIAgentManager (string currentAppContext) {
            CurrentAppContext = currentAppContext;
        }

        protected override void Awake () {
            base.Awake();

            // A duplicate destroys its own GameObject and returns before loading anything, so only
            // the registered instance holds config and the widget.
            if (Instance != null && Instance != this) {
                Debug.LogError("[AIAgent] Duplicate AIAgentManager '" + name + "' detected (existing: '" + Instance.gameObject.name + "') — destroying the duplicate.");
                Destroy(gameObject);
                return;
            }

            // Loaded only if not already set, so a value assigned beforehand is kept.
            if (PromptConfigs == null) PromptConfigs = ResourceList.Load<SOAIAgentPromptConfigurations>(ResourceList.Asset.AIAgentPromptConfiguration);
            if (ActivityKnowledge == null) ActivityKnowledge = Resources.Load<SOActivityKnowledge>("ActivityKnowledgeLibrary");
            AIHttp.DebugFailureSimulationChance = _aiFailureSimulationChance;
            LoadMasterPromptCache();
            // The widget is set up last, after the master prompt cache is loaded.
            InitializeWidget();
        }

        private void OnValidate () {
            // Keep the live value in sync when the field is tweaked in the Inspector mid-session.
            AIHttp.DebugFailureSimulationChance = _aiFailureSimulationChance;
        }

        protected override void Start () {
            base.Start();

            // Only the registered instance subscribes to events and registers actions.
            if (Instance != this) return;

            GlobalBehaviours.Global.UserSettings.PlayingUserDataChangedEvent += HandleUserContextChanged;
            GlobalBehaviours.Global.UserSettings.SwitchedPlayingUserEvent += HandleUserContextChanged;
            GlobalBehaviours.Global.SyncedUserSaveData.OnRemoteDataSyncing += HandleRemoteSyncStatus;
            GlobalBehaviours.Global.Pain.PainChanged += UpdateUserAIAgentData;

            // Register AI-callable actions
            _aiVoiceCapability = AddAIFunctionality( ChangeVoiceAction, string.Empty, (value) => {
                // Voice names match case-insensitively; an unrecognized name changes nothing and
                // queues no notification.
                if (Enum.TryParse<AIAgentVoices>(value, true, out var parsed)) {
                    CurrentAIVoice = parsed;
                    UpdateAISettingsHints();
                    UI.General.ProfileChangeNotificationQueue.Enqueue("Notifications/VoiceUpdated");
                }
            });
            if (_aiVoiceCapability != null) _aiVoiceCapability.HideWhenPopupOpen = true;

            _aiFeaturesEnabledCapability = AddAIFunctionality( "set_ai_features_enabled", string.Empty, (value) => {
                // Disabling is deferred until the farewell has finished.
                if (ParseBoolArg(value)) {
                    CurrentAIMode = OBTENEX.Portal.Lib.AIFeaturePreference.TextAndVoice;
                } else {
                    _disablePending = true;
                    _suppressAutoListenAfterMessage = true;
                    Debug.Log("[AIAgent] set_ai_features_enabled(false): disable deferred until farewell finishes");
                }
                UpdateAISettingsHints();
                UI.General.ProfileChangeNotificationQueue.Enqueue("Notifications/AISettingsChanged");
            });
            if (_aiFeaturesEnabledCapability != null) _aiFeaturesEnabledCapability.HideWhenPopupOpen = true;

            _goIdleCapability = AddAIFunctionality("go_sleep_for_time", string.Empty, (value) => {
                // Defaults to 5 minutes when the value is missing or not a number; parsed values
                // are clamped, e.g. 0.5 becomes 1 and 90 becomes 30.
                float minutes = 5f;
                if (!string.IsNullOrEmpty(value) && float.TryParse(value, out var parsed)) {
                    minutes = Mathf.Clamp(parsed, 1f, 30f);
                }
                _idleTimerMinutes = minutes;
                _suppressAutoListenAfterMessage = true;
                // Any running timer is cancelled before the new coroutine starts, so only one is
                // active.
                CancelIdleTimer();
                _idleTimerCoroutine = StartCoroutine(IdleTimerCoroutine(minutes));
                Debug.Log($"[AIAgent] go_sleep_for_time: sleeping for {minutes} minutes");
            });
            if (_goIdleCapability != null) _goIdleCapability.HideWhenPopupOpen = true;

            AddAIFunctionality("clear_pain", "Cleared pain", (value) => {
                // Clear the given area; fall back to the current pain area.
                string area = string.IsNullOrEmpty(value) ? GlobalBehaviours.Global.Pain?.CurrentPainArea ?? "" : value;
                RecordPainFromAI(0, area);
                Debug.Log($"[AIAgent] Pain cleared via clear_pain for area={area}");
            });

            AddAIFunctionality("record_pain", "Recorded pain", (value) => {
                // Level stays 0 when nothing is parsed, and then nothing is recorded.
                int level = 0;
                string area = "General";
                if (!string.IsNullOrEmpty(value)) {
                    // A brace selects a manual scan instead of a JSON parser: the level is the
                    // digit run after the pain_level key and any spaces, e.g. {"pain_level": 7,
                    // "area":"knee"} gives 7 and knee. Area is found only as "area": followed
                    // directly by a quote, and runs to the next quote.
                    if (value.Contains("{")) {
                        // JSON body: {"pain_level": N, "area": "..."}
                        string levelKey = "\"pain_level\":";
                        int idx = value.IndexOf(levelKey, StringComparison.Ordinal);
                        if (idx >= 0) {
                            int start = idx + levelKey.Length;
                            while (start < value.Length && value[start] == ' ') start++;
                            string numStr = "";
                            for (int i = start; i < value.Length && value[i] >= '0' && value[i] <= '9'; i++) numStr += value[i];
                            // Clamped to 1..10, so 0 becomes 1 and 15 becomes 10.
                            if (int.TryParse(numStr, out int n)) level = Mathf.Clamp(n, 1, 10);
                        }
                        string areaKey = "\"area\":\"";
                        idx = value.IndexOf(areaKey, StringComparison.Ordinal);
                        if (idx >= 0) {
                            int start = idx + areaKey.Length;
                            int end = value.IndexOf('"', start);
                            if (end >= 0) area = value.Substring(start, end - start);
                        }
                    } else {
                        // Plain number fallback
                        if (int.TryParse(value.Trim(), out int n)) level = Mathf.Clamp(n, 1, 10);
                    }
                }
                if (level > 0) {
                    RecordPainFromAI(level, area);
                    Debug.Log($"[AIAgent] Pain recorded directly: level={level}, area={area}");
                } else {
                    Debug.LogWarning($"[AIAgent] record_pain called but no valid level parsed from: {value}");
                }
            });

            // Memory actions are registered only if memory features are enabled when Start runs.
            if (MemoryFeaturesEnabled) {
            AddAIFunctionality("set_short_term_memory", "Memory updated",
                (value) => { SetMemoryFromAI(value, persistent: false); });

            AddAIFunctionality("set_long_term_memory", "Memory updated", (value) => {
                SetMemoryFromAI(value, persistent: true);
            });
            }

            var fetchActivityInfo = AddAIFunctionality("fetch_activity_info", "Looked up activity details",
                (value) => { StageActivityKnowledge(value); });
            if (fetchActivityInfo != null) fetchActivityInfo.ContextChanging = true;

            var notTheUser = AddAIFunctionality(NotTheUserAction, "Stopped listening - the speech did not seem to be the user",
                (value) => { StopListeningNotUser(); });
            // This action is flagged to produce no text response.
            if (notTheUser != null) notTheUser.SuppressTextResponse = true;

            // Hints are refreshed after all actions are registered, then the user context is
            // applied once without waiting for an event.
            UpdateAISettingsHints();
            Debug.Log("[AIAgent] Start() calling initial HandleUserContextChanged");
            HandleUserContextChanged();
        }

        private void InitializeWidget () {
            // A scene widget, inactive ones included, is reused before the prefab is tried; if
            // neither exists _widget stays null and IsWidgetReady stays false.
            if (_widget != null) {
                Debug.LogWarning("[AIAgent] Widget already exists, skipping initialization");
                return;
            }

            var existingWidget = UnityEngine.Object.FindAnyObjectByType<UI.AIAgent.AIAgentWidget>(FindObjectsInactive.Include);
            if (existingWidget != null) {
                Debug.LogWarning("[AIAgent] Found existing AIAgentWidget in scene, reusing it");
                _widget = existingWidget;
                return;
            }

            var prefab = Resources.Load<GameObject>("Prefabs/UI/AIAgent/AIAgentWidget");
            if (prefab == null) {
                Debug.LogWarning("[AIAgent] AIAgentWidget prefab not found in Resources/Prefabs/UI/AIAgent/");
                return;
            }

            var canvasHost = new GameObject("AIAgentWidgetCanvas");
            // The canvas host survives scene loads, so the widget outlives the scene it was
            // created in.
            UnityEngine.Object.DontDestroyOnLoad(canvasHost);

            _widgetCanvas = canvasHost.AddComponent<Canvas>();
            _widgetCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
            _widgetCanvas.sortingOrder = DefaultWidgetSortingOrder;

            var scaler = canvasHost.AddComponent<UnityEngine.UI.CanvasScaler>();
            // Scales against 1920x1080, weighting width and height equally.
            scaler.uiScaleMode = UnityEngine.UI.CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);
            scaler.matchWidthOrHeight = 0.5f;

            canvasHost.AddComponent<UnityEngine.UI.GraphicRaycaster>();

            var instance = UnityEngine.Object.Instantiate(prefab, canvasHost.transform);
            // If the prefab lacks the widget component, _widget ends up null.
            _widget = instance.GetComponent<UI.AIAgent.AIAgentWidget>();
        }

        /// <summary>
        /// Returns true when the caller's widget is the one owned by this manager.
        /// </summary>
        public bool IsRegisteredWidget (UI.AIAgent.AIAgentWidget widget) {
            return _widget != null && _widget == widget;
        }

        /// <summary>
        /// True when a widget has been created and wired up on this manager.
        /// </summary>
        public bool HasRegisteredWidget => _widget != null;

        /// <summary>
        /// A failed sync while a greeting is pending hides the widget for this session;
        /// a successful sync raises <see cref="CurrentAIModeChanged"/>.
        /// </summary>
        private void HandleRemoteSyncStatus (General.Save.SyncStatus status) {
            // A failure only matters while a greeting is pending; at other times it is ignored.
            if (status == General.Save.SyncStatus.Failed && _pendingGreeting) {
                Debug.LogError("[AIAgent] User save data sync failed before greeting; disabling widget for this session");
                _pendingGreeting = false;
                _widget?.ForceHide();
            } else if (status == General.Save.SyncStatus.Succeeded) {
                CurrentAIModeChanged?.Invoke();
            }
        }
    }
}
