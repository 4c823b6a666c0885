using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using UnityEngine;

namespace AIAgent.WakeWord
{
    /// <summary>
    /// Wraps a Vosk-API model + grammar-bounded recognizer for the "Hey Ludo"
    /// wake word.
    ///
    ///   1. Peak-AGN: we track the running peak of incoming float samples
    ///      (exponential decay) and rescale toward a target peak of 0.35.
    ///   2. Grammar bounding: the recognizer is restricted to a grammar
    ///      containing only the wake phrases and "[unk]"; off-vocabulary audio
    ///      collapses to [unk].
    ///
    /// Thread-unsafe: callers must feed samples from a single thread.
    /// </summary>
    public sealed class VoskWakeWordRecognizer : IDisposable
    {
        private static readonly string[] DefaultWakePhrases = { "hey telmevia", "hey ludo" };

        public enum ResultKind { None, Hit, NonMatch }

        private Vosk.Model _model;
        private Vosk.VoskRecognizer _recognizer;

        private readonly HashSet<string> _wakePhrases;
        private readonly string _grammarJson;

        private byte[] _byteBuf = Array.Empty<byte>();

        // Peak-AGN envelope (exponential decay). Tracks the running peak of incoming
        // float samples; scales toward TargetPeak. Reset only by Reset().
        private float _peakEnvelope = 0f;
        private const float TargetPeak = 0.35f;
        private const float MaxGain    = 8.0f;
        private const float EnvelopeDecay = 0.9998f;

        /// <summary>The grammar JSON handed to the recognizer.</summary>
        internal string GrammarJson => _grammarJson;
        public bool IsReady { get; private set; }

        // Diagnostic state.
        public float LastGain { get; private set; } = 1f;
        public float LastPeak { get; private set; } = 0f;

        // Only populated on result=Hit; kept until the next hit.
        public string LastHitPhrase { get; private set; } = "";
        public float LastHitMinConfidence { get; private set; } = -1f;
        public string LastHitWordConfidences { get; private set; } = "";

        /// <param name="wakePhrases">Wake phrases, longest-first. Falls back to
        /// the built-in defaults when null or empty.</param>
        public VoskWakeWordRecognizer(IReadOnlyList<string> wakePhrases = null)
        {
            // The phrases set both the grammar and the exact-match check in IsHit, so both always
            // come from the same list.
            var wakePhraseList = wakePhrases is { Count: > 0 } ? wakePhrases : DefaultWakePhrases;
            _wakePhrases = new HashSet<string>(wakePhraseList);
            _grammarJson = BuildGrammarJson(_wakePhrases);
        }

        internal static string BuildGrammarJson(IEnumerable<string> phrases)
        {
            var sb = new System.Text.StringBuilder("[");
            foreach (var phrase in phrases)
                sb.Append('"').Append(phrase).Append("\", ");
            sb.Append("\"[unk]\"]");
            return sb.ToString();
        }

        /// <summary>
        /// Loads the Vosk model off the main thread, then builds the
        /// grammar-bounded recognizer that all subsequent AcceptWaveform calls
        /// hit.</summary>
        public async Task<bool> InitializeAsync(string modelPath, int sampleRate)
        {
            Vosk.Model loaded = null;
            string loadError = null;

            // Loading the model happens off the main thread, but the recognizer is built after the
            // await on the caller's context.
            await Task.Run(() =>
            {
                try { loaded = new Vosk.Model(modelPath); }
                catch (Exception ex) { loadError = ex.ToString(); }
            });

            if (loaded == null)
            {
                Debug.LogError($"[WakeWord] Vosk model load failed from '{modelPath}': {loadError}");
                return false;
            }

            _model = loaded;

            // Grammar-bounded recognizer: restricts decoder output to the
            // supplied phrase list plus [unk].
            _recognizer = new Vosk.VoskRecognizer(_model, sampleRate, _grammarJson);
            _recognizer.SetWords(true);
            IsReady = true;
            return true;
        }

        /// <summary>
        /// Applies the peak-AGN gain, converts the samples to 16-bit PCM and
        /// feeds them to the recognizer. Returns Hit when a final result is one
        /// of the wake phrases, NonMatch for any other final result, and None
        /// while no final result is available.
        /// </summary>
        public ResultKind AcceptSamples(float[] samples, int count)
        {
            if (!IsReady) return ResultKind.None;

            // Peak-AGN: gain is capped at MaxGain to keep the room-noise floor
            // from being amplified above voice peaks.
            for (int i = 0; i < count; i++)
            {
                float mag = samples[i] < 0f ? -samples[i] : samples[i];
                // Rises instantly to a new peak and otherwise decays by 0.9998 per sample; at
                // 16000 Hz that is about a 0.04 factor per second.
                if (mag > _peakEnvelope) _peakEnvelope = mag;
                else                     _peakEnvelope *= EnvelopeDecay;
            }
            // Example: an envelope of 0.05 gives 0.35/0.05 = 7x; one of 0.01 would give 35 but is
            // capped at 8. Gain is never below 1, so loud input is not turned down.
            float gain1 = _peakEnvelope > 0.0001f
                ? Mathf.Clamp(TargetPeak / _peakEnvelope, 1.0f, MaxGain)
                : 1f;

            LastGain = gain1;

            int byteLen = count * 2;
            // The buffer only grows and is reused between calls, so byteLen and not its length
            // marks the valid bytes.
            if (_byteBuf.Length < byteLen) _byteBuf = new byte[byteLen];

            // Convert floats → int16 bytes, tracking the normalized peak.
            float normalizedPeak1 = 0f;
            for (int i = 0; i < count; i++)
            {
                float f  = Mathf.Clamp(samples[i] * gain1, -1.0f, 1.0f);
                float af = f < 0f ? -f : f;
                if (af > normalizedPeak1) normalizedPeak1 = af;
                short s  = (short)(f * 32767f);
                _byteBuf[i * 2]     = (byte)(s & 0xFF);
                _byteBuf[i * 2 + 1] = (byte)((s >> 8) & 0xFF);
            }
            LastPeak = normalizedPeak1;

            if (!_recognizer.AcceptWaveform(_byteBuf, byteLen))
                return ResultKind.None;

            string resultJson = _recognizer.Result();
            string text = ExtractJsonValue(resultJson, "text");

            // An exact whole-text match is needed, so extra recognized words around the phrase
            // make it a NonMatch.
            if (!IsHit(text)) return ResultKind.NonMatch;

            // Surfacing the phrase + per-word confidences for diagnostic logs.
            CaptureHitDiagnostics(text, resultJson);
            return ResultKind.Hit;
        }

        /// <summary>
        /// Stores the matched phrase + per-word confidences from the result JSON
        /// for logging. Does NOT apply a confidence floor.
        /// </summary>
        private void CaptureHitDiagnostics(string text, string resultJson)
        {
            LastHitPhrase = text;
            LastHitMinConfidence = -1f;
            LastHitWordConfidences = "";

            var confs = ExtractWordConfidences(resultJson);
            if (confs.Count == 0) return;

            float min = float.MaxValue;
            var build = new System.Text.StringBuilder(64);
            for (int i = 0; i < confs.Count; i++)
            {
                if (confs[i].conf < min) min = confs[i].conf;
                if (i > 0) build.Append(' ');
                build.Append(confs[i].word).Append('=').Append(confs[i].conf.ToString("0.00", CultureInfo.InvariantCulture));
            }
            LastHitMinConfidence = min;
            LastHitWordConfidences = build.ToString();
        }

        public void Reset()
        {
            _peakEnvelope = 0f;
            // Reading the result here throws away any partial utterance held by the recognizer.
            if (IsReady) _recognizer.Result();
        }

        internal bool IsHit(string text)
        {
            return !string.IsNullOrEmpty(text) && _wakePhrases.Contains(text);
        }

        internal static List<(string word, float conf)> ExtractWordConfidences(string json)
        {
            var results = new List<(string, float)>();
            if (string.IsNullOrEmpty(json)) return results;

            int searchPos = 0;
            // Matches the spaced "key" : value layout exactly; compact JSON yields no entries.
            const string confKey = "\"conf\" : ";
            const string wordKey = "\"word\" : \"";

            while (true)
            {
                int confKeyPos = json.IndexOf(confKey, searchPos, StringComparison.Ordinal);
                if (confKeyPos < 0) break;
                int confStart = confKeyPos + confKey.Length;

                int confEnd = confStart;
                while (confEnd < json.Length && json[confEnd] != ',' && json[confEnd] != '}')
                    confEnd++;

                // Looks for the word after each conf value, which depends on conf coming before
                // word within an entry.
                int wordKeyPos = json.IndexOf(wordKey, confEnd, StringComparison.Ordinal);
                if (wordKeyPos < 0) break;
                int wordStart = wordKeyPos + wordKey.Length;
                int wordEnd = json.IndexOf('"', wordStart);
                if (wordEnd < 0) break;

                // One unparseable confidence discards the whole list, not just that word.
                if (!float.TryParse(json.Substring(confStart, confEnd - confStart).Trim(),
                                     NumberStyles.Float, CultureInfo.InvariantCulture,
                                     out float conf))
                    return new List<(string, float)>();

                results.Add((json.Substring(wordStart, wordEnd - wordStart), conf));
                searchPos = wordEnd + 1;
            }
            return results;
        }

        internal static string ExtractJsonValue(string json, string key)
        {
            if (string.IsNullOrEmpty(json)) return "";

            // Stops at the first following quote, so a value containing an escaped quote comes
            // back cut short.
            string pattern = "\"" + key + "\" : \"";
            int keyPos = json.IndexOf(pattern, StringComparison.Ordinal);
            if (keyPos < 0) return "";

            int valueStart = keyPos + pattern.Length;
            int valueEnd = json.IndexOf('"', valueStart);
            return valueEnd < 0 ? "" : json.Substring(valueStart, valueEnd - valueStart);
        }

        public void Dispose()
        {
            IsReady = false;
            _recognizer?.Dispose(); _recognizer = null;
            _model?.Dispose();      _model      = null;
        }
    }
}
