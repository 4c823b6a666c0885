using UnityEngine;

namespace General.Debugging
{
    /// <summary>
    /// Messages starting with IgnorePrefix are dropped by RemoteLoggerManager before forwarding, so
    /// the local helpers below can log without feeding the loggers.
    /// </summary>
    public abstract class RemoteLogger : MonoBehaviour
    {
        // Prefix for messages that should be filtered by remote loggers.
        // Use this for local-only error logging that should never be sent to Loggly.
        public const string IgnorePrefix = "DO_NOT_FORWARD_LOG: ";

        public abstract void Send(LogMessage message);

        public static void LogErrorLocally(string message)
        {
            Debug.LogError(IgnorePrefix + message);
        }

        public static void LogWarningLocally(string message)
        {
            Debug.LogWarning(IgnorePrefix + message);
        }
    }
}
