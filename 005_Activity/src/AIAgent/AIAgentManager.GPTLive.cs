using System;
using System.Collections;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace AIAgent
{
    /// <summary>
    /// The GPT Live voice pipeline: one realtime session hears the patient, speaks the Guide's
    /// replies and reports tool calls, which the app executes itself.
    /// </summary>
    /// <remarks>
    /// Lifecycle: the session opens on demand, is kept warm across turns and is closed when the
    /// conversation ends, the voice changes or the pipeline falls back to the chained providers.
    /// Reply audio is written into a 24 kHz clip the widget plays, with a fade-in at every
    /// underrun splice.
    /// </remarks>
    public partial class AIAgentManager
    {
        /// <summary>
        /// The live listening window's own timeouts. GPT Live endpoints the turn by itself, so
        /// this catches a patient who says nothing at all, and words that were heard but never
        /// answered.
        /// </summary>
        private void TickLiveListening(float now)
        {
            if (!_isListening)
            {
                _liveUserTurnOpen = false;
                return;
            }

            if (_liveLastInputTime <= 0f) // nobody has said anything yet
            {
                // The window lasts _liveSpeechTimeout seconds from its start before a silent
                // patient ends it.
                if (now - _liveListenStart < _liveSpeechTimeout) return;

                // While the mic settings are open the silence is expected; the window restarts
                // rather than closing.
                if (_widget != null && _widget.IsMicSettingsOpen)
                {
                    _liveListenStart = now;
                    return;
                }

                // Listening is cleared before CloseLiveSession so the close does not fall back to
                // another pipeline.
                _isListening = false;
                _sttAttempt = 0;
                CloseLiveSession("the patient went quiet");
                _widget?.ResetToIdle();
                TryRestoreBackgroundAfterWake();
                return;
            }

            // The patient finished and the Guide has nothing to say about it. Without this the
            // turn would hang for as long as the caption took.
            if (now - _liveLastInputTime > LiveNoReplyTimeoutSeconds)
            {
                Debug.LogWarning("[AIAgentLive] Heard \""
                                 + ConversationText.ForLog(LiveUserText.ToString().Trim())
                                 + "\" but no reply came — listening again");
                // The unanswered caption is discarded so the next attempt starts with empty text.
                LiveUserText.Clear();
                UserRecordingText = string.Empty;
                _liveLastInputTime = 0f;
                _liveListenStart = now;
            }
        }

        #region Session

        /// <summary>
        /// Everything the session needs is prepared before it opens: the master prompt, the
        /// instructions, the tools and the voice are all carried on the session start.
        /// Concurrent callers share the one opening attempt.
        /// </summary>
        private async Task<bool> EnsureLiveSessionAsync()
        {
            // A voice change closes the open session here, so the check below falls through to
            // open a new one in the current voice.
            if (_live != null && _live.IsOpen && _liveVoice != CurrentGPTLiveVoice)
                RestartLiveSessionForVoice();

            if (_live != null && _live.IsOpen) return true;
            // Every caller awaiting at the same time shares one Task. The finally clears it after
            // the first await completes, so a later failure is retried with a fresh attempt rather
            // than returning the cached false.
            if (_liveOpening == null) _liveOpening = OpenLiveSessionAsync();

            try
            {
                return await _liveOpening;
            }
            finally
            {
                _liveOpening = null;
            }
        }

        private async Task<bool> OpenLiveSessionAsync()
        {
            await EnsureMasterPromptLoaded();

            string instructions = AIAgentOpenAI.BuildLiveBackendInstructions();
            string tools = AIAgentOpenAI.BuildToolDefinitionsJson(GetLiveCapabilities(), ToolActionDescriptions);

            var settings = new AIAgentLiveProtocol.SessionSettings
            {
                LiveInstructions = BuildLiveInstructions(),
                Voice = CurrentGPTLiveVoice,
                BackendModel = PromptConfigs.OpenAI_Model,
                BackendInstructions = instructions,
                ToolsJson = tools,
                ReasoningEffort = AIAgentRequestHelper.ReasoningEffortFor(
                    PromptConfigs.OpenAI_Model, PromptConfigs.OpenAI_ReasoningEffort)
            };

            // The voice the session speaks with is recorded here.
            _liveVoice = settings.Voice;

            var session = new AIAgentLiveSession();
            session.EventReceived += OnLiveEvent;
            session.Closed += OnLiveClosed;
            _live = session;

            // Completed true by the SessionStarted event and false by an Error event, a close or
            // CloseLiveSession; it is only ever completed through TrySetResult, so whichever comes
            // first wins.
            var started = new TaskCompletionSource<bool>();
            _liveStartedTcs = started;

            try
            {
                await session.OpenAsync(AISecrets.OpenAI_ApiKey, AIAgentLiveProtocol.BuildSessionStart(settings));
            }
            catch (Exception exception)
            {
                Debug.LogError("[AIAgentLive] Connect failed: " + exception.Message);
                // Only cleared if no other open has already replaced this session in the meantime.
                if (ReferenceEquals(_live, session)) _live = null;

                return false;
            }

            // If the server neither accepts nor rejects within five seconds, the session is
            // treated as not accepted. started.Task.Result is read only when that task won the
            // race, so it never blocks.
            Task timeout = Task.Delay(TimeSpan.FromSeconds(5));
            bool accepted = await Task.WhenAny(started.Task, timeout) == started.Task && started.Task.Result;

            // Closed or replaced while the handshake was being waited on.
            if (!ReferenceEquals(_live, session))
            {
                session.Close();

                return false;
            }

            if (!accepted)
            {
                // The server's reason was already logged by the Error event. A timeout leaves
                // the outcome unknown, but the session is not usable either way.
                Debug.LogError("[AIAgentLive] session.start was not accepted — see the error above, if any");
                _live = null;
                session.Close();

                return false;
            }

            // Stored so that PushLiveBackendContextIfChanged sends nothing until the screen or
            // tools actually differ from what the session started with.
            _liveBackendFingerprint = AIAgentRequestHelper.Fingerprint(instructions + "\n" + tools);
            // Only one tick coroutine runs per manager; CloseLiveSession stops it and clears the
            // field.
            if (_liveTick == null) _liveTick = StartCoroutine(LiveTick());

            Debug.Log("[AIAgentLive] Session open — voice=" + settings.Voice
                      + " backend=" + settings.BackendModel
                      + $" effort={settings.ReasoningEffort ?? "(default)"} fullDuplex={PromptConfigs.GPTLive_FullDuplex} "
                      + $"instr_chars={instructions.Length} tools_chars={tools?.Length ?? 0}");

            return true;
        }

        private string BuildLiveInstructions()
        {
            string custom = PromptConfigs.GPTLive_InstructionsOverride;
            // A blank or whitespace-only override falls back to the default instructions.
            var sb = new StringBuilder(string.IsNullOrWhiteSpace(custom) ? DefaultLiveInstructions : custom.Trim());
            sb.AppendLine().AppendLine();
            sb.AppendLine(PromptConfigs.AcknowledgeWhileWorking ? LiveFillerAllowed : LiveFillerForbidden);
            sb.AppendLine();
            // Any language code other than "fr" gets the English lock.
            sb.Append(CurrentLanguageCode == "fr" ? FrenchLiveLanguageLock : EnglishLiveLanguageLock);

            return sb.ToString();
        }

        private System.Collections.Generic.List<AIAgentCapability> GetLiveCapabilities()
        {
            // The fallback placeholder is the chained pipeline's: under GPT Live a turn that
            // produces no action is dropped silently, so the tool must not exist here.
            return GetEnabledCapabilities().FindAll(c => c.ActionKey != NotTheUserAction);
        }

        /// <summary>Pushed only when the screen or the tool list actually changes.</summary>
        private void PushLiveBackendContextIfChanged()
        {
            if (_live == null || !_live.IsOpen) return;

            string instructions = AIAgentOpenAI.BuildLiveBackendInstructions();
            string tools = AIAgentOpenAI.BuildToolDefinitionsJson(GetLiveCapabilities(), ToolActionDescriptions);
            string fingerprint = AIAgentRequestHelper.Fingerprint(instructions + "\n" + tools);

            if (fingerprint == _liveBackendFingerprint) return;

            _liveBackendFingerprint = fingerprint;
            _live.Send(AIAgentLiveProtocol.BuildBackendUpdate(instructions, tools));
            Debug.Log("[AIAgentLive] Backend context updated (screen or tools changed)");
        }

        private void CloseLiveSession(string reason)
        {
            // Nothing to tear down unless some part of a session is still around.
            if (_live == null && _liveOpening == null && _liveTick == null && _liveMicSink == null
                && !_liveUserTurnOpen && !_liveUserTextPending) return;

            _liveUserTurnOpen = false;
            StopLiveMic();
            // The caption heard so far is committed before the session goes, so a close never
            // loses the patient's words.
            CommitLiveUserText();
            _liveReplyActive = false;
            _liveIgnoreOutput = false;
            _livePreRoll = null;
            // Per turn these ids identify an ended response; across a conversation the next
            // session reuses the same small sequence numbers, and a stale id from the previous
            // one would be taken for a duplicate of the call still to arrive.
            LiveHandledCalls.Clear();
            _liveBackendPending = false;
            _liveCallsSinceDone = 0;
            _liveScriptedLinePending = false;
            if (_liveTick != null)
            {
                StopCoroutine(_liveTick);
                _liveTick = null;
            }

            AIAgentLiveSession session = _live;
            _live = null;
            _liveBackendFingerprint = null;
            // Unblocks an OpenLiveSessionAsync still waiting on the handshake; that method then
            // sees _live changed and closes its session.
            _liveStartedTcs?.TrySetResult(false);

            if (session == null) return;

            Debug.Log("[AIAgentLive] Closing session — " + reason);
            session.Close();
        }

        /// <summary>
        /// The voice is chosen per session. A change made while the patient is being listened to
        /// reopens the session at once; otherwise it takes effect when the session is next
        /// needed.
        /// </summary>
        private void SyncLiveVoice()
        {
            // Nothing to do without an open session, or when it already speaks the current voice.
            if (_live == null || !_live.IsOpen || _liveVoice == CurrentGPTLiveVoice) return;

            // Only an idle listening turn is restarted at once. During a reply or backend work the
            // change waits, and EnsureLiveSessionAsync applies it when a session is next needed.
            if (!_liveUserTurnOpen || !_isListening || _liveReplyActive || _liveBackendPending) return;

            RestartLiveListenForVoice();
        }

        /// <summary>
        /// Reopens the session AND the listening turn, with the mic buffer and the caption
        /// cleared so nothing heard under the old session carries over.
        /// </summary>
        private void RestartLiveListenForVoice()
        {
            // The mic is marked not live so PumpLiveSilence resumes feeding silence until the new
            // listen starts the mic.
            _liveMicLive = false;
            LiveMicBuffer.Clear();
            LiveUserText.Clear();
            UserRecordingText = string.Empty;
            _liveLastInputTime = 0f;
            _liveListenStart = Time.realtimeSinceStartup;
            RestartLiveSessionForVoice();
            RunLiveListeningAsync();
        }

        /// <summary>
        /// Closes the session for a new voice; the next one opens on demand. The handled call
        /// ids and the backend's pending state are dropped with it.
        /// </summary>
        private void RestartLiveSessionForVoice()
        {
            Debug.Log("[AIAgentLive] Voice changed " + _liveVoice + " -> " + CurrentGPTLiveVoice
                      + "; starting a new session");

            LiveHandledCalls.Clear();
            _liveBackendPending = false;
            _liveCallsSinceDone = 0;

            // Expects an open session: callers check _live is non-null first, and old.Close()
            // would throw on null.
            AIAgentLiveSession old = _live;
            // _live is cleared before Close so OnLiveClosed and OnLiveEvent for the old session
            // fail their ReferenceEquals check and do nothing.
            _live = null;
            _liveBackendFingerprint = null;
            old.Close();
        }

        private string CurrentGPTLiveVoice =>
            PromptConfigs.GetGPTLiveVoice(GlobalBehaviours.Global.HasUserSettings ? CurrentAIVoice : AIAgentVoices.Male);

        /// <summary>Debug-only tuning.</summary>
        public void CycleGPTLiveVoice()
        {
            string[] voices = SOAIAgentPromptConfigurations.GPTLiveVoices;
            // A voice not in the list gives IndexOf -1, so the cycle starts at the first entry.
            int i = (System.Array.IndexOf(voices, CurrentGPTLiveVoice) + 1) % voices.Length;

            PromptConfigs.SetGPTLiveVoice(CurrentAIVoice, voices[i]);
            LogSettingChanged("gptlive_voice", voices[i]);
        }

        public string GPTLiveVoiceDebugLabel =>
            $"Live Voice ({CurrentAIVoice}): {CurrentGPTLiveVoice}";

        private void OnLiveClosed(AIAgentLiveSession session, string reason)
        {
            // A cancelled session closing late must not disturb its replacement.
            if (!ReferenceEquals(session, _live)) return;

            _liveStartedTcs?.TrySetResult(false);

            // Read before CloseLiveSession, which clears the flag.
            bool turnWasOpen = _liveUserTurnOpen;

            if (_liveReplyActive) EndLiveReply();

            CloseLiveSession("dropped (" + reason + ")");

            // Mid-turn: the caller's words must not be lost to a dead connection.
            if (turnWasOpen) FallBackFromLive(reason);
        }

        private void FallBackFromLive(string reason)
        {
            Debug.LogWarning($"[AIAgentLive] Falling back to the chained pipeline for {LiveFallbackCooldownSeconds}s — {reason}");

            // The chained pipeline is used until this time has passed.
            _liveUnavailableUntil = Time.realtimeSinceStartup + LiveFallbackCooldownSeconds;

            CloseLiveSession(reason);

            // Only an active listen is restarted, and through StartListening, which now sees the
            // cooldown. _isListening is cleared first so StartListening does not see a listen
            // already running.
            if (!_isListening) return;

            _isListening = false;
            StartListening();
        }

        #endregion

        #region Listening pump

        /// <summary>
        /// Keeps the mic track fed with silence at real time while the microphone itself is not
        /// live.
        /// </summary>
        private void PumpLiveSilence(float now)
        {
            // While no silence is due, the clock keeps up with now so a later start does not send
            // a backlog.
            if (_live == null || !_live.IsOpen || _liveMicLive)
            {
                _liveSilenceClock = now;
                return;
            }

            // A clock more than a second behind restarts one frame back instead of sending the
            // whole backlog at once.
            if (now - _liveSilenceClock > 1f)
                _liveSilenceClock = now - LivePlayheadMarginSeconds;

            // One silence frame goes per LivePlayheadMarginSeconds of elapsed time, the same
            // interval the clock advances by.
            while (_liveSilenceClock <= now)
            {
                _live.SendAudio(AIAgentLiveProtocol.SilenceFrame, LiveMicBufferMaxChunks);
                _liveSilenceClock += LivePlayheadMarginSeconds;
            }
        }

        private IEnumerator LiveTick()
        {
            while (true)
            {
                // Ticks once per frame, after the frame's updates.
                yield return null;

                float now = Time.realtimeSinceStartup;

                SyncLiveVoice();
                PumpLiveSilence(now);

                // A backend that never reports its completion is treated as done after eight
                // seconds rather than stranding the turn.
                if (_liveBackendPending && now - _liveBackendEventAt > 8f)
                {
                    Debug.LogWarning("[AIAgentLive] No backend completion event seen — treating the backend as done");
                    _liveBackendPending = false;
                    _liveBackendDoneAt = now;
                }

                if (_liveReplyActive)
                {
                    if (LiveReply.IsReplyOver(now, _liveReplyTextBacking?.ToString())
                        && !_liveBackendPending && now - _liveBackendDoneAt >= 1.5f)
                    {
                        Debug.Log($"[AIAgentLive] Reply judged over — audio={_liveWriteSample / 24000f:F2}s "
                                  + $"voicedTo={_liveLastVoicedSample / 24000f:F2}s "
                                  + "text=\"" + ConversationText.ForLog(LiveReplyText.ToString().Trim()) + "\"");

                        EndLiveReply();
                    }
                }

                if (_liveUserTurnOpen)
                {
                    TickLiveListening(now);
                }
                else if (_isProcessing && !_liveReplyActive && !_isDisplayingMessage && !_liveBackendPending
                         && !_liveLineGenerating && _liveTurnEndTime > 0f)
                {
                    // The turn ended but no reply came (the backend or the model produced nothing
                    // speakable). Leave the conversation listening rather than on a dead screen.
                    if (now - _liveTurnEndTime > LiveNoReplyTimeoutSeconds)
                    {
                        Debug.LogWarning("[AIAgentLive] The turn ended but no reply came — listening again");
                        _isProcessing = false;
                        _liveTurnEndTime = 0f;
                        StartListening();
                    }
                }
            }
        }

        #endregion

        #region Events

        private void OnLiveEvent(AIAgentLiveSession session, AIAgentLiveProtocol.LiveEvent evt)
        {
            // Events are matched by reference to the current session; anything from a closed or
            // replaced connection is ignored.
            if (!ReferenceEquals(session, _live)) return; // a previous connection, still draining

            switch (evt.Kind)
            {
                case AIAgentLiveProtocol.LiveEventKind.SessionStarted:
                    _liveStartedTcs?.TrySetResult(true);
                    break;

                case AIAgentLiveProtocol.LiveEventKind.InputTranscript:
                    RecordLiveCaptionLag(session, evt.EndMs);
                    OnLiveInputTranscript(evt.Text);
                    break;

                case AIAgentLiveProtocol.LiveEventKind.OutputTranscript:
                    OnLiveOutputTranscript(evt.Text);
                    break;

                case AIAgentLiveProtocol.LiveEventKind.OutputAudio:
                    OnLiveOutputAudio(evt.Text);
                    break;

                case AIAgentLiveProtocol.LiveEventKind.DelegationCreated:
                    // Delegation means the model has understood the request, so listening ends
                    // here.
                    if (_liveUserTurnOpen) CloseLiveUserTurn();
                    StampLive(ref _liveDelegateAt);
                    _liveBackendPending = true;
                    _liveBackendEventAt = Time.realtimeSinceStartup;
                    break;

                case AIAgentLiveProtocol.LiveEventKind.FunctionCall:
                    HandleLiveFunctionCall(evt);
                    break;

                case AIAgentLiveProtocol.LiveEventKind.BackendText:
                    Debug.Log("[AIAgentLive] Backend text: \""
                              + ConversationText.ForLog(evt.Text.Trim()) + "\"");
                    break;

                case AIAgentLiveProtocol.LiveEventKind.BackendDone:
                    // The backend finishing marks this stretch of work complete. A call still
                    // awaiting its output counts against it, so the window stays open until that
                    // output has been delivered and answered with a response of its own.
                    _liveBackendEventAt = Time.realtimeSinceStartup;

                    if (!string.IsNullOrEmpty(evt.Text) && evt.Text != "completed")
                        Debug.Log("[AIAgentLive] Backend response ended: " + ConversationText.ForLog(evt.Text));

                    // Each function call raised the counter; this completion answers those calls,
                    // not the whole backend pass.
                    if (_liveCallsSinceDone > 0)
                    {
                        _liveCallsSinceDone = 0;
                    }
                    else
                    {
                        _liveBackendPending = false;
                        _liveBackendDoneAt = Time.realtimeSinceStartup;
                    }

                    break;

                case AIAgentLiveProtocol.LiveEventKind.Error:
                    Debug.LogError("[AIAgentLive] " + evt.Text);
                    _liveStartedTcs?.TrySetResult(false);
                    break;

                case AIAgentLiveProtocol.LiveEventKind.Unparseable:
                    Debug.LogWarning("[AIAgentLive] Unparseable server frame: " + ConversationText.ForLog(evt.Text));
                    break;
            }
        }

        /// <summary>The patient's words arrive as a caption, a beat after they were heard.</summary>
        private void OnLiveInputTranscript(string delta)
        {
            // Empty deltas do not count as speech and do not reset the silence timer.
            if (string.IsNullOrEmpty(delta)) return;

            _liveLastInputTime = Time.realtimeSinceStartup;

            // New patient speech opens a fresh exchange: whatever the previous reply left
            // unwritten belongs to a line nobody asked for any more.
            _liveIgnoreOutput = false;

            if (_liveUserTurnOpen)
            {
                AIAgentLiveProtocol.AppendTranscript(LiveUserText, delta);
                UserRecordingText = LiveUserText.ToString().Trim();
                return;
            }

            if (PromptConfigs.GPTLive_FullDuplex)
            {
                // A turn is no longer open, but the patient may already be speaking over the
                // guide. The reply stops and the next turn opens now, with this caption as the
                // start of it.
                if (_liveReplyActive || IsDisplayingMessage)
                {
                    Debug.Log("[AIAgentLive] Patient spoke over the Guide — interrupting the reply");
                    InterruptMessageAndStartListening();
                    // Set again because the interrupt path sets _liveIgnoreOutput on the old
                    // reply; this caption belongs to the new turn.
                    _liveIgnoreOutput = false;

                    _liveLastInputTime = Time.realtimeSinceStartup;
                    AIAgentLiveProtocol.AppendTranscript(LiveUserText, delta);
                    UserRecordingText = LiveUserText.ToString().Trim();
                    return;
                }
            }

            // Text after the turn closed but before it was committed still belongs to that turn.
            if (_liveUserTextPending)
            {
                AIAgentLiveProtocol.AppendTranscript(LiveUserText, delta);
            }
        }

        /// <summary>
        /// The reply's words. They are dropped after an interruption and while the backend is
        /// still working; otherwise they open the reply and update the text on screen.
        /// </summary>
        private void OnLiveOutputTranscript(string delta)
        {
            if (string.IsNullOrEmpty(delta)) return;
            if (_liveIgnoreOutput)
            {
                LogLiveDrop("the reply was interrupted; waiting for the patient to speak", delta);
                return;
            }

            if (IsLiveFillerWindow)
            {
                LogLiveDrop("the backend is still working, so this counts as filler", delta);
                return;
            }
            // BeginLiveReply returns false when the conversation has ended or another line owns
            // the widget; the text is dropped with the audio.
            if (!BeginLiveReply()) return;

            StampLive(ref _liveSpeaksAt);

            AIAgentLiveProtocol.AppendTranscript(LiveReplyText, delta);
            UpdateStreamingDisplayText(AIAgentLiveProtocol.StripNonSpeechTags(LiveReplyText.ToString()));
        }

        /// <summary>
        /// Logs a reply being dropped — once per reason per reply, not once per sample buffer.
        /// </summary>
        private void LogLiveDrop(string reason, string text = null)
        {
            // Reset to null when each reply begins, so each reason logs once per reply.
            if (_liveDropLogged == reason) return;
            _liveDropLogged = reason;

            Debug.Log("[AIAgentLive] Not playing the Guide's speech — " + reason
                      + (text != null ? " (\"" + ConversationText.ForLog(text.Trim()) + "\"…)" : ""));
        }

        private void OnLiveOutputAudio(string base64)
        {
            if (_liveIgnoreOutput || string.IsNullOrEmpty(base64)) return;

            float[] samples;
            try
            {
                samples = AIAgentLiveProtocol.Pcm16ToFloats(Convert.FromBase64String(base64));
            }
            catch (FormatException)
            {
                // Convert.FromBase64String throws FormatException on malformed input.
                return; // a clipped frame: drop the buffer rather than play garbage
            }

            if (samples.Length == 0) return;

            float peak = MicrophoneCaptureCore.MaxAbsAmplitude(samples, samples.Length);

            if (!_liveReplyActive)
            {
                // A buffer can open a reply only by being speech. Trailing silence from the
                // previous reply must not.
                if (peak < 0.02f)
                {
                    _livePreRoll = samples;
                    return;
                }
                // Filler spoken while the backend works is not allowed to open a reply, and the
                // held pre-roll goes with it.
                if (IsLiveFillerWindow) { _livePreRoll = null; return; }

                if (!BeginLiveReply()) return;

                // The buffer before the speech comes first, so its opening syllable is not lost.
                if (_livePreRoll != null)
                {
                    WriteLiveAudio(_livePreRoll);
                    _livePreRoll = null;
                }
            }

            // Only buffers LiveReply judges voiced move the voiced end, which EndLiveReply uses to
            // trim trailing silence.
            if (LiveReply.Observe(peak, Time.realtimeSinceStartup))
                _liveLastVoicedSample = _liveWriteSample + samples.Length;

            WriteLiveAudio(samples);
        }

        #endregion

        #region Speaking

        /// <summary>
        /// Speaks a given line through the live session: the emotion tags are stripped and the
        /// text is sent as commentary for the model to voice.
        /// </summary>
        private void SpeakThroughLive(string line)
        {
            _liveVoicedTask = 0;

            string speechText = AIAgentEmotionTags.StripTags(line)?.Trim();
            // A line that is only tags leaves nothing to say; processing is released rather than
            // waiting on a reply that never comes.
            if (string.IsNullOrEmpty(speechText)) { _isProcessing = false; return; }

            // Not awaited; SpeakThroughLiveAsync catches its own failures.
            _ = SpeakThroughLiveAsync(speechText, line);
        }

        private async Task SpeakThroughLiveAsync(string text, string original)
        {
            bool connected;
            try
            {
                connected = await EnsureLiveSessionAsync();
            }
            catch (Exception exception)
            {
                // The caller discards this task, so a failed open must not escape it.
                Debug.LogError("[AIAgentLive] Could not open a session for the greeting: " + exception.Message);
                connected = false;
            }
            // The conversation ended while the session was opening.
            if (_currentAIContext == AIAgentContext.None) { _isProcessing = false; return; }

            if (!connected || _live == null)
            {
                Debug.LogWarning("[AIAgentLive] Greeting falls back to the TTS provider — no session");
                SetMessageToShow(original);
                return;
            }

            // Consumed by the next BeginLiveReply so that reply is kept out of the history.
            _liveScriptedLinePending = true;

            LogLiveTurnTelemetry("replaced");
            // The line's start becomes the next turn's reference, as after a reply.
            _liveTurnEndTime = Time.realtimeSinceStartup;
            _liveDelegateAt = _liveToolAt = _liveSpeaksAt = -1f;
            _liveListenReadyMs = _liveMicStartMs = _liveFirstCaptionMs = -1f;
            _liveCaptionLagCount = 0;
            // The line is attributed to the chained turn's telemetry when one is pending,
            // otherwise to a live-only record.
            if (_turnTelemetryPending) _turnSpokenByLive = true;
            else _liveTelemetryPending = true;
            _perceivedCaptured = false;

            _live.Send(AIAgentLiveProtocol.BuildCommentary(text));
        }

        #endregion

        #region Reply lifecycle

        /// <summary>
        /// Opens a reply: the speaking flags and a fresh 24 kHz clip that the reply's audio is
        /// written into directly, or the continuation of the live clip that is still playing.
        /// </summary>
        private bool BeginLiveReply()
        {
            // Repeated transcript and audio events for the same reply land here.
            if (_liveReplyActive) return true;

            if (_currentAIContext == AIAgentContext.None || IsStaleForDisabledAgent())
            {
                LogLiveDrop("the conversation has ended");
                return false;
            }
            if (_liveUserTurnOpen) CloseLiveUserTurn();

            // Speech that follows a reply still playing on the live clip continues it in place.
            // Any other line on screen owns the widget, and the reply is dropped rather than cut
            // into it.
            bool continuingReply = _isDisplayingMessage
                                   && _liveClip != null && _messageAudio == _liveClip
                                   && _widget != null
                                   && _widget.GetTTSPlaybackSamples(_liveClip) >= 0;

            if (!continuingReply)
            {
                if (_isDisplayingMessage)
                {
                    LogLiveDrop("another line owns the widget");
                    return false;
                }

                DestroyMessageAudioIfOwned();

                // 90 seconds of mono 24 kHz audio: 90 × 24000 = 2,160,000 samples. Writes that
                // would pass the end are dropped.
                _liveClip = AudioClip.Create("GPTLive_Reply", 90 * 24000, 1, 24000, false);
                _liveWriteSample = 0;
                _liveLastVoicedSample = 0;
                _liveClipFullWarned = false;
                _liveUnderruns = 0;
                _liveUnderrunSamples = 0;
                LiveReplyText.Clear();
                _liveReplyCommittedLength = 0;
                _liveReplyIsScripted = _liveScriptedLinePending;
                _liveScriptedLinePending = false;
            }
            else if (LiveReplyText.Length > 0)
            {
                Debug.Log("[AIAgentLive] More speech after the reply was judged over — continuing it");
                // A space keeps the continued text from running into the previous sentence.
                LiveReplyText.Append(' ');
            }

            _liveReplyActive = true;
            _liveDropLogged = null;
            LiveReply.Reset();
            _isStreamingTTS = true;
            _streamingTTSComplete = false;

            // Only the user-prompt context moves on; other contexts keep theirs.
            if (_currentAIContext == AIAgentContext.UserPrompt)
                _currentAIContext = AIAgentContext.ReplyingToUser;

            return true;
        }

        /// <summary>
        /// Appends samples to the reply's clip, never closer than a guard distance ahead of the
        /// playhead the widget reports for it.
        /// </summary>
        private void WriteLiveAudio(float[] samples)
        {
            if (_liveClip == null) return;

            // Per-voice trim — see AIAgentLiveProtocol.ApplyGain.
            AIAgentLiveProtocol.ApplyGain(samples, SOAIAgentPromptConfigurations.GetGPTLiveVoiceGain(_liveVoice));

            // -1 means the widget is not playing this clip, and writes then go at _liveWriteSample
            // unchanged.
            int playback = _widget != null ? _widget.GetTTSPlaybackSamples(_liveClip) : -1;
            // 2400 samples at 24 kHz is 100 ms.
            const int guard = 2400; // bracing distance between the playhead and a splice

            // Writing has fallen behind the playhead: skip ahead of it and fade the buffer in
            // at the splice.
            if (playback >= 0 && _liveWriteSample < playback + guard)
            {
                // Example: playhead 48000, write position 49000: the write jumps to 50400, adding
                // 1400 skipped samples.
                _liveUnderrunSamples += playback + guard - _liveWriteSample;
                _liveWriteSample = playback + guard;
                _liveUnderruns++;
                AIAgentLiveProtocol.FadeIn(samples, LiveUnderrunFadeInSamples);
            }

            // The guard fade must also fit, so a buffer is refused when it plus the fade would
            // pass the clip's end.
            if (_liveWriteSample + samples.Length + LiveGuardFadeSamples > _liveClip.samples)
            {
                if (!_liveClipFullWarned)
                {
                    _liveClipFullWarned = true;

                    Debug.LogWarning($"[AIAgentLive] Reply longer than {LiveMaxReplySeconds}s — the rest is not played");
                }

                return;
            }

            _liveClip.SetData(samples, _liveWriteSample);
            _liveWriteSample += samples.Length;

            // A short fade to silence after the last sample, overwritten by the next write.
            _liveClip.SetData(AIAgentLiveProtocol.GuardFade(samples[samples.Length - 1], LiveGuardFadeSamples),
                              _liveWriteSample);

            _streamedAudioDuration = _liveWriteSample / 24000f;

            // Once enough audio is buffered against network jitter, the clip is handed to the
            // widget.
            if (_messageAudio != _liveClip && _streamedAudioDuration >= LiveJitterBufferSeconds)
                _messageAudio = _liveClip;
        }

        private void EndLiveReply()
        {
            _liveReplyActive = false;

            // A reply too short to outlast the jitter window never reaches the mid-reply
            // handover; whatever is in the clip by now is what gets played.
            if (_liveClip != null && _messageAudio != _liveClip && _liveWriteSample > 0)
                _messageAudio = _liveClip;

            // The reply lasts until 150 ms past its last voiced sample, or to the written end if
            // that comes first.
            int padding = 3600;
            // 3600 samples at 24 kHz is 150 ms. Example: voiced to 48000 and written to 60000
            // gives 51600 / 24000 = 2.15 s.
            _streamedAudioDuration = Mathf.Min(_liveWriteSample, _liveLastVoicedSample + padding) / 24000f;
            // The Live provider does not signal an explicit end-of-stream; the reply being
            // judged over is that signal.
            _isStreamingTTS = false;
            _streamingTTSComplete = true;

            CommitLiveUserText();

            // The reply's text not yet committed enters the history now, once it has played.
            // Scripted lines are not the model's own answers and stay out of it.
            string replyText = LiveReplyText.ToString();

            // Only text past the committed length is added, so a continued reply does not enter
            // the history twice.
            if (replyText.Length > _liveReplyCommittedLength)
            {
                if (!_liveReplyIsScripted)
                {
                    AddAssistantMessageToHistory(
                        AIAgentLiveProtocol.StripNonSpeechTags(replyText.Substring(_liveReplyCommittedLength)).Trim());
                }

                _liveReplyCommittedLength = replyText.Length;
            }

            // Audio with no transcript has nothing to display; it is dropped and listening
            // resumes.
            if (LiveReplyText.Length == 0 && !_isDisplayingMessage)
            {
                // Audio without a transcript leaves nothing to show; it is dropped.
                Debug.LogWarning("[AIAgentLive] Reply audio arrived with no transcript — dropped");

                DestroyMessageAudioIfOwned();
                _isProcessing = false;
                if (_currentAIContext != AIAgentContext.None && !IsBackgroundMode) StartListening();
            }

            LogLiveTurnTelemetry("completed");
        }

        /// <summary>
        /// Ends the live reply on an interruption and ignores what the model still sends for it
        /// until the patient speaks again.
        /// </summary>
        private void AbortLiveReplyForInterrupt()
        {
            if (_live == null) return;
            // Nothing to abort when no reply is active and the widget is not playing the live
            // clip.
            if (!_liveReplyActive
                && (_liveClip == null || _messageAudio != _liveClip)) return;

            if (_liveReplyActive) EndLiveReply();
            // Stays set until the next input caption clears it in OnLiveInputTranscript.
            _liveIgnoreOutput = true;
        }

        /// <summary>
        /// Each call id is handled once: the action runs, and its result (or the section
        /// reference it staged) is returned to the session as the call's output.
        /// </summary>
        private void HandleLiveFunctionCall(AIAgentLiveProtocol.LiveEvent evt)
        {
            // The same call can be reported more than once (once as it streams and again in the
            // terminal event); the set's Add returning false drops the repeat, and an empty id is
            // never handled.
            if (string.IsNullOrEmpty(evt.CallId)
                || !LiveHandledCalls.Add(evt.CallId)) return; // the terminal event's duplicate

            // A tool call ends the patient's turn.
            if (_liveUserTurnOpen) CloseLiveUserTurn();

            StampLive(ref _liveToolAt);

            _liveBackendPending = true;
            // BackendDone arriving while this counter is above zero only clears the counter and
            // keeps the backend pending, so the response to this call's output has to finish
            // before the window closes.
            _liveCallsSinceDone++;
            _liveBackendEventAt = Time.realtimeSinceStartup;

            // The patient's words are committed before HandleActions runs, so the history has the
            // request ahead of whatever the action adds.
            CommitLiveUserText(); // the patient's request is on the record before the action runs

            string parameter = AIAgentRequestHelper.ExtractToolParameter(evt.Arguments);
            Debug.Log("[AIAgentLive] Tool call " + evt.Name + "(" + ConversationText.ForLog(parameter) + ")");

            // The session is captured before the action runs: an action can close or replace
            // _live, and the checks below compare against this snapshot.
            AIAgentLiveSession session = _live;
            bool executed = HandleActions(
                new System.Collections.Generic.List<(string name, string param)> { (evt.Name, parameter) },
                out bool screenChanged,
                out bool actionSent,
                out var executedNames);

            // A voice change leaves the old session speaking the wrong voice; no output is sent
            // for this call, because the session it belongs to is about to close.
            if (evt.Name == ChangeVoiceAction && executed
                && session != null && ReferenceEquals(session, _live) && _liveVoice != CurrentGPTLiveVoice)
            {
                // The confirmation is spoken on a new session in the new voice.
                ConfirmVoiceChangeInNewVoice();
                return;
            }

            // The reference for the Guide's next turn belongs to the section just opened; it is
            // detached before the tool result is formatted so nothing can adopt a stale one.
            AIAgentManager.StagedReference sectionRef = ConsumePendingReference();
            // The first executed name is reported; with none, the tool name from the call is used.
            string executedName = executedNames != null && executedNames.Count > 0
                ? executedNames[0] : evt.Name;
            string output = sectionRef.HasText
                ? sectionRef.SectionTitle + "\n" + sectionRef.Text
                : (executed ? "Executed" : "Failed") + ": " + executedName;

            // If the action closed or replaced the session, the output has no call to answer and
            // is not sent.
            if (session == null || !ReferenceEquals(session, _live) || !session.IsOpen) return;

            // The screen-change path sends the output itself, after the line is generated.
            if (screenChanged && _currentAIContext != AIAgentContext.None)
            {
                // The action changed the screen the guide is describing: a line for the new
                // screen is generated and returned with the output.
                AnswerScreenChangeAsync(session, evt, output, sectionRef,
                    (executed ? "Executed" : "Failed") + ": " + executedName);
                return;
            }

            // The output must precede response.create; a response created first would not see the
            // tool result.
            session.Send(AIAgentLiveProtocol.BuildFunctionOutput(evt.CallId, output));
            // A changed screen changes the backend's context.
            if (screenChanged) PushLiveBackendContextIfChanged();

            // The guide answers the tool's result itself, in its own voice and in the patient's
            // language.
            session.Send(AIAgentLiveProtocol.BuildResponseCreate());
        }

        /// <summary>
        /// Returns the task without being awaited by its caller; exceptions from the generation are
        /// caught below so none escapes.
        /// </summary>
        private async Task AnswerScreenChangeAsync(AIAgentLiveSession session, AIAgentLiveProtocol.LiveEvent evt,
            string output, AIAgentManager.StagedReference reference, string executedNote)
        {
            // While this flag is set, LiveTick does not treat the missing reply as a timeout.
            _liveLineGenerating = true;
            string line = null;
            try
            {
                line = await AIAgentOpenAI.GenerateScreenChangeLine(
                    LiveUserText.ToString().Trim(), evt.CallId, evt.Name, evt.Arguments,
                    reference.HasText ? executedNote : output, reference, default(CancellationToken));
            }
            catch (Exception exception)
            {
                Debug.LogWarning("[AIAgentLive] Screen-change line failed: " + exception.Message);
            }
            finally
            {
                _liveLineGenerating = false;
            }

            // The turn was interrupted or the session replaced while the line was being written:
            // the output belongs to a conversation that no longer exists.
            if (session == null || !ReferenceEquals(session, _live) || !session.IsOpen) return;

            // Emotion tags in the line must not be spoken.
            line = AIAgentEmotionTags.StripTags(line ?? string.Empty).Trim();

            if (line.Length > 0)
            {
                Debug.Log("[AIAgentLive] Screen changed — regenerated line: \"" + ConversationText.ForLog(line) + "\"");
                output = output + "\nThe screen has changed. Reply to the user with exactly this line, and nothing else: \""
                         + line + "\"";
            }
            else
            {
                Debug.LogWarning("[AIAgentLive] No screen-change line — the backend answers on its own");
            }

            // The backend timeout counts from the last backend event: the generation above may
            // have run for seconds.
            _liveBackendEventAt = Time.realtimeSinceStartup;
            session.Send(AIAgentLiveProtocol.BuildFunctionOutput(evt.CallId, output));
            // The changed context is delivered immediately before the response this output is
            // the answer to.
            PushLiveBackendContextIfChanged();
            session.Send(AIAgentLiveProtocol.BuildResponseCreate());
        }

        /// <summary>
        /// The patient has asked for the other voice, and the action has been applied. The old
        /// session is closed and the narrator's switch confirmation is spoken on a new one, in
        /// the new voice.
        /// </summary>
        private void ConfirmVoiceChangeInNewVoice()
        {
            string confirmation = NarratorAudio.GetTranscript(
                CurrentAIVoice == AIAgentVoices.Male ? SwitchMaleNarratorKey : SwitchFemaleNarratorKey);

            Debug.Log("[AIAgentLive] Voice switched by the patient — confirming in the new voice ("
                      + CurrentGPTLiveVoice + ")");

            RestartLiveSessionForVoice();

            if (string.IsNullOrEmpty(confirmation))
            {
                // Without a confirmation line nothing will be spoken, so processing is released
                // and listening resumes.
                _isProcessing = false;
                if (_currentAIContext != AIAgentContext.None && !IsBackgroundMode) StartListening();

                return;
            }

            SpeakThroughLive(confirmation);
        }

        /// <summary>
        /// The caption's delay behind the speech that produced it, where the backend reports it:
        /// the end of the captioned audio is matched against the moment that audio was sent.
        /// </summary>
        private void RecordLiveCaptionLag(AIAgentLiveSession session, int endMs)
        {
            // The first caption's delay is measured from the start of the listening window, and
            // only the first caption of an open turn sets it.
            if (_liveUserTurnOpen && _liveFirstCaptionMs < 0f)
                _liveFirstCaptionMs = (Time.realtimeSinceStartup - _liveListenStart) * 1000f;

            // TryGetAudioSentTime only resolves positions the session recorded as sent; a negative
            // endMs means the backend gave no position, and the lag statistics are left untouched.
            if (endMs < 0 || !session.TryGetAudioSentTime(endMs, out float sentAt)) return;

            float lag = (Time.realtimeSinceStartup - sentAt) * 1000f;

            _liveCaptionLagSum += lag;
            _liveCaptionLagCount++;
            if (lag > _liveCaptionLagMax) _liveCaptionLagMax = lag;
        }

        // The first one stands: a later occurrence of the same phase does not overwrite it.
        private void StampLive(ref float stamp)
        {
            // A stamp is set only while it is negative and a turn end is known, so the first
            // occurrence of a phase after a turn end is the one kept. Callers reset stamps to -1
            // to re-arm them.
            if (stamp < 0f && _liveTurnEndTime > 0f)
                stamp = Time.realtimeSinceStartup - _liveTurnEndTime;
        }

        #endregion
    }
}
