using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace AIAgent
{
    /// <summary>
    /// Pure capture-loop math, extracted from MicrophoneCapture so it can be
    /// used without a device, a coroutine, or the Unity lifecycle. No
    /// state, no UnityEngine.Microphone dependency — straight data in, data out.
    /// </summary>
    public static class MicrophoneCaptureCore
    {
        /// <summary>
        /// A session whose peak never reaches this has produced nothing but
        /// zeros. 0.0001 is ~-80dB relative to digital full scale.
        /// </summary>
        public const float DigitalSilenceFloor = 0.0001f;

        /// <summary>How many seconds of digital silence mark the signal as dead.</summary>
        public const float DeadSignalMinSeconds = 3f;

        /// <summary>
        /// How many samples the capture loop has to chew through to catch up
        /// from <paramref name="lastPosition"/> to <paramref name="currentPosition"/>,
        /// accounting for the microphone's own position wrapping around its
        /// ring buffer (total length <paramref name="totalSamples"/>).
        /// </summary>
        public static int AvailableSamples(int currentPosition, int lastPosition, int totalSamples)
        {
            // An empty or not-yet-sized clip reports nothing to read.
            if (totalSamples <= 0) return 0;
            // Adding totalSamples keeps the result non-negative after a wrap. Example with 480000
            // samples: pos 100, last 479900 gives 200.
            return (currentPosition - lastPosition + totalSamples) % totalSamples;
        }

        /// <summary>
        /// True once capture has run at least <see cref="DeadSignalMinSeconds"/>'s
        /// worth of samples at <paramref name="sampleRate"/> while its peak
        /// signal never reached the digital-silence floor — i.e. the microphone
        /// is running but delivering nothing.
        /// </summary>
        public static bool IsDeadSignal(float sessionPeak, long samplesCaptured, int sampleRate)
        {
            // An unknown rate never counts as dead.
            if (sampleRate <= 0) return false;
            // At 16000 Hz the threshold is 48000 samples; the cast keeps the product in long so it
            // cannot overflow int.
            return samplesCaptured >= (long)(DeadSignalMinSeconds * sampleRate)
                && sessionPeak < DigitalSilenceFloor;
        }

        /// <summary>
        /// Peak absolute amplitude over the first <paramref name="count"/>
        /// samples — the per-chunk amplitude the capture loop publishes.
        /// </summary>
        public static float MaxAbsAmplitude(float[] samples, int count)
        {
            float peak = 0f;
            for (int i = 0; i < count; i++)
            {
                float v = Mathf.Abs(samples[i]);
                if (v > peak) peak = v;
            }
            return peak;
        }

        /// <summary>
        /// Converts the first <paramref name="count"/> float samples to
        /// little-endian 16-bit PCM (2 bytes per sample), clamped to [-1, 1]
        /// before scaling.
        /// </summary>
        public static byte[] FloatToPcm16(float[] samples, int count)
        {
            var pcm = new byte[count * 2];
            for (int i = 0; i < count; i++)
            {
                float f = Mathf.Clamp(samples[i], -1.0f, 1.0f);
                // Scales by 32767 rather than 32768, so -1.0 maps to -32767 and +1.0 to 32767, and
                // neither overflows short.
                short s = (short)(f * 32767f);
                // Low byte first gives little-endian order, e.g. 0x1234 is written as 0x34
                // followed by 0x12.
                pcm[i * 2]     = (byte)(s & 0xFF);
                pcm[i * 2 + 1] = (byte)((s >> 8) & 0xFF);
            }
            return pcm;
        }

        /// <summary>
        /// Fixed-capacity FIFO of raw PCM chunks. Oldest chunks fall off as
        /// the queue fills.
        /// </summary>
        public class ChunkLookback
        {
            private readonly int _capacity;
            private readonly Queue<byte[]> _chunks = new();

            /// <summary>
            /// A negative capacity becomes zero, and Add then keeps nothing.
            /// </summary>
            public ChunkLookback(int capacity) { _capacity = Math.Max(0, capacity); }

            public int Count => _chunks.Count;

            public void Add(byte[] chunk)
            {
                if (_capacity == 0 || chunk == null) return;
                _chunks.Enqueue(chunk);
                while (_chunks.Count > _capacity) _chunks.Dequeue();
            }

            /// <summary>
            /// Snapshot of the current chunks, oldest first. A snapshot rather
            /// than a live enumerator, so a caller can safely re-add the same
            /// chunks to this buffer while iterating.
            /// </summary>
            public byte[][] ChunksInOrder() => _chunks.ToArray();

            public void Clear() => _chunks.Clear();
        }
    }
}
