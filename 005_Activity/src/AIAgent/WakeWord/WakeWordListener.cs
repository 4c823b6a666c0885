/*
 * Listens continuously on the microphone for a wake phrase and activates the AI agent when a
 * speech recognizer reports it. Each frame, Update asks ShouldBeListening whether capture is
 * allowed. It then either launches the asynchronous start sequence (microphone, model, recognizer,
 * worker) or tears everything down with StopCapture. While listening, the main thread copies new
 * samples from a looping one-second clip into pooled 200 ms chunks queued for a background worker.
 * On a hit the worker sets a volatile flag, which the next Update handles. A generation counter
 * lets a stop invalidate any start still awaiting, and failed microphone starts back off by
 * doubling delays.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;
using General;
using General.Globals;
using Plugins.AudioSessionSetter;
using UnityEngine;
using UnityEngine.Networking;

namespace AIAgent.WakeWord
{

    public sealed class WakeWordListener : MonoBehaviour
    {
        /// <summary>
        /// Lifecycle of capture: Idle until Update begins a start, Starting while StartCaptureAsync
        /// awaits, and Listening once the worker runs. StopCapture returns any state to Idle.
        /// </summary>
        private enum State
        {
            Idle,
            Starting,
            Listening
        }

        private const string ModelFolderName = "vosk-model-small-en-us-0.15";
        private const string ModelZipName = "vosk-model-small-en-us-0.15.zip";
        private const string ExtractionMarkerName = ".extracted";

        private const int MinMobileRamMegabytes = 3600;

        private const int RequestedSampleRate = 16000;
        private const int ChunkMs = 200;
        private const float ResumeDebounceSeconds = 0.75f;
        private const float DeviceCheckIntervalSeconds = 0.5f;

        private const int MicStartAttempts = 1;
        private const int MicStartRetryDelayMs = 150;
        private const float MicFailBackoffSeconds = 2f;
        private const float MicFailBackoffMaxSeconds = 30f;

        /// <summary>
        /// Full chunks of exactly _samplesPerChunk samples. PumpMicrophone enqueues them on the
        /// main thread and RecognitionWorker consumes them on its own thread.
        /// </summary>
        private readonly ConcurrentQueue<float[]> _pending = new ConcurrentQueue<float[]>();
        /// <summary>
        /// Pool of sample arrays shared by both threads and capped near eight by ReturnBuffer, so
        /// steady capture reuses arrays instead of allocating every frame.
        /// </summary>
        private readonly ConcurrentQueue<float[]> _freeBuffers = new ConcurrentQueue<float[]>();

        private State _state = State.Idle;
        private VoskWakeWordRecognizer _recognizer;
        private AudioClip _micClip;
        private string _micDevice;
        private int _captureRate;
        private int _lastReadPos;
        private int _samplesPerChunk;
        private float[] _accum;
        private int _accumCount;
        private Task _worker;
        private CancellationTokenSource _workerCts;
        /// <summary>
        /// Written by the worker thread and read and cleared by Update; volatile so the main thread
        /// sees the write without a lock. The hit detail strings are written before this flag is
        /// set.
        /// </summary>
        private volatile bool _hitDetected;
        private string _hitLogDetail;
        private string _hitMarkerDetail;
        /// <summary>
        /// Time when the agent was first seen idle, or -1 while it is busy or capture was just
        /// stopped; it drives the resume debounce in ShouldBeListening.
        /// </summary>
        private float _agentIdleSince = -1f;
        private float _nextDeviceCheck;
        private AIAgentManager _subscribedManager;
        private string _lastStatus;
        private float _nextHasDeviceCheck;
        private bool _hasCaptureDevice;
        private float _nextStartAttempt;
        /// <summary>
        /// Current backoff length in seconds; zero means no failure since the last successful start
        /// or re-enable.
        /// </summary>
        private float _startBackoff;
        /// <summary>
        /// Set when model lookup or recognizer setup fails or the start sequence throws. It blocks
        /// further starts until the setting is switched off and on again.
        /// </summary>
        private bool _startupFailed;
        /// <summary>
        /// The previous frame's setting value, used to detect the off-to-on edge.
        /// </summary>
        private bool _wasEnabled;
        /// <summary>
        /// Incremented by every start and every stop. A start sequence compares its captured value
        /// after each await and gives up once it no longer matches.
        /// </summary>
        private int _captureGeneration;

        /// <summary>
        /// Runs once before the first scene loads and creates one persistent host object, so the
        /// listener survives scene changes without being placed in any scene.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void Bootstrap()
        {
            var go = new GameObject("(Service) WakeWordListener");
            go.AddComponent<WakeWordListener>();
            DontDestroyOnLoad(go);
            Debug.Log("[WakeWord] Service bootstrapped (idle until opted in via AppSettings.WakeWordEnabled).");
        }

        /// <summary>
        /// Disabling the component drops the widget subscription and releases the microphone and
        /// recognizer.
        /// </summary>
        private void OnDisable()
        {
            UnsubscribeFromWidget();
            StopCapture();
        }

        private void Update()
        {
            bool listen = ShouldBeListening();

            // A start is only tried from Idle, after any backoff deadline and when
            // MicrophoneDevice allows it; while Starting, nothing new is launched.
            if (listen && _state == State.Idle)
            {
                if (Time.unscaledTime >= _nextStartAttempt && MicrophoneDevice.ShouldAttemptStart) BeginStartCapture();
            }
            else if (!listen && _state != State.Idle)
            {
                // This also covers Starting: StopCapture bumps the generation, so a start that is
                // still awaiting abandons itself.
                StopCapture();
            }

            if (_state == State.Listening)
            {
                // Every half second the resolved capture device is compared with the one in use.
                // On a change, capture stops and, with the state back at Idle, a later frame
                // restarts it on the new device.
                if (Time.unscaledTime >= _nextDeviceCheck)
                {
                    _nextDeviceCheck = Time.unscaledTime + DeviceCheckIntervalSeconds;
                    string currentDevice = MicrophoneDevice.ResolveCaptureDevice();
                    if (!string.Equals(currentDevice, _micDevice, StringComparison.Ordinal))
                    {
                        Debug.Log($"[WakeWord] Microphone changed ('{DeviceLabel(_micDevice)}' -> '{DeviceLabel(currentDevice)}') " +
                                  "— restarting capture on the new device.");
                        StopCapture();
                        // Returning here skips pumping a clip that was just released.
                        return;
                    }
                }

                PumpMicrophone();

                // The hit is handled here, so the manager call and the capture teardown happen on
                // the main thread rather than on the worker.
                if (_hitDetected)
                {
                    _hitDetected = false;
                    HandleWakeWordHit();
                }
            }
        }

        private static string DeviceLabel(string device) => string.IsNullOrEmpty(device) ? "default (OS)" : device;

        /// <summary>
        /// Decides once per frame whether capture may run, checking conditions in a fixed order
        /// from settings flags to the agent's busy state. The status logged through Block is
        /// therefore the earliest reason that applies.
        /// </summary>
        private bool ShouldBeListening()
        {
            var settings = Singleton<AppSettings>.HasInstantiated ? Singleton<AppSettings>.Instance : null;

            bool enabledNow = settings != null && settings.WakeWordEnabled;
            // On the off-to-on edge, a previous startup failure and any backoff are forgotten, so
            // toggling the setting retries from scratch.
            if (enabledNow && !_wasEnabled)
            {
                _startupFailed = false;
                ResetStartBackoff();
            }
            _wasEnabled = enabledNow;

            if (!enabledNow) return Block("setting off (AppSettings.WakeWordEnabled == false)");
            if (_startupFailed) return Block("start failed (see the earlier error) — not retrying until re-enabled");
            if (!IsSupportedOnThisDevice(out string supportReason)) return Block($"unsupported on this device — {supportReason}");
            if (MicrophoneDevice.MustDeferToExplicitMicUse) return Block("deferring to the first explicit voice use");
            if (!AIAgentManager.IsAgentActive) return Block("AI agent not active (not logged into an AI-enabled session, or AI mode Off)");
            if (!HasCaptureDeviceThrottled()) return Block("no microphone device available");

            EnsureSubscribedToWidget();
            var manager = Singleton<AIAgentManager>.Instance;
            // Listening, processing, generating or holding a message all count as busy and reset
            // the idle timer.
            if (manager == null || manager.IsListening() || manager.IsProcessing() ||
                manager.IsGeneratingResponse || manager.HasMessage())
            {
                _agentIdleSince = -1f;
                return Block("agent busy (widget open / listening / processing)");
            }

            if (_agentIdleSince < 0f) _agentIdleSince = Time.unscaledTime;
            // Example: the agent becomes idle at 10.0 s, so frames before 10.75 s return false
            // without logging and a quick close-and-reopen does not restart the microphone. A
            // listener that is already active skips this wait and is not stopped by it.
            if (_state != State.Listening && Time.unscaledTime - _agentIdleSince < ResumeDebounceSeconds)
            {
                return false;
            }

            Status("clear to listen");
            return true;
        }

        /// <summary>
        /// Logs the reason, only when it differs from the last status, and returns false so callers
        /// can return it directly.
        /// </summary>
        private bool Block(string reason)
        {
            Status("not listening — " + reason);
            return false;
        }

        private void Status(string status)
        {
            // The same status repeats every frame, so only changes are logged.
            if (status == _lastStatus) return;
            _lastStatus = status;
            Debug.Log("[WakeWord] " + status);
        }

        /// <summary>
        /// Caches MicrophoneDevice.HasCaptureDevice and refreshes it at most every half second.
        /// </summary>
        private bool HasCaptureDeviceThrottled()
        {
            if (Time.unscaledTime >= _nextHasDeviceCheck)
            {
                _nextHasDeviceCheck = Time.unscaledTime + DeviceCheckIntervalSeconds;
                _hasCaptureDevice = MicrophoneDevice.HasCaptureDevice;
            }
            return _hasCaptureDevice;
        }

        /// <summary>
        /// Marks the start as in progress before launching the async sequence without awaiting it,
        /// so Update does not launch a second one on the next frame.
        /// </summary>
        private void BeginStartCapture()
        {
            _state = State.Starting;
            int generation = ++_captureGeneration;
            StartCaptureAsync(generation);
        }

        /// <summary>
        /// Returns to Idle only when no later start or stop has happened since this sequence began;
        /// otherwise the state belongs to the newer one and is left alone.
        /// </summary>
        private void AbortStartIfCurrent(int generation)
        {
            if (generation == _captureGeneration && _state == State.Starting)
            {
                _state = State.Idle;
            }
        }

        /// <summary>
        /// Doubles the delay after each failure, starting at 2 s and capped at 30 s: 2, 4, 8, 16,
        /// 30, 30 and so on.
        /// </summary>
        private void ScheduleStartBackoff()
        {
            _startBackoff = _startBackoff <= 0f
                ? MicFailBackoffSeconds
                : Mathf.Min(_startBackoff * 2f, MicFailBackoffMaxSeconds);
            _nextStartAttempt = Time.unscaledTime + _startBackoff;
            Debug.LogWarning($"[WakeWord] Microphone start failed; backing off {_startBackoff:0.#}s before retrying.");
        }

        private void ResetStartBackoff()
        {
            _startBackoff = 0f;
            _nextStartAttempt = 0f;
        }

        /// <summary>
        /// Runs the start sequence: microphone, model path, recognizer, a final eligibility check,
        /// then the worker. After every await it compares the generation. A mismatch means
        /// StopCapture ran meanwhile, so the sequence exits and disposes any recognizer it created
        /// but never stored. A microphone failure schedules backoff, while a missing model or a
        /// recognizer failure sets _startupFailed instead.
        /// </summary>
        private async Task StartCaptureAsync(int generation)
        {
            try
            {
                if (!await StartMicrophoneAsync(generation))
                {
                    // Backoff is scheduled only for the current generation, so a stale failure
                    // does not delay a newer attempt.
                    if (generation == _captureGeneration) ScheduleStartBackoff();
                    AbortStartIfCurrent(generation);
                    return;
                }
                if (generation != _captureGeneration) return;

                string modelPath = await ResolveModelPathAsync();
                if (generation != _captureGeneration) return;
                if (modelPath == null)
                {
                    _startupFailed = true;
                    ReleaseMicrophone();
                    AbortStartIfCurrent(generation);
                    return;
                }

                var recognizer = new VoskWakeWordRecognizer(null);
                bool ok = await recognizer.InitializeAsync(modelPath, RequestedSampleRate);
                if (generation != _captureGeneration)
                {
                    recognizer.Dispose();
                    return;
                }
                if (!ok)
                {
                    _startupFailed = true;
                    recognizer.Dispose();
                    ReleaseMicrophone();
                    AbortStartIfCurrent(generation);
                    return;
                }

                // Conditions may have changed during the awaits, so they are checked again before
                // anything is committed to fields.
                if (!ShouldBeListening())
                {
                    recognizer.Dispose();
                    ReleaseMicrophone();
                    AbortStartIfCurrent(generation);
                    return;
                }

                _recognizer = recognizer;
                // Chunk size in samples: at 16000 Hz, 16000 * 200 / 1000 = 3200 samples per chunk.
                _samplesPerChunk = _captureRate * ChunkMs / 1000;
                _accum = new float[_samplesPerChunk];
                _accumCount = 0;
                // Reading starts at the current write position, so audio recorded while the model
                // loaded is skipped.
                _lastReadPos = Microphone.GetPosition(_micDevice);
                _hitDetected = false;
                _nextDeviceCheck = Time.unscaledTime + DeviceCheckIntervalSeconds;

                // The worker gets its own token so StopCapture can cancel it and then wait for it.
                _workerCts = new CancellationTokenSource();
                var token = _workerCts.Token;
                _worker = Task.Run(() => RecognitionWorker(token));

                _state = State.Listening;
                ResetStartBackoff();
                Debug.Log("[WakeWord] Listening for \"hey Telmevia\" — " + MicrophoneDevice.DescribeSelection(_micDevice));
            }
            catch (Exception e)
            {
                // An exception also disables retries until the setting is re-enabled, and
                // StopCapture cleans up whatever was acquired.
                _startupFailed = true;
                Debug.LogError($"[WakeWord] Failed to start capture: {e}");
                StopCapture();
            }
        }

        /// <summary>
        /// Resolves the device, sets the audio session for recording and starts a looping
        /// one-second clip at 16000 Hz. A clip reporting no samples or no frequency is released and
        /// treated as a failed start. Success or failure is reported to MicrophoneDevice. A capture
        /// rate that differs from the requested one is logged as an error, but the method still
        /// returns true.
        /// </summary>
        private async Task<bool> StartMicrophoneAsync(int generation)
        {
            _micDevice = MicrophoneDevice.ResolveCaptureDevice();

            for (int attempt = 1; attempt <= MicStartAttempts; attempt++)
            {
                AudioSessionSetter.SetAudioSessionForRecording();

                // The clip loops, so the microphone overwrites it like a ring and PumpMicrophone
                // has to read it within one second.
                _micClip = Microphone.Start(_micDevice, true, 1, RequestedSampleRate);
                if (_micClip != null && (_micClip.samples <= 0 || _micClip.frequency <= 0))
                {
                    Debug.LogWarning($"[WakeWord] Mic clip degenerate (samples={_micClip.samples}, " +
                                     $"frequency={_micClip.frequency}) — treating as failed start.");
                    ReleaseMicrophone();
                }
                if (_micClip != null)
                {
                    MicrophoneDevice.ReportStartSuccess();
                    _captureRate = _micClip.frequency;
                    if (_captureRate != RequestedSampleRate)
                    {
                        Debug.LogError("[WakeWord] Mic is capturing at " + _captureRate + " Hz but the recognizer " +
                                       "was built for " + RequestedSampleRate + " Hz — recognition will silently fail.");
                    }
                    return true;
                }

                if (attempt < MicStartAttempts)
                {
                    await Task.Delay(MicStartRetryDelayMs);
                    // A stop during the delay changes the generation and ends the attempts.
                    if (generation != _captureGeneration) return false;
                }
            }

            Debug.LogWarning($"[WakeWord] Microphone.Start returned null after {MicStartAttempts} attempt(s) " +
                             "(device: " + DeviceLabel(_micDevice) + ").");
            MicrophoneDevice.ReportStartFailure();
            return false;
        }

        /// <summary>
        /// Ends recording only if the device is still recording, drops the clip and switches the
        /// audio session back out of recording mode.
        /// </summary>
        private void ReleaseMicrophone()
        {
            if (Microphone.IsRecording(_micDevice)) Microphone.End(_micDevice);
            _micClip = null;
            AudioSessionSetter.SetAudioSession();
        }

        /// <summary>
        /// Copies the samples written since the last read and regroups them into fixed-size chunks;
        /// a partial chunk stays in _accum until later frames complete it.
        /// </summary>
        private void PumpMicrophone()
        {
            if (_micClip == null) return;

            int pos = Microphone.GetPosition(_micDevice);
            if (pos < 0) return;

            int len = _micClip.samples;
            if (len <= 0)
            {
                Debug.LogWarning("[WakeWord] Mic clip has no samples (audio device reset?) — restarting capture.");
                StopCapture();
                return;
            }
            // Distance from the last read to the write head in a ring of len samples. Example: len
            // 16000, _lastReadPos 15000 and pos 1000 give (1000 - 15000 + 16000) % 16000 = 2000
            // new samples.
            int newCount = (pos - _lastReadPos + len) % len;
            if (newCount <= 0) return;

            var buf = RentBuffer(newCount);
            _micClip.GetData(buf, _lastReadPos);
            // Advances the read position, wrapping at the clip length.
            _lastReadPos = (_lastReadPos + newCount) % len;

            for (int i = 0; i < newCount; i++)
            {
                _accum[_accumCount++] = buf[i];
                if (_accumCount >= _samplesPerChunk)
                {
                    // A copy is queued rather than _accum itself, because _accum is refilled for
                    // the next chunk while the worker may still be reading the queued one.
                    var chunk = RentBuffer(_samplesPerChunk);
                    Array.Copy(_accum, chunk, _samplesPerChunk);
                    _pending.Enqueue(chunk);
                    _accumCount = 0;
                }
            }

            // The read buffer goes back to the pool here; queued chunks are returned by the worker
            // after recognition.
            ReturnBuffer(buf);
        }

        /// <summary>
        /// Polls the queue every 10 ms while it is empty, passes each chunk to the recognizer and
        /// returns it to the pool. On a hit it records the details, raises the flag and discards
        /// the queued audio, so leftover chunks of the same utterance are not recognized again. An
        /// exception ends the loop after logging.
        /// </summary>
        private void RecognitionWorker(CancellationToken token)
        {
            try
            {
                while (!token.IsCancellationRequested)
                {
                    if (!_pending.TryDequeue(out var chunk))
                    {
                        Thread.Sleep(10);
                        continue;
                    }

                    var result = _recognizer.AcceptSamples(chunk, _samplesPerChunk);
                    ReturnBuffer(chunk);

                    if (result == VoskWakeWordRecognizer.ResultKind.Hit)
                    {
                        // Details are stored before the flag, so Update sees complete strings once
                        // it sees the flag.
                        CaptureHitDetails();
                        _hitDetected = true;

                        while (_pending.TryDequeue(out var drained)) ReturnBuffer(drained);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"[WakeWord] Recognition worker crashed: {e}");
            }
        }

        /// <summary>
        /// Builds two descriptions of the hit. The marker text holds the phrase, the confidence
        /// (left out when negative), gain and peak; the log text also lists per-word confidences
        /// when present. Numbers use the invariant culture, so they format the same in every
        /// locale. If reading the recognizer throws, both texts are nulled and the hit is reported
        /// without detail.
        /// </summary>
        private void CaptureHitDetails()
        {
            try
            {
                string phrase = _recognizer.LastHitPhrase;
                float confidence = _recognizer.LastHitMinConfidence;
                string wordConfidences = _recognizer.LastHitWordConfidences;
                float gain = _recognizer.LastGain;
                float peak = _recognizer.LastPeak;

                string confidenceText = confidence >= 0f ? "conf " + confidence.ToString("0.00", CultureInfo.InvariantCulture) + ", " : "";
                string micText = "gain " + gain.ToString("0.0", CultureInfo.InvariantCulture) + "x, peak " + peak.ToString("0.00", CultureInfo.InvariantCulture);
                string safePhrase = ConversationText.ForLog(phrase);

                _hitMarkerDetail = "heard \"" + safePhrase + "\", " + confidenceText + micText;
                _hitLogDetail = string.IsNullOrEmpty(wordConfidences)
                    ? _hitMarkerDetail
                    : "heard \"" + safePhrase + "\", " + confidenceText + "[" + wordConfidences + "], " + micText;
            }
            catch
            {
                _hitLogDetail = null;
                _hitMarkerDetail = null;
            }
        }

        /// <summary>
        /// Takes and clears the stored details, then stops capture so the microphone is released
        /// before the manager is told. Finally it passes the marker detail to the manager.
        /// </summary>
        private void HandleWakeWordHit()
        {
            string logDetail = _hitLogDetail;
            string markerDetail = _hitMarkerDetail;
            _hitLogDetail = null;
            _hitMarkerDetail = null;

            Debug.Log(logDetail == null
                ? "[WakeWord] Wake word detected — activating agent."
                : "[WakeWord] Wake word detected — " + logDetail + " — activating agent.");
            StopCapture();

            var manager = Singleton<AIAgentManager>.Instance;
            if (manager == null) return;
            manager.HandleWakeWordActivated(markerDetail);
        }

        /// <summary>
        /// Returns early when nothing is held. Otherwise it cancels the worker and waits up to 500
        /// ms, releases the microphone, disposes the recognizer and empties the queue. The worker
        /// is stopped before disposal so that, normally, no recognition is running on a disposed
        /// recognizer. Bumping the generation makes any start still awaiting abandon itself.
        /// </summary>
        private void StopCapture()
        {
            if (_state == State.Idle && _recognizer == null && _micClip == null) return;
            _state = State.Idle;
            _agentIdleSince = -1f;
            _captureGeneration++;

            if (_workerCts != null)
            {
                _workerCts.Cancel();
                bool stopped;
                try { stopped = _worker == null || _worker.Wait(500); }
                catch (Exception e) { stopped = true; Debug.LogWarning($"[WakeWord] Worker did not stop cleanly: {e}"); }
                if (!stopped)
                {
                    Debug.LogWarning("[WakeWord] Recognition worker did not exit within 500 ms; disposing the " +
                                     "recognizer anyway — a native AcceptWaveform may still be in flight.");
                }
                _worker = null;
                _workerCts.Dispose();
                _workerCts = null;
            }

            ReleaseMicrophone();
            _recognizer?.Dispose();
            _recognizer = null;

            // Queued chunks are dropped here rather than returned to the pool.
            while (_pending.TryDequeue(out _)) { }
            _hitDetected = false;
        }

        /// <summary>
        /// Subscribes once per manager instance; if the singleton instance has changed, the handler
        /// moves from the old instance to the new one.
        /// </summary>
        private void EnsureSubscribedToWidget()
        {
            var manager = Singleton<AIAgentManager>.Instance;
            if (manager == null || ReferenceEquals(manager, _subscribedManager)) return;

            if (_subscribedManager != null) _subscribedManager.OnWidgetActivated -= OnWidgetActivated;
            manager.OnWidgetActivated += OnWidgetActivated;
            _subscribedManager = manager;
        }

        private void UnsubscribeFromWidget()
        {
            if (_subscribedManager != null) _subscribedManager.OnWidgetActivated -= OnWidgetActivated;
            _subscribedManager = null;
        }

        /// <summary>
        /// Opening the agent widget stops capture at once instead of waiting for the next busy
        /// check.
        /// </summary>
        private void OnWidgetActivated() => StopCapture();

        /// <summary>
        /// Takes a pooled array if it is long enough; a pooled array that is too short is
        /// discarded. New arrays are at least one chunk long so they can serve as chunks later.
        /// </summary>
        private float[] RentBuffer(int minLength)
        {
            if (_freeBuffers.TryDequeue(out var buf) && buf.Length >= minLength) return buf;
            return new float[Mathf.Max(minLength, _samplesPerChunk)];
        }

        private void ReturnBuffer(float[] buf)
        {
            // Arrays beyond the pool limit are left to the garbage collector.
            if (buf != null && _freeBuffers.Count < 8) _freeBuffers.Enqueue(buf);
        }

        /// <summary>
        /// Returns true with no reason on every device.
        /// </summary>
        public static bool IsSupportedOnThisDevice(out string unsupportedReason)
        {
            unsupportedReason = null;
            return true;
        }

        /// <summary>
        /// Prefers an unpacked model folder under StreamingAssets and falls back to extracting the
        /// zip. It returns null, after logging, when neither is found.
        /// </summary>
        private static async Task<string> ResolveModelPathAsync()
        {
            string folder = Path.Combine(Application.streamingAssetsPath, ModelFolderName);
            if (Directory.Exists(folder)) return folder;

            string extracted = await ExtractModelFromZipAsync();
            if (extracted != null) return extracted;

            Debug.LogError("[WakeWord] Vosk model not found: neither the '" + ModelFolderName + "' folder nor '" +
                           ModelZipName + "' is present under StreamingAssets.");
            return null;
        }

        /// <summary>
        /// Extracts the zipped model into persistent storage once. The marker file is written only
        /// after the extracted folder is in place and tells later runs to reuse it. Unpacking goes
        /// into a ".tmp" folder that is then moved over the destination, so an interrupted
        /// extraction leaves no marker and is redone. Returns null when the zip is missing, cannot
        /// be copied or fails to extract.
        /// </summary>
        private static async Task<string> ExtractModelFromZipAsync()
        {
            string destDir = Path.Combine(Application.persistentDataPath, ModelFolderName);
            if (File.Exists(Path.Combine(destDir, ExtractionMarkerName))) return destDir;

            string zipPath = Path.Combine(Application.streamingAssetsPath, ModelZipName);
            string localZip = zipPath;
            bool localZipIsTemp = false;
            if (Application.platform == RuntimePlatform.Android)
            {
                // On Android StreamingAssets sit inside the package, so the zip is copied out first.
                localZip = Path.Combine(Application.temporaryCachePath, ModelZipName);
                localZipIsTemp = true;
                using var request = new UnityWebRequest(zipPath, UnityWebRequest.kHttpVerbGET,
                    new DownloadHandlerFile(localZip) { removeFileOnAbort = true }, null);
                var op = request.SendWebRequest();
                while (!op.isDone) await Task.Yield();
                if (request.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogWarning($"[WakeWord] Could not copy '{ModelZipName}' out of StreamingAssets: {request.error}");
                    try { File.Delete(localZip); } catch (Exception) { }
                    return null;
                }
            }
            else if (!File.Exists(localZip)) return null;

            try
            {
                string tempDir = destDir + ".tmp";

                await Task.Run(() =>
                {
                    if (Directory.Exists(tempDir)) Directory.Delete(tempDir, recursive: true);
                    Directory.CreateDirectory(tempDir);

                    UnzipInto(localZip, tempDir);

                    if (Directory.Exists(destDir)) Directory.Delete(destDir, recursive: true);
                    Directory.Move(tempDir, destDir);
                    File.WriteAllText(Path.Combine(destDir, ExtractionMarkerName), ModelFolderName);
                });

                Debug.Log("[WakeWord] Extracted Vosk model to " + destDir + ".");
                return destDir;
            }
            catch (Exception e)
            {
                Debug.LogError($"[WakeWord] Failed to extract model from '{ModelZipName}': {e}");
                return null;
            }
            finally
            {
                // The temporary copy is removed whether or not extraction succeeded.
                if (localZipIsTemp)
                {
                    try { if (File.Exists(localZip)) File.Delete(localZip); }
                    catch (Exception e) { Debug.LogWarning($"[WakeWord] Could not delete temp model zip '{localZip}': {e}"); }
                }
            }
        }

        /// <summary>
        /// Unpacks every entry under destDir and throws for any entry whose full path would land
        /// outside it. Entries with an empty name are directories; for the others, the parent
        /// folders are created and the contents copied out.
        /// </summary>
        internal static void UnzipInto(string zipPath, string destDir)
        {
            using var archive = new ZipArchive(File.OpenRead(zipPath), ZipArchiveMode.Read);
            // The trailing separator keeps a sibling folder whose name merely starts with the same
            // text from passing the prefix check.
            string root = Path.GetFullPath(destDir + Path.DirectorySeparatorChar);
            foreach (var entry in archive.Entries)
            {
                string target = Path.GetFullPath(Path.Combine(destDir, entry.FullName));
                if (!target.StartsWith(root, StringComparison.Ordinal))
                {
                    throw new IOException($"Zip entry '{entry.FullName}' resolves outside the target directory.");
                }

                if (string.IsNullOrEmpty(entry.Name))
                {
                    Directory.CreateDirectory(target);
                    continue;
                }

                Directory.CreateDirectory(Path.GetDirectoryName(target));
                using var input = entry.Open();
                using var output = File.Create(target);
                input.CopyTo(output);
            }
        }
    }
}
