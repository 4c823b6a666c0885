/// <summary>
/// Configuration for Eleven Labs voice generation.
/// See https://elevenlabs.io/docs/best-practices/prompting/controls for details on each property.
/// </summary>
[System.Serializable]
public class ElevenLabsVoiceConfig
{
    /// <summary>
    /// An empty VoiceId here makes the prompt configuration's OnValidate replace the whole config
    /// with a default one, which discards the other values too.
    /// </summary>
    [UnityEngine.Tooltip("Eleven Labs Voice ID")]
    public string VoiceId;

    /// <summary>
    /// Range only shapes the Inspector slider; values assigned from code are not clamped.
    /// </summary>
    [UnityEngine.Range(0.0f, 1.0f)]
    [UnityEngine.Tooltip("Style exaggeration (only for v2 models)")]
    public float Style;

    [UnityEngine.Range(0.0f, 1.0f)]
    [UnityEngine.Tooltip("Higher = more consistent, lower = more expressive/variable")]
    public float Stability = 0.5f;

    [UnityEngine.Range(0.0f, 1.0f)]
    [UnityEngine.Tooltip("Higher = closer to original voice")]
    public float SimilarityBoost = 0.75f;

    [UnityEngine.Tooltip("Enhances voice clarity")]
    public bool UseSpeakerBoost = true;

    /// <summary>
    /// The slider spans 0.25 to 4, and the default of 0.9 is slightly slower than normal.
    /// </summary>
    [UnityEngine.Range(0.25f, 4.0f)]
    [UnityEngine.Tooltip("1.0 = normal speed, lower = slower, higher = faster")]
    public float Speed = 0.9f;
}
