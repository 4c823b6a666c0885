using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace AIAgent
{
    public static class AIAgentInworld
    {
        private const string TTS_ENDPOINT = "https://api.inworld.ai/tts/v1/voice";
        private const string TTS_STREAM_ENDPOINT = "https://api.inworld.ai/tts/v1/voice:stream";

        private static string INWORLD_API_KEY => AISecrets.Inworld_ApiKey;
        public static string GetApiKey() => AISecrets.Inworld_ApiKey;

        private const int SAMPLE_RATE = 24000;
        private const float FADE_MS = 10f; // 10ms fade at clip start and end
        private const int GUARD_FADE_SAMPLES = 480; // 20ms decay written after each chunk's data
        private const int MAX_TTS_DURATION_SECONDS = 60;
        private const float MIN_BUFFER_SECONDS = 0.3f;  // Minimum pre-buffer when generation is ahead of playback
        private const int MIN_BUFFER_SAMPLES = 7200;     // 0.3s at 24kHz
        private const int STITCH_SAMPLES = 48;           // 2ms smoothing at chunk boundaries

        // ========== PUBLIC: Non-Streaming TTS ==========

        /// <summary>
        /// Generate TTS audio using Inworld TTS API (non-streaming, for fallback).
        /// Uses PCM format (no MP3 decoder needed) with 24kHz sample rate.
        /// </summary>
        public static async Task GetTextToSpeech(string text, System.Action<AudioClip> onSuccess = null, System.Action<string> onError = null)
        {
            InworldVoiceConfig voiceConfig = new InworldVoiceConfig(); // Default voice
            await GetTextToSpeech(text, voiceConfig, onSuccess, onError);
        }

        /// <summary>
        /// Generate TTS audio using Inworld TTS API with a specific voice (non-streaming, for fallback).
        /// </summary>
        public static async Task GetTextToSpeech(string text, InworldVoiceConfig voiceConfig, System.Action<AudioClip> onSuccess = null, System.Action<string> onError = null)
        {
            // A voice ID is required. Without one, the request is not sent and onError is called.
            if (string.IsNullOrEmpty(voiceConfig?.VoiceId))
            {
                onError?.Invoke("Voice ID is empty");
                return;
            }
            if (string.IsNullOrEmpty(text))
            {
                onError?.Invoke("Text is empty");
                return;
            }

            string requestData = JsonUtility.ToJson(new InworldTTSRequest
            {
                text = text,
                voiceId = voiceConfig.VoiceId,
                modelId = voiceConfig.ModelId ?? "inworld-tts-2",
                audio_config = new InworldAudioConfig
                {
                    audio_encoding = "LINEAR16",
                    sample_rate_hertz = SAMPLE_RATE
                }
            });

            try
            {
                var ttsReq = new AIHttp.Request
                {
                    Url = TTS_ENDPOINT, Body = System.Text.Encoding.UTF8.GetBytes(requestData),
                    AuthHeader = $"Basic {INWORLD_API_KEY}", Provider = "Inworld",
                };
                string responseJson = await AIHttp.SendAsync(ttsReq);

                InworldTTSResponse response = JsonUtility.FromJson<InworldTTSResponse>(responseJson);
                if (string.IsNullOrEmpty(response?.audioContent))
                {
                    throw new System.Exception("Inworld TTS returned empty audio content");
                }

                byte[] pcmData = System.Convert.FromBase64String(response.audioContent);
                int wavDataOffset = GetWavDataOffset(pcmData);
                // The WAV header is removed so only samples are converted. The streaming path does
                // the same for each line.
                if (wavDataOffset > 0)
                {
                    byte[] stripped = new byte[pcmData.Length - wavDataOffset];
                    System.Array.Copy(pcmData, wavDataOffset, stripped, 0, stripped.Length);
                    pcmData = stripped;
                }
                AudioClip clip = PcmToAudioClip(pcmData);
                onSuccess?.Invoke(clip);
            }
            catch (System.Exception e)
            {
                onError?.Invoke(e.Message);
            }
        }

        // ========== PCM DECODING HELPERS ==========

        /// <summary>
        /// Convert raw 16-bit signed PCM bytes to a float[] array (normalized to -1..1) WITHOUT
        /// fades. Callers apply fades where needed.
        /// </summary>
        private static float[] PcmBytesToFloats(byte[] pcmData, int offset, int length)
        {
            // An odd trailing byte is dropped by the integer division.
            int sampleCount = length / 2;
            float[] floats = new float[sampleCount];
            for (int i = 0; i < sampleCount; i++)
            {
                short sample = System.BitConverter.ToInt16(pcmData, offset + i * 2);
                // Dividing by 32768 maps −32768..32767 into −1..just under 1.
                floats[i] = sample / 32768f;
            }
            return floats;
        }

        /// <summary>
        /// Convert raw 16-bit signed PCM bytes to an Unity AudioClip with boundary fades.
        /// Used only by the NON-streaming fallback; the streaming path uses PcmBytesToFloats
        /// and applies fade-in at stream start + fade-out at stream end via ApplyFadeOutToClip.
        /// </summary>
        private static AudioClip PcmToAudioClip(byte[] pcmData)
        {
            int channels = 1;
            float[] audioData = PcmBytesToFloats(pcmData, 0, pcmData.Length);
            ApplyFades(audioData, SAMPLE_RATE, FADE_MS);

            AudioClip clip = AudioClip.Create("TTS_Inworld", audioData.Length, channels, SAMPLE_RATE, false);
            clip.SetData(audioData, 0);
            return clip;
        }

        /// <summary>
        /// Apply smoothstep fade-in and fade-out to PCM audio data to eliminate clicks.
        /// </summary>
        private static void ApplyFades(float[] audioData, int sampleRate, float fadeMs)
        {
            int fadeSamples = (int)(sampleRate * fadeMs / 1000f);
            // The fade length is capped at half the data so the fade-in and fade-out never overlap
            // on very short clips. At 24 kHz, 10 ms is 240 samples.
            fadeSamples = Mathf.Min(fadeSamples, audioData.Length / 2);

            for (int i = 0; i < fadeSamples; i++)
            {
                float t = (float)i / fadeSamples;
                float curve = t * t * (3f - 2f * t);
                audioData[i] *= curve;
            }

            for (int i = 0; i < fadeSamples; i++)
            {
                float t = (float)i / fadeSamples;
                float curve = t * t * (3f - 2f * t);
                audioData[audioData.Length - 1 - i] *= curve;
            }
        }

        /// <summary>
        /// Apply fade-in to the first chunk of a streaming session.
        /// </summary>
        private static void ApplyFadeIn(float[] audioData, int sampleRate, float fadeMs)
        {
            int fadeSamples = (int)(sampleRate * fadeMs / 1000f);
            // The fade is capped at the chunk length so a first chunk shorter than 10 ms is faded
            // over its whole length.
            fadeSamples = Mathf.Min(fadeSamples, audioData.Length);

            for (int i = 0; i < fadeSamples; i++)
            {
                float t = (float)i / fadeSamples;
                float curve = t * t * (3f - 2f * t);
                audioData[i] *= curve;
            }
        }

        /// <summary>
        /// Apply fade-out to the last written samples in a streaming AudioClip.
        /// Uses GetData/SetData (Unity round-trip) because there's no post-write per-sample hook on AudioClip.
        ///
        /// CRITICAL: must be invoked only at END of stream — NOT after each chunk. Applying a fade to each chunk's
        /// region mid-stream would silence every chunk's tail, producing 10ms gaps between sentences.
        /// </summary>
        private static void ApplyFadeOutToClip(AudioClip clip, int totalSamplesWritten, int sampleRate, float fadeMs)
        {
            int fadeSamples = (int)(sampleRate * fadeMs / 1000f);
            // The fade is capped at the written length, so the start offset never goes negative.
            fadeSamples = Mathf.Min(fadeSamples, totalSamplesWritten);

            float[] tailSamples = new float[fadeSamples];
            int startOffset = totalSamplesWritten - fadeSamples;
            clip.GetData(tailSamples, startOffset);

            for (int i = 0; i < fadeSamples; i++)
            {
                float t = (float)i / fadeSamples;
                float curve = t * t * (3f - 2f * t);
                // Indexing from the end gives the last written sample a gain of 0 and earlier ones
                // a rising gain, which makes a fade-out.
                tailSamples[fadeSamples - 1 - i] *= curve;
            }

            clip.SetData(tailSamples, startOffset);
        }

        /// <summary>
        /// Write a short fade from the last sample value down to zero just past the written data, so playback
        /// that reaches the write position does not hit a step.
        /// </summary>
        private static void WriteGuardFade(AudioClip clip, float lastSampleValue, int guardOffset, int maxSamples)
        {
            int availableSamples = maxSamples - guardOffset;
            int fadeLen = Mathf.Min(GUARD_FADE_SAMPLES, availableSamples);
            // When the clip is already full there is no room past the data, so nothing is written.
            if (fadeLen <= 0) return;

            float[] guardData = new float[fadeLen];
            for (int j = 0; j < fadeLen; j++)
            {
                // t runs from just below 1 to just above 0 and never reaches either end. The first
                // guard sample is therefore slightly under the last real value and the last one is
                // slightly above zero, with no repeated sample and no hard zero.
                float t = 1f - (float)(j + 1) / (fadeLen + 1);
                float curve = t * t * (3f - 2f * t);
                guardData[j] = lastSampleValue * curve;
            }
            clip.SetData(guardData, guardOffset);
        }

        /// <summary>
        /// Find the offset where actual PCM sample data begins after the WAV RIFF + fmt chunks.
        /// Returns 0 if no RIFF header found.
        /// </summary>
        private static int GetWavDataOffset(byte[] data)
        {
            // Data shorter than a 44-byte WAV header, or without the RIFF and WAVE tags, is
            // treated as raw PCM at offset 0.
            if (data.Length < 44) return 0;
            // Check for RIFF header ("RIFF")
            if (data[0] != 0x52 || data[1] != 0x49 || data[2] != 0x46 || data[3] != 0x46) return 0;
            // Check for WAVE format ("WAVE")
            if (data[8] != 0x57 || data[9] != 0x41 || data[10] != 0x56 || data[11] != 0x45) return 0;
            // Scan for "data" chunk
            for (int i = 12; i < data.Length - 8; i++)
            {
                if (data[i] == 0x64 && data[i + 1] == 0x61 && data[i + 2] == 0x74 && data[i + 3] == 0x61)
                {
                    // The chunk tag is 4 bytes and is followed by a 4-byte size, so samples start
                    // 8 bytes past the tag.
                    return i + 8; // Skip "data" + 4-byte size field
                }
            }
            // With no data tag found, the standard 44-byte header is assumed.
            return 44; // Default: standard WAV header, no extra chunks
        }

        /// <summary>
        /// Smooth the jump between the previous chunk's last sample and the head of the new chunk
        /// to soften any HTTP streaming boundary transient. Called on raw float samples from Inworld TTS stream.
        /// </summary>
        private static void StitchChunkBoundary(float[] newChunk, float prevLastSample)
        {
            if (newChunk.Length == 0) return;
            float jump = prevLastSample - newChunk[0];
            // Jumps under 0.001 are left alone, because smoothing them would change nothing
            // audible.
            if (Mathf.Abs(jump) < 0.001f) return; // Already continuous — no-op

            int stitchLen = Mathf.Min(STITCH_SAMPLES, newChunk.Length);
            for (int i = 0; i < stitchLen; i++)
            {
                float t = (float)(i + 1) / (stitchLen + 1);
                float curve = t * t * (3f - 2f * t); // smoothstep
                // The offset shrinks from almost the whole jump to almost nothing over 48 samples,
                // 2 ms. For example, with a jump of 0.2, the first sample gains about 0.2 and so
                // lands next to the previous value, while the 48th gains about 0.0002.
                newChunk[i] += jump * (1f - curve);
            }
        }

        // ========== PUBLIC: Streaming TTS ==========

        /// <summary>
        /// Stream TTS audio from Inworld TTS API.
        /// Chunks of raw PCM audio are parsed progressively from JSON response lines and
        /// written into one AudioClip via AudioClip.SetData() at the correct offset.
        /// The clip is handed to onFirstChunk once enough audio is buffered.
        /// </summary>
        /// <param name="text">Text to convert to speech</param>
        /// <param name="voiceConfig">Voice configuration (voice ID, model)</param>
        /// <param name="onFirstChunk">Called with the AudioClip once enough audio is buffered for playback</param>
        /// <param name="onProgress">Called with total streamed duration in seconds</param>
        /// <param name="onComplete">Called with final clip duration when streaming finishes</param>
        /// <param name="onError">Called if an error occurs</param>
        /// <param name="cancellationToken">Optional token to cancel streaming</param>
        public static async Task GetTextToSpeechStreaming(string text,
            InworldVoiceConfig voiceConfig,
            System.Action<AudioClip> onFirstChunk,
            System.Action<float> onProgress,
            System.Action<float> onComplete,
            System.Action<string> onError,
            CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(voiceConfig?.VoiceId))
            {
                onError?.Invoke("Voice ID is empty");
                return;
            }
            if (string.IsNullOrEmpty(text))
            {
                onError?.Invoke("Text is empty");
                return;
            }

            string requestData = JsonUtility.ToJson(new InworldTTSRequest
            {
                text = text,
                voiceId = voiceConfig.VoiceId,
                modelId = voiceConfig.ModelId ?? "inworld-tts-2",
                audio_config = new InworldAudioConfig
                {
                    audio_encoding = "LINEAR16",
                    sample_rate_hertz = SAMPLE_RATE
                }
            });

            int maxSamples = SAMPLE_RATE * MAX_TTS_DURATION_SECONDS;
            AudioClip clip = null;
            int sampleOffset = 0;
            bool isFirstChunk = true;
            // Wall-clock time at stream start, used to estimate generation speed against playback speed
            float wallTimeAtStreamStart = Time.realtimeSinceStartup;
            // Buffer for leftover odd byte from previous chunk (PCM is 16-bit = 2 bytes per sample)
            byte[] leftoverByte = null;
            float prevLastSample = 0f;

            try
            {
                await AIHttp.StreamLinesAsync(new AIHttp.Request
                {
                    Url = TTS_STREAM_ENDPOINT, Body = System.Text.Encoding.UTF8.GetBytes(requestData),
                    AuthHeader = $"Basic {INWORLD_API_KEY}", Provider = "Inworld",
                }, (line) =>
                {
                    // Blank lines and lines that fail to parse are skipped and do not stop the
                    // stream.
                    if (string.IsNullOrWhiteSpace(line)) return true;

                    // Parse JSON chunk — skip malformed lines (metadata/keep-alive)
                    InworldStreamChunk chunk;
                    try
                    {
                        chunk = JsonUtility.FromJson<InworldStreamChunk>(line);
                    }
                    catch
                    {
                        return true; // Skip unparseable lines
                    }

                    // Lines without audio content are passed over, and the stream continues.
                    if (chunk?.result == null || string.IsNullOrEmpty(chunk.result.audioContent))
                    {
                        return true; // Skip empty/null content (metadata lines)
                    }

                    // Decode base64 PCM audio and skip WAV header if present
                    byte[] pcmData = System.Convert.FromBase64String(chunk.result.audioContent);
                    int wavDataOffset = GetWavDataOffset(pcmData);
                    if (wavDataOffset > 0)
                    {
                        byte[] stripped = new byte[pcmData.Length - wavDataOffset];
                        System.Array.Copy(pcmData, wavDataOffset, stripped, 0, stripped.Length);
                        pcmData = stripped;
                    }

                    // Prepend leftover odd byte from previous chunk if split across boundary
                    byte[] chunkData;
                    // A 16-bit sample can be split across two response lines. The saved byte from
                    // the previous line is put in front so byte pairs stay aligned and samples
                    // keep their order.
                    if (leftoverByte != null)
                    {
                        chunkData = new byte[leftoverByte.Length + pcmData.Length];
                        chunkData[0] = leftoverByte[0];
                        System.Array.Copy(pcmData, 0, chunkData, 1, pcmData.Length);
                        leftoverByte = null;
                    }
                    else
                    {
                        chunkData = pcmData;
                    }

                    // Ensure we have even bytes for 16-bit PCM — save odd byte for next chunk
                    int validLength = chunkData.Length;
                    // An odd trailing byte is held back for the next line. Decoding it now would
                    // misalign every following sample.
                    if (validLength % 2 != 0)
                    {
                        leftoverByte = new byte[] { chunkData[validLength - 1] };
                        validLength--;
                    }
                    if (validLength == 0) return true;

                    float[] chunkSamples = PcmBytesToFloats(chunkData, 0, validLength);
                    if (chunkSamples.Length == 0) return true;

                    if (isFirstChunk)
                    {
                        ApplyFadeIn(chunkSamples, SAMPLE_RATE, FADE_MS);
                        // The clip is created only once the first real audio arrives, so a stream
                        // with no audio never allocates one. It is sized for the full 60 s (24000
                        // × 60 = 1,440,000 samples) because an AudioClip cannot grow. Later chunks
                        // are written in place and the real length is reported through onComplete.
                        clip = AudioClip.Create("TTS_Stream", maxSamples, 1, SAMPLE_RATE, false);
                        isFirstChunk = false;
                    }
                    else
                    {
                        // Later chunks are smoothed toward the previous chunk's last sample
                        // instead of faded, so chunk joins have no gap.
                        StitchChunkBoundary(chunkSamples, prevLastSample);
                    }
                    prevLastSample = chunkSamples[chunkSamples.Length - 1];

                    // Write samples progressively into clip at current offset (crop if exceeds max)
                    if (clip == null) return false;
                    // A chunk that fits is written whole. Otherwise it is cropped to the space
                    // left at 60 s, and returning false stops reading the stream.
                    if (sampleOffset + chunkSamples.Length <= maxSamples)
                    {
                        clip.SetData(chunkSamples, sampleOffset);
                        sampleOffset += chunkSamples.Length;
                    }
                    else
                    {
                        int remaining = maxSamples - sampleOffset;
                        if (remaining > 0)
                        {
                            float[] cropped = new float[remaining];
                            System.Array.Copy(chunkSamples, cropped, remaining);
                            clip.SetData(cropped, sampleOffset);
                            sampleOffset += remaining;
                        }
                        // Returning false ends the stream once the clip is full. The audio already
                        // written is still faded and reported.
                        return false;
                    }

                    // Write a short decay after the written data
                    WriteGuardFade(clip, chunkSamples[chunkSamples.Length - 1], sampleOffset, maxSamples);

                    float currentDuration = (float)sampleOffset / SAMPLE_RATE;

                    // Deliver first chunk when buffered duration exceeds estimated generation overhead,
                    // ensuring playback never catches up with generation. Minimum 0.3s for very fast sentences.
                    if (clip != null && onFirstChunk != null)
                    {
                        float wallElapsed = Time.realtimeSinceStartup - wallTimeAtStreamStart;
                        bool bufferedEnough = false;
                        // The rate estimate is skipped for the first 50 ms of wall time, where
                        // dividing by a tiny elapsed value would give a meaningless, huge rate.
                        if (wallElapsed > 0.05f)
                        {
                            float genRate = currentDuration / wallElapsed;
                            if (genRate > 1.0f)
                            {
                                // Generation faster than playback — buffer enough for playback to cover remaining generation
                                int requiredBufferSamples = Mathf.Max(
                                    (int)(currentDuration * (1f - 1f / genRate) * 1.2f * SAMPLE_RATE),
                                    MIN_BUFFER_SAMPLES);
                                bufferedEnough = sampleOffset >= requiredBufferSamples;
                            }
                            else
                            {
                                // Generation slower than playback — just start after small buffer
                                int smallBufferSamples = Mathf.Max(SAMPLE_RATE, sampleOffset / 2);
                                bufferedEnough = sampleOffset >= smallBufferSamples;
                            }
                        }
                        if (bufferedEnough)
                        {
                            float bufferedSeconds = (float)sampleOffset / SAMPLE_RATE;
                            Debug.Log($"[Inworld TTS Stream] Playback starting with {bufferedSeconds:F2}s buffered ({wallElapsed * 1000:F0}ms wall time)");
                            onFirstChunk(clip);
                            // Clearing the callback makes it fire at most once. The check after
                            // streaming uses the same null test to deliver the clip if the
                            // threshold was never reached.
                            onFirstChunk = null;
                        }
                    }

                    onProgress?.Invoke(currentDuration);

                    return true; // Continue streaming
                }, cancellationToken);

                // Deliver the clip now if the pre-buffer never triggered during streaming
                if (clip != null && onFirstChunk != null && sampleOffset > 0)
                {
                    onFirstChunk(clip);
                    onFirstChunk = null;
                }

                // Apply smooth fade-out across the final samples to eliminate end-of-sentence click.
                if (clip != null && sampleOffset > 0)
                {
                    // The fade-out is applied only here, once the stream has ended. Fading each
                    // chunk would silence every chunk's tail.
                    ApplyFadeOutToClip(clip, sampleOffset, SAMPLE_RATE, FADE_MS);
                    float finalDuration = (float)sampleOffset / SAMPLE_RATE;
                    onComplete?.Invoke(finalDuration);
                }
                else
                {
                    // This reports the case where the request succeeded but no line carried audio.
                    onError?.Invoke("Inworld TTS Stream returned no audio data");
                }
            }
            catch (System.OperationCanceledException)
            {
                Debug.LogWarning("[Inworld TTS Stream] Cancelled");
            }
            catch (System.Exception e)
            {
                Debug.LogError($"[Inworld TTS Stream] Error: {e.Message}");
                onError?.Invoke(e.Message);
            }
        }

        // ========== PIPELINED STREAMING: TTS within pipeline-level sentence streaming ==========

        /// <summary>
        /// Pipelined streaming TTS — consumes sentences from a concurrent queue, calls Inworld TTS API
        /// for each sentence and concatenates all audio into one continuous clip, smoothing
        /// chunk and sentence boundaries. Speech starts on the first sentence while
        /// later sentences are still being produced.
        /// </summary>
        /// <param name="sentenceQueue">Thread-safe queue of sentences to speak (filled by streaming buffer)</param>
        /// <param name="isTextGenComplete">Returns true when no more sentences will be queued</param>
        /// <param name="voiceConfig">Voice configuration</param>
        /// <param name="onFirstChunk">Called with AudioClip for immediate playback start</param>
        /// <param name="onProgress">Called with total accumulated audio duration in seconds</param>
        /// <param name="onComplete">Called with final clip duration when all sentences processed</param>
        /// <param name="onError">Called if an error occurs</param>
        /// <param name="cancellationToken">Optional cancellation token</param>
        public static async Task GetTextToSpeechStreamingSentences(ConcurrentQueue<string> sentenceQueue,
            System.Func<bool> isTextGenComplete,
            InworldVoiceConfig voiceConfig,
            System.Action<AudioClip> onFirstChunk,
            System.Action<float> onProgress,
            System.Action<float> onComplete,
            System.Action<string> onError,
            CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(voiceConfig?.VoiceId))
            {
                onError?.Invoke("Voice ID is empty");
                return;
            }

            int maxSamples = SAMPLE_RATE * MAX_TTS_DURATION_SECONDS;
            AudioClip clip = null;
            int sampleOffset = 0;
            bool isFirstChunkOverall = true;
            float wallTimeAtStreamStart = Time.realtimeSinceStartup;
            float prevLastSample = 0f;

            try
            {
                while (true)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // Wait for next sentence from queue
                    if (!sentenceQueue.TryDequeue(out string sentence))
                    {
                        // An empty queue ends the loop only after text generation reports
                        // completion. Until then it polls every 10 ms.
                        if (isTextGenComplete())
                            break; // Queue empty and no more sentences coming

                        await Task.Delay(10, cancellationToken);
                        continue;
                    }

                    // Blank sentences are skipped without a request.
                    if (string.IsNullOrWhiteSpace(sentence))
                        continue;

                    // Process this sentence through the standard Inworld TTS stream path.
                    // Inline duplication of GetTextToSpeechStreaming's body with clip-passing so multiple sentences concatenate
                    // into one AudioClip.
                    string requestData = JsonUtility.ToJson(new InworldTTSRequest
                    {
                        text = sentence,
                        voiceId = voiceConfig.VoiceId,
                        modelId = voiceConfig.ModelId ?? "inworld-tts-2",
                        audio_config = new InworldAudioConfig
                        {
                            audio_encoding = "LINEAR16",
                            sample_rate_hertz = SAMPLE_RATE
                        }
                    });

                    // The odd-byte carry is scoped to one request so a stray byte never leaks into
                    // the next sentence's audio.
                    byte[] leftoverByte = null;

                    try
                    {
                        await AIHttp.StreamLinesAsync(new AIHttp.Request
                        {
                            Url = TTS_STREAM_ENDPOINT, Body = System.Text.Encoding.UTF8.GetBytes(requestData),
                            AuthHeader = $"Basic {INWORLD_API_KEY}", Provider = "Inworld",
                        }, (line) =>
                        {
                            if (string.IsNullOrWhiteSpace(line)) return true;

                            InworldStreamChunk chunk;
                            try
                            {
                                chunk = JsonUtility.FromJson<InworldStreamChunk>(line);
                            }
                            catch
                            {
                                return true;
                            }

                            if (chunk?.result == null || string.IsNullOrEmpty(chunk.result.audioContent))
                                return true;

                            byte[] pcmData = System.Convert.FromBase64String(chunk.result.audioContent);
                            int wavDataOffset = GetWavDataOffset(pcmData);
                            if (wavDataOffset > 0)
                            {
                                byte[] stripped = new byte[pcmData.Length - wavDataOffset];
                                System.Array.Copy(pcmData, wavDataOffset, stripped, 0, stripped.Length);
                                pcmData = stripped;
                            }

                            byte[] chunkData;
                            // This is the same odd-byte carry as the single-request path. It is
                            // reset per sentence because each request starts on a sample boundary.
                            if (leftoverByte != null)
                            {
                                chunkData = new byte[leftoverByte.Length + pcmData.Length];
                                chunkData[0] = leftoverByte[0];
                                System.Array.Copy(pcmData, 0, chunkData, 1, pcmData.Length);
                                leftoverByte = null;
                            }
                            else
                            {
                                chunkData = pcmData;
                            }

                            int validLength = chunkData.Length;
                            if (validLength % 2 != 0)
                            {
                                leftoverByte = new byte[] { chunkData[validLength - 1] };
                                validLength--;
                            }
                            if (validLength == 0) return true;

                            float[] chunkSamples = PcmBytesToFloats(chunkData, 0, validLength);
                            if (chunkSamples.Length == 0) return true;

                            if (isFirstChunkOverall)
                            {
                                ApplyFadeIn(chunkSamples, SAMPLE_RATE, FADE_MS);
                                // The clip is created on the first audio of the first sentence
                                // only, and every later sentence writes into this same clip. It is
                                // sized for the full 60 s (1,440,000 samples) because an AudioClip
                                // cannot grow.
                                clip = AudioClip.Create("TTS_SentenceStream", maxSamples, 1, SAMPLE_RATE, false);
                                isFirstChunkOverall = false;
                            }
                            else
                            {
                                // This smooths the join between chunks and also between sentences,
                                // since prevLastSample carries across requests.
                                StitchChunkBoundary(chunkSamples, prevLastSample);
                            }
                            prevLastSample = chunkSamples[chunkSamples.Length - 1];

                            if (clip == null) return false;
                            // Once the 60 s clip is full, returning false ends this sentence's
                            // stream. The next sentence then finds no room, and its samples are
                            // not written.
                            if (sampleOffset + chunkSamples.Length <= maxSamples)
                            {
                                clip.SetData(chunkSamples, sampleOffset);
                                sampleOffset += chunkSamples.Length;
                            }
                            else
                            {
                                int remaining = maxSamples - sampleOffset;
                                if (remaining > 0)
                                {
                                    float[] cropped = new float[remaining];
                                    System.Array.Copy(chunkSamples, cropped, remaining);
                                    clip.SetData(cropped, sampleOffset);
                                    sampleOffset += remaining;
                                }
                                return false;
                            }

                            // The decay lies past sampleOffset and is overwritten by the next
                            // chunk or sentence, which starts writing at sampleOffset.
                            WriteGuardFade(clip, chunkSamples[chunkSamples.Length - 1], sampleOffset, maxSamples);

                            float currentDuration = (float)sampleOffset / SAMPLE_RATE;

                            if (clip != null && onFirstChunk != null)
                            {
                                float wallElapsed = Time.realtimeSinceStartup - wallTimeAtStreamStart;
                                bool bufferedEnough = false;
                                if (wallElapsed > 0.05f)
                                {
                                    float genRate = currentDuration / wallElapsed;
                                    if (genRate > 1.0f)
                                    {
                                        int requiredBufferSamples = Mathf.Max(
                                            (int)(currentDuration * (1f - 1f / genRate) * 1.2f * SAMPLE_RATE),
                                            MIN_BUFFER_SAMPLES);
                                        bufferedEnough = sampleOffset >= requiredBufferSamples;
                                    }
                                    else
                                    {
                                        int smallBufferSamples = Mathf.Max(SAMPLE_RATE, sampleOffset / 2);
                                        bufferedEnough = sampleOffset >= smallBufferSamples;
                                    }
                                }
                                if (bufferedEnough)
                                {
                                    float bufferedSeconds = (float)sampleOffset / SAMPLE_RATE;
                                    Debug.Log($"[Inworld TTS Sentence] Playback starting with {bufferedSeconds:F2}s buffered ({wallElapsed * 1000:F0}ms wall time)");
                                    onFirstChunk(clip);
                                    // Clearing the callback makes it fire at most once across all
                                    // sentences. The check after the loop delivers the clip if no
                                    // sentence reached the threshold.
                                    onFirstChunk = null;
                                }
                            }

                            onProgress?.Invoke(currentDuration);
                            return true;
                        }, cancellationToken);

                        // If no sentence has produced audio yet, the loop moves on to the next
                        // sentence.
                        if (clip == null) continue;
                    }
                    catch (System.OperationCanceledException) { throw; }
                    catch (System.Exception e)
                    {
                        Debug.LogError($"[Inworld TTS Sentence] Sentence TTS error: {e.Message}");
                        // Once more than 0.5 s of audio exists, a failed sentence ends the loop so
                        // the audio already written is still delivered and completed. With less
                        // audio than that, the failure is reported and nothing is delivered.
                        if ((float)sampleOffset / SAMPLE_RATE > 0.5f)
                            break; // Some audio was produced — continue to completion
                        else
                            { onError?.Invoke(e.Message); return; }
                    }
                }

                // Deliver clip for playback start
                if (clip != null && onFirstChunk != null && sampleOffset > 0)
                {
                    onFirstChunk(clip);
                    onFirstChunk = null;
                }

                if (clip != null && sampleOffset > 0)
                {
                    // The fade-out is applied once, after the last sentence, so sentence joins
                    // stay continuous and only the very end decays.
                    ApplyFadeOutToClip(clip, sampleOffset, SAMPLE_RATE, FADE_MS);
                    float finalDuration = (float)sampleOffset / SAMPLE_RATE;
                    Debug.Log($"[Inworld TTS Sentence] Pipeline complete: {finalDuration:F2}s audio");
                    onComplete?.Invoke(finalDuration);
                }
                else
                {
                    // No sentence produced audio, so the caller is told rather than left waiting.
                    onError?.Invoke("Inworld TTS Stream returned no audio data");
                }
            }
            catch (System.OperationCanceledException)
            {
                Debug.LogWarning($"[Inworld TTS Sentence] Pipeline cancelled (samples={sampleOffset}) — audio discarded");
                // Destroy the partial clip if it was never handed over for playback
                if (clip != null && onFirstChunk != null)
                    Object.Destroy(clip);
            }
            catch (System.Exception e)
            {
                Debug.LogError($"[Inworld TTS Sentence] Pipeline error: {e.Message}");
                onError?.Invoke(e.Message);
            }
        }

        // ========== JSON Serialization Classes (Inworld API schema) ==========

        [System.Serializable]
        private class InworldTTSRequest
        {
            public string text;
            public string voiceId;
            public string modelId;
            public InworldAudioConfig audio_config;
        }

        [System.Serializable]
        private class InworldAudioConfig
        {
            public string audio_encoding = "LINEAR16";
            /// <summary>
            /// These defaults match SAMPLE_RATE and the encoding requested above. Every request
            /// sets them explicitly.
            /// </summary>
            public int sample_rate_hertz = 24000;
        }

        [System.Serializable]
        private class InworldTTSResponse
        {
            public string audioContent; // base64 encoded PCM/WAV
        }

        [System.Serializable]
        private class InworldStreamResult
        {
            public string audioContent; // base64 encoded PCM/WAV
        }

        [System.Serializable]
        private class InworldStreamChunk
        {
            /// <summary>
            /// On lines that carry no audio, result is null or empty, and those lines are skipped.
            /// </summary>
            public InworldStreamResult result; // Present on audio content lines
        }
    }
}
