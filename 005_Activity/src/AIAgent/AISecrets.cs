using System;
using UnityEngine;

namespace AIAgent
{
    /// <summary>
    /// Keys of the AI and speech services. None is kept in the source: each is read from the
    /// "AISecrets" settings resource (Resources/AISecrets.json, one field per key below). A key that
    /// is not set there reads as empty, and the service clients then report it as not configured.
    /// </summary>
    public static class AISecrets
    {
        public const string ResourcePath = "AISecrets";

        [Serializable]
        private class Keys
        {
            public string OpenAI_ApiKey;
            public string Gemini_ApiKey;
            public string Deepgram_ApiKey;
            public string AzureSpeech_SubscriptionKey;
            public string ElevenLabs_ApiKey;
            public string Inworld_ApiKey;
            public string Azure_TenantId;
            public string Azure_ClientId;
            public string Azure_ClientSecret;
        }

        private static Keys _keys;

        private static Keys Loaded => _keys ?? (_keys = Load());

        public static string OpenAI_ApiKey => Loaded.OpenAI_ApiKey ?? string.Empty;
        public static string Gemini_ApiKey => Loaded.Gemini_ApiKey ?? string.Empty;
        public static string Deepgram_ApiKey => Loaded.Deepgram_ApiKey ?? string.Empty;
        public static string AzureSpeech_SubscriptionKey => Loaded.AzureSpeech_SubscriptionKey ?? string.Empty;
        public static string ElevenLabs_ApiKey => Loaded.ElevenLabs_ApiKey ?? string.Empty;
        public static string Inworld_ApiKey => Loaded.Inworld_ApiKey ?? string.Empty;
        public static string Azure_TenantId => Loaded.Azure_TenantId ?? string.Empty;
        public static string Azure_ClientId => Loaded.Azure_ClientId ?? string.Empty;
        public static string Azure_ClientSecret => Loaded.Azure_ClientSecret ?? string.Empty;

        private static Keys Load()
        {
            TextAsset settings = Resources.Load<TextAsset>(ResourcePath);
            if (settings == null)
            {
                Debug.LogWarning("[AISecrets] No " + ResourcePath + " settings found; the AI services have no keys.");
                return new Keys();
            }
            return JsonUtility.FromJson<Keys>(settings.text) ?? new Keys();
        }
    }
}
