using System;
using System.Collections.Generic;
using UnityEngine;

namespace AIAgent
{
    /// <summary>
    /// What a screen asks of the agent: the line it delivers, the context it adds and the voice
    /// actions it offers while it is active.
    /// </summary>
    public class AIScreenPromptConfig
    {
        public string ForegroundTag;
        public string ContextDescription;
        /// <summary>
        /// The agent's context while the screen's line plays; None would mark the agent inactive and drop the line.
        /// </summary>
        public AIAgentContext Context = AIAgentContext.UserPrompt;

        public string NarratorKey;
        /// <summary>
        /// Narration used instead of NarratorKey when the agent is off; empty falls back to it.
        /// </summary>
        public string NarratorKeyAiOff;
        public AudioClip NarratorClipOverride;
        public string CannedDisplayText;
        public string CannedDisplayTextKey;
        public string CannedDisplayTextKeyAiOff;
        /// <summary>
        /// When set, the agent generates the line from this prompt instead of a canned one.
        /// </summary>
        public string GenerationPrompt;
        public string[] PromptBlockKeys;

        public bool SpeakDisplayTextViaTts;
        public bool ListenAfter;
        public bool InterruptCurrent;
        /// <summary>
        /// Delivers the line as a subtitle line even while the agent is active.
        /// </summary>
        public bool ForceAgentOff;
        /// <summary>
        /// With the agent off, the narration is played without a subtitle.
        /// </summary>
        public bool VoiceOnlyWhenAiOff;
        public bool SuppressPromptBlockQueue;
        public int? WidgetSortingOrderOverride;

        public List<AIScreenPromptAction> Actions = new List<AIScreenPromptAction>();

        public string ResolveNarratorKey(bool agentActive)
        {
            if (!agentActive && !string.IsNullOrEmpty(NarratorKeyAiOff))
            {
                return NarratorKeyAiOff;
            }

            return NarratorKey;
        }
    }

    /// <summary>
    /// A voice action a screen prompt offers: the key the agent calls, its hint, and the callback
    /// that receives the agent's argument.
    /// </summary>
    public class AIScreenPromptAction
    {
        public string Key;
        public string Hint;
        public Action<string> Callback;
        public bool AllowSpokenReply;
        public bool StartsDisabled;
    }
}
