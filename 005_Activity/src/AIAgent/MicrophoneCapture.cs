using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using General.Extensions;
using General.Globals;
using Plugins.AudioSessionSetter;
using TMPro;
using UnityEngine;

namespace AIAgent
{
    /// <summary>
    /// Singleton that continuously captures raw PCM audio from the default microphone.
    /// Publishes 100ms audio chunks (~3.2KB at 16kHz, 16-bit mono) to subscribers.
    /// Maintains a rolling 500ms lookback buffer so no audio is lost.
    /// </summary>
    public class MicrophoneCapture : MonoBehaviour
    {
        public static float CurrentAmplitude { get; private set; }
        public float SessionPeakAmplitude { get; private set; }
        public int ActualSampleRate { get; private set; }
        public bool IsCapturing => _isCapturing;

        private const int REQUESTED_SAMPLE_RATE = 16000;
        private const int AUDIO_CHUNK_MS = 100;
        private const int AUDIO_BUFFER_SECONDS = 30;
        private const int LOOKBACK_CHUNKS = 5; // 500ms lookback

        private static MicrophoneCapture _instance;
        private AudioClip _clip;
        private string _device;
        private bool _isCapturing;
        private int _lastPosition;

        private float[] _floatBuffer;
        private int _samplesPerChunk;

        // Subscribers — each is a callback receiving a byte[] chunk.
        private readonly List<Action<byte[]>> _sinks = new();

        // Rolling lookback buffer
        private readonly MicrophoneCaptureCore.ChunkLookback _lookback = new(LOOKBACK_CHUNKS);

        // Dead-signal accounting — see MicrophoneCaptureCore for the rationale.
        private long _sessionSamples;
        private bool _deadSignalLogged;

        // Incremented on every start so a superseded start can detect it.
        private int _startGeneration;

        /// <summary>
        /// True when capture has been running long enough (≥3s) while the signal
        /// peak never reached the digital-silence floor — the microphone is
        /// streaming but delivering nothing.
        /// </summary>
        public static bool IsSignalDead =>
            _instance != null && _instance._isCapturing &&
            MicrophoneCaptureCore.IsDeadSignal(_instance.SessionPeakAmplitude,
                _instance._sessionSamples, _instance.ActualSampleRate);

        /// <summary>
        /// True when the last microphone start attempt failed outright (no device,
        /// no clip, or the position never advanced). A later successful start
        /// clears it.
        /// </summary>
        public static bool StartFailed { get; private set; }

        public static void ClearStartFailure() => StartFailed = false;

        /// <summary>
        /// True when the microphone can't be trusted to work: the last start
        /// failed, or capture is running but the signal is dead.
        /// </summary>
        public static bool IsMicrophoneDead => StartFailed || IsSignalDead;

        /// <summary>
        /// True when capture is running and has actually delivered signal.
        /// </summary>
        public static bool HasSignal =>
            _instance != null && _instance._isCapturing &&
            _instance.SessionPeakAmplitude >= MicrophoneCaptureCore.DigitalSilenceFloor;

        public static MicrophoneCapture Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("MicrophoneCapture");
                    _instance = go.AddComponent<MicrophoneCapture>();
                    DontDestroyOnLoad(go);
                }
                return _instance;
            }
        }

        void OnDestroy()
        {
            StopCapture();
            if (_instance == this) _instance = null;
        }

        /// <summary>
        /// Stops capture if an instance exists, without creating one.
        /// </summary>
        public static void StopIfActive()
        {
            _instance?.StopCapture();
        }

        /// <summary>
        /// Starts capturing audio from the default microphone.
        /// </summary>
        public async Task StartCaptureAsync()
        {
            // Bumped before anything else so an earlier start still waiting below sees a different
            // generation and cancels itself instead of finishing over this one.
            int generation = ++_startGeneration;

            if (_isCapturing)
            {
                Debug.LogWarning("[MicrophoneCapture] Capture already in progress — stopping previous session");
            }
            // Always called, even when idle, so a half-started previous clip and its subscribers
            // are torn down before a new device is resolved.
            StopCapture();

            _device = MicrophoneDevice.ResolveCaptureDevice();
            Debug.Log($"[MicrophoneCapture] Starting capture — {MicrophoneDevice.DescribeSelection(_device)}");

            if (!MicrophoneDevice.HasCaptureDevice)
            {
                StartFailed = true;
                MicrophoneDevice.ReportStartFailure();
                throw new Exception("No microphone device found");
            }

            AudioSessionSetter.SetAudioSessionForRecording();
            _clip = Microphone.Start(_device, true, AUDIO_BUFFER_SECONDS, REQUESTED_SAMPLE_RATE);

            if (_clip == null)
            {
                StartFailed = true;
                MicrophoneDevice.ReportStartFailure();
                // The recording session was already set above, so a failed start has to put the
                // normal session back before throwing.
                AudioSessionSetter.SetAudioSession(); // restore A2DP if recording session was set
                throw new Exception($"Microphone.Start returned no clip ({MicrophoneDevice.DescribeSelection(_device)})");
            }

            // Wait until Unity reports the microphone position has begun to drift (indicating start)
            int waitCount = 0;
            // Waits at most 100 × 10ms, about one second, for the device position to move past
            // zero.
            while (Microphone.GetPosition(_device) <= 0 && waitCount < 100)
            {
                await Task.Delay(10);
                // StopCapture clears _clip, so a stop or a newer start during the wait ends this
                // attempt with a cancellation rather than a start failure.
                if (generation != _startGeneration || _clip == null)
                {
                    throw new OperationCanceledException("Capture start superseded or externally stopped");
                }
                waitCount++;
            }

            // A position still at zero after the wait counts as a failed start and feeds the retry
            // backoff.
            if (Microphone.GetPosition(_device) <= 0)
            {
                StopCapture();
                StartFailed = true;
                MicrophoneDevice.ReportStartFailure();
                throw new Exception("Microphone failed to start");
            }

            ActualSampleRate = _clip.frequency;
            // A zero rate would give zero samples per chunk, and the capture loop would then spin
            // without ever reading.
            if (ActualSampleRate <= 0)
            {
                StopCapture();
                throw new Exception($"Microphone reported invalid sample rate: {ActualSampleRate}");
            }

            // Log the actual sample rate so we can verify downstream code isn't
            // double-resampling or treating the wrong rate as 16k.
            Debug.Log($"[MicrophoneCapture] Capturing at {ActualSampleRate} Hz (requested {REQUESTED_SAMPLE_RATE} Hz)");

            // At 16000 Hz this is 16000 × 100 / 1000 = 1600 samples, which become 3200 bytes of
            // PCM per chunk; a 44100 Hz device gives 4410.
            _samplesPerChunk = ActualSampleRate * AUDIO_CHUNK_MS / 1000;
            _floatBuffer = new float[_samplesPerChunk];
            _lastPosition = 0;
            SessionPeakAmplitude = 0f;
            _sessionSamples = 0;
            _deadSignalLogged = false;
            _lookback.Clear();
            // The failure flag is cleared only once the device has proven it delivers position,
            // and before capture is marked running.
            StartFailed = false;
            MicrophoneDevice.ReportStartSuccess();
            _isCapturing = true;

            StartCoroutine(CaptureLoop());
        }

        public void StopCapture()
        {
            if (_isCapturing)
            {
                Debug.Log($"[MicrophoneCapture] Capture ended — actualRate={ActualSampleRate} Hz, " +
                          $"peakAmplitude={SessionPeakAmplitude:F3}");
            }
            _isCapturing = false;
            CurrentAmplitude = 0;
            // Stops CaptureLoop on this component before the clip is released, so the loop never
            // reads from a cleared clip.
            StopAllCoroutines();

            if (Microphone.IsRecording(_device))
            {
                Microphone.End(_device);
            }
            _clip = null;
            // Subscribers do not survive a stop; each new session must subscribe again.
            _sinks.Clear();
            _lookback.Clear();

            AudioSessionSetter.SetAudioSession();
        }

        /// <summary>
        /// Subscribes a callback to receive audio chunks. Optionally includes the rolling lookback buffer.
        /// </summary>
        public void Subscribe(Action<byte[]> sink, bool includeLookback = true)
        {
            if (sink == null) return;

            if (includeLookback)
            {
                // Replays up to 500ms of recent audio first so a late subscriber still hears the
                // start of speech.
                foreach (var chunk in _lookback.ChunksInOrder())
                {
                    sink(chunk);
                }
            }

            _sinks.Add(sink);
        }

        /// <summary>
        /// Unsubscribes a callback from receiving audio chunks.
        /// </summary>
        public void Unsubscribe(Action<byte[]> sink)
        {
            _sinks.Remove(sink);
        }

        private IEnumerator CaptureLoop()
        {
            // Polls every 50ms, twice per chunk, so a full chunk waits at most about half a chunk
            // before it is read.
            var waitTime = new WaitForSecondsRealtime(AUDIO_CHUNK_MS / 1000f / 2f);

            while (_isCapturing && _clip != null)
            {
                int pos = Microphone.GetPosition(_device);
                // A negative position means the device has gone away, so the loop ends without
                // changing _isCapturing.
                if (pos < 0) break;

                int totalSamples = _clip.samples;
                int available = MicrophoneCaptureCore.AvailableSamples(pos, _lastPosition, totalSamples);

                // Drains every full chunk that is ready in one pass; any partial chunk stays for
                // the next poll.
                while (available >= _samplesPerChunk && _isCapturing)
                {
                    // Read samples from the ring buffer
                    _clip.GetData(_floatBuffer, _lastPosition);
                    // Advances by whole chunks and wraps at the clip length, so the read position
                    // keeps pace with the device's ring buffer.
                    _lastPosition = (_lastPosition + _samplesPerChunk) % totalSamples;

                    // Track amplitude for UI feedback
                    float chunkPeak = MicrophoneCaptureCore.MaxAbsAmplitude(_floatBuffer, _samplesPerChunk);
                    CurrentAmplitude = chunkPeak;
                    if (chunkPeak > SessionPeakAmplitude) SessionPeakAmplitude = chunkPeak;

                    // Log the start & end of the user's voice from the Microphone's perspective.
                    SpeechTiming.Observe(chunkPeak, SpeechTiming.DefaultSpeechThreshold);

                    // Dead-signal bookkeeping: count every sample that flows through
                    // the capture loop, so IsSignalDead can detect "running but flat".
                    _sessionSamples += _samplesPerChunk;
                    // The warning is logged once per session; IsSignalDead itself keeps reporting
                    // for as long as the condition holds.
                    if (!_deadSignalLogged && IsSignalDead)
                    {
                        _deadSignalLogged = true;
                        Debug.LogWarning($"[MicrophoneCapture] Dead signal — {MicrophoneCaptureCore.DeadSignalMinSeconds}s " +
                                         $"of digital silence. {MicrophoneDevice.DescribeSelection(_device)}");
                    }

                    // Convert float PCM to 16-bit PCM.
                    byte[] pcmChunk = MicrophoneCaptureCore.FloatToPcm16(_floatBuffer, _samplesPerChunk);

                    // Rolling lookback — always keeps the most recent LOOKBACK_CHUNKS.
                    _lookback.Add(pcmChunk);

                    // Dispatch to all subscribers.
                    for (int i = _sinks.Count - 1; i >= 0; i--)
                    {
                        _sinks[i]?.Invoke(pcmChunk);
                    }

                    available -= _samplesPerChunk;
                }

                // Wait a bit before next check — check at 2x chunk rate for responsive reading.
                yield return waitTime;
            }
        }
    }
}
