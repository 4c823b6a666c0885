/*
 * Captures microphone audio after speech begins and turns it into text through a remote
 * transcription endpoint, reporting interim text while the user talks and a final result, a
 * silence notice or an error at the end. A public static call reaches a lazily created persistent
 * component, which opens the microphone and then starts three concurrent workers. A timeout task
 * and a periodic-transcription task run on the thread pool, and a capture coroutine runs on the
 * main thread. The coroutine fills a shared PCM buffer under a lock and completes a task that the
 * starting method awaits. Once that task completes, the method either reuses the newest interim
 * text or sends the whole buffer once, wrapped as WAV in a multipart request.
 */
namespace AIAgent
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using General.Localization;
    using GlobalBehaviours;
    using Plugins.AudioSessionSetter;
    using UnityEngine;
    public class AIAgentWhisper : MonoBehaviour
    {
        // OpenAI API Configuration (loaded from AISecrets.cs)
        private const string REST_ENDPOINT = "https://api.openai.com/v1/audio/transcriptions";
        private const string MODEL = "whisper-1";
        /// <summary>
        /// Read from AISecrets on every access; a null or empty key makes RecognizeSpeechAsync
        /// report an error before any component or microphone is created.
        /// </summary>
        private static string OPENAI_API_KEY => AISecrets.OpenAI_ApiKey;

        // Recording configuration
        private const int SAMPLE_RATE = 16000;
        /// <summary>
        /// Mono; also used as the channel count when the WAV header is built.
        /// </summary>
        private const int CHANNELS = 1;
        /// <summary>
        /// At a 16000 Hz capture rate one chunk is 16000 × 100 / 1000 = 1600 samples, or 3200 bytes
        /// of 16-bit PCM; the same value paces the wait for speech and caps the microphone start-up
        /// polls.
        /// </summary>
        private const int AUDIO_CHUNK_MS = 100; // 100ms audio chunks for streaming detection
        /// <summary>
        /// Length of the looping microphone clip, so the read cursor wraps after this many seconds
        /// of samples.
        /// </summary>
        private const int AUDIO_BUFFER_SECONDS = 30; // Max recording duration
        /// <summary>
        /// Compared against the largest absolute sample in each chunk, on Unity's -1..1 float
        /// scale; a chunk peaking at or above it counts as speech.
        /// </summary>
        private const float SILENCE_THRESHOLD = 0.015f;
        private const float SILENCE_DURATION_TO_END = 0.8f; // 800ms of silence ends speech detection
        private const float SPEECH_TIMEOUT_SECONDS = 15f; // Max wait for speech to start
        private const float MAX_RECORDING_SECONDS = 30f; // Max total recording time
        private const float INTERIM_FIRST_DELAY_SECONDS = 0.25f; // Brief wait after speech onset before the first transcription
        private const float INTERIM_INTERVAL_SECONDS = 0.4f; // Interval between periodic transcriptions (interim results)

        private static AIAgentWhisper _instance;
        /// <summary>
        /// Looping ring buffer written by the microphone; set to null by StopMicrophone, which also
        /// ends the capture coroutine's loop.
        /// </summary>
        private AudioClip _microphoneClip;
        private string _micDevice;
        /// <summary>
        /// Guards _audioData and _preSpeechLookback, which the main-thread coroutine writes and
        /// thread-pool tasks snapshot.
        /// </summary>
        private readonly object _audioLock = new object();
        private CancellationTokenSource _cts;
        private bool _isRecognizing = false;
        /// <summary>
        /// Read cursor into the clip in samples, advanced one chunk at a time modulo the clip
        /// length.
        /// </summary>
        private int _lastAudioPosition = 0;
        private List<byte> _audioData;
        private const int AUDIO_LOOKBACK_CHUNKS = 5; // 5 chunks × 100 ms = 500 ms of pre-onset audio
        /// <summary>
        /// Holds up to AUDIO_LOOKBACK_CHUNKS chunks recorded before onset, so the first syllable,
        /// which may still be under the threshold, is not lost.
        /// </summary>
        private Queue<byte[]> _preSpeechLookback;
        private bool _lookbackFlushed;
        private float _silenceStartTime = 0f;
        private bool _isSilent = false;
        private bool _hasDetectedSpeech = false;
        private float _recordingStartTime = 0f;
        private bool _timedOut = false;
        private float _speechTimeoutSeconds;
        private float _maxRecordingSeconds;
        private int _captureSampleRate;
        private float _sessionPeakAmplitude;
        private Action<string> _onInterimResult;
        private string _language;
        /// <summary>
        /// Volatile because thread-pool responses write it and the awaiting method reads it after
        /// capture ends.
        /// </summary>
        private volatile string _lastInterimText;
        private TaskCompletionSource<bool> _recordingDoneTcs;
        private int _interimCallCounter; // incremented per dispatched chunk, not per arrived response
        private int _lastDisplayedInterimId; // callId of the last response written to the UI

        [Serializable]
        private class WhisperResponse { public string text; }

        /// <summary>
        /// Peak of the most recently processed chunk, readable by other code for a level meter;
        /// reset to zero when recognition stops.
        /// </summary>
        public static float CurrentAmplitude { get; private set; } = 0f;

        private static AIAgentWhisper Instance
        {
            get
            {
                // Created on first use and kept across scene loads; OnDestroy clears the static
                // reference so that a later call builds a fresh one.
                if (_instance == null)
                {
                    var go = new GameObject("AIAgentWhisper");
                    _instance = go.AddComponent<AIAgentWhisper>();
                    DontDestroyOnLoad(go);
                }
                return _instance;
            }
        }

        /// <summary>
        /// Stops any ongoing speech recognition.
        /// </summary>
        public static void StopIfActive()
        {
            _instance?.StopRecognition();
        }

        private void OnDestroy()
        {
            StopRecognition();
            // Only the registered instance clears the static field, so destroying some other copy
            // leaves the live one reachable.
            if (_instance == this)
            {
                _instance = null;
            }
        }

        /// <summary>
        /// Completes only after the session has ended; exactly one of onFinalResult, onSilence or
        /// onError is called unless StopRecognition ends the session from outside, in which case
        /// none is called.
        /// </summary>
        public static async Task RecognizeSpeechAsync(
            Action<string> onInterimResult,
            Action<string> onFinalResult,
            Action<string> onError = null,
            Action onSilence = null,
            float? speechTimeoutOverrideSeconds = null,
            float? maxRecordingOverrideSeconds = null)
        {
            if (string.IsNullOrEmpty(OPENAI_API_KEY))
            {
                onError?.Invoke("OpenAI API key not configured for Whisper STT");
                return;
            }

            await Instance.StartRecognitionInternal(onInterimResult, onFinalResult, onError, onSilence, speechTimeoutOverrideSeconds, maxRecordingOverrideSeconds);
        }

        private async Task StartRecognitionInternal(
            Action<string> onInterimResult,
            Action<string> onFinalResult,
            Action<string> onError,
            Action onSilence,
            float? speechTimeoutOverrideSeconds = null,
            float? maxRecordingOverrideSeconds = null)
        {
            // A second call cancels the first session, which releases its awaited task with false,
            // before this call resets the shared state for its own session.
            if (_isRecognizing)
            {
                Debug.LogWarning("[AIAgentWhisper] Recognition already in progress — stopping previous session");
                StopRecognition();
            }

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
            _lastInterimText = null;
            _captureSampleRate = 0;
            // Overrides apply to this session only; without them the 15 s speech wait and the 30 s
            // cap are used.
            _speechTimeoutSeconds = speechTimeoutOverrideSeconds ?? SPEECH_TIMEOUT_SECONDS;
            _maxRecordingSeconds  = maxRecordingOverrideSeconds ?? MAX_RECORDING_SECONDS;
            _sessionPeakAmplitude = 0f; // reset each session so the log reflects only this capture

            try
            {
                // Resolve the user's selected microphone via MicrophoneDevice (which
                // remembers a stable selection across GUIDs changing on re-enumeration).
                // Plain Microphone.Start("") uses Unity's native Windows default which
                // is frequently a virtual composite (Realtek Line-in, Stereo Mix) that
                // returns silent audio.
                _micDevice = MicrophoneDevice.ResolveCaptureDevice();

                Debug.Log($"[AIAgentWhisper] Starting STT capture — {MicrophoneDevice.DescribeSelection(_micDevice)}");
                if (!MicrophoneDevice.HasCaptureDevice)
                {
                    throw new Exception("No microphone device found");
                }

                // Tell Unity's audio mixer to open its Windows WASAPI session in
                // duplex (input+output) mode BEFORE Microphone.Start is called.
                AudioSessionSetter.SetAudioSessionForRecording();

                // Start microphone capture
                _microphoneClip = Microphone.Start(_micDevice, loop: true, AUDIO_BUFFER_SECONDS, SAMPLE_RATE);

                // Wait for microphone to initialize, but with a hard cap. Some devices
                // never report a non-zero position.
                int waitCount = 0;
                // Up to 100 polls spaced at least 10 ms apart, so a device that never advances its
                // position fails after roughly a second instead of blocking forever.
                const int MIC_INIT_TIMEOUT_MS = AUDIO_CHUNK_MS;
                while (Microphone.GetPosition(_micDevice) <= 0 && waitCount < MIC_INIT_TIMEOUT_MS)
                {
                    await Task.Delay(10);
                    waitCount++;
                }

                if (Microphone.GetPosition(_micDevice) <= 0)
                {
                    throw new Exception("Microphone failed to start");
                }

                // The actual capture rate the OS/driver granted may differ from SAMPLE_RATE.
                // Writing the WAV header with the wrong rate causes Whisper to mis-time the
                // audio and return empty/garbled transcripts. Read the rate from the clip.
                _captureSampleRate = _microphoneClip.frequency;
                // samplesPerChunk and the WAV header are both derived from this rate, so a zero or
                // negative value must stop the session here.
                if (_captureSampleRate <= 0)
                {
                    Debug.LogError($"[AIAgentWhisper] Mic reported invalid capture rate ({_captureSampleRate} Hz) — aborting STT");
                    throw new Exception($"Microphone reported invalid sample rate: {_captureSampleRate}");
                }
                Debug.Log($"[AIAgentWhisper] Mic capturing at {_captureSampleRate} Hz (requested {SAMPLE_RATE} Hz)");

                _recordingStartTime = Time.unscaledTime;
                _cts = new CancellationTokenSource();
                // Only French maps to "fr"; any other language, or no playing user, sends "en".
                _language = Global.UserSettings.PlayingUser?.Language == Language.French ? "fr" : "en";

                // The timeout and interim tasks need _cts to exist, so they must start after it is
                // created; the coroutine runs alongside them until one of them completes
                // _recordingDoneTcs.
                StartSpeechTimeout();
                StartPeriodicTranscription();
                StartCoroutine(CaptureAudioCoroutine());

                // Wait until speech + silence detected OR timeout OR max duration reached.
                await _recordingDoneTcs.Task;
                // StopRecognition sets _isRecognizing to false before it releases the task, so
                // this branch skips every callback and leaves cleanup to that call.
                if (!_isRecognizing) return; // cancelled externally (StopRecognition was called)
                // Ends this session's timeout and interim tasks so none of them outlive the capture.
                _cts?.Cancel();

                Debug.Log(
                    $"[AIAgentWhisper] STT capture ended — capturedRate={_captureSampleRate} Hz, " +
                    $"peakAmplitude={_sessionPeakAmplitude:F3} (speechThreshold={SILENCE_THRESHOLD}), " +
                    $"speechDetected={_hasDetectedSpeech}, timedOut={_timedOut}");
                StopMicrophone();
                AudioSessionSetter.SetAudioSession(); // restore render-only so music is never disrupted

                // Speech timeout — no speech detected within the configured window.
                if (_timedOut)
                {
                    StopRecognition();
                    onSilence?.Invoke();
                    return;
                }

                // If the newest dispatched chunk already delivered a real transcription, use
                // that interim as the authoritative final result.
                if (!string.IsNullOrEmpty(_lastInterimText) && _lastDisplayedInterimId == _interimCallCounter)
                {
                    onFinalResult?.Invoke(_lastInterimText);
                    return;
                }

                // No interim yet (very short utterance / fast user) — transcribe the
                // remaining buffer once.
                byte[] audioSnapshot;
                lock (_audioLock)
                {
                    // Empty only when no chunk crossed the threshold before capture ended, which
                    // is reported as silence.
                    if (_audioData.Count == 0)
                    {
                        StopRecognition();
                        onSilence?.Invoke();
                        return;
                    }
                    audioSnapshot = _audioData.ToArray();
                }

                // Network or HTTP failures thrown here reach the catch below and are reported
                // through onError.
                string result = await TranscribeAudioBytes(audioSnapshot, _language, _captureSampleRate);

                if (!string.IsNullOrEmpty(result))
                {
                    onFinalResult?.Invoke(result);
                }
                else
                {
                    StopRecognition();
                    onSilence?.Invoke();
                }
            }
            catch (Exception ex)
            {
                StopRecognition();
                onError?.Invoke(ex.Message);
            }
            finally
            {
                // Runs on every path, including the early returns, so a later call does not see a
                // stale active session.
                _isRecognizing = false;
            }
        }

        /// <summary>
        /// Runs on the main thread every 50 ms of real time and handles every complete chunk that
        /// has arrived since the last pass, so chunks are processed in bursts.
        /// </summary>
        private IEnumerator CaptureAudioCoroutine()
        {
            int samplesPerChunk = _captureSampleRate * AUDIO_CHUNK_MS / 1000;
            float[] floatBuffer = new float[samplesPerChunk];
            var waitTime = new WaitForSecondsRealtime(0.05f);

            while (_isRecognizing && _microphoneClip != null)
            {
                int currentPos = Microphone.GetPosition(_micDevice);

                // A negative position is treated as a lost device and stops capture without
                // completing the session task; the speech timeout or StopRecognition then ends the
                // session.
                if (currentPos < 0)
                {
                    break;
                }

                int totalSamples = _microphoneClip.samples;
                // Adding the clip length first keeps the result positive across the wrap; with
                // 480000 samples, a cursor at 479000 and a position at 100, (100 − 479000 +
                // 480000) % 480000 = 1100 samples available.
                int availableSamples = (currentPos - _lastAudioPosition + totalSamples) % totalSamples;

                while (availableSamples >= samplesPerChunk && _isRecognizing)
                {
                    float peak = 0f;
                    _microphoneClip.GetData(floatBuffer, _lastAudioPosition);
                    _lastAudioPosition = (_lastAudioPosition + samplesPerChunk) % totalSamples;
                    for (int i = 0; i < samplesPerChunk; i++)
                    {
                        float amp = Mathf.Abs(floatBuffer[i]);
                        if (amp > peak)
                        {
                            peak = amp;
                        }
                    }
                    CurrentAmplitude = peak;
                    if (peak > _sessionPeakAmplitude)
                    {
                        _sessionPeakAmplitude = peak;
                    }
                    // The chunk peak and the threshold are also passed to SpeechTiming on every
                    // chunk, including silent ones.
                    SpeechTiming.Observe(peak, SILENCE_THRESHOLD);
                    if (peak >= SILENCE_THRESHOLD)
                    {
                        if (!_hasDetectedSpeech)
                        {
                            _hasDetectedSpeech = true;
                        }
                        _isSilent = false;
                        _silenceStartTime = 0f;
                    }
                    else if (_hasDetectedSpeech)
                    {
                        // The first quiet chunk after speech starts the silence clock, and a later
                        // quiet chunk ends capture once 0.8 s of wall-clock time has passed; any
                        // loud chunk in between resets the clock.
                        if (!_isSilent)
                        {
                            _isSilent = true;
                            _silenceStartTime = Time.unscaledTime;
                        }
                        else if (Time.unscaledTime - _silenceStartTime >= SILENCE_DURATION_TO_END)
                        {
                            // The chunk that ends capture is not appended to the buffer, because
                            // the coroutine exits before the conversion below.
                            _recordingDoneTcs.TrySetResult(true);
                            yield break;
                        }
                    }

                    byte[] pcm16Bytes = new byte[samplesPerChunk * 2];
                    for (int i = 0; i < samplesPerChunk; i++)
                    {
                        // Clamped and scaled to a signed 16-bit value, then stored low byte first
                        // as WAV requires; 0.5 becomes 16383 (0xFF, 0x3F) and -1 becomes -32767
                        // (0x01, 0x80).
                        short sample = (short)(Mathf.Clamp(floatBuffer[i], -1f, 1f) * 32767);
                        pcm16Bytes[i * 2] = (byte)(sample & 0xFF);
                        pcm16Bytes[i * 2 + 1] = (byte)((sample >> 8) & 0xFF);
                    }

                    lock (_audioLock)
                    {
                        // Speech onset is set before this lock, so the onset chunk itself is
                        // appended right after the flushed lookback, in recording order.
                        if (_hasDetectedSpeech)
                        {
                            // Flush any buffered pre-speech chunks before the first
                            // post-onset chunk so Whisper receives a complete utterance.
                            if (!_lookbackFlushed)
                            {
                                while (_preSpeechLookback.Count > 0)
                                    _audioData.AddRange(_preSpeechLookback.Dequeue());
                                _lookbackFlushed = true;
                            }
                            _audioData.AddRange(pcm16Bytes);
                        }
                        else
                        {
                            _preSpeechLookback.Enqueue(pcm16Bytes);
                            // Keeps only the newest five chunks (500 ms at 100 ms each), dropping
                            // the oldest ones first.
                            while (_preSpeechLookback.Count > AUDIO_LOOKBACK_CHUNKS)
                                _preSpeechLookback.Dequeue();
                        }
                    }

                    // Checked only after a chunk is stored, so the cap is measured from when the
                    // microphone started, not from speech onset.
                    if (Time.unscaledTime - _recordingStartTime >= _maxRecordingSeconds)
                    {
                        _recordingDoneTcs.TrySetResult(true);
                        yield break;
                    }

                    // Uses the currentPos read before this loop began, so samples that arrived
                    // during the loop are left for the next pass.
                    availableSamples = (currentPos - _lastAudioPosition + totalSamples) % totalSamples;
                }

                yield return waitTime;
            }
        }

        /// <summary>
        /// Completes the session with false only if no chunk has crossed the threshold by the
        /// deadline; once capture ends, cancelling _cts drops the pending delay through the
        /// swallowed OperationCanceledException.
        /// </summary>
        private void StartSpeechTimeout()
        {
            var token = _cts.Token;
            _ = Task.Run(async () =>
            {
                try
                {
                    await Task.Delay((int)(_speechTimeoutSeconds * 1000), token);
                    if (!_hasDetectedSpeech)
                    {
                        _timedOut = true;
                        _recordingDoneTcs.TrySetResult(false);
                    }
                }
                catch (OperationCanceledException) { }
            });
        }

        /// <summary>
        /// Resends the whole buffer, not just new audio, every 0.4 s after speech begins, so each
        /// response covers the utterance so far and a later response replaces an earlier one.
        /// </summary>
        private void StartPeriodicTranscription()
        {
            _interimCallCounter = 0;
            _lastDisplayedInterimId = 0;
            var token = _cts.Token;

            _ = Task.Run(async () =>
            {
                try
                {
                    // Polls every 100 ms until the coroutine first sees speech or the session
                    // stops.
                    while (_isRecognizing && !_hasDetectedSpeech)
                    {
                        await Task.Delay(AUDIO_CHUNK_MS, _cts.Token);
                    }

                    // Don't dispatch the first transcription synchronously on speech detection.
                    // At that moment the buffer holds only ~80–100 ms of post-onset audio plus
                    // up to 500 ms of pre-onset lookback. A brief accumulation window gives
                    // the recognizer real words to transcribe.
                    await Task.Delay((int)(INTERIM_FIRST_DELAY_SECONDS * 1000), _cts.Token);

                    while (_isRecognizing && !token.IsCancellationRequested)
                    {
                        byte[] chunkToTranscribe = null;

                        lock (_audioLock)
                        {
                            // Snapshot the full buffer (pre-speech lookback + all post-onset
                            // chunks captured so far).
                            if (_audioData.Count > 0)
                                chunkToTranscribe = _audioData.ToArray();
                        }

                        if (chunkToTranscribe != null)
                        {
                            // Dispatch and continue immediately — do NOT await here.
                            // Late-arriving responses are dropped by the interlocked counter check.
                            int callId = Interlocked.Increment(ref _interimCallCounter);
                            byte[] snapshot = chunkToTranscribe;
                            _ = Task.Run(async () =>
                            {
                                try
                                {
                                    var c = await TranscribeAudioBytes(snapshot, _language, _captureSampleRate);
                                    // Empty responses and any response arriving after cancellation
                                    // are ignored, so late results cannot reach the interim
                                    // callback once capture has ended.
                                    if (!string.IsNullOrEmpty(c) && callId > _lastDisplayedInterimId && !token.IsCancellationRequested)
                                    {
                                        Interlocked.Exchange(ref _lastDisplayedInterimId, callId);
                                        _lastInterimText = c;
                                        _onInterimResult?.Invoke(c);
                                    }
                                }
                                catch (Exception) { }
                            });
                        }

                        await Task.Delay((int)(INTERIM_INTERVAL_SECONDS * 1000), _cts.Token);
                    }
                }
                catch (OperationCanceledException) { }
            });
        }

        /// <summary>
        /// Sends one WAV file with model, language and JSON response format fields, and returns the
        /// text field of the reply, or null if the reply has none; for error statuses the response
        /// call throws.
        /// </summary>
        private static async Task<string> TranscribeAudioBytes(byte[] pcmBytes, string language, int sampleRate)
        {
            byte[] wavBytes = PcmToWav(pcmBytes, sampleRate, CHANNELS);
            // The tick count in hex makes the boundary differ between calls.
            var boundary = "----WhisperBoundary" + DateTime.UtcNow.Ticks.ToString("x");
            var request = (HttpWebRequest)WebRequest.Create(REST_ENDPOINT);
            request.Method = "POST";
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            request.Headers["Authorization"] = "Bearer " + OPENAI_API_KEY;

            // The body is written and the stream is closed before the response is requested.
            using (var requestStream = await request.GetRequestStreamAsync())
            {
                WriteMultipartField(requestStream, boundary, "file", "audio.wav", "audio/wav", wavBytes);
                WriteMultipartTextField(requestStream, boundary, "model", MODEL);
                WriteMultipartTextField(requestStream, boundary, "language", language);
                WriteMultipartTextField(requestStream, boundary, "response_format", "json");
                // The leading CRLF ends the last field's value, and the trailing "--" marks the
                // end of the multipart body.
                var footer = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");
                await requestStream.WriteAsync(footer, 0, footer.Length);
            }

            using (var response = (HttpWebResponse)await request.GetResponseAsync())
            using (var responseStream = response.GetResponseStream())
            using (var reader = new StreamReader(responseStream, Encoding.UTF8))
            {
                string json = await reader.ReadToEndAsync();
                // Fields of the reply other than text are ignored by JsonUtility.
                var parsed = JsonUtility.FromJson<WhisperResponse>(json);
                return parsed?.text;
            }
        }

        /// <summary>
        /// Builds the standard 44-byte PCM header in front of the samples; at 16000 Hz mono 16-bit,
        /// byteRate is 32000 and blockAlign is 2.
        /// </summary>
        private static byte[] PcmToWav(byte[] pcmData, int sampleRate, int channels)
        {
            int bitsPerSample = 16;
            int byteRate = sampleRate * channels * bitsPerSample / 8;
            int blockAlign = channels * bitsPerSample / 8;

            using (var ms = new MemoryStream())
            using (var writer = new BinaryWriter(ms))
            {
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                // The RIFF size counts everything after this field: the remaining 36 header bytes
                // plus the data.
                writer.Write(36 + pcmData.Length);
                writer.Write(Encoding.ASCII.GetBytes("WAVE"));
                writer.Write(Encoding.ASCII.GetBytes("fmt "));
                // fmt chunk size 16 and format code 1 mark uncompressed PCM.
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)channels);
                writer.Write(sampleRate);
                writer.Write(byteRate);
                writer.Write((short)blockAlign);
                writer.Write((short)bitsPerSample);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(pcmData.Length);
                writer.Write(pcmData);
                return ms.ToArray();
            }
        }

        private static void WriteMultipartField(Stream stream, string boundary, string fieldName, string fileName, string contentType, byte[] data)
        {
            // Written as the first part, so it starts with the boundary line and no leading CRLF.
            string header = "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + fieldName
                + "\"; filename=\"" + fileName + "\"\r\nContent-Type: " + contentType + "\r\n\r\n";
            var hdrBytes = Encoding.UTF8.GetBytes(header);
            stream.Write(hdrBytes, 0, hdrBytes.Length);
            stream.Write(data, 0, data.Length);
        }

        private static void WriteMultipartTextField(Stream stream, string boundary, string fieldName, string value)
        {
            // Starts with a CRLF that ends the previous part's data, so the fields must follow the
            // file part.
            string part = "\r\n--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + fieldName + "\"\r\n\r\n" + value;
            var partBytes = Encoding.UTF8.GetBytes(part);
            stream.Write(partBytes, 0, partBytes.Length);
        }

        private void StopMicrophone()
        {
            // The clip reference is cleared even when no recording is running, which also ends the
            // capture coroutine's loop.
            if (!string.IsNullOrEmpty(_micDevice) && Microphone.IsRecording(_micDevice))
            {
                Microphone.End(_micDevice);
            }
            _microphoneClip = null;
        }

        /// <summary>
        /// Also safe to call when idle; each step is guarded or repeatable, and the fields cleared
        /// here are set up again by the next session.
        /// </summary>
        public void StopRecognition()
        {
            // Cleared first so that the coroutine, the interim loop and the awaiting method all
            // see the session as ended before the task below is released.
            _isRecognizing = false;
            CurrentAmplitude = 0f;
            _cts?.Cancel();
            StopMicrophone();
            StopAllCoroutines();
            // Releases an awaiting StartRecognitionInternal, which then sees _isRecognizing as
            // false and returns without any callback.
            _recordingDoneTcs?.TrySetResult(false);
            // Disposed only after Cancel, so tasks already holding its token observe cancellation
            // rather than a disposed source.
            _cts?.Dispose();
            _cts = null;

            // Restore render-only audio session regardless of how STT ended.
            AudioSessionSetter.SetAudioSession();
        }
    }
}
