using AIAgent;

/// <summary>
/// Registry of pre-recorded narrator audio clips.
/// Maps a stable key -> per-language (English/French) -> per-gender (Female/Male) clips.
/// Full per-screen narration. The clip to play is chosen from the key, the locked
/// language (General.Localization.LanguageSaveData) and the active voice, so switching
/// voice mid-stream swaps to the matching voice version.
/// </summary>
[UnityEngine.CreateAssetMenu(fileName = "NarratorAudioLibrary", menuName = "Jaltador/AIAgent/NarratorAudioLibrary")]
public class NarratorAudioLibrary : UnityEngine.ScriptableObject
{
    /// <summary>
    /// One row per key, with a transcript and two voice clips for each language; any clip may be
    /// left empty.
    /// </summary>
    [System.Serializable]
    public class NarratorClipEntry
    {
        [UnityEngine.Tooltip("The key used in code/scenes to reference this clip (e.g. Audio/Cycling/AlmostThereAudio)")]
        public string Key;

        [UnityEngine.Tooltip("English transcript of the spoken audio. Convention: start with [happy] (all narrator audio uses the [happy] tag). Other emotion tags supported.")]
        [UnityEngine.TextArea(minLines: 1, maxLines: 3)]
        public string EnglishTranscript;
        public UnityEngine.AudioClip EnglishFemale;
        public UnityEngine.AudioClip EnglishMale;

        [UnityEngine.Tooltip("French transcript of the spoken audio. Convention: start with [happy] (all narrator audio uses the [happy] tag). Other emotion tags supported.")]
        [UnityEngine.TextArea(minLines: 1, maxLines: 3)]
        public string FrenchTranscript;
        public UnityEngine.AudioClip FrenchFemale;
        public UnityEngine.AudioClip FrenchMale;
    }

    [UnityEngine.SerializeField]
    private System.Collections.Generic.List<NarratorClipEntry> _clips = new System.Collections.Generic.List<NarratorClipEntry>();

    /// <summary>
    /// Built lazily on first lookup and never rebuilt, so edits to _clips after that are not seen
    /// until the asset reloads.
    /// </summary>
    private System.Collections.Generic.Dictionary<string, NarratorClipEntry> _lookup;

    private void BuildLookup()
    {
        // Keys are trimmed before storing; the lookup key is not trimmed, so a caller passing "
        // Audio/X" misses.
        _lookup = new System.Collections.Generic.Dictionary<string, NarratorClipEntry>(_clips.Count);
        foreach (var entry in _clips)
        {
            // Entries with an empty key are skipped; with duplicate keys the last one in the list
            // wins.
            if (!string.IsNullOrEmpty(entry.Key))
                _lookup[entry.Key.Trim()] = entry;
        }
    }

    /// <summary>
    /// Resolves the clip for a key in an explicit language and voice.
    /// Returns null if key or voice is missing.
    /// </summary>
    public UnityEngine.AudioClip GetClip(string key, General.Localization.Language language, AIAgentVoices voice)
    {
        if (string.IsNullOrEmpty(key))
            return null;
        if (_lookup == null)
            BuildLookup();
        // The key lookup is case-sensitive, since the dictionary uses the default string comparer.
        if (!_lookup.TryGetValue(key, out var entry))
        {
            UnityEngine.Debug.LogWarning($"[NarratorAudio] No entry for key '{key}'");
            return null;
        }

        // Any language or voice outside the four pairs falls back to the English female clip.
        var clip = (language, voice) switch
        {
            (General.Localization.Language.English, AIAgentVoices.Female) => entry.EnglishFemale,
            (General.Localization.Language.English, AIAgentVoices.Male) => entry.EnglishMale,
            (General.Localization.Language.French, AIAgentVoices.Female) => entry.FrenchFemale,
            (General.Localization.Language.French, AIAgentVoices.Male) => entry.FrenchMale,
            _ => entry.EnglishFemale,
        };

        // A null clip is returned after the warning, so callers must handle null even when the key
        // exists.
        if (clip == null)
            UnityEngine.Debug.LogWarning($"[NarratorAudio] Missing {language} {voice} clip for key '{key}'");
        return clip;
    }

    /// <summary>
    /// Resolves a key using the locked session language and current AI voice.
    /// </summary>
    public UnityEngine.AudioClip GetClip(string key)
    {
        var language = General.Localization.LanguageSaveData.CurrentLanguage;
        var instance = General.Globals.Singleton<AIAgentManager>.Instance;
        // With no agent manager instance, the female voice is used.
        var voice = instance != null ? instance.CurrentAIVoice : AIAgentVoices.Female;
        return GetClip(key, language, voice);
    }

    /// <summary>
    /// Returns the transcript for a key in the locked session language, with
    /// emotion tags stripped. Returns null if the key or transcript is missing.
    /// </summary>
    public string GetTranscript(string key)
    {
        if (string.IsNullOrEmpty(key))
            return null;
        if (_lookup == null)
            BuildLookup();
        if (!_lookup.TryGetValue(key, out var entry))
            return null;

        var language = General.Localization.LanguageSaveData.CurrentLanguage;
        // Every language other than French reads the English transcript.
        string transcript = language == General.Localization.Language.French
            ? entry.FrenchTranscript
            : entry.EnglishTranscript;

        // Tags such as [happy] are removed so the text can be shown as plain subtitles.
        return AIAgentEmotionTags.StripTags(transcript);
    }

    public bool HasKey(string key)
    {
        if (string.IsNullOrEmpty(key))
            return false;
        if (_lookup == null)
            BuildLookup();
        // True even when the matching clip or transcript is empty.
        return _lookup.ContainsKey(key);
    }
}
