using System.Collections.Generic;
using UnityEngine;

namespace AIAgent
{
    /// <summary>
    /// Voice-interaction timing as seen by the microphone: whether speech was
    /// heard, the session's peak amplitude, and where the utterance ended.
    /// </summary>
    public static class SpeechTiming
    {
        public const float DefaultSpeechThreshold = 0.02f;

        // The end of the utterance is the last moment the amplitude rose to
        // SpeechEndPeakFraction of the session peak, floored at
        // MinSpeechAmplitude so a quiet voice still gets an end time.
        public const float SpeechEndPeakFraction = 0.3f;
        public const float MinSpeechAmplitude = 0.005f;

        /// <summary>True once an amplitude at or above the speech threshold
        /// was observed since the last <see cref="Reset"/>.</summary>
        public static bool HeardSpeech { get; private set; }

        /// <summary>Highest amplitude of this session — the peak that
        /// <see cref="SpeechEndedAt"/> measures its fraction from.</summary>
        public static float PeakAmplitude { get; private set; }

        /// <summary>
        /// The last moment of the utterance, from the microphone's viewpoint:
        /// the amplitude rose to at least max(MinSpeechAmplitude, peak ×
        /// SpeechEndPeakFraction) within it. -1 when no such moment exists (yet).
        /// </summary>
        public static float SpeechEndedAt
        {
            get
            {
                // Example: with a peak of 0.2 the end threshold is max(0.005, 0.06) = 0.06.
                float endThreshold = Mathf.Max(MinSpeechAmplitude,
                    PeakAmplitude * SpeechEndPeakFraction);
                // Searches newest first, so the latest chunk loud enough relative to the final
                // peak marks the end; the threshold can rise as the peak grows.
                for (int i = Candidates.Count - 1; i >= 0; i--)
                {
                    if (Candidates[i].Item2 >= endThreshold)
                        return Candidates[i].Item1;
                }
                return -1f;
            }
        }

        public static void Reset()
        {
            HeardSpeech = false;
            PeakAmplitude = 0f;
            Candidates.Clear();
        }

        /// <summary>One capture chunk. Tracks the session peak, whether speech
        /// was heard, and every moment the amplitude stayed above
        /// MinSpeechAmplitude.</summary>
        public static void Observe(float amplitude, float speechThreshold)
        {
            if (amplitude > PeakAmplitude) PeakAmplitude = amplitude;
            if (amplitude >= speechThreshold) HeardSpeech = true;
            // One entry is added per chunk at or above 0.005, and the list grows until Reset.
            if (amplitude >= MinSpeechAmplitude)
                Candidates.Add((Time.realtimeSinceStartup, amplitude));
        }

        private static readonly List<(float time, float amplitude)> Candidates = new(256);
    }
}
