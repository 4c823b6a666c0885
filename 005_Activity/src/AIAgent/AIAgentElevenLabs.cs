using General.Globals;
using Newtonsoft.Json;
using System;
using System.Globalization;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace AIAgent
{
    /// <summary>
    /// Handles ElevenLabs Text-to-Speech API integration
    /// </summary>
    public static class AIAgentElevenLabs
    {
        // Loaded via AISecrets
        private static string ELEVEN_LABS_API_KEY => AISecrets.ElevenLabs_ApiKey;

        /// <summary>
        /// Convert text to speech using Eleven Labs API (uses current character voice)
        /// </summary>
        /// <param name="text">Text to convert to speech</param>
        /// <param name="onSuccess">Callback with the audio clip</param>
        /// <param name="onError">Callback with error message</param>
        public static async Task GetTextToSpeech(string text, Action<AudioClip> onSuccess = null, Action<string> onError = null)
        {
            ElevenLabsVoiceConfig voiceConfig = Singleton<AIAgentManager>.Instance.PromptConfigs.GetVoiceConfig(Singleton<AIAgentManager>.Instance.CurrentAIVoice);
            await GetTextToSpeech(text, voiceConfig, onSuccess, onError);
        }
        public static async Task GetTextToSpeech(string text, ElevenLabsVoiceConfig voiceConfig, Action<AudioClip> onSuccess = null, Action<string> onError = null)
        {
            SOAIAgentPromptConfigurations promptConf = Singleton<AIAgentManager>.Instance.PromptConfigs;

            string voiceId = voiceConfig?.VoiceId?.Trim();
            if (string.IsNullOrEmpty(voiceId))
            {
                onError?.Invoke("Voice ID is empty");
                return;
            }

            // Build the URL with raw_pcm format
            string voiceApiUrl = promptConf.ElevenLabs_TTS_Uri.Trim() + "/" + UnityWebRequest.EscapeURL(voiceId) + "?output_format=pcm_24000";

            // Invariant culture keeps the decimal point a '.', so the JSON stays valid under
            // locales that use a comma.
            CultureInfo c = CultureInfo.InvariantCulture;

            // Build request body
            string jsonBody = $@"{{
            ""text"": ""{EscapeJsonString(text)}"",
            ""model_id"": ""{promptConf.ElevenLabs_Model}"",
            ""voice_settings"": {{
                ""stability"": {voiceConfig.Stability.ToString(c)},
                ""similarity_boost"": {voiceConfig.SimilarityBoost.ToString(c)},
                ""style"": {voiceConfig.Style.ToString(c)},
                ""use_speaker_boost"": {voiceConfig.UseSpeakerBoost.ToString().ToLower()},
                ""speed"": {voiceConfig.Speed.ToString(c)}
            }}
        }}";

            byte[] bodyBytes = Encoding.UTF8.GetBytes(jsonBody);

            using (UnityWebRequest request = new UnityWebRequest(voiceApiUrl, "POST"))
            {
                request.uploadHandler = new UploadHandlerRaw(bodyBytes);
                request.downloadHandler = new DownloadHandlerBuffer();

                request.SetRequestHeader("Content-Type", "application/json");
                request.SetRequestHeader("Accept", "audio/pcm");
                request.SetRequestHeader("xi-api-key", ELEVEN_LABS_API_KEY);

                try
                {
                    UnityWebRequestAsyncOperation operation = request.SendWebRequest();
                    // Yields each frame until the request finishes, so the wait stays on the Unity
                    // main thread without blocking it.
                    while (!operation.isDone)
                        await Task.Yield();

                    if (request.result != UnityWebRequest.Result.Success)
                    {
                        throw new Exception($"Eleven Labs TTS error: {request.responseCode} - {request.error} - {request.downloadHandler.text}");
                    }

                    AudioClip clip = PcmToAudioClip(request.downloadHandler.data);
                    onSuccess?.Invoke(clip);
                }
                catch (Exception e)
                {
                    onError?.Invoke(e.Message);
                }
            }
        }

        /// <summary>
        /// Escape special characters in JSON string
        /// </summary>
        private static string EscapeJsonString(string str)
        {
            // Only backslash, quote, newline, CR and tab are escaped; any other control character
            // passes through unchanged.
            if (string.IsNullOrEmpty(str)) return str;

            return str
                .Replace("\\", "\\\\")
                .Replace("\"", "\\\"")
                .Replace("\n", "\\n")
                .Replace("\r", "\\r")
                .Replace("\t", "\\t");
        }

        /// <summary>
        /// Convert PCM 16-bit audio data to AudioClip
        /// </summary>
        private static AudioClip PcmToAudioClip(byte[] pcmData)
        {
            // Eleven Labs pcm_24000 format: 24kHz, 16-bit, mono
            int sampleRate = 24000;
            int channels = 1;

            // Convert bytes to float array (each sample is 2 bytes)
            int sampleCount = pcmData.Length / 2;
            float[] samples = new float[sampleCount];

            for (int i = 0; i < sampleCount; i++)
            {
                // Read 16-bit signed integer from 2 bytes (little-endian)
                short sample = BitConverter.ToInt16(pcmData, i * 2);
                // Convert to float (-1.0 to 1.0)
                samples[i] = sample / 32768f;
            }

            // Create AudioClip
            AudioClip clip = AudioClip.Create("TTS", sampleCount, channels, sampleRate, false);
            clip.SetData(samples, 0);

            return clip;
        }

        /// <summary>
        /// JSON request structure for TTS API
        /// </summary>
        [Serializable]
        private class ElevenLabsTTSRequest
        {
            public string text;
            public string model_id;
            public ElevenLabsVoiceSettings voice_settings;
        }

        /// <summary>
        /// Voice settings for TTS generation
        /// </summary>
        [Serializable]
        private class ElevenLabsVoiceSettings
        {
            public float stability = 0.5f;
            public float similarity_boost = 0.75f;
            public float style = 0f;
            public bool use_speaker_boost = true;
        }
    }
}
