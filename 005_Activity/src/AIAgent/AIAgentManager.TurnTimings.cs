/*
 * Flattens one turn's telemetry, a string-keyed dictionary of loosely typed values, into a record
 * of text labels and millisecond timings. It also declares the members that a pause menu over a
 * running activity must offer, both nested in the agent manager.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using General.Globals;

namespace AIAgent
{
    public partial class AIAgentManager : Singleton<AIAgentManager>
    {
        internal partial class TurnTimingsBlob
        {
            // Telemetry keys of the two time-to-first stages; their fields carry a "_ms" suffix.
            private const string LLM_TTFT = "llm_ttft", TTS_TTFT = "tts_ttft";

            /// <summary>
            /// -1 marks a timing that was not measured. From leaves a field at -1 whenever its key
            /// is absent or its value is not an int.
            /// </summary>
            public int speech_end_to_text_ms = -1, speech_to_perceived_ms = -1,
                req_to_perceived_ms = -1, llm_ttft_ms = -1, llm_total_ms = -1,
                tts_ttft_ms = -1, total_turn_ms = -1;

            public static TurnTimingsBlob From(IReadOnlyDictionary<string, object> f)
            {
                // A present value that is not a string reads as null, the same as a missing key.
                string Text(string key) => f.TryGetValue(key, out var v) ? v as string : null;
                // Only a boxed int counts. A value stored as a long or a double gives -1 rather
                // than its number: for example, 120L under "llm_total_ms" yields -1, not 120.
                int Ms(string key) => f.TryGetValue(key + "_ms", out var v)
                                      && v is int i
                                          ? i
                                          : -1;

                return new TurnTimingsBlob
                {
                    pipeline = Text("pipeline"), outcome = Text("outcome"), llm = Text("llm"), tts = Text("tts"),
                    stt_provider = Text("stt_provider"),
                    speech_end_to_text_ms = Ms("speech_end_to_text"),
                    speech_to_perceived_ms = Ms("speech_to_perceived"),
                    req_to_perceived_ms = Ms("req_to_perceived"),
                    llm_ttft_ms = Ms(LLM_TTFT),
                    llm_total_ms = Ms("llm_total"),
                    tts_ttft_ms = Ms(TTS_TTFT),
                    total_turn_ms = Ms("total_turn"),
                };
            }
        }

        public interface IActivityPauseMenu
        {
            bool IsActivityRunning { get; }
            bool IsOpen { get; }
            void Open();
            void ResumeIfUntouched();
        }
    }
}
