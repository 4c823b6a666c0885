using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;

namespace AIAgent
{
    /// <summary>
    /// Speech-to-text client for young players. Captures microphone audio,
    /// sends periodic interim transcriptions while the player speaks, and a
    /// final batch transcription to Deepgram's REST endpoint once speech ends.
    /// </summary>
    public class AIAgentDeepgram : MonoBehaviour
    {
        // API endpoints
        private const string REST_ENDPOINT = "https://api.deepgram.com/v1/listen";

        // Audio configuration
        private const int SAMPLE_RATE = 16000;
        private const int CHANNELS = 1;

        // Model constants. Nova 3 is the default model for a session.
        public const string ModelNova2 = "nova-2";
        public const string ModelNova3 = "nova-3";
        public const string ModelFluxMulti = "flux-general-multi";

        private const int AUDIO_CHUNK_MS = 100; // Send audio in 100ms chunks
        /// <summary>
        /// At 16 kHz the looping clip holds 480000 samples, so the reader must poll within 30 s or
        /// unread audio is overwritten.
        /// </summary>
        private const int AUDIO_BUFFER_SECONDS = 30;

        // Speech detection constants
        //
        // SILENCE_THRESHOLD is the per-chunk peak amplitude at or above which
        // a chunk counts as speech; below it, the chunk counts as silence.
        // SILENCE_DURATION_TO_END is how long silence must last after speech
        // before capture ends.
        private const float SILENCE_THRESHOLD = 0.02f;
        private const float SILENCE_DURATION_TO_END = 1.5f;
        private const float SPEECH_TIMEOUT_SECONDS = 15f;
        private const float MAX_RECORDING_SECONDS = 30f;
        private const float INTERIM_FIRST_DELAY_SECONDS = 0.5f;
        private const float INTERIM_INTERVAL_SECONDS = 0.75f;
        private static AIAgentDeepgram _instance;
        private static string DEEPGRAM_API_KEY => AISecrets.Deepgram_ApiKey;

        // Microphone capture for the current recognition session, released
        // in StopRecognition().
        private AudioClip _microphoneClip;
        private string _micDevice;

        // Cancellation
        private CancellationTokenSource _cts;
        private bool _isRecognizing;
        private int _lastAudioPosition;

        // Audio data collection
        private List<byte> _audioData;
        /// <summary>
        /// At 100 ms per chunk, 5 chunks is about 500 ms of lead-in.
        /// </summary>
        private const int AUDIO_LOOKBACK_CHUNKS = 5; // ~500ms pre-speech lookback (5 × 100ms chunks)
        private Queue<byte[]> _preSpeechLookback;
        private bool _lookbackFlushed;
        private readonly object _audioLock = new object();

        // Silence tracking for endpoint detection
        private float _silenceStartTime;
        private bool _isSilent;
        private bool _hasDetectedSpeech;
        private float _recordingStartTime;
        private bool _timedOut;
        private float _speechTimeoutSeconds;
        private float _maxRecordingSeconds;

        // Sample rate of the microphone clip the coroutine actually reads from.
        // The device may not honour the requested 16 kHz, so chunk sizing and
        // the Deepgram query string both follow this value. Captured after
        // Microphone.Start.
        private int _captureSampleRate;

        // Peak amplitude observed across the session — diagnostic only.
        private float _sessionPeakAmplitude;

        // Interim transcription callback
        private Action<string> _onInterimResult;
        private string _language;

        // Chosen model for this session.
        private string _model;

        // Prebuilt "&keyterm=X&keyterm=Y" query fragment for the current
        // session — built once at session start by BuildKeytermQuery and
        // appended to every interim and final request.
        private string _keytermQuery;

        // Resolved when audio capture ends (speech end, timeout, hard ceiling
        // or stop).
        private TaskCompletionSource<bool> _recordingDoneTcs;

        // Ordering of interim results: only the newest finished call is shown.
        private int _interimCallCounter;
        private int _lastDisplayedInterimId;

        /// <summary>
        /// Continuously-updated peak amplitude of the microphone input, for
        /// UI such as a microphone indicator.
        /// </summary>
        public static float CurrentAmplitude { get; private set; }

        private static AIAgentDeepgram Instance
        {
            get
            {
                // Created lazily on first use and kept across scene loads, so a recognition
                // survives scene changes.
                if (_instance == null)
                {
                    var go = new GameObject("AIAgentDeepgram");
                    _instance = go.AddComponent<AIAgentDeepgram>();
                    DontDestroyOnLoad(go);
                }
                return _instance;
            }
        }

        /// <summary>
        /// Stop the active STT session if an instance exists; does nothing
        /// otherwise.
        /// </summary>
        public static void StopIfActive()
        {
            // Does nothing when no instance exists, so this never creates one.
            _instance?.StopRecognition();
        }

        private void OnDestroy()
        {
            StopRecognition();
            // Only the current singleton clears the static reference. A stray duplicate being
            // destroyed leaves it alone.
            if (_instance == this)
            {
                _instance = null;
            }
        }

        /// <summary>
        /// Start listening with a specific Deepgram model.
        /// </summary>
        /// <param name="onInterimResult">Callback for a periodically-refreshed batch transcript of all audio so far</param>
        /// <param name="onFinalResult">Callback for batch transcript after recording ends</param>
        /// <param name="onError">Callback for errors</param>
        /// <param name="onSilence">Callback for silence/no speech detected</param>
        /// <param name="speechTimeoutOverrideSeconds">Optional speech-detection timeout override. Null = use default.</param>
        /// <param name="maxRecordingOverrideSeconds">Optional max-recording-ceiling override. Null = use default.</param>
        /// <param name="model">Deepgram model.
        /// </param>
        public static async Task RecognizeSpeechAsync(
            Action<string> onInterimResult,
            Action<string> onFinalResult,
            Action<string> onError = null,
            Action onSilence = null,
            float? speechTimeoutOverrideSeconds = null,
            float? maxRecordingOverrideSeconds = null,
            string model = ModelNova3)
        {
            // The key is checked before the instance is touched, so a missing key never creates
            // the GameObject.
            if (string.IsNullOrEmpty(DEEPGRAM_API_KEY))
            {
                onError?.Invoke("Deepgram API key not configured");
                return;
            }

            await Instance.StartRecognitionInternal(
                onInterimResult, onFinalResult, onError, onSilence,
                speechTimeoutOverrideSeconds, maxRecordingOverrideSeconds,
                model);
        }

        private async Task StartRecognitionInternal(
            Action<string> onInterimResult,
            Action<string> onFinalResult,
            Action<string> onError,
            Action onSilence,
            float? speechTimeoutOverrideSeconds = null,
            float? maxRecordingOverrideSeconds = null,
            string model = ModelNova3)
        {
            // Starting while a session runs stops the earlier one first. Its pending await then
            // resolves and returns without callbacks.
            if (_isRecognizing)
            {
                Debug.LogWarning("[AIAgentDeepgram] Recognition already in progress — stopping previous session");
                StopRecognition();
            }

            // All per-session state is reset before capture starts, so nothing from the previous
            // answer leaks in.
            _isRecognizing = true;
            _audioData = new List<byte>();
            _preSpeechLookback = new Queue<byte[]>();
            _lookbackFlushed = false;
            _recordingDoneTcs = new TaskCompletionSource<bool>();
            _timedOut = false;
            _hasDetectedSpeech = false;
            _isSilent = false;
            _silenceStartTime = 0f;
            _lastAudioPosition = 0;
            _onInterimResult = onInterimResult;
            _model = model;
            _captureSampleRate = 0;
            _sessionPeakAmplitude = 0f;
            // A null override uses the default: 15 s to begin speaking and 30 s in total.
            _speechTimeoutSeconds = speechTimeoutOverrideSeconds ?? SPEECH_TIMEOUT_SECONDS;
            _maxRecordingSeconds = maxRecordingOverrideSeconds ?? MAX_RECORDING_SECONDS;

            try
            {
                // Resolve the microphone device.
                _micDevice = MicrophoneDevice.ResolveCaptureDevice();
                Debug.Log($"[AIAgentDeepgram] Starting STT capture — {MicrophoneDevice.DescribeSelection(_micDevice)}");

                if (!MicrophoneDevice.HasCaptureDevice)
                {
                    throw new Exception("No microphone device found");
                }

                // Switch the audio session to recording for the duration of
                // capture.
                Plugins.AudioSessionSetter.AudioSessionSetter.SetAudioSessionForRecording();

                // Start microphone recording
                _microphoneClip = Microphone.Start(_micDevice, true, AUDIO_BUFFER_SECONDS, SAMPLE_RATE);

                // Wait for recording to start
                int waitCount = 0;
                // The wait is bounded at 100 polls of 10 ms, about one second, before the
                // microphone counts as failed.
                while (Microphone.GetPosition(_micDevice) <= 0 && waitCount < AUDIO_CHUNK_MS)
                {
                    await Task.Delay(10);
                    waitCount++;
                }

                if (Microphone.GetPosition(_micDevice) <= 0)
                {
                    throw new Exception("Microphone failed to start");
                }

                // Use the clip's actual sample rate — see _captureSampleRate.
                _captureSampleRate = _microphoneClip.frequency;
                if (_captureSampleRate <= 0)
                {
                    Debug.LogError($"[AIAgentDeepgram] Mic reported invalid capture rate ({_captureSampleRate} Hz) — aborting STT");
                    throw new Exception($"Microphone reported invalid sample rate: {_captureSampleRate}");
                }
                Debug.Log($"[AIAgentDeepgram] Mic capturing at {_captureSampleRate} Hz (requested {SAMPLE_RATE} Hz)");

                _recordingStartTime = Time.unscaledTime;
                _cts = new CancellationTokenSource();

                // Only French maps to "fr". Any other language, or no playing user, uses "en-US".
                _language = GlobalBehaviours.Global.UserSettings.PlayingUser?.Language == General.Localization.Language.French ? "fr" : "en-US";
                // Keyterms are built once per session, so a knowledge change mid-session does not
                // affect that session's requests.
                _keytermQuery = BuildKeytermQuery(_model, _language);
                Debug.Log($"[AIAgentDeepgram] Session model={_model}, language={_language}, keyterms={(string.IsNullOrEmpty(_keytermQuery) ? "(none)" : _keytermQuery)}");

                // Start speech timeout detection. _recordingDoneTcs is resolved
                // by whichever fires first (speech end, timeout, hard ceiling,
                // or stop).
                StartSpeechTimeout();

                // Start continuous interim transcription
                StartPeriodicTranscription();

                // Start audio capture coroutine
                StartCoroutine(CaptureAudioCoroutine());

                // Block until capture ends.
                await _recordingDoneTcs.Task;

                // After the wait, a cleared flag means StopRecognition ran, whether from outside
                // or after a failure. In that case no callback is raised.
                if (!_isRecognizing)
                {
                    // StopRecognition was called externally; no final
                    // transcription.
                    return;
                }

                Debug.Log($"[AIAgentDeepgram] STT capture ended — capturedRate={_captureSampleRate} Hz, " +
                                 $"peakAmplitude={_sessionPeakAmplitude:F3} (speechThreshold={SILENCE_THRESHOLD}), " +
                                 $"speechDetected={_hasDetectedSpeech}, timedOut={_timedOut}");

                StopMicrophone();

                // Restore the ambient audio session before raising callbacks.
                Plugins.AudioSessionSetter.AudioSessionSetter.SetAudioSession();

                // A speech timeout (player never spoke) is the no-speech case:
                // fire onSilence, never onFinalResult.
                if (_timedOut)
                {
                    // The session is torn down before onSilence, so a handler that starts a new
                    // recognition finds no session running.
                    StopRecognition();
                    onSilence?.Invoke();
                    return;
                }

                // Speech-then-silence path (or hard ceiling). Finalize with the
                // audio captured from speech onset (plus the pre-speech lookback).
                byte[] audioBytes;
                lock (_audioLock)
                {
                    // Capture may end with nothing stored, for example at the ceiling before any
                    // speech. This is reported as silence, not sent.
                    if (_audioData.Count == 0)
                    {
                        StopRecognition();
                        onSilence?.Invoke();
                        return;
                    }
                    audioBytes = _audioData.ToArray();
                }

                string transcription = await TranscribeAudioBytes(audioBytes, _language, isInterim: false);

                // Capture has ended, so the pending speech timeout and interim loop stop here.
                _cts?.Cancel();

                // An empty or missing transcript is treated as no speech, not as an error.
                if (!string.IsNullOrEmpty(transcription))
                {
                    onFinalResult?.Invoke(transcription);
                }
                else
                {
                    StopRecognition();
                    onSilence?.Invoke();
                }
            }
            catch (AIHttpException terminalEx)
            {
                // Retries exhausted: stop the session, let the manager handle
                // the STT failure, and report the error.
                StopRecognition();
                Debug.LogError($"[AIAgentDeepgram] STT terminal failure after retries: {terminalEx.Message}");
                // Only exhausted HTTP retries reach the manager's failure handling. Other
                // exceptions are reported only through onError.
                General.Globals.Singleton<AIAgentManager>.Instance.HandleSTTFailure();
                onError?.Invoke(terminalEx.Message);
            }
            catch (Exception ex)
            {
                // Any other STT failure (microphone, capture, or response
                // parsing): stop the session and report the error.
                StopRecognition();
                onError?.Invoke(ex.Message);
            }
            finally
            {
                // The flag is cleared on every exit path, including success, where StopRecognition
                // is not called here.
                _isRecognizing = false;
            }
        }

        private IEnumerator CaptureAudioCoroutine()
        {
            // Sized in capture-rate samples, not SAMPLE_RATE.
            int samplesPerChunk = _captureSampleRate * AUDIO_CHUNK_MS / 1000;
            float[] floatBuffer = new float[samplesPerChunk];
            var waitTime = new WaitForSecondsRealtime(0.05f);

            while (_isRecognizing && _microphoneClip != null)
            {
                int currentPosition = Microphone.GetPosition(_micDevice);
                // A negative position means the device is no longer delivering audio, so the loop
                // ends without resolving the capture wait.
                if (currentPosition < 0)
                    break;

                int clipSampleCount = _microphoneClip.samples;
                // Distance from the last read position to the write head, wrapped around the
                // looping clip. For example, with a 480000-sample clip, a last read at 479900 and
                // a head at 100, this gives (100 - 479900 + 480000) % 480000 = 200 samples ready.
                int samplesAvailable = (currentPosition - _lastAudioPosition + clipSampleCount) % clipSampleCount;

                // Read only whole chunks. Any leftover samples stay in the clip until the next
                // poll, so the cursor never passes the write head.
                while (samplesAvailable >= samplesPerChunk && _isRecognizing)
                {
                    // Read audio data
                    _microphoneClip.GetData(floatBuffer, _lastAudioPosition);
                    // Wrap the read cursor with the clip length so it follows the looping
                    // microphone buffer.
                    _lastAudioPosition = (_lastAudioPosition + samplesPerChunk) % clipSampleCount;

                    // Calculate peak amplitude for THIS chunk only.
                    float chunkPeak = 0f;
                    for (int i = 0; i < samplesPerChunk; i++)
                    {
                        float amp = Mathf.Abs(floatBuffer[i]);
                        if (amp > chunkPeak) chunkPeak = amp;
                    }

                    // Stream the raw amplitude to any UI subscribers (mic indicator).
                    CurrentAmplitude = chunkPeak;

                    // Session-level peak — used for diagnostic logging only.
                    if (chunkPeak > _sessionPeakAmplitude)
                        _sessionPeakAmplitude = chunkPeak;

                    SpeechTiming.Observe(chunkPeak, SILENCE_THRESHOLD);

                    // Check for speech presence and silence for endpoint detection.
                    if (chunkPeak >= SILENCE_THRESHOLD)
                    {
                        // Speech detected
                        if (!_hasDetectedSpeech)
                        {
                            _hasDetectedSpeech = true;
                        }
                        // Reset silence tracking on any amplitude at or above threshold.
                        _isSilent = false;
                        _silenceStartTime = 0f;
                    }
                    else if (_hasDetectedSpeech)
                    {
                        // Below the speech threshold, after speech has begun:
                        // end capture once silence has lasted long enough.
                        if (!_isSilent)
                        {
                            _isSilent = true;
                            // The silence clock starts at the first quiet chunk. Any later loud
                            // chunk resets it, so only continuous silence ends capture.
                            _silenceStartTime = Time.unscaledTime;
                        }
                        else
                        {
                            float silenceDuration = Time.unscaledTime - _silenceStartTime;
                            // With 1.5 s of silence required, a child's short pause mid-answer
                            // does not cut the answer off.
                            if (silenceDuration >= SILENCE_DURATION_TO_END)
                            {
                                // Capture ends on this chunk before it is converted or stored, so
                                // the trailing silent chunk is not added.
                                _recordingDoneTcs.TrySetResult(true);
                                yield break; // Stop audio capture
                            }
                        }
                    }

                    // Convert to 16-bit PCM
                    byte[] chunk = new byte[samplesPerChunk * 2];
                    for (int i = 0; i < samplesPerChunk; i++)
                    {
                        float clampedSample = Mathf.Clamp(floatBuffer[i], -1f, 1f);
                        // The clamp keeps the product inside the short range: 1.0f gives 32767 and
                        // -1.0f gives -32767.
                        short sample = (short)(clampedSample * short.MaxValue);
                        // Low byte first, because the request declares encoding=linear16 and
                        // expects little-endian 16-bit samples.
                        chunk[i * 2] = (byte)(sample & 0xFF);
                        chunk[i * 2 + 1] = (byte)((sample >> 8) & 0xFF);
                    }

                    lock (_audioLock)
                    {
                        // Nothing reaches _audioData until speech is detected. Silence before
                        // speech is therefore never sent, apart from the lookback.
                        if (_hasDetectedSpeech)
                        {
                            // Flush the pre-speech lookback on the onset
                            // transition so the first syllables of speech reach
                            // Deepgram.
                            if (!_lookbackFlushed)
                            {
                                // The lookback is flushed before the onset chunk is added, so the
                                // audio stays in time order: up to 500 ms of lead-in, then the
                                // chunk that crossed the threshold.
                                while (_preSpeechLookback.Count > 0)
                                    _audioData.AddRange(_preSpeechLookback.Dequeue());
                                _lookbackFlushed = true;
                            }
                            _audioData.AddRange(chunk);
                        }
                        else
                        {
                            // Pre-speech ring buffer: keep last AUDIO_LOOKBACK_CHUNKS
                            // so the onset transition can flush them (see above).
                            _preSpeechLookback.Enqueue(chunk);
                            // The lookback holds at most AUDIO_LOOKBACK_CHUNKS chunks, so only the
                            // newest 500 ms before speech is kept, whatever the wait.
                            while (_preSpeechLookback.Count > AUDIO_LOOKBACK_CHUNKS)
                                _preSpeechLookback.Dequeue();
                        }
                    }

                    // Check maximum recording time (configurable per-activity)
                    if (Time.unscaledTime - _recordingStartTime >= _maxRecordingSeconds)
                    {
                        _recordingDoneTcs.TrySetResult(true);
                        yield break; // Stop audio capture
                    }

                    samplesAvailable -= samplesPerChunk;
                }

                yield return waitTime;
            }

        }

        private void StartSpeechTimeout()
        {
            _ = Task.Run(async () =>
            {
                try
                {
                    // The delay is cancelled through _cts when the session stops. Cancellation
                    // lands in the catch below, and no timeout is flagged.
                    await Task.Delay((int)(_speechTimeoutSeconds * 1000), _cts.Token);
                    // If speech has started, the timeout does nothing. Capture then ends on
                    // silence, the hard ceiling or a stop.
                    if (!_hasDetectedSpeech)
                    {
                        // Timeout — flagged separately from the final-result
                        // path so StartRecognitionInternal fires onSilence
                        // (not onFinalResult).
                        _timedOut = true;
                        // The result is false, and _timedOut makes the awaiting method take the
                        // silence path.
                        _recordingDoneTcs.TrySetResult(false);
                    }
                }
                catch (OperationCanceledException)
                {
                    // Normal - recording ended before timeout
                }
            });
        }

        private void StartPeriodicTranscription()
        {
            _interimCallCounter = 0;
            _lastDisplayedInterimId = 0;
            _ = Task.Run(async () =>
            {
                try
                {
                    // Wait for speech, then transcribe all audio captured so
                    // far at a fixed interval.
                    while (_isRecognizing && !_hasDetectedSpeech)
                    {
                        await Task.Delay(AUDIO_CHUNK_MS, _cts.Token);
                    }

                    // Wait half a second after speech onset so the first interim request has some
                    // speech in it.
                    await Task.Delay(500, _cts.Token);

                    // Both this loop and the delays stop once StopRecognition clears the flag or
                    // cancels _cts.
                    while (_isRecognizing && !_cts.Token.IsCancellationRequested)
                    {
                        byte[] snapshot;
                        lock (_audioLock)
                        {
                            if (_audioData.Count == 0)
                            {
                                snapshot = null;
                            }
                            else
                            {
                                // Each interim request sends the whole answer so far, not just new
                                // audio, so each interim transcript replaces the previous one.
                                snapshot = _audioData.ToArray();
                            }
                        }

                        if (snapshot != null)
                        {
                            // Assign an ordinal at scheduling time — the
                            // fire-and-forget Task.Run below may finish out of order
                            // when one HTTP call is slow.
                            int thisCallId = Interlocked.Increment(ref _interimCallCounter);
                            byte[] snapshotCopy = snapshot;
                            _ = Task.Run(async () =>
                            {
                                try
                                {
                                    string transcription = await TranscribeAudioBytes(snapshotCopy, _language, isInterim: true);
                                    if (string.IsNullOrEmpty(transcription))
                                    {
                                        // An empty interim result is ignored, so the last shown
                                        // text stays rather than being blanked.
                                        return;
                                    }
                                    // Only deliver if this call is newer than the
                                    // newest already delivered.
                                    if (thisCallId <= _lastDisplayedInterimId)
                                    {
                                        return;
                                    }
                                    Interlocked.Exchange(ref _lastDisplayedInterimId, thisCallId);
                                    _onInterimResult?.Invoke(transcription);
                                }
                                catch (Exception)
                                {
                                    // Interim errors are non-fatal — the next
                                    // interval transcribes fresh audio.
                                }
                            });
                        }

                        // Interim requests are scheduled every 750 ms, whether or not earlier ones
                        // have returned.
                        await Task.Delay(750, _cts.Token);
                    }
                }
                catch (OperationCanceledException)
                {
                    // Normal - recording stopped
                }
            });
        }

        /// <summary>
        /// Transcribes captured PCM bytes with the current session's model,
        /// keyterms and capture sample rate.
        /// </summary>
        private Task<string> TranscribeAudioBytes(byte[] audioBytes, string language, bool isInterim = false)
        {
            return TranscribeBatchAsync(audioBytes, _model, language, _keytermQuery, _captureSampleRate, isInterim);
        }

        /// <summary>
        /// Sends a full captured 16-bit PCM buffer to Deepgram and returns the
        /// transcript, or null when the response holds none.
        /// </summary>
        internal static async Task<string> TranscribeBatchAsync(
            byte[] audioBytes, string model, string language,
            string keytermQuery, int sampleRate, bool isInterim = false)
        {
            // Batch mode: pre-recorded audio in one POST. keytermQuery is the
            // fragment built once at session start (null when none applies).
            // sampleRate is the capture clip's actual rate.
            string url =
                $"{REST_ENDPOINT}?model={model}&language={language}" +
                $"&punctuate=true&encoding=linear16&" +
                $"sample_rate={sampleRate}&" +
                $"channels={CHANNELS}" +
                (keytermQuery ?? string.Empty);

            // Interim calls make a single attempt with logs suppressed; the
            // final transcription uses the default retry budget with
            // FinalAttemptTimeoutsMs.
            var request = new AIHttp.Request
            {
                Url = url,
                Body = audioBytes,
                ContentType = "application/octet-stream",
                AuthHeader = $"Token {DEEPGRAM_API_KEY}",
                Provider = "Deepgram",
                MaxAttemptsOverride = isInterim ? 1 : 0,
                SuppressLogs = isInterim,
                AttemptTimeoutsMs = isInterim ? null : FinalAttemptTimeoutsMs
            };

            string jsonResponse = await AIHttp.SendAsync(request);
            var response = JsonConvert.DeserializeObject<RestResponse>(jsonResponse);

            // Any missing level in the response gives null, which callers treat as no speech. Only
            // the first alternative of the first channel is used.
            if (response?.results?.channels != null &&
                response.results.channels.Length > 0 &&
                response.results.channels[0].alternatives != null &&
                response.results.channels[0].alternatives.Length > 0)
            {
                return response.results.channels[0].alternatives[0].transcript;
            }

            return null;
        }

        /// <summary>
        /// Per-attempt timeouts for the final transcription.
        /// </summary>
        private static readonly int[] FinalAttemptTimeoutsMs = { 4000, 8000, 16000 };

        /// <summary>
        /// Builds the "&amp;keyterm=" query-string fragment that biases
        /// recognition toward specific words: the product name plus the
        /// current activity knowledge's display names. Values are trimmed,
        /// URL-escaped and order-preserving, with case-insensitive duplicates
        /// removed.
        /// Returns null for models other than nova-3 and flux, for non-English
        /// nova-3 sessions, or when no term remains.
        /// </summary>
        internal static string BuildKeytermQuery(string model, string language)
        {
            // The prefix check is ordinal, so any flux model qualifies. nova-2 and unknown models
            // get no keyterms.
            bool isFlux = model != null && model.StartsWith("flux-", StringComparison.Ordinal);
            if (!isFlux && model != ModelNova3)
            {
                return null; // No-op for models without a keyterm param.
            }

            // Nova 3 keyterms are only sent for English sessions.
            if (!isFlux && (string.IsNullOrEmpty(language) || !language.StartsWith("en", StringComparison.OrdinalIgnoreCase)))
            {
                return null;
            }

            var terms = new List<string> { "TelmeVia" };

            // Without a manager or knowledge asset, only the product name is sent.
            AIAgentManager manager = General.Globals.Singleton<AIAgentManager>.Instance;
            SOActivityKnowledge knowledge = manager != null
                ? manager.ActivityKnowledge
                : null;
            if (knowledge != null)
            {
                terms.AddRange(knowledge.GetDisplayNames());
            }

            // A term colliding (case-insensitively) with an earlier one is skipped.
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var query = new StringBuilder();
            foreach (string raw in terms)
            {
                // Blank names are skipped and the rest trimmed before deduplication, so " telmevia
                // " collides with "TelmeVia".
                if (string.IsNullOrWhiteSpace(raw)) continue;
                string term = raw.Trim();
                if (!seen.Add(term)) continue; // Skip case collisions or dupes.
                // Escaping keeps spaces and symbols from breaking the query; "Red Ball" becomes
                // "Red%20Ball".
                query.Append("&keyterm=").Append(Uri.EscapeDataString(term));
            }

            // Null, not an empty string, when no term remains; the URL builder then appends
            // nothing.
            return query.Length > 0 ? query.ToString() : null;
        }

        private void StopMicrophone()
        {
            // End is only called while the device is recording, so repeated stops are harmless.
            if (!string.IsNullOrEmpty(_micDevice) && Microphone.IsRecording(_micDevice))
            {
                Microphone.End(_micDevice);
            }
            _microphoneClip = null;
        }

        public void StopRecognition()
        {
            // The flag is cleared first so the coroutine, the interim loop and the timeout all see
            // the stop before anything is released.
            _isRecognizing = false;
            CurrentAmplitude = 0f;

            // Cancel before dispose, so pending delays observe the cancellation instead of a
            // disposed source.
            _cts?.Cancel();
            StopMicrophone();

            // Stop the audio capture coroutine
            StopAllCoroutines();

            // Resolve the capture TCS if anyone is awaiting capture end.
            // TrySetResult is idempotent, so calling this from any path is safe.
            _recordingDoneTcs?.TrySetResult(false);

            _cts?.Dispose();
            _cts = null;

            // Restore the ambient audio session.
            Plugins.AudioSessionSetter.AudioSessionSetter.SetAudioSession();
        }

        // Internal REST response structures
        [Serializable]
        private class RestResponse
        {
            public RestResults results;
        }

        [Serializable]
        private class RestResults
        {
            public RestChannel[] channels;
        }

        [Serializable]
        private class RestChannel
        {
            public RestAlternative[] alternatives;
        }

        [Serializable]
        private class RestAlternative
        {
            public string transcript;
            public float confidence;
        }
    }
}
