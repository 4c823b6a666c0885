using General.Debugging;
using General.Globals;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace AIAgent
{
    /// <summary>
    /// Deepgram Flux-General streaming STT. Audio streams over the wire while the player
    /// speaks. Turn logic is Flux's: one EndOfTurn per utterance (Update drafts are
    /// display-only).
    ///
    /// Silence contract: a session that detects no speech and gets no transcript before the
    /// speech timeout resolves as SILENCE (onSilence).
    ///
    /// Degradation: connect failure, mid-stream socket error, or no final inside the
    /// timeout resolves through <see cref="AIAgentDeepgram.TranscribeBatchAsync"/>
    /// from the locally captured audio.
    /// </summary>
    public static class AIAgentDeepgramStreaming
    {
        private const string WS_ENDPOINT = "wss://api.deepgram.com/v2/listen";
        // Flux end-of-turn knobs: confidence threshold and a bounded wait after speech stops.
        private const double EOT_THRESHOLD = 0.7;
        private const int EOT_TIMEOUT_MS = 2000;

        // ---- Word cap ----
        // If a transcript crosses this many words, the user is talking, not issuing one answer.
        // A capped turn is never SILENCE: an answer was heard.

        /// <summary>Words past which a turn is treated as done talking.</summary>
        public const int TURN_WORD_CAP = 50;

        private const float SPEECH_TIMEOUT_SECONDS = 15f;
        private const float MAX_RECORDING_SECONDS = 30f;
        private const float SILENCE_THRESHOLD = 0.02f;
        private const float SILENCE_DURATION_TO_END = 1.5f;

        private const int CONNECT_TIMEOUT_MS = 5000;
        private const int FINALIZE_TIMEOUT_MS = 4000;
        private const int GRACEFUL_CLOSE_TIMEOUT_MS = 1000;
        private const float NO_TRANSCRIPT_SILENCE_SECONDS = 4f;
        private const int MONITOR_TICK_MS = 100;
        private const int SEND_IDLE_MS = 20;

        // Stop seam for cancelling the streaming turn in flight.
        private static CancellationTokenSource _sessionCts;

        /// <summary>Stops the in-flight streaming turn (if any), discarding its audio.</summary>
        public static void StopIfActive()
        {
            CancellationTokenSource cts = _sessionCts;
            if (cts == null) return;
            _sessionCts = null;
            cts.Cancel();
            MicrophoneCapture.StopIfActive();
        }

        /// <summary>
        /// Builds the Flux-General stream URL. <paramref name="keytermQuery"/> is the
        /// pre-encoded "&amp;keyterm=..." block (empty → omitted). Pure.
        /// </summary>
        public static string BuildFluxUrl(int sampleRate, string languageHint, string keytermQuery)
        {
            return WS_ENDPOINT
                + "?model=flux-general-multi"
                + "&encoding=linear16"
                + $"&sample_rate={sampleRate}"
                + $"&language_hint={languageHint}"
                + $"&eot_threshold={EOT_THRESHOLD.ToString("F2", CultureInfo.InvariantCulture)}"
                + $"&eot_timeout_ms={EOT_TIMEOUT_MS}"
                + (keytermQuery ?? string.Empty);
        }

        // ---- Word cap helpers (pure) ----

        /// <summary>
        /// Counts whitespace-delimited words in a transcript.
        /// A null or blank transcript has no words.
        /// </summary>
        public static int CountWords(string transcript)
        {
            if (string.IsNullOrWhiteSpace(transcript))
                return 0;
            return transcript.Split(
                (char[])null,
                StringSplitOptions.RemoveEmptyEntries).Length;
        }

        /// <summary>
        /// True when a transcript has accumulated more than <see cref="TURN_WORD_CAP"/> words
        /// — the user is still talking, stop recording early and treat what they said as final.
        /// </summary>
        public static bool ExceedsTurnWordCap(string transcript)
        {
            return CountWords(transcript) > TURN_WORD_CAP;
        }

        /// <summary>
        /// Parses one Flux server text message into a turn signal. Pure — no socket.
        ///
        /// Shape (Flux TurnInfo):
        ///   {"type":"TurnInfo","event":"StartOfTurn"|"Update"|"EndOfTurn"|
        ///    "EagerEndOfTurn"|"TurnResumed", "turn_index":n,
        ///    "transcript":"...", "end_of_turn_confidence":0.91}
        /// </summary>
        public static FluxEvent ParseServerMessage(string json)
        {
            JObject root;
            try
            {
                root = JObject.Parse(json);
            }
            catch (Exception jsonException)
            {
                return new FluxEvent(FluxEventKind.Unparseable, jsonException.Message);
            }

            string type = (string)root["type"];
            if (type == "Error" || root["error"] != null)
            {
                string detail = (string)root["description"] ?? (string)root["message"]
                    ?? (string)root["error"] ?? "unspecified";
                return new FluxEvent(FluxEventKind.ServerError, detail);
            }

            if (type != "TurnInfo")
                return new FluxEvent(FluxEventKind.Ignored, null);

            string transcript = (string)root["transcript"] ?? string.Empty;
            switch ((string)root["event"])
            {
                case "Update":
                    return new FluxEvent(FluxEventKind.Draft, transcript);
                case "EndOfTurn":
                    return new FluxEvent(FluxEventKind.TurnEnded, transcript);
                default:
                    // StartOfTurn / EagerEndOfTurn / TurnResumed / unknown:
                    // never a turn boundary.
                    return new FluxEvent(FluxEventKind.Ignored, null);
            }
        }

        /// <summary>
        /// Builds the nova-3 stream URL. Same linear16 wire format as Flux; turn
        /// assembly differs (see <see cref="Nova3TurnAssembler"/>). <paramref name="language"/>
        /// is the raw ISO code ("fr"/"en-US"). Pure.
        /// </summary>
        public static string BuildNova3Url(int sampleRate, string language, string keytermQuery)
        {
            return "wss://api.deepgram.com/v1/listen"
                + "?model=nova-3"
                + $"&language={language}"
                + "&punctuate=true"
                + "&encoding=linear16"
                + $"&sample_rate={sampleRate}"
                + "&channels=1"
                + "&interim_results=true"
                + $"&endpointing={NOVA3_ENDPOINTING_MS}"
                + $"&utterance_end_ms={NOVA3_UTTERANCE_END_MS}"
                + (keytermQuery ?? string.Empty);
        }

        private const string NOVA3_WS_ENDPOINT = "wss://api.deepgram.com/v1/listen";
        private const int NOVA3_ENDPOINTING_MS = 1500;
        private const int NOVA3_UTTERANCE_END_MS = 2000;

        /// <summary>
        /// Drop-in streaming replacement for <see cref="AIAgentDeepgram.RecognizeSpeechAsync"/>.
        /// Same delegates. Capture runs for the whole utterance; audio frames feed the
        /// WebSocket as they arrive.
        /// </summary>
        public static async Task RecognizeSpeechAsync(
            Action<string> onInterimResult,
            Action<string> onFinalResult,
            Action<string> onError = null,
            Action onSilence = null,
            float? speechTimeoutOverrideSeconds = null,
            float? maxRecordingOverrideSeconds = null,
            StreamingModel model = StreamingModel.Flux)
        {
            if (string.IsNullOrEmpty(AISecrets.Deepgram_ApiKey))
            {
                onError?.Invoke("Deepgram API key not configured");
                return;
            }

            MicrophoneCapture capture = MicrophoneCapture.Instance;
            CancellationTokenSource sessionCts = new CancellationTokenSource();
            _sessionCts = sessionCts;
            CancellationToken ct = sessionCts.Token;

            ClientWebSocket ws = null;
            Action<byte[]> sink = null;
            bool releasedCapture = false;
            // Captured audio for the batch fallback.
            List<byte> sessionAudio = new List<byte>();
            Queue<byte[]> sendQueue = new Queue<byte[]>();
            string turnText = string.Empty;
            bool streamingFailed = false;
            string resultText = null;
            bool resultIsSilence = false;
            Exception fallbackError = null;
            string language = null;
            Task sendPumpTask = null;
            Nova3TurnAssembler nova3 = model == StreamingModel.Nova3 ? new Nova3TurnAssembler() : null;

            bool finalizing = false;
            bool fallbackStarted = false;

            // Chunks before the speech gate opens are kept in a short lookback and dumped
            // ahead of live audio the instant it opens, so the start of an answer is not lost.
            bool hasBufferedSpeech = false;
            MicrophoneCaptureCore.ChunkLookback bufferLookback = new MicrophoneCaptureCore.ChunkLookback(5);
            TaskCompletionSource<bool> outcome =
                new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

            float speechTimeoutSeconds = speechTimeoutOverrideSeconds ?? SPEECH_TIMEOUT_SECONDS;
            float maxRecordingSeconds = maxRecordingOverrideSeconds ?? MAX_RECORDING_SECONDS;

            void ResolveWith(string text)
            {
                if (outcome.Task.IsCompleted)
                    return;
                resultText = text;
                outcome.TrySetResult(true);
            }

            void ReleaseCaptureIfHeld()
            {
                if (sink != null) { capture.Unsubscribe(sink); sink = null; }
                // The mic is stopped only while this session still owns the stop seam; if
                // StopIfActive ran or a newer session replaced _sessionCts, that session's capture
                // is left running.
                if (!releasedCapture && ReferenceEquals(_sessionCts, sessionCts))
                { capture.StopCapture(); releasedCapture = true; }
            }

            // Degrade seam: streaming broke, but the audio is still arriving —
            // keep capturing and let the speech monitor batch-resolve the buffered audio.
            void DegradeToBatch(string where, Exception e)
            {
                // Runs once per session. It clears the queue and sets the flag that stops the sink
                // enqueuing, so the send pump exits and the queue cannot grow after the socket is
                // dead.
                if (streamingFailed || ct.IsCancellationRequested || outcome.Task.IsCompleted) return;
                streamingFailed = true;
                sendQueue.Clear();
                Debug.LogWarning($"[AIAgentDeepgramStreaming] Streaming failure ({where}): {e.Message} — batch fallback armed");
            }

            async Task StartBatchFallback(string reason)
            {
                if (fallbackStarted || outcome.Task.IsCompleted)
                    return;
                fallbackStarted = true;
                // Nothing ever crossed the amplitude gate, so there is no audio to upload; the
                // session resolves as silence without a network call.
                if (sessionAudio.Count == 0)
                {
                    resultIsSilence = true;
                    outcome.TrySetResult(true);
                    return;
                }

                Debug.LogWarning($"[AIAgentDeepgramStreaming] Batch fallback ({reason}) — {sessionAudio.Count} bytes");

                // Capture is stopped before the upload so sessionAudio stops growing while ToArray
                // copies it.
                ReleaseCaptureIfHeld();

                try
                {
                    ResolveWith(await AIAgentDeepgram.TranscribeBatchAsync(
                        sessionAudio.ToArray(), "nova-3", language,
                        AIAgentDeepgram.BuildKeytermQuery("nova-3", language),
                        capture.ActualSampleRate, false));
                }
                catch (Exception fallbackException)
                {
                    // A stop or another resolution may have landed during the upload; the error is
                    // recorded only if nothing settled the session first.
                    if (!outcome.Task.IsCompleted)
                    {
                        fallbackError = fallbackException;
                        outcome.TrySetResult(true);
                    }
                }
            }

            void ProcessServerText(string json)
            {
                FluxEvent ev = nova3 != null
                    ? nova3.Apply(json)
                    : ParseServerMessage(json);
                switch (ev.Kind)
                {
                    case FluxEventKind.Draft:
                        if (!string.IsNullOrWhiteSpace(ev.Text))
                        {
                            turnText = ev.Text.Trim();
                            onInterimResult?.Invoke(turnText);
                            
                            // Word cap: the user is talking, not issuing one
                            // answer — stop recording and commit this transcript.
                            if (!outcome.Task.IsCompleted && ExceedsTurnWordCap(turnText))
                            {
                                new TelemetryEvent("AITelemetry", "stt_word_cap")
                                    .Add("outcome", "word_cap")
                                    .Log(LogType.Log);
                                ResolveWith(turnText);
                            }
                        }
                        break;
                    case FluxEventKind.TurnEnded:
                        // An EndOfTurn with empty text falls back to the last draft, so words
                        // already shown to the player are not lost.
                        string final = string.IsNullOrWhiteSpace(ev.Text) ? turnText : ev.Text.Trim();
                        if (!string.IsNullOrEmpty(final))
                            ResolveWith(final);
                        // EndOfTurn with no text (shouldn't happen): keep capturing.
                        break;
                    case FluxEventKind.ServerError:
                        // Server errors degrade to batch in-session; the monitor resolves the buffered audio.
                        DegradeToBatch("server error", new Exception(ev.Text));
                        break;
                    case FluxEventKind.Unparseable:
                        Debug.LogWarning($"[AIAgentDeepgramStreaming] Unparseable server message: {ConversationText.ForLog(ev.Text)}");
                        break;
                }
            }

            async Task SendPumpAsync()
            {
                try
                {
                    // The pump also stops when finalizing is set, so no audio frame can be sent
                    // after the CloseStream message.
                    while (!ct.IsCancellationRequested && !streamingFailed
                           && !finalizing && !outcome.Task.IsCompleted
                           && ws.State == WebSocketState.Open)
                    {
                        if (sendQueue.Count == 0)
                        {
                            // Polls the queue every 20 ms; cancellation ends the wait with
                            // OperationCanceledException, which is caught below.
                            await Task.Delay(SEND_IDLE_MS, ct);
                            continue;
                        }
                        byte[] chunk = sendQueue.Dequeue();
                        await ws.SendAsync(new ArraySegment<byte>(chunk),
                            WebSocketMessageType.Binary, true, ct);
                    }
                }
                catch (OperationCanceledException) { /* normal: resolved or cancelled */ }
                catch (Exception sendException)
                {
                    DegradeToBatch("send", sendException);
                }
            }

            async Task ReceivePumpAsync()
            {
                byte[] buffer = new byte[16 * 1024];
                StringBuilder message = new StringBuilder();
                try
                {
                    while (!ct.IsCancellationRequested && ws.State == WebSocketState.Open)
                    {
                        message.Clear();
                        WebSocketReceiveResult result;
                        do
                        {
                            result = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), ct);
                            if (result.MessageType == WebSocketMessageType.Close)
                            {
                                // A close after finalize is expected. It resolves with the last
                                // draft, or with the batch upload if there is none. A close before
                                // finalize is treated as a stream failure.
                                if (!outcome.Task.IsCompleted)
                                {
                                    if (finalizing)
                                    {
                                        if (!string.IsNullOrEmpty(turnText))
                                            ResolveWith(turnText);
                                        else
                                            _ = StartBatchFallback("close after finalize, no transcript");
                                    }
                                    else
                                    {
                                        DegradeToBatch("server-close",
                                            new Exception("server closed the connection unexpectedly"));
                                    }
                                }
                                return;
                            }
                            // A text message can arrive in several frames; frames are joined until
                            // EndOfMessage before parsing. Every frame is decoded as UTF-8.
                            message.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
                        } while (!result.EndOfMessage);

                        ProcessServerText(message.ToString());
                    }
                }
                catch (OperationCanceledException) { /* session cancelled: expected stop */ }
                catch (Exception receiveException)
                {
                    DegradeToBatch("receive", receiveException);
                }
            }

            async Task SendCloseStreamAsync()
            {
                if (ws == null || ws.State != WebSocketState.Open)
                    return;
                try
                {
                    // Waiting for the send pump first keeps an audio SendAsync from overlapping
                    // the CloseStream send; ClientWebSocket allows one send at a time.
                    if (sendPumpTask != null)
                        await sendPumpTask;
                    // The goodbye gets its own one-second budget because the session token may
                    // already be cancelled here.
                    using (CancellationTokenSource closeCts = new CancellationTokenSource(GRACEFUL_CLOSE_TIMEOUT_MS))
                    {
                        byte[] closeMsg = Encoding.UTF8.GetBytes("{\"type\":\"CloseStream\"}");
                        await ws.SendAsync(new ArraySegment<byte>(closeMsg),
                            WebSocketMessageType.Text, true, closeCts.Token);
                        await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure,
                            string.Empty, closeCts.Token);
                    }
                }
                catch
                {
                    /* best-effort: the finally-block Dispose is the hard close */
                }
            }

            async Task GracefulFinalizeAsync()
            {
                try
                {
                    // Set before awaiting the pump, which makes the pump's loop exit on its next
                    // check.
                    finalizing = true;
                    if (sendPumpTask != null)
                        await sendPumpTask;
                    byte[] closeMsg = Encoding.UTF8.GetBytes("{\"type\":\"CloseStream\"}");
                    await ws.SendAsync(new ArraySegment<byte>(closeMsg),
                        WebSocketMessageType.Text, true, ct);

                    Task timeout = Task.Delay(FINALIZE_TIMEOUT_MS, ct);
                    // Waits up to 4 s for the server's final turn after CloseStream. Both a result
                    // and an external stop end the wait early.
                    if (await Task.WhenAny(outcome.Task, timeout) == timeout
                        && !outcome.Task.IsCompleted)
                    {
                        // No final arrived in time: keep the last draft if there is one,
                        // otherwise transcribe the buffered audio.
                        if (!string.IsNullOrEmpty(turnText))
                            ResolveWith(turnText);
                        else
                            await StartBatchFallback("finalize timeout");
                    }
                }
                catch (OperationCanceledException) { /* session cancelled externally */ }
                catch (Exception closeException)
                {
                    DegradeToBatch("finalize", closeException);
                    await StartBatchFallback("finalize failure");
                }
            }

            async Task SpeechTimeoutMonitorAsync()
            {
                // realtimeSinceStartup is used because it keeps counting when Time.timeScale is 0.
                float startTime = Time.realtimeSinceStartup;
                bool hasDetectedSpeech = false;
                float silenceStart = -1f;
                try
                {
                    while (!ct.IsCancellationRequested && !outcome.Task.IsCompleted)
                    {
                        await Task.Delay(MONITOR_TICK_MS, ct);

                        // Any tick at or above 0.02 amplitude counts as speech and resets the
                        // silence timer.
                        if (MicrophoneCapture.CurrentAmplitude >= SILENCE_THRESHOLD)
                        {
                            hasDetectedSpeech = true;
                            silenceStart = -1f;
                        }
                        else if (hasDetectedSpeech)
                        {
                            if (silenceStart < 0f)
                                silenceStart = Time.realtimeSinceStartup;
                            // End-of-speech from the local audio level: once streaming is
                            // degraded, resolve from the buffer via batch.
                            float silenceDuration = Time.realtimeSinceStartup - silenceStart;
                            // Once degraded, no server turn will come, so 1.5 s of local quiet
                            // after speech ends the turn through batch.
                            if (streamingFailed && silenceDuration >= SILENCE_DURATION_TO_END)
                            {
                                await StartBatchFallback("degraded end-of-speech");
                                return;
                            }
                            // Live but silent past the window with no transcript: no EndOfTurn
                            // will come — resolve from the buffer via batch.
                            if (!streamingFailed && silenceDuration >= NO_TRANSCRIPT_SILENCE_SECONDS
                                && string.IsNullOrEmpty(turnText))
                            {
                                await StartBatchFallback("no server transcript after speech");
                                return;
                            }
                        }

                        float elapsed = Time.realtimeSinceStartup - startTime;
                        // The silence timeout applies only if no speech was ever detected and no
                        // draft arrived. The default is 15 s from session start.
                        if (!hasDetectedSpeech && string.IsNullOrEmpty(turnText)
                            && elapsed >= speechTimeoutSeconds)
                        {
                            resultIsSilence = true;
                            outcome.TrySetResult(true);
                            return;
                        }

                        // The hard cap (30 s by default) applies even mid-speech: a healthy stream
                        // finalizes, a degraded one uploads.
                        if (elapsed >= maxRecordingSeconds)
                        {
                            if (!streamingFailed)
                                await GracefulFinalizeAsync();
                            else
                                await StartBatchFallback("max recording (degraded)");
                            return;
                        }
                    }
                }
                catch (OperationCanceledException) { /* session cancelled: expected stop */ }
            }

            try
            {
                await capture.StartCaptureAsync();
                // A StopIfActive during mic start-up ends the session here, before any socket is
                // opened.
                ct.ThrowIfCancellationRequested();

                // The user's language steers the language hint; each recording re-reads it.
                bool french = GlobalBehaviours.Global.UserSettings.PlayingUser?.Language
                    == General.Localization.Language.French;
                // Nova-3 takes the regional code ("fr"/"en-US"), while Flux takes the bare hint
                // ("fr"/"en"). The batch fallback uses the nova-3 form.
                language = french ? "fr" : "en-US";
                string hint = french ? "fr" : "en";

                string url;
                string modelName;
                string keytermQuery;
                if (model == StreamingModel.Nova3)
                {
                    modelName = "nova-3";
                    keytermQuery = AIAgentDeepgram.BuildKeytermQuery("nova-3", language);
                    url = BuildNova3Url(capture.ActualSampleRate, language, keytermQuery);
                }
                else
                {
                    modelName = "flux-general-multi";
                    keytermQuery = AIAgentDeepgram.BuildKeytermQuery("flux-general-multi", hint);
                    url = BuildFluxUrl(capture.ActualSampleRate, hint, keytermQuery);
                }

                Debug.Log($"[AIAgentDeepgramStreaming] Session start — rate={capture.ActualSampleRate} Hz, "
                          + $"model={modelName}, language={hint}, keyterms={(string.IsNullOrEmpty(keytermQuery) ? "(none)" : "set")}");

                // Speech chunks (with the lookback ahead of them) feed the batch fallback;
                // every chunk is queued for the live stream.
                sink = chunk =>
                {
                    // Once the gate opens it stays open, so quiet gaps after speech still reach
                    // the fallback buffer.
                    if (hasBufferedSpeech || MicrophoneCapture.CurrentAmplitude >= SILENCE_THRESHOLD)
                    {
                        if (!hasBufferedSpeech)
                        {
                            // Up to 5 pre-speech chunks are moved ahead of the first loud chunk,
                            // so the onset of the first word is kept.
                            hasBufferedSpeech = true;
                            foreach (byte[] buffered in bufferLookback.ChunksInOrder())
                                sessionAudio.AddRange(buffered);
                        }
                        sessionAudio.AddRange(chunk);
                    }
                    else
                        bufferLookback.Add(chunk);
                    // Once degraded the queue is dead; skip rather than grow unboundedly.
                    if (!streamingFailed)
                        sendQueue.Enqueue(chunk);
                };
                // The sink is attached before the socket connects, so audio captured during the
                // connect wait is queued and sent once the pump starts.
                capture.Subscribe(sink, true);

                ws = new ClientWebSocket();
                ws.Options.SetRequestHeader("Authorization", "Token " + AISecrets.Deepgram_ApiKey);
                try
                {
                    using (CancellationTokenSource connectCts =
                        CancellationTokenSource.CreateLinkedTokenSource(ct))
                    {
                        // The connect gets its own 5 s limit, linked to the session token so a
                        // stop also aborts it.
                        connectCts.CancelAfter(CONNECT_TIMEOUT_MS);
                        await ws.ConnectAsync(new Uri(url), connectCts.Token);
                    }
                }
                catch (Exception connectException) when (!ct.IsCancellationRequested)
                {
                    // Degraded mode: the batch path needs only the captured audio.
                    Debug.LogWarning($"[AIAgentDeepgramStreaming] Connect failed ({connectException.GetType().Name}) — "
                                     + $"degraded batch mode: {connectException.Message}");
                    // A failed connect does not end the session. Capture continues and the monitor
                    // later resolves through batch.
                    streamingFailed = true;
                    sendQueue.Clear();
                }

                if (!streamingFailed)
                {
                    // awaited before the close message is sent
                    sendPumpTask = SendPumpAsync();
                    _ = ReceivePumpAsync();
                }

                _ = SpeechTimeoutMonitorAsync();

                using (CancellationTokenRegistration stopRegistration =
                    ct.Register(() => outcome.TrySetResult(false)))
                {
                    bool ended = await outcome.Task;

                    ReleaseCaptureIfHeld();

                    // A cancelled session fires no callback; the caller that stopped it owns the
                    // follow-up.
                    if (ct.IsCancellationRequested)
                        return;

                    Debug.Log($"[AIAgentDeepgramStreaming] Session ended — transcribed={!string.IsNullOrEmpty(turnText)}, "
                              + $"streamingFailed={streamingFailed}, silence={resultIsSilence}, "
                              + $"fallbackFailed={fallbackError != null}");

                    if (fallbackError != null)
                    {
                        Debug.LogError($"[AIAgentDeepgramStreaming] STT terminal failure after fallback: {fallbackError.Message}");
                        // Terminal failure must reach the same UI settle path as batch STT.
                        Singleton<AIAgentManager>.Instance.HandleSTTFailure();
                        onError?.Invoke(fallbackError.Message);
                    }
                    else if (!resultIsSilence && !string.IsNullOrEmpty(resultText))
                        onFinalResult?.Invoke(resultText);
                    else
                        onSilence?.Invoke();

                    // Best-effort goodbye before the finally's dispose (graceful first).
                    await SendCloseStreamAsync();
                }
            }
            catch (Exception e)
            {
                // Start failure or uncaught setup issue.
                if (!sessionCts.IsCancellationRequested)
                    onError?.Invoke(e.Message);
            }
            finally
            {
                if (sink != null)
                    capture.Unsubscribe(sink);

                // Release the mic unless another session has taken over capture.
                if (!releasedCapture && ReferenceEquals(_sessionCts, sessionCts))
                    capture.StopCapture();

                try { ws?.Dispose(); } catch { /* best-effort */ }

                // The seam is cleared only if it still points at this session, so a session
                // started meanwhile stays stoppable.
                if (ReferenceEquals(_sessionCts, sessionCts))
                    _sessionCts = null;
                sessionCts.Dispose();
            }
        }

        /// <summary>One parsed server message from the Deepgram stream.</summary>
        public readonly struct FluxEvent
        {
            public FluxEvent(FluxEventKind kind, string text)
            {
                Kind = kind;
                // Text is never null, so callers can trim and test it without null checks.
                Text = text ?? string.Empty;
            }

            public FluxEventKind Kind { get; }
            public string Text { get; }
        }

        /// <summary>
        /// Deepgram nova-3 streaming STT — the alternative to Flux.
        ///
        /// nova-3 has no EndOfTurn: it flags <c>is_final</c> per segment and
        /// <c>speech_final</c> at an endpointing pause and <c>UtteranceEnd</c> at a longer
        /// silence. <see cref="Nova3TurnAssembler"/> accumulates final segments and declares a
        /// turn on speech_final or, as the fallback, UtteranceEnd — mapped into the same
        /// Draft/TurnEnded events as Flux.
        /// </summary>
        public class Nova3TurnAssembler
        {
            /// <summary>Applies one nova-3 server message; returns the mapped event
            /// (<see cref="FluxEventKind.TurnEnded"/> carries the assembled turn text).</summary>
            public FluxEvent Apply(string json)
            {
                JObject root;
                try
                {
                    root = JObject.Parse(json);
                }
                catch (Exception jsonException)
                {
                    return new FluxEvent(FluxEventKind.Unparseable, jsonException.Message);
                }

                string type = (string)root["type"];
                if (type == "Error" || root["error"] != null)
                {
                    string detail = (string)root["description"] ?? (string)root["message"] ?? (string)root["error"] ?? "unspecified";
                    return new FluxEvent(FluxEventKind.ServerError, detail);
                }

                if (type == "UtteranceEnd")
                {
                    // The silence fallback: only meaningful if words were accumulated.
                    if (_finalSegments.Count == 0)
                        return new FluxEvent(FluxEventKind.Ignored, null);
                    // UtteranceEnd with words ends the turn; an uncommitted interim partial is
                    // dropped from the text.
                    _partial = string.Empty;
                    return new FluxEvent(FluxEventKind.TurnEnded, Compose());
                }

                if (type != "Results")
                    return new FluxEvent(FluxEventKind.Ignored, null);

                string transcript = (string)root["channel"]?["alternatives"]?[0]?["transcript"] ?? string.Empty;
                bool isFinal = ((bool?)root["is_final"]) ?? false;
                bool speechFinal = ((bool?)root["speech_final"]) ?? false;

                if (isFinal)
                {
                    // Blank final segments are skipped, so a silent is_final adds no extra spaces
                    // to the turn.
                    if (!string.IsNullOrWhiteSpace(transcript))
                        _finalSegments.Add(transcript.Trim());
                    _partial = string.Empty;
                }
                else
                {
                    _partial = transcript;
                }

                // speech_final ends the turn only once a final segment exists; a pause before any
                // words continues as a draft or is ignored.
                if (speechFinal && _finalSegments.Count > 0)
                {
                    _partial = string.Empty;
                    return new FluxEvent(FluxEventKind.TurnEnded, Compose());
                }

                string display = Compose();
                if (!string.IsNullOrEmpty(display))
                    return new FluxEvent(FluxEventKind.Draft, display);
                return new FluxEvent(FluxEventKind.Ignored, null);
            }

            private string Compose()
            {
                // Example: finals ["hello", "there"] and partial "frie" compose to "hello there
                // frie".
                string composed = string.Join(" ", _finalSegments);
                if (!string.IsNullOrEmpty(_partial))
                    composed = string.IsNullOrEmpty(composed) ? _partial : composed + " " + _partial;
                return composed.Trim();
            }

            private readonly List<string> _finalSegments = new List<string>();
            private string _partial = string.Empty;
        }

        /// <summary>Live turn signal.</summary>
        public enum FluxEventKind
        {
            /// <summary>Keepalive/metadata we ignore.</summary>
            Ignored,
            /// <summary>Mid-turn transcript update (do NOT end the turn).</summary>
            Draft,
            /// <summary>Server EndOfTurn (or an assembled nova-3 turn) — end the turn now.</summary>
            TurnEnded,
            /// <summary>Server reported an error.</summary>
            ServerError,
            /// <summary>Not valid JSON (defensive).</summary>
            Unparseable,
        }

        /// <summary>Which streaming endpoint to run a session against.</summary>
        public enum StreamingModel { Flux, Nova3 }
    }
}
