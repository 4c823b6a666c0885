using I2.Loc;

namespace UI.Login
{
    // The decisions of the new-player voice introduction, kept as pure statics: no coroutines, no speech
    // backends, no clock.
    public static class SignUpVoiceIntroPolicy
    {
        // --- Narration keys --------------------------------------------

        // Opens the intro.
        public const string OpeningKey = "Audio/Onboarding/VoiceTutorial/Opening";

        // The closing line when a wake word is available.
        public const string AcceptedKey = "Audio/Onboarding/VoiceTutorial/Accepted";

        // The closing line when there is no wake word to give.
        public const string AcceptedNoWakeWordKey = "Audio/Onboarding/VoiceTutorial/AcceptedNoWakeWord";

        // Confirmation that the player's voice stays off.
        public const string VoiceDisabledKey = "Audio/Onboarding/VoiceTutorial/VoiceDisabled";

        // Escalation lines for a player who is not getting anywhere.
        public const string NoMicrophoneKey = "Audio/Onboarding/VoiceTutorial/NoMicrophone";
        public const string NothingHeardKey = "Audio/Onboarding/VoiceTutorial/NothingHeard";
        public const string PermissionDeniedKey = "Audio/Onboarding/VoiceTutorial/PermissionDenied";

        // Display terms share the last segment of the narration key under this prefix.
        private const string DisplayTermPrefix = "AIAgent/VoiceTutorial/";

        /// <summary>
        /// Example: ".../VoiceTutorial/Opening" becomes "AIAgent/VoiceTutorial/Opening". Returns
        /// null for null, empty or slash-free keys.
        /// </summary>
        public static string DisplayKeyFor(string narratorKey)
        {
            if (string.IsNullOrEmpty(narratorKey))
            {
                return null;
            }

            int lastSlash = narratorKey.LastIndexOf('/');
            if (lastSlash >= 0)
            {
                return DisplayTermPrefix + narratorKey.Substring(lastSlash + 1);
            }

            return null;
        }

        /// <summary>
        /// The intro runs at most once, and only while the agent is active.
        /// </summary>
        public static bool ShouldRunIntro(bool agentIsActive, bool introAlreadySpent)
        {
            return agentIsActive && !introAlreadySpent;
        }

        public static string SelectClosingLine(bool wakeWordIsAvailable)
        {
            if (!wakeWordIsAvailable)
            {
                return AcceptedNoWakeWordKey;
            }

            return AcceptedKey;
        }

        // Returns the line to play, or null to play nothing.
        public static string SelectEscalationLine(
            bool hasCaptureDevice,
            bool permissionDenied,
            float silentSeconds,
            float nothingHeardSeconds,
            bool alreadyNamedTheProblem)
        {
            if (permissionDenied)
            {
                return PermissionDeniedKey;
            }

            if (!hasCaptureDevice)
            {
                return NoMicrophoneKey;
            }

            // The silence line plays only once; this does not apply to the two blocking problems
            // above.
            if (!alreadyNamedTheProblem && silentSeconds >= nothingHeardSeconds)
            {
                return NothingHeardKey;
            }

            return null;
        }

        /// <summary>
        /// Only the device and permission problems stop the intro; silence lets it go on.
        /// </summary>
        public static bool EscalationEndsTheIntro(string escalationLineKey)
        {
            return escalationLineKey == NoMicrophoneKey || escalationLineKey == PermissionDeniedKey;
        }
    }
}
