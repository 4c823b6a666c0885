/*
 * Holds the AI agent's provider choices, voice slots and endpoint settings in one editable asset,
 * and turns a chosen gender and language into the matching voice setting for each speech service.
 * The voice getters map Female and Male to their slots and send any other value to the female
 * slot. The Inworld getters try a French slot first and fall back to the English slot of the same
 * gender. Reset and OnValidate supply defaults for the four English voice slots, and
 * GetGPTLiveVoiceGain turns a GPT-Live voice's decibel trim from a static table into a linear
 * playback multiplier.
 */
using System.Collections.Generic;
using AIAgent;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// ScriptableObject for AI Agent prompts and model configurations.
/// </summary>
[CreateAssetMenu(fileName = "AIAgentPromptConfiguration", menuName = "Jaltador/AIAgent/PromptConfig")]
public class SOAIAgentPromptConfigurations : ScriptableObject
{
    [Header("Text-to-Speech")]
    [SerializeField]
    public TTSProvider TTSProvider;

    [Header("Text Generation")]
    [SerializeField]
    public TextGenerationProvider TextGenProvider;

    [Header("Voice Pipeline")]
    [Tooltip("Chained = STT provider -> text generation -> TTS provider (shipping). GPTLive = GPT-Live-1 full-duplex voice for conversation turns, delegating to the OpenAI model above. Falls back to Chained when AI mode is text-only, a screen scripts the turn, or the session fails to open.")]
    [SerializeField]
    public VoicePipeline VoicePipeline;

    /// <summary>
    /// Voices available to GPT-Live.
    /// </summary>
    public static readonly string[] GPTLiveVoices =
    {
        "marin", "cedar",
        "alloy", "ash", "ballad", "coral", "echo",
        "sage", "shimmer", "verse",
        "meridian", "gleam", "delta", "cinder",
    };

    /// <summary>
    /// Playback trim in dB for each GPT-Live voice.
    /// </summary>
    private static readonly Dictionary<string, float> GPTLiveVoiceGainDb = new()
    {
        { "marin", 4.2f }, { "cedar", 4.0f },
        { "alloy", 5.8f }, { "ash", 4.3f }, { "ballad", 11.3f }, { "coral", 13.7f }, { "echo", 3.8f },
        { "sage", 14.0f }, { "shimmer", 3.8f }, { "verse", 10.1f },
        { "meridian", 3.0f }, { "gleam", 0.6f }, { "delta", 5.8f }, { "cinder", 5.3f },
    };

    /// <summary>
    /// Playback gain for <paramref name="voice"/> from its trim in dB.
    /// Unknown voices get unity.
    /// </summary>
    public static float GetGPTLiveVoiceGain(string voice)
    {
        // The dictionary uses the default case-sensitive comparer, so "Marin", a name missing from
        // the table, or null each fall through to a gain of 1.
        if (voice == null || !GPTLiveVoiceGainDb.TryGetValue(voice, out var db))
            return 1f;
        // Converts an amplitude trim in decibels to a factor as 10^(dB/20): coral's 13.7 dB gives
        // 10^0.685, about 4.84, and gleam's 0.6 dB gives about 1.07.
        return UnityEngine.Mathf.Pow(10f, db / 20f);
    }

    [Tooltip("Keep the mic open while the Guide speaks so the patient can interrupt. Headphones only: on speakers the model hears itself (no echo cancellation yet). Off = half-duplex, mic muted while the Guide speaks, as the chained stack does.")]
    [SerializeField]
    public bool GPTLive_FullDuplex;

    [Tooltip("Acknowledge the patient the moment their turn ends, while the reply is worked out. GPT-Live: let its own short acknowledgement through. Chained: play a short recorded line (\"One moment.\") that the reply then follows in the same bubble. Off = silence and the thinking state on both. Debug panel: Acknowledge.")]
    [SerializeField]
    public bool AcknowledgeWhileWorking;

    /// <summary>
    /// Assets serialized with a FemaleVoice field load that data into this slot.
    /// </summary>
    [FormerlySerializedAs("FemaleVoice")]
    [SerializeField]
    public ElevenLabsVoiceConfig ElevenLabs_FemaleVoice;

    /// <summary>
    /// Assets serialized with a MaleVoice field load that data into this slot.
    /// </summary>
    [FormerlySerializedAs("MaleVoice")]
    [SerializeField]
    public ElevenLabsVoiceConfig ElevenLabs_MaleVoice;

    [SerializeField]
    public InworldVoiceConfig Inworld_FemaleVoice;

    [SerializeField]
    public InworldVoiceConfig Inworld_MaleVoice;

    /// <summary>
    /// Read only by the Inworld getters when the language is "fr". A null slot or an empty VoiceId
    /// sends them to the English slot of the same gender.
    /// </summary>
    [SerializeField]
    public InworldVoiceConfig Inworld_FrenchFemaleVoice;

    [SerializeField]
    public InworldVoiceConfig Inworld_FrenchMaleVoice;

    /// <summary>
    /// Unity calls Reset when the asset is created or reset from the Inspector. It assigns only the
    /// four English-language slots.
    /// </summary>
    private void Reset()
    {
        ElevenLabs_FemaleVoice = new ElevenLabsVoiceConfig { VoiceId = "21m00Tcm4TlvDq8ikWAM" };
        ElevenLabs_MaleVoice = new ElevenLabsVoiceConfig { VoiceId = "pNInz6obpgDQGcFmaJgB" };
        // The ModelId matches DefaultModelId's value but is written out as text, so changing the
        // constant does not reach these defaults.
        Inworld_FemaleVoice = new InworldVoiceConfig { VoiceId = "Ashley", ModelId = "inworld-tts-2" };
        Inworld_MaleVoice = new InworldVoiceConfig { VoiceId = "Alex", ModelId = "inworld-tts-2" };
    }

    /// <summary>
    /// Runs in the editor when the asset loads and on each Inspector edit. Clearing a VoiceId
    /// replaces the whole slot, so that slot's speed, stability or model also return to their
    /// defaults. The French slots are never refilled here, which keeps an empty French slot meaning
    /// "use the English voice".
    /// </summary>
    private void OnValidate()
    {
        if (ElevenLabs_FemaleVoice == null || string.IsNullOrEmpty(ElevenLabs_FemaleVoice.VoiceId))
            ElevenLabs_FemaleVoice = new ElevenLabsVoiceConfig { VoiceId = "21m00Tcm4TlvDq8ikWAM" };
        if (ElevenLabs_MaleVoice == null || string.IsNullOrEmpty(ElevenLabs_MaleVoice.VoiceId))
            ElevenLabs_MaleVoice = new ElevenLabsVoiceConfig { VoiceId = "pNInz6obpgDQGcFmaJgB" };
        if (Inworld_FemaleVoice == null || string.IsNullOrEmpty(Inworld_FemaleVoice.VoiceId))
            Inworld_FemaleVoice = new InworldVoiceConfig { VoiceId = "Ashley", ModelId = "inworld-tts-2" };
        if (Inworld_MaleVoice == null || string.IsNullOrEmpty(Inworld_MaleVoice.VoiceId))
            Inworld_MaleVoice = new InworldVoiceConfig { VoiceId = "Alex", ModelId = "inworld-tts-2" };
    }

    /// <summary>
    /// Gets the Eleven Labs voice configuration for the specified voice type.
    /// </summary>
    public ElevenLabsVoiceConfig GetElevenLabsVoiceConfig(AIAgentVoices voice)
    {
        // Any value other than Female or Male lands on the female slot, as in the default arm of
        // the Inworld getters.
        return voice switch
        {
            AIAgentVoices.Female => ElevenLabs_FemaleVoice,
            AIAgentVoices.Male => ElevenLabs_MaleVoice,
            _ => ElevenLabs_FemaleVoice
        };
    }

    /// <summary>
    /// Gets the Inworld TTS voice configuration for the specified voice type and language.
    /// Falls back to the English voice when the language-specific slot is unset.
    /// </summary>
    public InworldVoiceConfig GetInworldVoiceConfig(AIAgentVoices voice, string language = null)
    {
        // This is an exact, case-sensitive match. "fr" checks the French slots, while "FR",
        // "fr-FR" or null go straight to the English ones.
        if (language == "fr")
        {
            var fr = voice switch
            {
                AIAgentVoices.Female => Inworld_FrenchFemaleVoice,
                AIAgentVoices.Male => Inworld_FrenchMaleVoice,
                _ => Inworld_FrenchFemaleVoice
            };
            // A French slot counts as unset when it is null or has an empty VoiceId. For example,
            // Male with an empty French male ID yields Inworld_MaleVoice.
            if (fr != null && !string.IsNullOrEmpty(fr.VoiceId))
                return fr;
        }

        return voice switch
        {
            AIAgentVoices.Female => Inworld_FemaleVoice,
            AIAgentVoices.Male => Inworld_MaleVoice,
            _ => Inworld_FemaleVoice
        };
    }

    /// <summary>
    /// Inworld voice for body narrator (matches live-chat language mapping).
    /// </summary>
    public InworldVoiceConfig GetInworldNarratorVoiceConfig(AIAgentVoices voice, string language)
    {
        if (language == "fr")
        {
            var frVoice = voice switch
            {
                AIAgentVoices.Female => Inworld_FrenchFemaleVoice,
                AIAgentVoices.Male => Inworld_FrenchMaleVoice,
                _ => Inworld_FrenchFemaleVoice
            };
            if (frVoice != null && !string.IsNullOrEmpty(frVoice.VoiceId))
                return frVoice;
        }

        // The French check has already run above, so passing null goes straight to the English
        // slot for the gender.
        return GetInworldVoiceConfig(voice, null);
    }

    /// <summary>
    /// Gets the Eleven Labs voice configuration (alias for GetElevenLabsVoiceConfig).
    /// </summary>
    public ElevenLabsVoiceConfig GetVoiceConfig(AIAgentVoices voice)
    {
        return GetElevenLabsVoiceConfig(voice);
    }

    /// <summary>
    /// Gets the ElevenLabs voice ID for the specified voice type.
    /// </summary>
    public string GetVoiceString(AIAgentVoices voice)
    {
        // Unlike GetVoiceConfig, this returns only the ID, trimmed of surrounding whitespace, so
        // an ID pasted with a trailing space still comes out clean.
        var config = GetElevenLabsVoiceConfig(voice);
        // Returns null instead of throwing when the slot or its VoiceId is null.
        return config?.VoiceId?.Trim();
    }

    /// <summary>
    /// The GPT-Live voice for the selected gender.
    /// </summary>
    public string GetGPTLiveVoice(AIAgentVoices voice)
    {
        // Only Male selects the male field; Female and any other value use the female one.
        return voice == AIAgentVoices.Male ? GPTLive_VoiceMale : GPTLive_VoiceFemale;
    }

    /// <summary>
    /// Sets the GPT-Live voice for the selected gender.
    /// </summary>
    public void SetGPTLiveVoice(AIAgentVoices voice, string value)
    {
        // The name is stored as given, without a check against GPTLiveVoices, so a name absent
        // from the gain table plays at gain 1.
        if (voice == AIAgentVoices.Male) GPTLive_VoiceMale = value;
        else GPTLive_VoiceFemale = value;
    }

    [Header("Uri's")]
    [TextArea(minLines: 1, maxLines: 30)]
    [SerializeField]
    public string Azure_Uri = "https://aiagent-resource.openai.example/";

    [TextArea(minLines: 1, maxLines: 30)]
    [SerializeField]
    public string Azure_TTS_Uri = "https://eastus.tts.speech.microsoft.com/cognitiveservices/v1";

    [TextArea(minLines: 1, maxLines: 30)]
    [SerializeField]
    public string Azure_Token_Uri = "https://login.microsoftonline.com";

    [TextArea(minLines: 1, maxLines: 30)]
    [SerializeField]
    public string OpenAI_Uri = "https://api.openai.com/v1";

    [TextArea(minLines: 1, maxLines: 30)]
    [SerializeField]
    public string Gemini_Uri = "https://generativelanguage.googleapis.com/v1beta";

    [Header("Speech-to-Text")]
    [SerializeField]
    public STTProvider STTProvider = STTProvider.DeepgramFluxStreaming;

    [Tooltip("OpenAI Model (e.g., gpt-4o, gpt-4o-mini, gpt-4-turbo)")]
    [SerializeField]
    public string OpenAI_Model = "gpt-4o-mini";

    [Tooltip("Reasoning effort for gpt-5.x models. Ignored by models without reasoning support (e.g. gpt-4.1-mini). ProviderDefault sends nothing, which on gpt-5.6 means Medium — slower, not neutral. None is the shipping setting.")]
    [SerializeField]
    public OpenAIReasoningEffort OpenAI_ReasoningEffort = OpenAIReasoningEffort.Low;

    /// <summary>
    /// A name listed in the gain table gets its own trim; marin's 4.2 dB gives 10^0.21, about 1.62
    /// times the level.
    /// </summary>
    [Tooltip("GPT-Live voice when the Guide is set to female, in both languages. A change mid-Play starts a fresh conversation at the next turn. Debug panel: Live Voice.")]
    [FormerlySerializedAs("GPTLive_Voice")]
    [SerializeField]
    public string GPTLive_VoiceFemale = "marin";

    /// <summary>
    /// verse's 10.1 dB trim gives 10^0.505, about 3.20 times the level.
    /// </summary>
    [Tooltip("GPT-Live voice when the Guide is set to male, in both languages. A change mid-Play starts a fresh conversation at the next turn. Debug panel: Live Voice.")]
    [SerializeField]
    public string GPTLive_VoiceMale = "verse";

    [Tooltip("Optional replacement for the built-in live-layer prompt (persona + when to delegate). Empty uses the code default in AIAgentManager.Live. The language lock is appended either way.")]
    [TextArea(minLines: 3, maxLines: 15)]
    [SerializeField]
    public string GPTLive_InstructionsOverride = "";

    [Header("System Prompt Override")]
    [Tooltip("Local prompt-test override. If set, the test runner AND the live app use this text instead of the portal prompt. MUST be empty when committed, or the app ships this instead of the deployed portal prompt. Menu: Jaltador > AI Memory > Load / Clear Local Master Prompt Override.")]
    [TextArea(minLines: 5, maxLines: 30)]
    [SerializeField]
    public string SystemPromptOverride = "";

    [Header("Google Gemini")]
    [Tooltip("Gemini Model (e.g., gemini-2.5-flash, gemini-2.5-flash-lite)")]
    [SerializeField]
    public string Gemini_Model = "gemini-2.5-flash";

    [Header("Azure AI Foundry Agents")]
    [Tooltip("Azure AI Foundry project endpoint (e.g. https://<resource>.services.ai.azure.com/api/projects/<project>)")]
    [TextArea(minLines: 1, maxLines: 3)]
    [SerializeField]
    public string Azure_AgentsEndpoint = "https://aiagent-resource.services.ai.example/api/projects/aiagent-project";

    [Tooltip("Agent/Assistant ID")]
    [SerializeField]
    public string Azure_AssistantId = "YOUR_ASSISTANT_ID";

    [Tooltip("API version for the Agents service")]
    [SerializeField]
    public string Azure_ApiVersion = "2025-05-01";

    [SerializeField]
    public string ElevenLabs_TTS_Uri = "https://api.elevenlabs.io/v1/text-to-speech";

    [SerializeField]
    public string ElevenLabs_Model = "eleven_multilingual_v2";

    [SerializeField]
    public string Inworld_Model = "inworld-tts-2";
}
