using UnityEngine;

namespace AIAgent
{
    /// <summary>
    /// Compile-time-only verbose diagnostics gate for the conversation modules. Calls to
    /// these methods are removed at compile time unless the symbol is defined.
    /// </summary>
    public static class AIAgentDiagnostics
    {
        public const string Symbol = "TELMEVIA_AI_VERBOSE";

        public static bool Enabled =>
#if TELMEVIA_AI_VERBOSE
            true;
#else
            false;
#endif

        [System.Diagnostics.Conditional(Symbol)]
        public static void Log(string message)
        {
            Debug.Log(message);
        }

        [System.Diagnostics.Conditional(Symbol)]
        public static void LogWarning(string message)
        {
            Debug.LogWarning(message);
        }
    }
}
