using System;
using General.Debugging;
using General.Globals;
using General.UI;
using GlobalBehaviours;
using OBTENEX.Portal.Lib;
using UnityEngine;
using WCF;
using WCF.Commands;

namespace AIAgent {
    public partial class AIAgentManager : Singleton<AIAgentManager> {
        /// <summary>
        /// The path is set on the calling thread before the file exists, so appends queued right
        /// after chain onto the same file. Nothing happens until a user with a valid ID is playing;
        /// a later call tries again.
        /// </summary>
        private void EnsureChatLogStarted() {
            if (_chatLogPath != null) return;
            var user = Global.UserSettings.PlayingUser;
            if (user == null || !user.HasValidID) return;
            // One folder per user ID under the app's location hash. The timestamp in the file name
            // gives each run its own log, e.g. ChatLog_2024-03-05_142210.txt.
            var dir = System.IO.Path.Combine(Application.persistentDataPath, General.Save.SaveDataPath.AppLocationHash, "ChatLogs", user.ID.ToString());
            var ts = DateTime.Now.ToString("yyyy-MM-dd_HHmmss");
            _chatLogPath = System.IO.Path.Combine(dir, $"ChatLog_{ts}.txt");
            var header = $"User: {user.ID}\nDate: {DateTime.Now:yyyy-MM-dd HH:mm:ss}\n\n";
            // Folder and header are written off the main thread. A failure is only logged, and
            // _chatLogPath stays set, so later appends aim at the same path.
            _chatLogWriteTask = System.Threading.Tasks.Task.Run(() => {
                try {
                    System.IO.Directory.CreateDirectory(dir);
                    System.IO.File.WriteAllText(_chatLogPath, header);
                } catch (Exception ex) {
                    Debug.LogError($"[AIAgent] Chat log create failed: {ex.Message}");
                }
            });
        }

        private void AppendToChatLog(string role, string message) {
            // Consent is checked before EnsureChatLogStarted, so no log file is created for a user
            // who has not consented.
            if (!Global.HasUserSettings || !Global.UserSettings.ConversationLogConsent) return;
            EnsureChatLogStarted();
            // Still null when no valid user is playing; the message is dropped rather than
            // buffered.
            if (_chatLogPath == null) return;
            // Any role other than "user" or "system" is labelled AI.
            var speaker = role == "user" ? "USER" : role == "system" ? "SYSTEM" : "AI";
            var entry = $"[{speaker}] {DateTime.Now:HH:mm:ss}\n{message}\n\n";
            // Snapshot the path for the queued write
            var path = _chatLogPath;
            // Each append is chained on the previous write task, so entries land in call order
            // behind the header. ContinueWith runs whether or not the earlier task failed, so one
            // failed write does not stop later ones.
            _chatLogWriteTask = _chatLogWriteTask.ContinueWith(_ => {
                try {
                    System.IO.File.AppendAllText(path, entry);
                } catch (Exception ex) {
                    Debug.LogError($"[AIAgent] Chat log write failed: {ex.Message}");
                }
            }, System.Threading.Tasks.TaskScheduler.Default); // serializes appends behind the pending file write
        }

        // Marks the start of a conversation with a fixed [ConvStart: ...] marker.
        private void MarkConversationStart(string origin) => LogSystemMarker($"[ConvStart: {origin}]");

        // Logs a system marker to the local chat log and to the server.
        private void LogSystemMarker(string text) {
            // Markers go to both sinks; the server row uses the "System" source and never carries
            // the memory snapshot.
            AppendToChatLog("system", text);
            LogConversationMessageToServer(text, true, null, default, "System", allowMemorySnapshot: false);
        }

        /// <summary>
        /// Server-side conversation log, consent- and token-gated.
        /// </summary>
        /// <param name="allowMemorySnapshot">
        /// When true (default), the first conversation-log call of the app session also attaches the
        /// current session memory entries to the diagnostics blob.
        /// </param>
        private void LogConversationMessageToServer(string content, bool isAgent, string flaggedByUser = null, System.Guid? id = null, string sourceOverride = null, bool allowMemorySnapshot = true, TurnDiagnosticsBlob diagnosticsBlob = null, string timingsJson = null) {
            // Each of these gates returns silently: agent inactive, no portal service, or no
            // logging consent.
            if (!IsAgentActive) return;
            if (Singleton<PortalService>.Instance == null) return;
            if (!Global.HasUserSettings || !Global.UserSettings.ConversationLogConsent) return;

            // The snapshot flag is set before checking for entries, so only the first eligible
            // call of the app session ever tries. An empty memory set is not retried later.
            if (allowMemorySnapshot && !_memorySnapshotLogged) {
                _memorySnapshotLogged = true;
                // Snapshot the memory slot entry set into the same diagnostics JSON blob.
                var slotEntries = Memory.RenderSessionSlotEntries();
                if (slotEntries.Length > 0) {
                    // Reuse the existing turn-diagnostics blob if present; otherwise construct an empty one just to carry the slot list.
                    diagnosticsBlob ??= new TurnDiagnosticsBlob();
                    diagnosticsBlob.sessionMemory = slotEntries;
                }
            }

            // System rows carry no provider provenance
            var actAsAgent = isAgent && sourceOverride == null;
            var textAndVoice = CurrentAIMode == AIFeaturePreference.TextAndVoice;
            var provenance = new ConversationLogDiagnostics {
                SttProvider = isAgent || !_lastDispatchedSttProvider.HasValue ? null : _lastDispatchedSttProvider.Value.ToString(),
                TextGenProvider = actAsAgent ? PromptConfigs.TextGenProvider.ToString() : null,
                ModelId = actAsAgent ? CurrentTextGenModelId : null,
                TtsProvider = actAsAgent && textAndVoice ? PromptConfigs.TTSProvider.ToString() : null,
                TtsVoice = actAsAgent && textAndVoice ? CurrentTTSVoiceId : null,
                DiagnosticsJson = BuildDiagnosticsJson(diagnosticsBlob, timingsJson)
            };
            // A passed id lets a later send reuse the same row id, as the flag path does.
            var messageId = id ?? Guid.NewGuid();
            var ids = Array.Empty<string>();
            if (MemoryFeaturesEnabled) {
                ids = Memory.GetActivePersistentMemoryIds();
            }

            // No token means no send. The row is dropped, not queued; nothing here retries it.
            if (!Singleton<General.AppSettings>.Instance.HasValidApiToken) {
                // Warn once, then log as info until a send goes through
                var reason = $"[AIAgent] Conversation-log send skipped: no valid API token. id={messageId}, isAgent={isAgent}, len={content?.Length ?? 0}.";
                if (_convLogSkipWarned) Debug.Log(reason);
                else Debug.LogWarning($"{reason} Further skips log as info until a send goes through.");
                // The flag is reset only by a send that passes this check, so a run of skips gives
                // one warning followed by info lines.
                _convLogSkipWarned = true;
                return;
            }
            _convLogSkipWarned = false;
            Singleton<PortalService>.Instance.LogTelmeViaConversationMessage(
                messageId,
                content,
                isAgent, 
                DateTime.UtcNow, 
                _cachedMasterPromptId,
                sourceOverride ?? (isAgent ? PromptConfigs.TextGenProvider.ToString() : null),
                flaggedByUser,
                ids,
                provenance,
                (status, _) => {
                    // The id is removed from the stale set on every reply and added back only on a
                    // non-zero status. The set therefore holds exactly the ids whose latest send
                    // failed.
                    Singleton<PortalService>.Instance.StaleConversationMessageIds.Remove(messageId);
                    if (status == 0) {
                        // Status 0 is success and clears the last error; any other status is kept
                        // as its string form.
                        LastConversationLogError = null;
                        return;
                    }
                    LastConversationLogError = status.ToString();
                    Singleton<PortalService>.Instance.StaleConversationMessageIds.Add(messageId);
                });
        }

        /// <summary>
        /// Stages an agent row to be sent once its message has finished displaying.
        /// </summary>   
        private void StagePendingAgentLog(string content) {
            // Flushing first means a new row never silently replaces one that was staged but not
            // yet sent.
            FlushPendingAgentLog(); // Sends any prior staged row first
            // Timings belong to the new row only; LogTurnTelemetry stages them later through
            // StageAgentRowTimings.
            _pendingAgentTimingsJson = null;
            _pendingAgentLogContent = content;
            _pendingAgentLogId = Guid.NewGuid();
            _pendingAgentLogSent = false;
            // A new row can be flagged again even if the previous one was flagged.
            _pendingAgentLogFlagged = false;
        }
        
        // Merges the optional turn-diagnostics blob and the timings into one diagnostics_json payload:
        // timings go into a timings-only wrapper, or are added to the blob as a sibling key.
        // Returns the blob JSON (or null) when there are no timings.
        internal static string BuildDiagnosticsJson(TurnDiagnosticsBlob blob, string timingsJson) {
            // Without timings the blob JSON goes out as is, or null when there is no blob.
            var blobJson = blob != null ? JsonUtility.ToJson(blob) : null;
            if (string.IsNullOrEmpty(timingsJson)) return blobJson;
            if (blobJson != null) {
                // Merge timings as a sibling key inside the existing blob JSON object
                return blobJson.Insert(blobJson.Length - 1, ",\"timings\":" + timingsJson);
            }
            // Without a blob the timings are wrapped on their own, e.g. {"timings":{"t":5}}.
            return "{\"timings\":" + timingsJson + "}";
        }

        /// <summary>
        /// Flushes the staged agent row to the server. Idempotent.
        /// </summary>
        private void FlushPendingAgentLog() {
            // Safe to call repeatedly: the sent flag or empty content makes every call after the
            // first a no-op.
            if (_pendingAgentLogSent || string.IsNullOrEmpty(_pendingAgentLogContent)) return;
            // The server keys rows by id, so a duplicate of the last flushed id would replace that
            // earlier message.
            if (_pendingAgentLogId == Guid.Empty || _pendingAgentLogId == _lastFlushedLogId) {
                // An empty or repeated id would overwrite the previous row
                Debug.LogError($"[AIAgent] Pending conversation-log id invalid or duplicate ({_pendingAgentLogId}) — regenerating to avoid overwriting the previous message.");
                _pendingAgentLogId = Guid.NewGuid();
            }
            // The flag is set before the send so a re-entrant call cannot send the row twice.
            _pendingAgentLogSent = true;
            _lastFlushedLogId = _pendingAgentLogId;
            LogConversationMessageToServer(_pendingAgentLogContent, true, null, _pendingAgentLogId, null, true, null, _pendingAgentTimingsJson);
        }
        /// <summary>
        /// Flags the last agent log with the given feedback.
        /// </summary>
        /// <param name="feedback">user feedback to attach to the flagged message.</param>
        /// <returns>true if the flag was applied; false when there is no message to flag.</returns>
        public bool FlagCurrentAgentMessage(string feedback = "") {
            // One flag per staged row; a second call returns false until StagePendingAgentLog
            // stages a new one.
            if (_pendingAgentLogFlagged || string.IsNullOrEmpty(_pendingAgentLogContent)) return false;
            _pendingAgentLogFlagged = true;
            // The row is sent with the feedback attached, whether or not the plain row already went out
            if (!_pendingAgentLogSent) {
                _pendingAgentLogSent = true;
                LogConversationMessageToServer(_pendingAgentLogContent, true, feedback, _pendingAgentLogId, null, true, null, _pendingAgentTimingsJson);
            }
            else {
                LogConversationMessageToServer(_pendingAgentLogContent, true, feedback, _pendingAgentLogId, null, true, null, _pendingAgentTimingsJson);
            }
            return true;
        }
        
        /// <summary>
        /// Returns true while the agent is listening to the user
        /// </summary>
        public bool IsListening() { return _isListening; }
        
        public bool IsProcessing() { return _isProcessing; }
        
        /// <summary>
        /// True while an LLM request is in flight.
        /// </summary>
        public bool IsGeneratingResponse => _activeTask != 0;
        
        /// <summary>
        /// Current microphone amplitude (0-1) for dot scale.
        /// </summary>
        public float MicrophoneAmplitude {
            get {
                // Reads zero whenever not listening, whatever the capture source still reports.
                if (!_isListening) return 0f;
                // The live listen owns the mic regardless of the STT provider
                if (_liveUserTurnOpen) return MicrophoneCapture.CurrentAmplitude;
                // Each STT backend reports its own level; only those sharing MicrophoneCapture
                // read from it.
                switch (PromptConfigs.STTProvider) {
                    case STTProvider.DeepgramNova2:
                    case STTProvider.DeepgramNova3:
                        return AIAgentDeepgram.CurrentAmplitude;
                    case STTProvider.OpenAIWhisper:
                        return AIAgentWhisper.CurrentAmplitude;
                    // These backends share the common microphone capture
                    case STTProvider.Azure:
                    case STTProvider.DeepgramFluxStreaming:
                    case STTProvider.DeepgramNova3Streaming:
                        return MicrophoneCapture.CurrentAmplitude;
                    // None and any provider not listed read as silence.
                    default:
                        return 0f;
                }
            }
        }
        /// <summary>
        /// Resets the conversation when an activity starts and sends the agent to the background.
        /// </summary>
        public void HandleActivityStarting()
        {
            // Clear any queued prompt-block batches so they don't leak into another activity.
            _promptBlockQueue?.Clear();
            // Compact the outgoing activity's conversation into memory before the history is cleared
            CompactConversationMemory();
            // A new activity's conversation stands alone: drop the chat history
            ClearChatHistory();
            // Compaction has to run before ClearChatHistory, because it reads the history that
            // call removes.
            DismissAndEnterBackground();
        }
        
        /// <summary>
        /// Resets interaction state: stops listening and any running request or message,
        /// and clears the user's recorded text.
        /// </summary>
        private void CleanupInteractionState()
        {
            // Runs before the context is reset to None, since turn telemetry records the current
            // context.
            AbandonPendingTurnTelemetry("stopped"); // No completed turns counted after the fact
            CancelIdleTimer();
            // A mode change queued mid-turn is applied here because no reply will follow.
            ApplyPendingModeChange();
            ResetAcknowledgement();
            _currentAIContext = AIAgentContext.None;
            _isListening = false;
            // Every STT backend is stopped, not just the configured one, since the provider may
            // have been cycled mid-listen.
            AIAgentDeepgram.StopIfActive();
            AIAgentWhisper.StopIfActive();
            AIAgentAzureSpeech.StopIfActive();
            AIAgentDeepgramStreaming.StopIfActive();
            CloseLiveSession("interaction state cleared");
            UserRecordingText = string.Empty;
            // Bumping the counter makes any in-flight OnResponse see a mismatched tracker and drop
            // its result.
            _taskCounter++;
            _activeTask = 0;
            _isProcessing = false;
            _messageToShow = null;
            StopMessageAudio();
            DestroyMessageAudioIfOwned();
            // Flushed before the display flags are cleared, so a staged reply is still logged when
            // interrupted.
            FlushPendingAgentLog();
            _isDisplayingMessage = false;
            _injectedMessage = null;
            _suppressPromptBlockQueue = false;
        }
        
        /// <summary>
        /// Tears down interaction state and returns to background mode, hiding the avatar.
        /// </summary>
        public void DismissAndEnterBackground()
        {
            // Cleanup runs before entering background mode, so anything it triggers still sees
            // foreground state.
            CleanupInteractionState();
            SetBaseBackgroundMode(true);
            // Clear any leftover foreground requests so a stale request doesn't keep the widget visible.
            ForegroundRequests.Clear();
            SubtitleMode = false;
            _widget?.ForceHide();
        }

        /// <summary>
        /// Returns to the idle bubble without hiding the widget. No-op when the agent is inactive.
        /// </summary>
        public void DismissToIdleBubble() {
            // Unlike DismissAndEnterBackground, this leaves the widget visible and the foreground
            // requests as they are.
            if (!IsAgentActive) return;
            CleanupInteractionState();
            _widget?.ResetToIdle();
        }

        /// <summary>
        /// Modules call this to bring the AI avatar to the foreground.
        /// Pairs with PopWidgetForeground.
        /// </summary>
        public void PushWidgetForeground(string source)
        {
            // Duplicate sources and pairing with Pop are handled by ForegroundRequests; this only
            // records the source and shows the widget.
            ForegroundRequests.Add(source);
            _widget?.Show();
        }

        /// <summary>
        /// Releases a foreground request. If background mode is active at that point, the widget is hidden.
        /// </summary>
        public void PopWidgetForeground(string source)
        {
            ForegroundRequests.Remove(source);
            // Hides whenever background mode is on at this point, whether or not other requests
            // remain.
            if (IsBackgroundMode) {
                _widget?.ForceHide();
            }
        }

        /// <summary>
        /// Sets the widget canvas sorting order. Restore with ResetWidgetSortingOrder.
        /// </summary>
        public void SetWidgetSortingOrder(int order)
        {
            if (_widgetCanvas != null) _widgetCanvas.sortingOrder = order;
        }

        public void ResetWidgetSortingOrder()
        {
            // The restore value is always DefaultWidgetSortingOrder, not whatever order was set
            // before.
            if (_widgetCanvas != null) _widgetCanvas.sortingOrder = DefaultWidgetSortingOrder;
        }

        /// <summary>
        /// Shows the avatar, sets the pause-menu context and speaks the pause greeting.
        /// </summary>
        public void HandlePauseMenuOpened(string activityName)
        {
            if (!IsAgentActive) return;
            
            // The previous line is cut off before the pause greeting so the two do not overlap.
            InterruptCurrentMessage();
            PushWidgetForeground("PauseMenu");

            _currentAIContext = AIAgentContext.PauseMenu;
            // Entry context: what the pause menu was opened over
            MarkConversationStart(_pendingPauseMenuOrigin ?? "ScreenPrompt (Pause Menu)");

            const string pauseGreetingKey = "Audio/AIAgent/PauseMenuGreeting";
            // The English text is the fallback when no transcript exists for the key.
            string translatedMessage = NarratorAudio.GetTranscript(pauseGreetingKey) ?? "Game paused. Anything I can help you with?";
            InjectMessage(translatedMessage, pauseGreetingKey);
        }

        /// <summary>
        /// Cancels the agent's current message and response and returns the bubble to idle.
        /// </summary>
        public void CancelCurrentMessage()
        {
            // Bump the task counter and clear the active id so any queued AI responses are ignored.
            _taskCounter++;
            _activeTask = 0;
            _activeTtsTask = 0;
            CleanupStreamingTTS();  // Clear streaming state from the cancelled response
            _isStreamingTTS = false;
            _streamingTTSComplete = false;
            _streamedAudioDuration = 0f;
            _isProcessing = false;
            _messageToShow = null;
            StopMessageAudio();
            DestroyMessageAudioIfOwned();
            FlushPendingAgentLog();
            _isDisplayingMessage = false;
            _injectedMessage = null;
            // Dismiss the speech bubble back to its idle, non-speaking state
            _widget?.ResetToIdle();
        }

        /// <summary>
        /// Clears the interaction and releases the pause menu's foreground request.
        /// </summary>
        public void HandlePauseMenuClosed()
        {
            // Cleared before cleanup so closing the menu is not treated as a wake that resumes the
            // activity.
            _resumeActivityAfterWake = false;  // Menu dismissed, not woken — don't re-start the activity
            CleanupInteractionState();
            PopWidgetForeground("PauseMenu");
        }

        public void HandleRPEScreenOpened()
        {
            if (!IsAgentActive) return;
            PushWidgetForeground("RPE");
            _currentAIContext = AIAgentContext.PostActivity;
            MarkConversationStart("ScreenPrompt (RPE)");
            // Speaks the translated canonical question verbatim instead of letting the model generate one
            var translatedMessage = I2.Loc.LocalizationManager.GetTranslation("RPE/RPE_Quiz");
            // The narrator key lets a prerecorded clip play instead of synthesized speech for this
            // fixed line.
            InjectMessage(translatedMessage, "Audio/RPE/FirstPrompt");
        }

        public void HandleRPEScreenClosed()
        {
            CleanupInteractionState();
            PopWidgetForeground("RPE");
        }

        /// <summary>
        /// Keeps the mic closed after the next spoken message instead of auto-listening — for
        /// callers that chain another message right after. MessageDisplayFinished consumes the
        /// flag, so it must be set again before each message whose end should leave the mic closed.
        /// </summary>
        public void KeepMicClosedAfterMessage(bool keepClosed)
        {
            // The flag survives only one MessageDisplayFinished, which resets it.
            _keepMicClosedAfterMessage = keepClosed;
        }

        /// <summary>
        /// Speaks the translated challenge question (increase or decrease per the caller)
        /// verbatim instead of letting the model generate one.
        /// </summary>
        public void HandleChallengeScreenOpened(bool increase)
        {
            if (!IsAgentActive) return;
            PushWidgetForeground("Challenge");
            _currentAIContext = AIAgentContext.PostActivity;
            MarkConversationStart("ScreenPrompt (Challenge)");
            var key = increase ? "Progression/ChallengeLevel/IncreaseChallenge" : "Progression/ChallengeLevel/DecreaseChallenge";
            var narratorKey = increase ? "Audio/RPE/IncreaseChallengeQuestion" : "Audio/RPE/DecreaseChallengeQuestion";
            var translatedMessage = I2.Loc.LocalizationManager.GetTranslation(key);
            InjectMessage(translatedMessage, narratorKey);
        }

        public void HandleChallengeScreenClosed()
        {
            CleanupInteractionState();
            PopWidgetForeground("Challenge");
        }

        private void GenerateContextualMessage(string userPrompt,
            params string[] promptBlockKeys)
        {
            // The new id is taken from the counter, so any earlier request's callbacks stop
            // matching _activeTask.
            _taskCounter++;
            _activeTask = _taskCounter;
            _isProcessing = true;
            _requestStartTime = Time.realtimeSinceStartup;
            // Captured per call; the local functions compare it against _activeTask to tell
            // whether this request is still current.
            var localTracker = _activeTask;

            // Resets per-turn telemetry and usage counters, so it must run before the request
            // starts counting.
            InitializeTextGenProvider();

            // Queue the per-context prompt blocks before requesting
            if (promptBlockKeys is { Length: > 0 }) {
                // Blocks are queued before the provider call so the request can pick them up.
                EnqueuePromptBlockGroup(promptBlockKeys);
            }

            _textGenStartTime = Time.realtimeSinceStartup;
            _textGenFirstDeltaCaptured = false;

            void OnResponse(string response) {
                if (localTracker == _activeTask) {
                    LastTextGenDuration = Time.realtimeSinceStartup - _textGenStartTime;
                    // When no streaming delta was recorded, first-delta time equals total time.
                    if (!_textGenFirstDeltaCaptured) { LastTextGenFirstDeltaDuration = LastTextGenDuration; _textGenFirstDeltaCaptured = true; }  // non-streaming fallback
                    // Cleared before SetMessageToShow so a stale parallel response cannot also
                    // pass the tracker check.
                    _activeTask = 0;  // Clear so a stale parallel response doesn't also process TTS
                    
                    SetMessageToShow(response);
                    // =========== Adding to History =============
                    var strippedResponse = AIAgentEmotionTags.StripTags(response);
                    AddAssistantMessageToHistory(strippedResponse);
                    // ============================================
                } else {
                    // A superseded response only clears the processing flag; its text is discarded
                    // and never added to history.
                    _isProcessing = false;
                }
            }

            void OnError(string failureMsg) {
                Debug.LogError($"[AIAgent] GenerateContextualMessage failed: {failureMsg}");
                _isProcessing = false;
                // A failure from a superseded request leaves the newer request's id alone.
                if (localTracker == _activeTask) _activeTask = 0;  // Clear so it doesn't block future processing
            }

            // A fresh cancellation token for this turn
            var cancelToken = RenewTurnCancellation();
            switch (PromptConfigs.TextGenProvider) {
                case TextGenerationProvider.OpenAI:
                    AIAgentOpenAI.GetChatResult(userPrompt, OnResponse, OnError, cancelToken);
                    break;
                case TextGenerationProvider.Gemini:
                    AIAgentGemini.GetChatResult(userPrompt, OnResponse, OnError);
                    break;
                case TextGenerationProvider.AzureOpenAI:
                // Azure OpenAI is also the fallback for any provider value not matched above.
                default:
                    AIAgentAzureOpenAI.GetChatResult(userPrompt, OnResponse, OnError);
                    break;
            }
        }

        /// <summary>
        /// Speaks the mountain screen's message; auto-listen is suppressed after it.
        /// </summary>
        public void HandleMountainScreenOpened(string message, string narratorKey = null)
        {
            if (!IsAgentActive) return;
            PushWidgetForeground("MountainScreen");
            _currentAIContext = AIAgentContext.PostActivity;
            // No listen follows the screen's message
            _suppressAutoListenAfterMessage = true;
            InjectMessage(message, narratorKey);
        }

        public void HandleMountainScreenClosed()
        {
            CleanupInteractionState();
            PopWidgetForeground("MountainScreen");
        }

        /// <summary>
        /// Mountain-summit caller. Registers a context note and a `next_mountain` functionality that the
        /// AI invokes as a tool when the user wants to move on. The tool's text response is suppressed;
        /// the summit message itself is spoken through <see cref="InjectMessage"/>.
        /// </summary>
        public void HandleMountainSummitOpened(string message, string narratorKey, Action onContinue)
        {
            if (!IsAgentActive) return;
            PushWidgetForeground("MountainSummit");
            _currentAIContext = AIAgentContext.PostActivity;
            MarkConversationStart("ScreenPrompt (Mountain Summit)");
            // Both handles are kept so the close handler can remove exactly what was added here.
            _mountainSummitAppContext = AddUnscopedAIAppContext(MountainSummitContextDescription);
            _nextMountainCapability = AddAIFunctionality(
                "next_mountain",
                "Continue to the next mountain. Use when the user confirms they want to move on (e.g., \"yes\", \"next\", \"continue\", \"let's go\", \"next mountain\"). Do NOT call if the user asks a question.",
                _ => onContinue?.Invoke());
            // The tool call only advances the screen; the model's text reply to it is not shown.
            if (_nextMountainCapability != null) _nextMountainCapability.SuppressTextResponse = true;
            InjectMessage(message, narratorKey);
        }

        public void HandleMountainSummitClosed()
        {
            // Each removal is null-checked and cleared, so calling close twice or without an open
            // is harmless.
            if (_nextMountainCapability != null)
            {
                RemoveAIFunctionality(_nextMountainCapability);
                _nextMountainCapability = null;
            }
            if (_mountainSummitAppContext != null)
            {
                RemoveAIAppContext(_mountainSummitAppContext);
                _mountainSummitAppContext = null;
            }
            // Tools and context are removed before cleanup so no late turn can still invoke them.
            CleanupInteractionState();
            PopWidgetForeground("MountainSummit");
        }

        /// <summary>
        /// Monthly badge summary. Registers a context note and a `close_monthly_badge_summary`
        /// functionality the AI invokes when the user is done, in the same way as
        /// HandleMountainSummitOpened's `next_mountain`.
        /// </summary>
        public void HandleMonthlyBadgeSummaryOpened(string message, string narratorKey, Action onContinue)
        {
            if (!IsAgentActive) return;
            PushWidgetForeground("MonthlyBadgeSummary");
            _currentAIContext = AIAgentContext.PostActivity;
            MarkConversationStart("ScreenPrompt (Monthly Badge Summary)");
            _monthlyBadgeSummaryAppContext = AddUnscopedAIAppContext(MonthlyBadgeSummaryContextDescription);
            _closeMonthlyBadgeSummaryCapability = AddAIFunctionality(
                "close_monthly_badge_summary",
                "Close the monthly badge summary and return to the home screen. Use when the user confirms they're done (e.g., \"yes\", \"ready\", \"continue\", \"let's go\", \"close it\"). Do NOT call if the user asks a question.",
                _ => onContinue?.Invoke());
            // Same pattern as the summit: the tool fires onContinue and its text reply is
            // suppressed.
            if (_closeMonthlyBadgeSummaryCapability != null) _closeMonthlyBadgeSummaryCapability.SuppressTextResponse = true;
            InjectMessage(message, narratorKey);
        }

        public void HandleMonthlyBadgeSummaryClosed()
        {
            if (_closeMonthlyBadgeSummaryCapability != null)
            {
                RemoveAIFunctionality(_closeMonthlyBadgeSummaryCapability);
                _closeMonthlyBadgeSummaryCapability = null;
            }
            if (_monthlyBadgeSummaryAppContext != null)
            {
                RemoveAIAppContext(_monthlyBadgeSummaryAppContext);
                _monthlyBadgeSummaryAppContext = null;
            }
            CleanupInteractionState();
            PopWidgetForeground("MonthlyBadgeSummary");
        }

        /// <summary>
        /// Clears foregrounds and re-shows the avatar only when the widget has been activated.
        /// </summary>
        public void HandleReturnToHome()
        {
            SetBaseBackgroundMode(false);
            ForegroundRequests.Clear();

            // Before the first activation the widget stays hidden; the flag is set only by
            // ActivateWidget.
            if (_widgetActivated) {
                _widget?.Show();
            }
            // Before the first activation the avatar stays hidden until ActivateWidget shows it.
        }

        /// <summary>
        /// Called by an activity that wants to use the AI for the first time.
        /// Shows the widget from now on and starts the greeting.
        /// </summary>
        public void ActivateWidget()
        {
            if (_widgetActivated) return;
            // The flag stays false on this path, so a later call tries again once the backend
            // enables AI.
            if (!IsBackendAIEnabled) {
                Debug.Log("[AIAgent] AI features disabled for this user by backend configuration");
                return;
            }
            _widgetActivated = true;

            SetBaseBackgroundMode(false);
            _widget?.Show();

            // The greeting starts only on the first activation; later calls return at the top.
            TryStartGreeting();
        }

        public void MessageDisplayFinished()
        {
            // The turn is logged as completed only here, after the whole message has displayed;
            // other paths log it as abandoned.
            if (_turnTelemetryPending) { // Success only when the full message actually displayed
                _turnTelemetryPending = false;
                LogTurnTelemetry();
            }
            // The staged agent row goes out after telemetry, which has just staged its timings.
            FlushPendingAgentLog();
            ResetAcknowledgement();
            _isDisplayingMessage = false;
            SetMessageToShow(string.Empty);
            OnMessageFinished?.Invoke();

            // Skip listening per the different paths
            if (_suppressAutoListenAfterMessage) {
                Debug.Log("[AIAgent] Line finished, not listening: auto-listen suppressed");
                _suppressAutoListenAfterMessage = false;
                // No reply is coming, so a mode change queued while the line played applies now
                ApplyPendingModeChange();
                TryRestoreBackgroundAfterWake();
            }
            else if (_keepMicClosedAfterMessage) {
                // The caller chains another line; the mic opens on that line's own finish
                Debug.Log("[AIAgent] Line finished, not listening: the caller's next line follows");
                _keepMicClosedAfterMessage = false;
            }
            else if (_currentAIContext != AIAgentContext.None && !IsBackgroundMode) {
                StartListening();
            }
            else {
                Debug.Log($"[AIAgent] Line finished, not listening: context={_currentAIContext}, background={IsBackgroundMode}");
            }
        }

        /// <summary>
        /// Percent of input tokens since the last reset that were served from cache
        /// (-1 until the first usage report lands).
        /// </summary>
        private static int CachedInputPercent() {
            // Returns -1 before any usage report or with zero input tokens, which also avoids
            // division by zero.
            if (AIAgentOpenAI.UsageReportsSinceReset == 0 || AIAgentOpenAI.InputTokensSinceReset <= 0) return -1;
            // Truncated to a whole percent, e.g. 300 cached of 1200 input gives 25.
            return (int)(100f * AIAgentOpenAI.CachedInputTokensSinceReset / AIAgentOpenAI.InputTokensSinceReset);
        }

        private void LogListenWithoutTurn(STTProvider provider, string outcome) {
            var ev = new TelemetryEvent("AITelemetry", "stt_listen")
                .Add("stt_provider", provider.ToString())
                .Add("ctx", _currentAIContext.ToString())
                .Add("outcome", outcome)
                .Ms("stt", Time.realtimeSinceStartup - _sttStartTime);
            // Mic peak is added only when a provider actually listened.
            if (provider != STTProvider.None) ev.Add("mic_peak", SpeechTiming.PeakAmplitude, 3);
            // Only a "failed" outcome logs as a warning.
            ev.Log(outcome == "failed" ? LogType.Warning : LogType.Log);
        }
        
        /// <summary>
        /// Abandoned = a turn that never reached MessageDisplayFinished. Also closes the live
        /// per-user-turn telemetry.
        /// </summary>
        private void AbandonPendingTurnTelemetry(string outcome) {
            // Logs at most once per turn, because the pending flag is cleared first; the live-turn
            // event is logged either way.
            if (_turnTelemetryPending) {
                _turnTelemetryPending = false;
                LogTurnTelemetry(outcome);
            }
            LogLiveTurnTelemetry(outcome);
        }

        /// <summary>
        /// One ai_turn event per turn: every stage in ms, the active providers, and the
        /// per-turn failure counters.
        /// </summary>
        private void LogTurnTelemetry(string outcome = "completed") {
            // Hashes longer than 8 characters are cut to their first 8; null, empty and short
            // values pass through unchanged.
            static string Short(string hash) => string.IsNullOrEmpty(hash) || hash.Length <= 8 ? hash : hash.Substring(0, 8);
            LastTotalTurnDuration = Time.realtimeSinceStartup - _requestStartTime;
            // Speech-based stages use -1 as "not measured" outside reply turns.
            var withSpeech = _currentAIContext == AIAgentContext.ReplyingToUser; // Only replies have user speech to measure from
            var liveTts = CurrentAIMode == AIFeaturePreference.TextAndVoice;
            var ev = new TelemetryEvent("AITelemetry", "ai_turn")
                .Add("pipeline", (_turnSpokenByLive ? VoicePipeline.GPTLive : VoicePipeline.Chained).ToString())
                .Add("ctx", _currentAIContext.ToString())
                .Add("outcome", outcome)
                .Add("llm", $"{PromptConfigs.TextGenProvider}/{CurrentTextGenModelId}")
                .Add("tts", _turnSpokenByLive
                    ? "GPTLive/gpt-live-1/" + _liveVoice
                    : (liveTts ? $"{PromptConfigs.TTSProvider}/{CurrentTTSModelId}/{CurrentTTSVoiceId}" : null))
                .Add("stt_provider", _lastDispatchedSttProvider.HasValue ? _lastDispatchedSttProvider.Value.ToString() : null)
                .Ms("stt", withSpeech ? LastSTTDuration : -1f)
                .Ms("speech_end_to_text", withSpeech ? _speechEndToTextDuration : -1f)
                .Ms("speech_to_perceived", withSpeech && _perceivedCaptured && _speechEndToTextDuration >= 0f ? _speechEndToTextDuration + LastRequestToPerceivedDuration : -1f)
                .Ms("llm_ttft", LastTextGenFirstDeltaDuration)
                .Ms("llm_total", LastTextGenDuration)
                .Ms("tts_ttft", _turnSpokenByLive ? -1f : LastTTSDuration)
                .Ms("tts_total", _turnSpokenByLive ? -1f : LastTTSTotalDuration)
                .Ms("req_to_perceived", _perceivedCaptured ? LastRequestToPerceivedDuration : -1f)
                .Ms("total_turn", LastTotalTurnDuration)
                .Ms("greet_wait", _currentAIContext == AIAgentContext.Welcome ? LastGreetingGateWait : 0f)
                .Ms("prompt_wait", LastMasterPromptWait)
                .Add("in_tok", AIAgentOpenAI.InputTokensSinceReset) // Reset in InitializeTextGenProvider
                .Add("cached_tok", AIAgentOpenAI.CachedInputTokensSinceReset)
                .Add("cache_pct", CachedInputPercent())
                .Add("llm_calls", AIAgentOpenAI.UsageReportsSinceReset)
                .Add("instr_chars", AIAgentOpenAI.LastInstructionsChars)
                .Add("instr_hash", Short(AIAgentOpenAI.LastInstructionsHash))
                .Add("tools_chars", AIAgentOpenAI.LastToolsChars)
                .Add("tools_hash", Short(AIAgentOpenAI.LastToolsHash))
                .Add("retries", AIHttp.RetriesSinceReset)
                .Add("ack", _ackUsedThisTurn)
                .Add("tts_failed", _ttsDeliveryFailed);
            if (withSpeech && _turnMicPeak > 0f) ev.Add("mic_peak", _turnMicPeak, 3);
            // Warn tier: a warning stands out in the per-device stream when an AI turn struggled
            var struggled = AIHttp.RetriesSinceReset > 0 || _ttsDeliveryFailed || outcome == "timeout";
            ev.Log(struggled ? LogType.Warning : LogType.Log);
            // Runs after the event is built so the staged agent row carries the same numbers.
            StageAgentRowTimings(ev); // The conversation-log row carries these as diagnostics_json.timings
            // Per-turn flags are reset here, so each turn starts without the previous turn's live
            // or ack state.
            _turnSpokenByLive = false;
            _ackUsedThisTurn = false;
        }

        private static void LogSettingChanged(string setting, string value) =>
            new TelemetryEvent("AISettings", "ai_setting_changed")
                .Add("setting", setting)
                .Add("value", value)
                .Log();

        /// <summary>
        /// Debug UI calls this to cycle the TTS provider to the next in enum order.
        /// </summary>
        public void CycleTTSProvider()
        {
            var providers = (TTSProvider[])Enum.GetValues(typeof(TTSProvider));
            // Wraps to the first value after the last, e.g. with 3 providers 2 becomes 0. This
            // relies on enum values numbered 0 to n-1.
            var next = ((int)PromptConfigs.TTSProvider + 1) % providers.Length;
            PromptConfigs.TTSProvider = (TTSProvider)next;
            LogSettingChanged("tts_provider", PromptConfigs.TTSProvider.ToString());
        }
        
        /// <summary>
        /// Cycles the speech-to-text provider (takes effect on the next listen).
        /// </summary>
        public void CycleSTTProvider()
        {
            var providers = (STTProvider[])Enum.GetValues(typeof(STTProvider));
            var next = ((int)PromptConfigs.STTProvider + 1) % providers.Length;
            PromptConfigs.STTProvider = (STTProvider)next;
            LogSettingChanged("stt_provider", PromptConfigs.STTProvider.ToString());
        }
        
        /// <summary>
        /// Cycles the text-generation provider (takes effect on next use).
        /// </summary>
        public void CycleTextGenProvider()
        {
            var providers = (TextGenerationProvider[])Enum.GetValues(typeof(TextGenerationProvider));
            var next = ((int)PromptConfigs.TextGenProvider + 1) % providers.Length;
            PromptConfigs.TextGenProvider = (TextGenerationProvider)next;
            LogSettingChanged("llm", $"{PromptConfigs.TextGenProvider}/{CurrentTextGenModelId}");
        }

        /// <summary>
        /// Cycles the conversation voice pipeline and clears the live pipeline's unavailability window.
        /// Takes effect on the next response.
        /// </summary>
        public void CycleVoicePipeline()
        {
            var pipelines = (VoicePipeline[])Enum.GetValues(typeof(VoicePipeline));
            var next = ((int)PromptConfigs.VoicePipeline + 1) % pipelines.Length;
            PromptConfigs.VoicePipeline = (VoicePipeline)next;
            // Setting it to 0 ends any unavailability window at once, so the next turn may try the
            // live pipeline again.
            _liveUnavailableUntil = 0; // Manual retry hands the pipeline back to live on the next turn
            LogSettingChanged("pipeline", PromptConfigs.VoicePipeline.ToString());
        }

        /// <summary>
        /// Label straight from the configured value, with an "inactive now" note while GPTLive
        /// is selected but the live pipeline is not in use.
        /// </summary>
        public string VoicePipelineDebugLabel =>
            PromptConfigs.VoicePipeline == VoicePipeline.GPTLive && !UseLivePipeline
                ? "Voice: GPTLive (inactive now)"
                : $"Voice: {PromptConfigs.VoicePipeline}";

        // Resets the per-turn telemetry and applies the configured model for the current provider
        private void InitializeTextGenProvider()
        {
            // Must come before the resets below, or the previous turn would be logged with this
            // turn's cleared values.
            AbandonPendingTurnTelemetry("replaced"); // A turn that re-enters here never reaches MessageDisplayFinished
            _ttsDeliveryFailed = false;
            _perceivedCaptured = false;
            // Marks a turn as open; only MessageDisplayFinished logs it as completed.
            _turnTelemetryPending = true;
            _turnSpokenByLive = false;
            LastTextGenFirstDeltaDuration = LastTextGenDuration = -1f;
            LastTTSDuration = LastTTSTotalDuration = -1f;
            AIHttp.ResetRetryCount();
            AIAgentOpenAI.ResetUsage();
            
            // Apply configured model/effort based on current provider
            switch (PromptConfigs.TextGenProvider) {
                case TextGenerationProvider.OpenAI:
                    // An empty configured model keeps the provider's current default.
                    if (!string.IsNullOrEmpty(PromptConfigs.OpenAI_Model)) {
                        AIAgentOpenAI.SetDefaultModel(PromptConfigs.OpenAI_Model);
                    }
                    // Reasoning effort is applied even when the model is left unchanged.
                    AIAgentOpenAI.SetReasoningEffort(PromptConfigs.OpenAI_ReasoningEffort);
                    break;
                case TextGenerationProvider.Gemini:
                    if (!string.IsNullOrEmpty(PromptConfigs.Gemini_Model)) {
                        AIAgentGemini.SetDefaultModel(PromptConfigs.Gemini_Model);
                    }
                    break;
            }
        }

        /// <summary>
        /// Queues the greeting prompt blocks as a flat (unshuffled) group, so their
        /// order is stable across app runs.
        /// </summary>
        private void EnqueueGreetingBlocks()
        {
            // Greeting groups are appended after anything already queued, not placed ahead of it.
            EnsurePromptBlockQueue();
            foreach (var batch in BuildGreetingQueue()) {
                _promptBlockQueue.Enqueue(batch);
            }
        }

        /// <summary>
        /// The greeting queue: one group holding the greeting block and the "greeting_ready" block.
        /// </summary>
        public static System.Collections.Generic.List<System.Collections.Generic.List<string>> BuildGreetingQueue() {
            // The two blocks stay in one group in fixed order, so the greeting prompt is identical
            // from run to run.
            return new() {
                new() {
                    "greeting",
                    "greeting_ready"
                }
            };
        }
        
        /// <summary>
        /// Marks the setup-complete greeting as owed and tries to start it.
        /// </summary>
        public void QueueSetupCompleteGreeting() {
            // The owed flag is set first so that TryStartGreeting sees it whether it starts now or
            // later.
            _setupCompleteGreetingOwed = true;
            MarkGreetingPending();
            TryStartGreeting();
        }
    }
}
