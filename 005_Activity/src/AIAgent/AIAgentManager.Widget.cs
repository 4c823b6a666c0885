using Cysharp.Threading.Tasks;
using DG.Tweening;
using General.Debugging;
using General.Pain;
using GlobalBehaviours;
using General.Globals;
using UI.General;
using I2.Loc;
using Microsoft.CognitiveServices.Speech;
using Microsoft.CognitiveServices.Speech.Audio;
using Newtonsoft.Json;
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using System.Linq;
using UI;
using UnityEngine;
using UnityEngine.Networking;

namespace AIAgent
{
    public partial class AIAgentManager : Singleton<AIAgentManager>
    {
        #region Widget API

        /// <summary>
        /// Returns true if the widget has a message queued that hasn't been spoken yet.
        /// </summary>
        public bool HasMessage()
        {
            // Check if we have a message queued to show
            if (!string.IsNullOrEmpty(_messageToShow)) return true;
            
            // A message is counted only by its text; audio alone does not count.
            return false;
        }

        /// <summary>
        /// Gets the current message being displayed (may be truncated for speech).
        /// </summary>
        public string GetCurrentMessage()
        {
            return _messageToShow;
        }

        /// <summary>
        /// Returns true if audio is available for the current or cached message.
        /// </summary>
        public bool HasMessageAudio()
        {
            return _messageAudio != null;
        }

        /// <summary>
        /// Gets the length of the message audio in seconds.
        /// Returns 0 if no audio is available.
        /// </summary>
        public float GetMessageAudioLength()
        {
            return _messageAudio != null ? _messageAudio.length : 0f;
        }

        /// <summary>
        /// Gets the current message audio clip for manual playback.
        /// </summary>
        public AudioClip GetMessageAudioClip()
        {
            return _messageAudio;
        }

        /// <summary>
        /// Returns true if streaming TTS is currently in progress (audio may still be arriving).
        /// </summary>
        public bool IsStreamingTTS => _isStreamingTTS;

        /// <summary>
        /// Returns true if streaming TTS is complete (all audio chunks received and truncated).
        /// </summary>
        public bool IsStreamingTTSComplete => _streamingTTSComplete;

        /// <summary>
        /// True once a streamed reply failed to deliver its audio. Stays set until cleared
        /// with <see cref="ClearTTSDeliveryFailed"/>, so the UI can react to it after the reply has finished.
        /// </summary>
        public bool TTSDeliveryFailed => _ttsDeliveryFailed;

        /// <summary>
        /// Clears the failure flag once the UI has reacted to it. The flag describes ONE reply, not the conversation.
        /// </summary>
        public void ClearTTSDeliveryFailed() => _ttsDeliveryFailed = false;

        /// <summary>
        /// Gets the actual duration of the message audio that will play.
        /// The acknowledgement clip takes priority while it is active; while streaming or once
        /// streaming is complete, returns the combined duration of all streamed chunks;
        /// otherwise returns the cached message clip's length.
        /// </summary>
        public float GetActualAudioDuration()
        {
            // Ack audio takes priority while it's playing
            if (_ackActive && _ackClip != null)
            {
                // While an acknowledgement is playing, its length is reported even if message
                // audio is cached.
                return _ackClip.length;
            }

            // During streaming or once streaming is complete, use accumulated duration
            if (_isStreamingTTS || _streamingTTSComplete)
            {
                // During streaming this is only what has arrived so far and grows as chunks come
                // in.
                return _streamedAudioDuration;
            }
            
            return _messageAudio != null ? _messageAudio.length : 0f;
        }
        
        /// <summary>
        /// Plays the currently cached message audio. Does NOT clear the audio - allows repeated playback.
        /// </summary>
        public void PlayMessageAudio()
        {
            // Does nothing without audio or a widget.
            if (_messageAudio == null || _widget == null) return;
            
            _widget.PlayTTSAudio(_messageAudio);
        }

        /// <summary>
        /// Stops currently playing message audio without destroying cached data.
        /// </summary>
        public void StopMessageAudio()
        {
            _widget?.StopTTSAudio();
        }

        public event Action OnWidgetActivated;
        public event Action OnVoiceAssistanceDisabled;
        public event Action<string> OnUserSpeechTranscribed;
        public bool SuppressUserTurnReply { get; private set; }

        /// <summary>
        /// When true, the next wake-word open does not speak its canned greeting.
        /// A scripted turn sets this so the mic opens silently.
        /// </summary>
        public bool SuppressWakeWordGreeting { get; private set; }

        /// <summary>
        /// Registered by the level-flow script to honor its "Activity paused" menu.
        /// A wake word while an activity is running opens it.
        /// </summary>
        public IActivityPauseMenu ActivityPauseMenu { get; set; }

        /// <summary>
        /// True for the duration of a scripted turn: listening uses the extended timeout.
        /// </summary>
        public bool UseExtendedListenTimeout { get; private set; }

        public void BeginScriptedTurn()
        {
            SuppressUserTurnReply = true;
            SuppressWakeWordGreeting = true;
            UseExtendedListenTimeout = true;
        }

        public void EndScriptedTurn()
        {
            SuppressUserTurnReply = false;
            SuppressWakeWordGreeting = false;
            UseExtendedListenTimeout = false;
        }

        public event Action OnMessageFinished;
        /// <summary>
        /// When true, after TTS finishes and the transcript resolves, automatically
        /// start a new listening session without waiting for the user to activate.
        /// Used for the input cascade flow (User Says screens).
        /// </summary>
        public bool CascadeMode { get; set; } = false;

        public void HandleAIAgentActivated()
        {
            // Raised before the disable and busy checks, so listeners hear about every press,
            // including ignored ones.
            OnWidgetActivated?.Invoke();
            CancelIdleTimer();

            // Honor a disable that was requested while the agent was busy.
            if (ConsumePendingDisable())
            {
                // A pending disable wins over every other press behaviour.
                return;
            }

            // If already listening, tapping the widget should stop listening.
            if (_isListening)
            {
                // Pressing again while listening works as a stop.
                StopAIFlow();
                return;
            }

            // If displaying a message, immediately stop TTS playback and open the mic
            // so the user can speak their response right away.
            if (_isDisplayingMessage)
            {
                InterruptMessageAndStartListening();
                return;
            }

            // Ignore activation while a turn is already running.
            if (_activeTask != ActiveTaskType.None)
            {
                // Presses during processing are dropped rather than queued.
                return;
            }

            // Always set context for mic button press - resets previous context
            _currentAIContext = AIAgentContext.UserPrompt;

            // Begin analytics conversation if this activation starts a real agent turn.
            if (IsAgentActive)
            {
                // Analytics start only when the agent is active, but listening starts either way.
                MarkConversationStart("MicButton");
            }

            StartListening();
        }

        /// <summary>
        /// Honors a "voice assistance disabled" request that arrived while the agent was busy. Returns
        /// true when one was pending: the interrupt has run, the widget is gone, and the caller must
        /// RETURN rather than starting to listen.
        /// </summary>
        private bool ConsumePendingDisable()
        {
            if (!_disablePending)
            {
                return false;
            }

            Debug.Log("[AIAgent] Widget activated with a disable pending — honouring the disable.");
            // The interrupt runs before the mode change so nothing is still speaking or listening
            // when the widget hides.
            InterruptCurrentMessage();
            ApplyPendingModeChange();
            _widget?.ForceHide();
            return true;
        }

        public void HandleWakeWordActivated(string hitDiagnostics = null)
        {
            // Wake words are ignored while the agent is inactive, before any event is raised.
            if (!IsAgentActive)
            {
                return;
            }

            // Suppress wake word while the AI introduction pop-up is open.
            if (UI.AIIntro.AIIntroPopups.IsShowing)
            {
                Debug.Log("[WakeWord] Ignored — AI introduction pop-up open");
                return;
            }
            
            OnWidgetActivated?.Invoke();
            CancelIdleTimer();

            // Honor a pending disable, same as the widget press.
            if (ConsumePendingDisable())
            {
                return;
            }

            // While an activity is running and its pause menu is not yet open, the wake word
            // opens the "Activity paused" menu instead of starting a turn.
            IActivityPauseMenu pauseMenu = ActivityPauseMenu;
            if (pauseMenu != null && pauseMenu.IsActivityRunning && !pauseMenu.IsOpen)
            {
                // The origin is set only for the Open call so the menu can read it, and cleared
                // straight after.
                _pendingPauseMenuOrigin = WakeWordOrigin(hitDiagnostics);
                ActivityPauseMenu.Open();
                _pendingPauseMenuOrigin = null;
                // Remember whether the activity should resume once the wake flow ends.
                _resumeActivityAfterWake = ActivityPauseMenu.IsOpen;
                return;
            }

            // Ignore if the user is already communicating (speaking or waiting for response)
            if (_isListening)
            {
                Debug.Log("[WakeWord] Ignored — already listening");
                return;
            }

            // If a message is playing, cancel it and start taking the user's new utterance immediately.
            if (_isDisplayingMessage)
            {
                InterruptMessageAndStartListening();
                LogSystemMarker("[WakeWord] interrupted the current message and opened the mic");
                return;
            }

            // Refuse to start a second concurrent turn instead of racing the in-flight one.
            if (_activeTask != ActiveTaskType.None)
            {
                Debug.Log("[WakeWord] Ignored — turn already in progress");
                return;
            }
            
            // Indicate widget is being shown/activated from wake word.
            _widgetActivated = true;
            // The previous mode is read before it is switched off so it can be put back when the
            // wake flow ends.
            bool backgroundModeBeforeWake = _baseBackgroundMode;
            SetBaseBackgroundMode(false);
            
            // Remember the mode to restore once the wake flow ends
            _restoreBackgroundAfterWake = backgroundModeBeforeWake;

            _widget?.Show();
            
            // Set context for wake word flow.
            _currentAIContext = AIAgentContext.UserPrompt;

            // Begin analytics conversation
            MarkConversationStart(WakeWordOrigin(hitDiagnostics));

            // A scripted turn opened the mic and narrates its own opener — skip the canned greeting.
            if (SuppressWakeWordGreeting)
            {
                // A scripted turn returns with the widget shown and analytics started but says no
                // greeting.
                return;
            }

            // Inject welcome message - this triggers TTS
            String translation = LocalizationManager.GetTranslation(WakeWordGreetingDisplayKey, true, 0, true, true, null, null, true, false);
            if (string.IsNullOrEmpty(translation))
            {
                // If the localized text is missing, the narrator transcript and then the fixed
                // fallback are used.
                translation = NarratorAudio.GetTranscript(WakeWordGreetingNarratorKey) ?? WakeWordGreetingFallback;
            }
            InjectMessage(translation, WakeWordGreetingNarratorKey);
        }

        /// <summary>
        /// The analytics origin for a wake-word activation, with the hit diagnostics appended when present.
        /// </summary>
        private static string WakeWordOrigin(string hitDiagnostics)
        {
            return string.IsNullOrEmpty(hitDiagnostics) ? "WakeWord" : $"WakeWord ({hitDiagnostics})";
        }

        /// <summary>
        /// Used when user tapped widget while AI was speaking. Immediately stops
        /// message playback and starts listening.
        /// </summary>
        public void InterruptAndStartListening()
        {
            // Unlike the other activations, a call while listening returns before the event or the
            // idle-timer cancel.
            if (_isListening) return;
            // A conversation is considered started only when this handler owns a fresh slot.
            bool conversationStartedHere = !_isDisplayingMessage && !_isProcessing && _activeTask == ActiveTaskType.None;

            OnWidgetActivated?.Invoke();
            CancelIdleTimer();

            // Same pending-disable honor as HandleAIAgentActivated.
            if (ConsumePendingDisable())
            {
                return;
            }
            
            // Stop current message and start listening
            AbortInFlightTurn();
            AbortLiveReplyForInterrupt();
            ResetAcknowledgement();
            FlushPendingAgentLog();
            _isDisplayingMessage = false;
            _messageToShow = string.Empty;
            _activeTtsTask = ActiveTaskType.None; // Clear TTS task too — we're interrupting speech intentionally
            CleanupStreamingTTS();
            StopMessageAudio();
            // Only audio this manager owns is destroyed; playback is stopped first.
            DestroyMessageAudioIfOwned();
            
            // Only switch to UserPrompt if no context is set yet.
            if (_currentAIContext == AIAgentContext.None)
            {
                _currentAIContext = AIAgentContext.UserPrompt;
            }
            // Begin analytics conversation if this flow owns a fresh one.
            if (conversationStartedHere)
            {
                MarkConversationStart("WidgetNext");
            }
            
            StartListening();
        }

        private void AbortInFlightTurn()
        {
            _activeTask = ActiveTaskType.None;
            _isProcessing = false;
            // Cancel before Dispose, so awaiting code sees the cancellation; the field is then
            // nulled so nothing uses the disposed source.
            _turnCts?.Cancel();
            _turnCts?.Dispose();
            _turnCts = null;
        }

        /// <summary>
        /// Used when user presses mic button while a message is playing.
        /// Stops message playback (TTS) immediately and opens mic for user input.
        /// </summary>
        private void InterruptMessageAndStartListening()
        {
            // Telemetry is closed as interrupted before the turn state it reads is cleared.
            AbandonPendingTurnTelemetry("interrupted");

            // Abort the in-flight turn fully, FIRST.
            AbortInFlightTurn();

            // The live reply belongs to the turn that was just aborted.
            AbortLiveReplyForInterrupt();

            ResetAcknowledgement();
            
            FlushPendingAgentLog();
            _isDisplayingMessage = false;
            _messageToShow = string.Empty;
            _activeTtsTask = ActiveTaskType.None; // Clear TTS task too — we're interrupting speech intentionally.
            CleanupStreamingTTS();
            StopMessageAudio();
            DestroyMessageAudioIfOwned();
            
            // Start listening
            StartListening();
        }

        /// <summary>
        /// Stops the current message, the active STT provider(s) and the live session, and resets the flow state.
        /// Called when the activity stops to prevent orphaned providers from leaking resources.
        /// </summary>
        public void StopAIFlow(bool releaseForeground = true)
        {
            // Telemetry is closed first, while the turn state is still in place.
            AbandonPendingTurnTelemetry("stopped");
            CancelIdleTimer();
            ApplyPendingModeChange();
            ResetAcknowledgement();
            FlushPendingAgentLog();
            _isDisplayingMessage = false;
            _messageToShow = string.Empty;
            _rawMessageText = null;
            _injectedMessage = null;
            _activeTtsTask = ActiveTaskType.None; // Clear TTS task too, consistent with StopAgent path.
            _prefetchedTtsText = null;
            CleanupStreamingTTS();
            StopMessageAudio();
            DestroyMessageAudioIfOwned();
            // Cancels the turn after speech is torn down; unlike InterruptCurrentMessage it also
            // disposes the source.
            _turnCts?.Cancel();
            _turnCts?.Dispose();
            _turnCts = null;

            // Properly stop all active STT providers
            StopActiveSttProviders();
            CloseLiveSession("conversation stopped");
            _isListening = false;
            _isProcessing = false;
            _sttAttempt = 0;
            _suppressAutoListenAfterMessage = false;
            UserRecordingText = string.Empty;
            _currentAIContext = AIAgentContext.None;
            _activeTask = ActiveTaskType.None; // Clear active task to prevent background flow loops
            if (releaseForeground)
            {
                // Pass false to keep foreground requests, e.g. when the flow restarts straight
                // away.
                ForegroundRequests.Clear();
            }
            // Runs last so the background mode returns only after all flow state is reset.
            TryRestoreBackgroundAfterWake();
        }

        /// <summary>
        /// Stops the currently playing message, clears spoken state, stops the STT providers and
        /// closes the live session, then resets the widget to idle.
        /// Used when a scripted line takes over.
        /// </summary>
        public void InterruptCurrentMessage()
        {
            ResetAcknowledgement();

            _activeTask = ActiveTaskType.None;
            _isProcessing = false;
            // The source is cancelled but neither disposed nor cleared, so the cancelled source
            // stays in the field.
            _turnCts?.Cancel();
            FlushPendingAgentLog();
            _isDisplayingMessage = false;
            _messageToShow = string.Empty;
            _rawMessageText = null;
            _injectedMessage = null;
            _activeTtsTask = ActiveTaskType.None;
            _prefetchedTtsText = null;
            CleanupStreamingTTS();
            StopMessageAudio();
            DestroyMessageAudioIfOwned();
            StopActiveSttProviders();
            CloseLiveSession("a scripted line took over");
            _isListening = false;
            _sttAttempt = 0;
            UserRecordingText = string.Empty;
            // Pending mode changes and foreground requests are left as they are, unlike
            // StopAIFlow.
            _widget?.ResetToIdle();
        }
        #endregion

        #region User Message Injection
        /// <summary>
        /// Ensures the chat-history list exists before any reader or writer touches it.
        /// </summary>
        private void EnsureChatHistoryInitialized()
        {
            if (_chatHistory == null)
            {
                _chatHistory = new List<ChatHistoryEntry>();
            }
        }

        /// <summary>
        /// Adds a user message to the conversation history.
        /// Called when user speaks (STT transcription) or sends a message in UserPrompt context.
        /// </summary>
        /// <param name="message">The user's message text</param>
        public void AddUserMessageToHistory(string message)
        {
            EnsureChatHistoryInitialized();
            _chatHistory.Add(new ChatHistoryEntry("user", message));
            AppendToChatLog("user", message);
            // Drain the turn's captured diagnostics so the logged row carries them.
            TurnDiagnosticsBlob diagnostics = _pendingTurnDiagnostics;
            // Diagnostics go with this user row only, so a later row never repeats them.
            _pendingTurnDiagnostics = null;
            _pendingTurnContextOwner = null;
            LogConversationMessageToServer(message, false, null, null, null, true, diagnostics, null);
        }

        /// <summary>
        /// Adds an assistant message to the conversation history.
        /// Called when agent sends a response.
        /// </summary>
        /// <param name="message">The assistant's message text</param>
        public void AddAssistantMessageToHistory(string message)
        {
            EnsureChatHistoryInitialized();
            _chatHistory.Add(new ChatHistoryEntry("assistant", message));
            AppendToChatLog("assistant", message);

            // The same message already logged as its own row: drop the duplicate.
            if (_pendingAgentLogSent && _pendingAgentLogContent == message)
            {
                _pendingAgentLogContent = null;
                return;
            }

            // While the message is displayed, keep the log pending; otherwise flush it immediately.
            if (_isDisplayingMessage)
            {
                // Held back so timings staged later can go into the same row; it is flushed when
                // the display ends.
                StagePendingAgentLog(message);
                return;
            }

            StagePendingAgentLog(message);
            FlushPendingAgentLog();
        }

        /// <summary>
        /// Adds an arbitrary system event to the conversation history for LLM context.
        /// Use this to record non-conversation events that the model should be aware of
        /// (e.g., activity start/stop, screen transitions, user milestones).
        /// </summary>
        /// <param name="message">The system event message to include in context</param>
        public void AddSystemMessageToHistory(string message)
        {
            EnsureChatHistoryInitialized();
            _chatHistory.Add(new ChatHistoryEntry("system", message));
            AppendToChatLog("system", message);
        }

        /// <summary>
        /// Serializes the turn's timings into the pending agent row, unless nothing is staged
        /// or the row was already delivered.
        /// </summary>
        private void StageAgentRowTimings(TelemetryEvent turn)
        {
            if (string.IsNullOrEmpty(_pendingAgentLogContent) || _pendingAgentLogSent)
            {
                // Only the pending row's timings are written; a row already sent is never changed.
                return; // nothing staged, or already delivered as its own row
            }
            _pendingAgentTimingsJson = JsonUtility.ToJson(TurnTimingsBlob.From(turn.Fields));
        }

        /// <summary>
        /// Writes a `system` line to the chat log with the screens, enabled tools, active activity and
        /// last STT provider for this turn, and stashes the same data as diagnostics for the next user row.
        /// Returns the logged line.
        /// </summary>
        public string LogTurnContextToChatLog()
        {
            string[] screenLines = SplitAppContextLines();
            // Shown as "(empty)" when there are no screens so the log line is never blank.
            string screenSummary = screenLines.Length == 0 ? "(empty)" : string.Join(" | ", screenLines);
            string capabilities = "(none)";
            var enabledCaps = GetEnabledCapabilities();
            if (enabledCaps.Count > 0)
            {
                capabilities = string.Join(", ", enabledCaps.Select(c => c.ActionKey));
            }
            string entry =
                $"[TurnContext] screens: {screenSummary}\n" +
                $"tools: {capabilities}\n" +
                $"activeActivity: {ActiveActivityKey ?? "(none)"}\n" +
                $"stt: {(_lastDispatchedSttProvider.HasValue ? _lastDispatchedSttProvider.Value.ToString() : "(none)")}";
            AppendToChatLog("system", entry);
            // Stash for the user row's logged diagnostics.
            _pendingTurnDiagnostics = new TurnDiagnosticsBlob
            {
                screens = screenLines.Length > 0 ? screenLines : Array.Empty<string>(),
                tools = enabledCaps.Count > 0 ? enabledCaps.Select(c => c.ActionKey).ToArray() : Array.Empty<string>(),
                activeActivity = ActiveActivityKey ?? ""
            };
            // Stores the logged text along with the diagnostics and is cleared with them.
            _pendingTurnContextOwner = entry;
            return entry;
        }

        /// <summary>
        /// Splits the current app context into trimmed, non-empty lines, without the header line.
        /// </summary>
        private string[] SplitAppContextLines()
        {
            if (string.IsNullOrEmpty(CurrentAppContext))
            {
                return Array.Empty<string>();
            }
            // Removes the header line and carriage returns before splitting, so CRLF context gives
            // the same lines as LF.
            return CurrentAppContext
                .Replace("=== ACTIVE SCREENS ===", string.Empty)
                .Replace("\r", string.Empty)
                .Split('\n')
                .Select(l => l.Trim())
                .Where(l => l.Length > 0)
                .ToArray();
        }
        #endregion

        #region Chat History API
        /// <summary>
        /// The text-generation model id for the configured provider.
        /// </summary>
        private string CurrentTextGenModelId =>
            PromptConfigs.TextGenProvider switch
            {
                TextGenerationProvider.OpenAI => PromptConfigs.OpenAI_Model,
                TextGenerationProvider.Gemini => PromptConfigs.Gemini_Model,
                TextGenerationProvider.AzureOpenAI => PromptConfigs.Azure_AssistantId,
                _ => null
            };

        /// <summary>
        /// Null for providers not listed, same as the text model id.
        /// </summary>
        private string CurrentTTSVoiceId =>
            PromptConfigs.TTSProvider switch
            {
                TTSProvider.ElevenLabs => AIVoiceKey,
                TTSProvider.Inworld => PromptConfigs.GetInworldVoiceConfig(CurrentAIVoice, CurrentLanguageCode)?.VoiceId,
                _ => null
            };

        private string CurrentTTSModelId =>
            PromptConfigs.TTSProvider switch
            {
                TTSProvider.ElevenLabs => PromptConfigs.ElevenLabs_Model,
                TTSProvider.Inworld => PromptConfigs.GetInworldVoiceConfig(CurrentAIVoice, CurrentLanguageCode)?.ModelId,
                _ => null
            };

        /// <summary>
        /// Returns the current conversation history.
        /// Returns an empty list if there's no conversation history.
        /// </summary>
        public List<ChatHistoryEntry> GetChatHistory()
        {
            EnsureChatHistoryInitialized();
            // The live list is returned, not a copy; later changes show through it.
            return _chatHistory;
        }

        /// <summary>
        /// Clears all chat history and the provider threads.
        /// </summary>
        public void ClearChatHistory()
        {
            EnsureChatHistoryInitialized();
            // The next append opens a fresh session file, so old and new conversations go to
            // different logs.
            _chatLogPath = null;                 // the next append opens a fresh session file
            // A fresh session re-logs its memory snapshot.
            _memorySnapshotLogged = false;
            _pendingTurnDiagnostics = null;
            _pendingTurnContextOwner = null;
            _pendingNavigationNote = null;
            // Clears in place, so lists callers got earlier from GetChatHistory become empty as
            // well.
            _chatHistory.Clear();
            AIAgentAzureOpenAI.ClearThread();
            AIAgentOpenAI.ClearThread();
            AIAgentGemini.ClearThread();
        }
        #endregion
    }
}
