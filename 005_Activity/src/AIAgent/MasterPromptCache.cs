using System;
using System.IO;
using UnityEngine;

namespace AIAgent
{
    /// <summary>
    /// The master prompt snapshot kept on disk, so the first turn after a start does not wait for
    /// the backend. Reading or writing never throws; a failure is logged and reported as false.
    /// </summary>
    public static class MasterPromptCache
    {
        public const string FileName = "ai_master_prompt.json";

        public static string DefaultPath => Path.Combine(Application.persistentDataPath, FileName);

        [Serializable]
        private class CacheModel
        {
            public int id;
            public string prompt;
        }

        /// <summary>
        /// Reads the snapshot at path. False when there is none, it cannot be read, or its prompt is
        /// empty.
        /// </summary>
        public static bool TryRead(string path, out int id, out string prompt)
        {
            id = 0;
            prompt = null;
            try
            {
                if (!File.Exists(path))
                {
                    return false;
                }
                CacheModel model = JsonUtility.FromJson<CacheModel>(File.ReadAllText(path));
                if (model == null || string.IsNullOrEmpty(model.prompt))
                {
                    return false;
                }
                id = model.id;
                prompt = model.prompt;
                return true;
            }
            catch (Exception e)
            {
                Debug.LogWarning($"[MasterPromptCache] Failed to read {path}: {e.Message}");
                return false;
            }
        }

        /// <summary>Replaces the snapshot at path with the given prompt and its id.</summary>
        public static bool TryWrite(string path, int id, string prompt)
        {
            try
            {
                File.WriteAllText(path, JsonUtility.ToJson(new CacheModel { id = id, prompt = prompt }));
                return true;
            }
            catch (Exception e)
            {
                Debug.LogWarning($"[MasterPromptCache] Failed to write {path}: {e.Message}");
                return false;
            }
        }

        /// <summary>
        /// Whether a fetched prompt should restart a turn in flight: only when there was a prompt
        /// before and its content differs. A first prompt, or the same content under a new id, is
        /// not.
        /// </summary>
        public static bool IsRestartWorthy(string cachedPrompt, string fetchedPrompt)
        {
            return cachedPrompt != null && !string.Equals(cachedPrompt, fetchedPrompt, StringComparison.Ordinal);
        }
    }
}
