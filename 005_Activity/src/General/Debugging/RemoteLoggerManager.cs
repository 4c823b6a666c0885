/*
 * Collects every Unity log message and forwards it to the registered remote loggers. The threaded
 * log callback drops prefixed local-only messages, captures user info, a timestamp, pending
 * telemetry and a stack trace on the calling thread, and queues Record on the main-thread task
 * queue. Record returns at once in the editor. Otherwise it builds a LogMessage with censored
 * text, a cached static context merged with per-message fields, and enriched telemetry, then runs
 * it through the duplicate filter before sending. Loggers receive nothing until they are
 * registered with AddLogger.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using BrowserApp;
using General.Globals;
using General.Utilities;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;

namespace General.Debugging
{
    public class RemoteLoggerManager : MonoBehaviour
    {
        /// <summary>
        /// One filter serves all messages. It is used only from Record, which runs from the
        /// main-thread queue, so its state sees messages in queue order.
        /// </summary>
        private readonly DuplicateMessageFilter _dupFilter = new DuplicateMessageFilter();
        
        private readonly List<RemoteLogger> _loggers = new List<RemoteLogger>();
        private MainThreadTaskQueue _mainThreadTaskQueue;
        
        private Dictionary<string, string> _cachedStaticContext;
        private Dictionary<string, object> _cachedDeviceTelemetry;
        
        protected void Awake()
        {
            // The queue reference is fetched before subscribing, because the handler enqueues into
            // it and may fire as soon as it is attached.
            InitializeSingletonReferences();
            
            Application.logMessageReceivedThreaded += HandleLogEventThreaded;
            // Unhandled exceptions from any thread are re-logged as Unity exceptions, which brings
            // them back through HandleLogEventThreaded.
            AppDomain.CurrentDomain.UnhandledException += (_, args) =>
            {
                Debug.LogException((Exception) args.ExceptionObject);
            };
        }

        protected void OnDestroy()
        {
            Application.logMessageReceivedThreaded -= HandleLogEventThreaded;
        }
        
        private void InitializeSingletonReferences()
        {
            _mainThreadTaskQueue = Singleton<MainThreadTaskQueue>.Instance;
        }

        public void AddLogger(RemoteLogger logger)
        {
            _loggers.Add(logger);
        }

        private void HandleLogEventThreaded(
            string logString,
            string stackTrace,
            LogType type)
        {
            // Messages that should not be forwarded to remote loggers are filtered here.
            // These are typically LocalLog calls for debugging that should stay local-only.
            if (logString.StartsWith(RemoteLogger.IgnorePrefix, StringComparison.Ordinal))
            {
                return;
            }
            
            // User info is read only once the AppSettings singleton exists; before that, the field
            // is "N/A".
            var userInfo = Singleton<AppSettings>.HasInstantiated ? UserManager.GetSavedUsersInfoString() : "N/A";
            // This is the time of the log call. Record later adds the time it ran on the main
            // thread, so the two differ by the queue delay.
            var timeStamp = DateTime.UtcNow.ToString("o");
            var telemetry = TelemetryEvent.TakePendingFields();
            // The trace is taken here, on the logging thread, rather than in Record, where it
            // would show the queue's frames instead of the logging call.
            stackTrace = GetStackTraceRobust(type, stackTrace);

            _mainThreadTaskQueue.Queue.Enqueue(() => Record(
                logString, 
                stackTrace, 
                type, 
                userInfo, 
                timeStamp,
                telemetry));
        }

        private void EnsureStaticContextCached()
        {
            if (_cachedStaticContext != null)
            {
                return;
            }

            // These values come from DebugUtils statics and SystemInfo and are the same for every
            // message. The dictionary is built on the first Record and only copied after that.
            _cachedStaticContext = new Dictionary<string, string>
            {
                { nameof(DebugUtils.BuildTimestamp), DebugUtils.BuildTimestamp },
                { "PortalEnv", DebugUtils.EnvironmentString },
                { "Platform", Application.platform.ToString() },
                { "Version", DebugUtils.AppVersion },
                { nameof(SystemInfo.deviceUniqueIdentifier), SystemInfo.deviceUniqueIdentifier },
                { "UniqueID", DebugUtils.ClientInterfaceAppUid },
                { "Environment", DebugUtils.EnvironmentLabel },
            };
        }

        private Dictionary<string, object> GetDeviceTelemetry()
        {
            // Built on first use and reused; its values are copied into each message's telemetry
            // rather than shared.
            return _cachedDeviceTelemetry ??= new Dictionary<string, object>
            {
                { "device_model", SystemInfo.deviceModel },
                { "ram_mb", SystemInfo.systemMemorySize },
                { "cpu_cores", SystemInfo.processorCount },
                { "gpu_mem_mb", SystemInfo.graphicsMemorySize }
            };
        }

        private void Record(string logString,
            string stackTrace,
            LogType type,
            string userInfo,
            string currTimeStamp,
            Dictionary<string, object> telemetry)
        {
            if (Application.isEditor)
            {
                // We don't want to spam loggly during development.
                return;
            }

            // Main-thread time, used for ReceivedTimeStamp.
            var timestamp = DateTimeOffset.UtcNow;
            var censoredLogLine = DebugUtils.CensorLog(logString);
            var logMessage = new LogMessage
            {
                Message = censoredLogLine,
                Type = GetLogType(censoredLogLine, type),
                Timestamp = timestamp,
            };

            // Static context is cached once: never mutated after
            // EnsureStaticContextCached, copied per message below.
            EnsureStaticContextCached();

            // Varies per message — must be allocated fresh each call.
            var varying = new Dictionary<string, string>
            {
                { LogMessage.StackTraceKey, stackTrace },
                { "LocalTimeStamp", currTimeStamp },
                { "ReceivedTimeStamp", timestamp.ToString("o") },
                { "UserInfo", userInfo },
                { "LoadedLevelName", SceneManager.GetActiveScene().name },
                { nameof(AppSettings.SessionId), AppSettings.SessionId },
            };

            // Combined dictionary handed to LogMessage. Per-message allocation is
            // needed because loggers may serialize LogMessage.Context later.
            var context = new Dictionary<string, string>(_cachedStaticContext);
            // Per-message keys overwrite any static key with the same name.
            foreach (var pair in varying)
            {
                context[pair.Key] = pair.Value;
            }

            logMessage.Context = context;
            
            if (telemetry != null)
            {
                // Censor string values in telemetry the same way the log line is censored,
                // so JWT tokens or other secrets never reach Loggly
                foreach (var key in telemetry.Keys.ToList())
                {
                    // Only string values are censored. The keys are listed first so that values
                    // can be replaced inside the loop.
                    if (telemetry[key] is string strValue)
                    {
                        telemetry[key] = DebugUtils.CensorLog(strValue);
                    }
                }

                // Device fields overwrite any telemetry field with the same key.
                foreach (var kvp in GetDeviceTelemetry())
                {
                    telemetry[kvp.Key] = kvp.Value;
                }

                // Carrier data maps to "cellular" and local area network to "lan". Anything else,
                // including no connection, maps to "none".
                telemetry["network"] = Application.internetReachability switch
                {
                    NetworkReachability.ReachableViaCarrierDataNetwork => "cellular",
                    NetworkReachability.ReachableViaLocalAreaNetwork    => "lan",
                    _ => "none"
                };

                logMessage.Telemetry = telemetry;
            }

            // The filter compares the message before the telemetry shortening and duplicate prefix
            // below, and it keeps its own copy, so those edits do not affect later comparisons.
            var result = _dupFilter.Submit(logMessage);

            if (result.SuppressedMessage != null)
            {
                var missedMsg = result.SuppressedMessage;
                // The summary reuses the suppressed message's text, type and stack trace, with the
                // static context and the current time and scene. It carries no telemetry or user
                // info.
                var suppressedMessage = new LogMessage
                {
                    Message = "[Suppressed duplicate messages] " + missedMsg.Message,
                    Type = missedMsg.Type,
                    Timestamp = DateTimeOffset.UtcNow,
                };

                suppressedMessage.Context = new Dictionary<string, string>(_cachedStaticContext);
                suppressedMessage.Context[LogMessage.StackTraceKey] = missedMsg.Context[LogMessage.StackTraceKey];
                suppressedMessage.Context["ReceivedTimeStamp"] = DateTimeOffset.UtcNow.ToString("o");
                suppressedMessage.Context["LoadedLevelName"] = SceneManager.GetActiveScene().name;

                SendToLoggers(suppressedMessage);
            }

            // If we are instructed to not actually send this message
            // (because it's a dup of the last one), just exit
            if (result.Verdict == FilterVerdict.Suppress)
                return;

            // If the dup filter let this one by, send with or without amendments

            ShortenTelemetryMessage(logMessage);

            // Shortening runs first because it keeps only the text up to the first closing
            // bracket. Inserting this bracketed prefix before it would make the prefix the kept
            // tag and drop the original one.
            if (result.Verdict == FilterVerdict.SendWithDupWarning)
                logMessage.Message = logMessage.Message.Insert(0, "[Duplicate message detected, not sending next one] ");

            SendToLoggers(logMessage);
        }

        /// <summary>
        /// For "[Telemetry] login ok" with event "login", the result is "[Telemetry] login"; with
        /// no closing bracket, the tag defaults to "[Telemetry]". Messages without telemetry or
        /// without an "event" field are left untouched.
        /// </summary>
        private static void ShortenTelemetryMessage(LogMessage message)
        {
            if (message.Telemetry == null || !message.Telemetry.TryGetValue("event", out var eventName))
                return;

            // Keep the existing "[Telemetry] " tag (or whatever bracketed source name)
            // and append just the event name, dropping the rest of the message;
            // the telemetry fields are sent separately.
            var closeBracket = message.Message.IndexOf(']');
            var prefix = closeBracket >= 0 ? message.Message.Substring(0, closeBracket + 1) : "[Telemetry]";
            message.Message = $"{prefix} {eventName}";
        }

        private void SendToLoggers(LogMessage message)
        {
            foreach (var logger in _loggers)
            {
                try
                {
                    // A failing logger is reported through LogErrorLocally, whose prefix keeps the
                    // report from re-entering this manager. The remaining loggers still receive
                    // the message.
                    logger.Send(message);
                }
                catch (Exception e)
                {
                    RemoteLogger.LogErrorLocally("Exception sending to logger: " + e.Message);
                }
            }
        }

        private static string GetStackTraceRobust(LogType logType, string logCallbackTrace)
        {
            if (logType == LogType.Exception)
            {
                return logCallbackTrace;
            }

            // Other log types get a fresh trace with file information, captured on the logging
            // thread, that skips the innermost four frames.
            return new StackTrace(4, fNeedFileInfo: true).ToString();
        }

        private static readonly string[] NonErrors =
        {
            "Could not find specified video device",
            "Could not pause pControl",
            "Could not start graph",
            "Starting microphone failed: \"A command issued was not supported by this object.  Possibly a plugin without certain callbacks specified. \" (80)",
            "Starting microphone failed: \"Error initializing output device. \" (60)"
        };


        public static bool IsKnownNonError(string message)
        {
            // Case-insensitive substring match against each entry, so a listed phrase anywhere in
            // the message counts.
            return NonErrors.Any(nonError => message.ToLower().Contains(nonError.ToLower()));
        }

        private static LogType GetLogType(string message, LogType type)
        {
            if (type == LogType.Error)
            {
                // Only Error is downgraded to Warning for known non-errors; Exception, Assert and
                // other types pass through unchanged.
                return IsKnownNonError(message) ? LogType.Warning : LogType.Error;
            }

            return type;
        }
    }
}
