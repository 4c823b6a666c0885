/*
 * Enumerations that choose the AI agent's voice, the context of a turn, the reasoning effort, and
 * the speech, text and voice-pipeline providers.
 */
namespace AIAgent {
  public enum AIAgentVoices {
    Female,
    Male
  }

  public enum AIAgentContext {
    /// <summary>
    /// None is 0, the value of an unset field of this type.
    /// </summary>
    None = 0,
    // 1-999: setup
    Welcome = 1,
    PostActivity = 2,
    PauseMenu = 3,
    // 1000-1999: reply
    ReplyingToUser = 1000,
    // 2000-2999: user input
    UserPrompt = 2000,
    /// <summary>
    /// IdleWakeUp takes 3000, outside the three commented bands.
    /// </summary>
    IdleWakeUp = 3000
  }

  public enum OpenAIReasoningEffort {
    /// <summary>
    /// ProviderDefault is 0, so an unset value means the provider default, not None, which is 1.
    /// </summary>
    ProviderDefault = 0,
    None = 1,
    Low = 2,
    Medium = 3,
    High = 4
  }

  [System.Obsolete]
  public enum AIAgentModes {
    TextAndVoice,
    TextOnly,
    Off
  }

  /// <summary>
  /// Members are numbered by position, so None is 6, and inserting a provider above it changes its
  /// stored value.
  /// </summary>
  public enum STTProvider {
    Azure,
    DeepgramNova2,
    OpenAIWhisper,
    DeepgramNova3,
    DeepgramFluxStreaming,
    DeepgramNova3Streaming,
    /// <summary>
    /// No provider listened.
    /// </summary>
    None,
  }

  public enum TTSProvider {
    ElevenLabs,
    Inworld
  }

  public enum TextGenerationProvider {
    AzureOpenAI,
    OpenAI,
    Gemini
  }

  public enum VoicePipeline {
    Chained,
    GPTLive
  }
}
