/// <summary>
/// Configuration for Inworld AI TTS voice generation.
/// </summary>
[System.Serializable]
public class InworldVoiceConfig
{
    /// <summary>
    /// Fallback model when per-voice asset fields are missing.
    /// </summary>
    public const string DefaultModelId = "inworld-tts-2";

    /// <summary>
    /// Defaults here apply only to instances created with new; an asset's serialized values
    /// override them.
    /// </summary>
    [UnityEngine.Tooltip("Inworld Voice ID (e.g., Ashley, Alex, Sarah)")]
    public string VoiceId = "Ashley";

    [UnityEngine.Tooltip("Model ID (inworld-tts-2-flash, inworld-tts-2 or inworld-tts-1.5-max)")]
    public string ModelId = DefaultModelId;

    /// <summary>
    /// Inspector range 0.5 to 1.5, where 1.0 plays at normal speed.
    /// </summary>
    [UnityEngine.Range(0.5f, 1.5f)]
    [UnityEngine.Tooltip("Speech speed multiplier (0.5 = slow, 1.0 = normal, 1.5 = fast)")]
    public float Speed = 1.0f;
}
