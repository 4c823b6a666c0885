using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace AIAgent
{
    /// <summary>
    /// Wire format and audio math for the OpenAI Live WebSocket — pure functions
    /// with no Unity objects so the whole protocol is unit-testable.
    /// </summary>
    public static class AIAgentLiveProtocol
    {
        public const string Endpoint = "wss://api.openai.com/v1/live/sessions";
        public const string Model = "gpt-live-1";
        public const int SampleRate = 24000;
        public const int FrameMs = 100;        // 10 frames per second mirroring mode

        /// <summary>One base64-encoded frame of pure silence, cached.</summary>
        private static string _silenceFrame;

        private const float LimiterKnee = 0.8f; // 80% of full scale

        public struct SessionSettings
        {
            public string LiveInstructions;
            public string Voice;
            public string BackendModel;
            public string BackendInstructions;
            public string ToolsJson;
            public string ReasoningEffort;
        }

        public static string BuildSessionStart(SessionSettings settings)
        {
            var evt = new JObject
            {
                ["model"] = Model,
                ["instructions"] = settings.LiveInstructions ?? string.Empty,
                ["store"] = false,
                ["audio"] = new JObject
                {
                    ["format"] = new JObject { ["type"] = "audio/pcm", ["rate"] = SampleRate },
                    ["output"] = new JObject { ["voice"] = settings.Voice }
                },
                ["delegation"] = new JObject
                {
                    ["type"] = "responses",
                    ["responses"] = BuildResponsesConfig(settings)
                }
            };
            return Frame("session.start", "session", evt);
        }

        public static string BuildBackendUpdate(string backendInstructions, string toolsJson)
        {
            var responses = new JObject
            {
                ["instructions"] = backendInstructions ?? string.Empty,
                ["tools"] = ParseTools(toolsJson)
            };
            var session = new JObject { ["delegation"] = new JObject { ["type"] = "responses", ["responses"] = responses } };
            return Frame("session.update", "session", session);
        }

        public static string BuildAudioAppend(byte[] pcm16)
        {
            // Built by concatenation rather than JObject because base64 needs no escaping and this
            // runs for every mic frame.
            return "{\"type\":\"session.input_audio.append\",\"audio\":\"" + Convert.ToBase64String(pcm16) + "\"}";
        }

        public static string BuildFunctionOutput(string callId, string output)
        {
            var item = new JObject
            {
                ["type"] = "function_call_output",
                ["call_id"] = callId,
                ["output"] = output ?? string.Empty
            };
            return Frame("response.item.create", "item", item);
        }

        public static string BuildResponseCreate() => Frame("response.create");

        /// <summary>A commentary line for the live voice to speak.</summary>
        public static string BuildCommentary(string line)
        {
            return new JObject
            {
                ["type"] = "session.commentary.append",
                ["delegation_id"] = null,
                ["content"] = line ?? string.Empty
            }.ToString(Formatting.None);
        }

        public static string BuildClose() => Frame("session.close");

        /// <summary>Appends text to the session's instructions.</summary>
        public static string BuildInstructionsAppend(string content)
        {
            return new JObject
            {
                ["type"] = "session.instructions.append",
                ["delegation_id"] = null,
                ["content"] = content ?? string.Empty
            }.ToString(Formatting.None);
        }

        /// <summary>
        /// The keepalive frame — 100 ms of digital silence as base64 PCM16, the same size as
        /// one mirrored mic frame.
        /// </summary>
        public static string SilenceFrame => _silenceFrame ?? (_silenceFrame = BuildAudioAppend(new byte[SampleRate * 2 / 1000 * FrameMs]));

        public enum LiveEventKind
        {
            Ignored,
            SessionStarted,
            InputTranscript,
            OutputTranscript,
            OutputAudio,
            DelegationCreated,
            FunctionCall,
            BackendDone,
            BackendText,   // a plain assistant message item — a direct (chat) reply
            Error,
            SessionClosed,
            Unparseable
        }

        public readonly struct LiveEvent
        {
            public LiveEvent(LiveEventKind kind, string text = null, string callId = null, string name = null, string arguments = null, int endMs = -1)
            {
                Kind = kind;
                Text = text ?? string.Empty;
                CallId = callId;
                Name = name;
                Arguments = arguments;
                EndMs = endMs;
            }
            public LiveEventKind Kind { get; }
            public string Text { get; }
            public string CallId { get; }
            public string Name { get; }
            public string Arguments { get; }
            /// <summary>InputTranscript only: the end_ms the server reported, or -1.</summary>
            public int EndMs { get; }
        }

        public static LiveEvent ParseServerEvent(string json)
        {
            JObject msg;
            try { msg = JObject.Parse(json); }
            catch (Exception e) { return new LiveEvent(LiveEventKind.Unparseable, e.Message); }

            var type = (string)msg["type"] ?? string.Empty;
            switch (type)
            {
                case "session.started": return new LiveEvent(LiveEventKind.SessionStarted);
                case "session.closed": return new LiveEvent(LiveEventKind.SessionClosed);
                case "session.input_transcript.delta":
                    // A missing or null end_ms becomes -1, matching the EndMs default for other
                    // kinds.
                    return new LiveEvent(LiveEventKind.InputTranscript, (string)msg["delta"], endMs: (int?)msg["end_ms"] ?? -1);
                case "session.output_transcript.delta":
                    return new LiveEvent(LiveEventKind.OutputTranscript, (string)msg["delta"]);
                case "session.output_audio.delta":
                    return new LiveEvent(LiveEventKind.OutputAudio, (string)msg["delta"]);
                case "session.delegation.created":
                    return new LiveEvent(LiveEventKind.DelegationCreated);
                case "response.event":
                    return ParseBackendEvent(msg["event"] as JObject);
            }
            // Known types are matched first, so only unrecognized types reach the error test, and
            // a type ending in ".error" counts as an error.
            if (type == "error" || type.EndsWith(".error", StringComparison.Ordinal))
                return new LiveEvent(LiveEventKind.Error, ErrorMessage(msg, json));
            return new LiveEvent(LiveEventKind.Ignored);
        }

        private static LiveEvent ParseBackendEvent(JObject evt)
        {
            if (evt == null) return new LiveEvent(LiveEventKind.Ignored);
            var type = (string)evt["type"] ?? string.Empty;
            if (type == "error" || type == "response.failed")
                return new LiveEvent(LiveEventKind.Error, "backend: " + ErrorMessage(evt, evt.ToString(Formatting.None)));
            if (type == "response.done" || type == "response.completed")
                return new LiveEvent(LiveEventKind.BackendDone, (string)evt["response"]?["status"]);
            if (type != "response.output_item.done") return new LiveEvent(LiveEventKind.Ignored);

            if (!(evt["item"] is JObject item)) return new LiveEvent(LiveEventKind.Ignored);
            if ((string)item["type"] == "message")
            {
                // A non-streaming Responses message can arrive as several content parts. Concatenate
                // all of them so the complete reply is what lands in the transcript log.
                var text = new StringBuilder();
                if (item["content"] is JArray parts)
                    foreach (var part in parts) text.Append((string)part["text"]);
                return new LiveEvent(LiveEventKind.BackendText, text.ToString());
            }

            // Accept an item typed "function_call", and also a typeless item that carries both a
            // name and a call id, rather than silently dropping a real call.
            string itemType = (string)item["type"];
            string name = (string)item["name"];
            string callId = (string)item["call_id"];
            // Passes a typed "function_call" with a non-empty name, or an item with no type that
            // has both a name and a call id; everything else is ignored.
            if ((itemType != "function_call" && (itemType != null || name == null || callId == null)) || string.IsNullOrEmpty(name))
                return new LiveEvent(LiveEventKind.Ignored);
            // A missing arguments field becomes an empty JSON object so callers can always parse
            // it.
            return new LiveEvent(LiveEventKind.FunctionCall, callId: callId, name: name, arguments: (string)item["arguments"] ?? "{}");
        }

        private static string ErrorMessage(JObject msg, string fallback)
        {
            var error = msg["error"];
            // Message is preferred over code, and the raw event text is used when neither is
            // present.
            if (error is JObject errObj) return (string)errObj["message"] ?? (string)errObj["code"] ?? fallback;
            // Covers a plain string "error" field, then a top-level "message".
            return (string)error ?? (string)msg["message"] ?? fallback;
        }

        private static JObject BuildResponsesConfig(SessionSettings settings)
        {
            var responses = new JObject
            {
                ["model"] = settings.BackendModel,
                ["instructions"] = settings.BackendInstructions ?? string.Empty,
                ["tools"] = ParseTools(settings.ToolsJson),
                ["tool_choice"] = "auto",
                ["parallel_tool_calls"] = false
            };
            // The reasoning object is omitted entirely when no effort is set, rather than sent
            // with an empty value.
            if (!string.IsNullOrEmpty(settings.ReasoningEffort))
                responses["reasoning"] = new JObject { ["effort"] = settings.ReasoningEffort };
            return responses;
        }

        private static JArray ParseTools(string toolsJson)
            => !string.IsNullOrEmpty(toolsJson) ? JArray.Parse(toolsJson) : new JArray();

        private static string Frame(string type, string key = null, JToken payload = null)
        {
            var evt = new JObject { ["type"] = type };
            // A null payload still writes the key with a JSON null value.
            if (key != null) evt[key] = payload;
            return evt.ToString(Formatting.None);
        }

        /// <summary>
        /// The live model streams its spoken text in separate WebSocket deltas. Keep the
        /// transcript display-ready by not doubling whitespace between fragments and by
        /// inserting a space when a letter follows punctuation.
        /// </summary>
        public static void AppendTranscript(StringBuilder transcript, string delta)
        {
            if (string.IsNullOrEmpty(delta)) return;

            if (transcript.Length > 0)
            {
                char last = transcript[transcript.Length - 1];
                if (char.IsWhiteSpace(last))
                {
                    // Trimming can leave the delta empty, in which case nothing is added.
                    delta = delta.TrimStart();
                }
                else if (IsSentencePunctuation(last) && char.IsLetter(delta[0]))
                {
                    transcript.Append(' ');
                }
            }

            transcript.Append(delta);
        }

        // A non-speech tag is 1-24 non-whitespace characters in square brackets, e.g. "[muffled]".
        private static readonly Regex NonSpeechTag = new Regex(@"\s*\[[^\]\s]{1,24}\]", RegexOptions.Compiled);
        private static readonly Regex UnclosedTagTail = new Regex(@"\s*\[[^\]\s]{0,24}$", RegexOptions.Compiled);

        /// <summary>
        /// Removes the transcription model's standalone non-speech tags ("[muffled]", "[pause]",
        /// "[applause]"...) from a transcript.
        /// </summary>
        public static string StripNonSpeechTags(string transcript)
        {
            if (string.IsNullOrEmpty(transcript)) return transcript;
            // Whitespace before each tag is removed with it, so "a [pause] b" becomes "a b".
            var cleaned = NonSpeechTag.Replace(transcript, string.Empty);
            // A tag left unclosed at the end of the text ("[muffled") is dropped as well.
            cleaned = UnclosedTagTail.Replace(cleaned, string.Empty);
            // Leading whitespace left by a tag at the very start is trimmed.
            return cleaned.TrimStart();
        }

        private static bool IsSentencePunctuation(char c)
        {
            return c == '.' || c == '!' || c == '?' || c == ',' || c == ';' || c == ':' || c == '…';
        }

        /// <summary>
        /// Scale + soft limit in place. The region above 80% of full scale is compressed
        /// asymptotically: the knee value is continuous, the slope is 1 and it approaches full
        /// scale without reaching it, so the signal never hard-clips. Below 80% it is a pure
        /// multiply.
        /// </summary>
        public static void ApplyGain(float[] samples, float gain)
        {
            // A gain of exactly 1 skips the loop, so input already above the knee is not limited
            // in that case.
            if (gain == 1f) return;
            for (int i = 0; i < samples.Length; i++)
            {
                float s = samples[i] * gain;
                float a = Math.Abs(s);
                if (a > LimiterKnee)
                    s = Math.Sign(s) * (LimiterKnee + (1f - LimiterKnee) * (float)Math.Tanh((double)((a - LimiterKnee) / (1f - LimiterKnee))));
                samples[i] = s;
            }
        }

        /// <summary>Smoothstep (zero slope at both ends) ramp from 0 to 1 over <paramref name="count"/> samples.</summary>
        public static void FadeIn(float[] samples, int count)
        {
            count = Math.Min(count, samples.Length);
            for (int i = 0; i < count; i++)
                samples[i] *= Smoothstep((i + 1f) / (count + 1f));
        }

        /// <summary>
        /// Ramp from <paramref name="lastSample"/> down to 0 over <paramref name="count"/>
        /// samples — the buffer-starvation or interruption guard, so the output never drops
        /// from a high level straight to 0.
        /// </summary>
        public static float[] GuardFade(float lastSample, int count)
        {
            // Returns an empty array when count is 0; a negative count throws.
            var output = new float[count];
            for (int i = 0; i < count; i++)
                output[i] = lastSample * (1f - Smoothstep((i + 1f) / count));
            return output;
        }

        private static float Smoothstep(float t) => t * t * (3f - 2f * t);

        public static float[] Pcm16ToFloats(byte[] pcm16)
        {
            var floats = new float[pcm16.Length / 2];
            for (int i = 0; i < floats.Length; i++)
                floats[i] = (short)(pcm16[i * 2] | (pcm16[i * 2 + 1] << 8)) / 32768f;
            return floats;
        }

        /// <summary>
        /// Linear resampler for PCM16 audio. Interpolation runs in double so nothing clips on
        /// the way. Downsampling averages every source frame a target frame covers, since plain
        /// linear interpolation there would skip source samples and alias fast audio.
        /// </summary>
        public static byte[] ResamplePcm16(byte[] pcm16, int fromRate, int toRate)
        {
            // Invalid or equal rates return the same array instance rather than a copy.
            if (fromRate == toRate || fromRate <= 0 || toRate <= 0) return pcm16;

            int sourceFrames = pcm16.Length / 2;
            if (sourceFrames == 0) return pcm16;

            // The long cast keeps the product from overflowing on large buffers. Example: 48000
            // frames from 48000 Hz to 24000 Hz gives 24000 frames.
            int targetFrames = (int)((long)sourceFrames * toRate / fromRate);
            var output = new byte[targetFrames * 2];
            double step = (double)fromRate / toRate;
            bool downsampling = fromRate > toRate;

            for (int t = 0; t < targetFrames; t++)
            {
                double value;
                if (downsampling)
                {
                    // Box filter over the source span this target frame represents.
                    int start = (int)(t * step);
                    // Example at step 2: target 3 averages source frames 6 and 7.
                    int end = (int)((t + 1) * step);
                    // Guarantees at least one source frame, so the divide below is never by zero.
                    if (end <= start) end = start + 1;
                    if (end > sourceFrames) end = sourceFrames;

                    long sum = 0;
                    for (int i = start; i < end; i++) sum += Sample(pcm16, i);
                    value = (double)sum / (end - start);
                }
                else
                {
                    double position = t * step;
                    int index = (int)position;
                    double fraction = position - index;

                    // Indices clamp to the final frame so upsampling near the end repeats it
                    // instead of reading past the array.
                    short a = Sample(pcm16, Math.Min(index, sourceFrames - 1));
                    short b = Sample(pcm16, Math.Min(index + 1, sourceFrames - 1));
                    value = a + (b - a) * fraction;
                }

                short sample = (short)Math.Round(value); // average stays within 16-bit range
                output[t * 2] = (byte)(sample & 0xFF);
                output[t * 2 + 1] = (byte)((sample >> 8) & 0xFF);
            }

            return output;
        }

        private static short Sample(byte[] pcm16, int index)
            => (short)(pcm16[index * 2] | (pcm16[index * 2 + 1] << 8));
    }

    /// <summary>
    /// Reply-end rule: ends the reply after the mid-sentence silence while the agent's
    /// transcript is still mid-fragment, or after the sentence-end silence once its spoken
    /// text has ended on punctuation.
    /// </summary>
    public class AIAgentLiveReplyTracker
    {
        /// <summary>Below this peak a frame counts as silence.</summary>
        public const float VoiceThreshold = 0.02f;

        private readonly float _sentenceEndSilenceSeconds;
        private readonly float _midSentenceSilenceSeconds;
        private double _lastVoicedTime;

        public AIAgentLiveReplyTracker(float sentenceEndSilenceSeconds, float midSentenceSilenceSeconds)
        {
            _sentenceEndSilenceSeconds = sentenceEndSilenceSeconds;
            _midSentenceSilenceSeconds = midSentenceSilenceSeconds;
        }

        /// <summary>Whether the given transcript (after trimming) ends on sentence-ending punctuation, possibly wrapped in quotes/brackets.</summary>
        public static bool EndsSentence(string transcript)
        {
            if (string.IsNullOrEmpty(transcript)) return false;
            for (int i = transcript.Length - 1; i >= 0; i--)
            {
                char c = transcript[i];
                if (char.IsWhiteSpace(c) || c == '"' || c == '\'' || c == ')' || c == '”' || c == '’') continue;
                return c == '.' || c == '!' || c == '?' || c == '…';
            }
            return false;
        }

        public bool HasVoiced { get; private set; }

        public void Reset()
        {
            HasVoiced = false;
            _lastVoicedTime = 0;
        }

        /// <summary>Records a playback frame's peak; a frame at or above the voice threshold marks the agent as voiced.</summary>
        public bool Observe(float peak, double now)
        {
            // A frame below the threshold leaves the last voiced time unchanged, so silence keeps
            // accumulating.
            if (peak < VoiceThreshold) return false;
            HasVoiced = true;
            _lastVoicedTime = now;
            return true;
        }

        /// <summary>
        /// Whether the silence since the last voiced frame has lasted long enough, with the
        /// gap depending on whether the agent's spoken transcript ended on punctuation.
        /// </summary>
        public bool IsReplyOver(double now, string transcriptSoFar)
        {
            if (!HasVoiced) return false;
            // With settings such as 0.5 s sentence-end and 1.5 s mid-sentence, "Hello." ends after
            // 0.5 s of quiet but "Hello," waits 1.5 s.
            float silence = EndsSentence(transcriptSoFar) ? _sentenceEndSilenceSeconds : _midSentenceSilenceSeconds;
            // Nothing ends before the first voiced frame, however long the silence.
            return now - _lastVoicedTime >= silence;
        }
    }

    /// <summary>
    /// One Live WebSocket connection. Owns its socket, send queue, and reader task;
    /// connects once, then further events go through <see cref="Send"/> and server events
    /// surface on <see cref="EventReceived"/>.
    /// </summary>
    public sealed class AIAgentLiveSession
    {
        private const int CONNECT_TIMEOUT_MS = 8000;
        private const int CLOSE_TIMEOUT_MS = 1000;
        private const int RECEIVE_BUFFER_BYTES = 65536;

        private readonly ClientWebSocket _ws = new ClientWebSocket();
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        /// <summary>
        /// The queue is not thread-safe; callers and the send pump are expected to share one
        /// synchronization context, as in Unity's main thread.
        /// </summary>
        private readonly System.Collections.Generic.Queue<(string json, int audioMs)> _sendQueue = new System.Collections.Generic.Queue<(string, int)>();
        private readonly SemaphoreSlim _sendSignal = new SemaphoreSlim(0);

        // ~120 s of 100 ms mirrored audio frames.
        private const int SENT_AUDIO_HISTORY = 1200;
        private readonly System.Collections.Generic.Queue<(int endMs, float wallTime)> _sentAudio = new System.Collections.Generic.Queue<(int, float)>();
        private int _audioSentMs;

        /// <summary>High-water mark of the send queue depth.</summary>
        public int MaxQueueDepth { get; private set; }

        /// <summary>Resets <see cref="MaxQueueDepth"/> to the current queue depth.</summary>
        public void ResetQueueStats() => MaxQueueDepth = _sendQueue.Count;

        /// <summary>
        /// The wall time (seconds) at which the first sent audio frame whose cumulative end
        /// reached <paramref name="endMs"/> left the client. Only the last SENT_AUDIO_HISTORY
        /// frames are kept; audio older than that reports no match.
        /// </summary>
        public bool TryGetAudioSentTime(int endMs, out float wallTime)
        {
            // The scan runs oldest first and the ends only increase, so the first match is the
            // earliest frame covering endMs.
            foreach (var (frameEnd, time) in _sentAudio)
            {
                if (frameEnd >= endMs)
                {
                    wallTime = time;
                    return true;
                }
            }
            wallTime = 0;
            return false;
        }

        /// <summary>Parsed server events.</summary>
        public event Action<AIAgentLiveSession, AIAgentLiveProtocol.LiveEvent> EventReceived;
        public event Action<AIAgentLiveSession, string> Closed;

        /// <summary>
        /// Stays false until the start frame is queued, and becomes false as soon as Close or a
        /// shutdown runs.
        /// </summary>
        public bool IsOpen => _startQueued && !_closeRequested && _ws.State == WebSocketState.Open;

        private bool _closeRequested;
        private bool _startQueued;
        private bool _closedRaised;

        public async Task OpenAsync(string apiKey, string sessionStartJson)
        {
            _ws.Options.SetRequestHeader("Authorization", "Bearer " + apiKey);
            using (var connectCts = CancellationTokenSource.CreateLinkedTokenSource(_cts.Token))
            {
                // Bound the handshake so a stalled connect fails instead of hanging.
                connectCts.CancelAfter(CONNECT_TIMEOUT_MS);
                await _ws.ConnectAsync(new Uri(AIAgentLiveProtocol.Endpoint), connectCts.Token);
            }
            // The start frame is queued before the pump starts, so it is always the first message
            // sent.
            Send(sessionStartJson);
            _startQueued = true;
            // Neither task is awaited; each reports failure through Shutdown and the Closed event.
            SendPump();
            ReceiveLoop();
        }

        public void Send(string json) => Enqueue(json, audioMs: 0);

        /// <summary>
        /// A frame of mirrored mic audio. The session tallies the audio it sends and stamps
        /// each frame with its end time — see <see cref="TryGetAudioSentTime"/>.
        /// </summary>
        public void SendAudio(string json, int audioMs) => Enqueue(json, audioMs);

        private void Enqueue(string json, int audioMs)
        {
            if (_closeRequested || string.IsNullOrEmpty(json)) return;
            _sendQueue.Enqueue((json, audioMs));
            if (_sendQueue.Count > MaxQueueDepth) MaxQueueDepth = _sendQueue.Count;
            _sendSignal.Release();
        }

        public void Close()
        {
            if (_closeRequested) return;
            // The close frame goes into the queue directly because Enqueue drops everything once a
            // close is requested; queued frames still go out before it.
            _sendQueue.Enqueue((AIAgentLiveProtocol.BuildClose(), 0));
            _closeRequested = true;
            _sendSignal.Release();
        }

        private async Task SendPump()
        {
            var ct = _cts.Token;
            try
            {
                while (!ct.IsCancellationRequested)
                {
                    await _sendSignal.WaitAsync(ct);
                    // If the socket has left the Open state, queued frames stay unsent and the
                    // loop waits for the next signal.
                    while (_sendQueue.Count > 0 && _ws.State == WebSocketState.Open)
                    {
                        var (json, audioMs) = _sendQueue.Dequeue();
                        var bytes = Encoding.UTF8.GetBytes(json);
                        await _ws.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, endOfMessage: true, ct);
                        // Only audio frames are counted, so keepalive and control messages do not
                        // move the audio timeline.
                        if (audioMs > 0)
                        {
                            _audioSentMs += audioMs;
                            _sentAudio.Enqueue((_audioSentMs, UnityEngine.Time.realtimeSinceStartup));
                            while (_sentAudio.Count > SENT_AUDIO_HISTORY) _sentAudio.Dequeue();
                        }
                    }
                    if (_closeRequested && _sendQueue.Count == 0)
                    {
                        using (var closeCts = new CancellationTokenSource(CLOSE_TIMEOUT_MS))
                        {
                            // Close failures are swallowed because Shutdown follows regardless,
                            // bounded by the one-second timeout.
                            try { await _ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, closeCts.Token); }
                            catch (Exception) { }
                            Shutdown("closed by client");
                            return;
                        }
                    }
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception e) { Shutdown("send failed: " + e.Message); }
        }

        private async Task ReceiveLoop()
        {
            var ct = _cts.Token;
            var buffer = new byte[RECEIVE_BUFFER_BYTES];
            var message = new MemoryStream();
            try
            {
                while (!ct.IsCancellationRequested && _ws.State == WebSocketState.Open)
                {
                    var result = await _ws.ReceiveAsync(new ArraySegment<byte>(buffer), ct);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        Shutdown($"closed by server ({result.CloseStatus} {result.CloseStatusDescription})");
                        return;
                    }
                    message.Write(buffer, 0, result.Count);
                    if (result.EndOfMessage)
                    {
                        // GetBuffer avoids a copy; the length bound excludes unused capacity past
                        // the written bytes.
                        var json = Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length);
                        // Resetting the length reuses the stream for the next message without
                        // reallocating.
                        message.SetLength(0);
                        // Binary messages are assembled but then discarded.
                        if (result.MessageType == WebSocketMessageType.Text)
                            EventReceived?.Invoke(this, AIAgentLiveProtocol.ParseServerEvent(json));
                    }
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception e) { Shutdown("receive failed: " + e.Message); }
        }

        private void Shutdown(string reason)
        {
            _closeRequested = true;
            // Cancelling stops whichever loop did not call Shutdown.
            if (!_cts.IsCancellationRequested) _cts.Cancel();
            try { _ws.Dispose(); } catch { }
            // The Closed event is raised at most once, even when both loops fail.
            if (_closedRaised) return;
            _closedRaised = true;
            UnityEngine.Debug.Log("[AIAgentLive] Session ended — " + reason);
            Closed?.Invoke(this, reason);
        }
    }
}
