/*
 * A single log record: text, Unity log type, timestamp, a string context keyed by names such as
 * the stack trace key, and optional telemetry. The copy constructor gives the copy its own Context
 * dictionary but shares the Telemetry dictionary with the source.
 */
using System;
using System.Collections.Generic;

namespace General.Debugging
{
    public class LogMessage
    {
        public const string StackTraceKey = "StackTrace";
        public const string TelemetryKey = "Telemetry";

        public string Message { get; set; }
        public UnityEngine.LogType Type { get; set; }
        public DateTimeOffset Timestamp;
        public Dictionary<string, string> Context = new Dictionary<string, string>();
        public Dictionary<string, object> Telemetry;

        public LogMessage()
        {
        }

        public LogMessage(LogMessage other)
        {
            Message = other.Message;
            Type = other.Type;
            Timestamp = other.Timestamp;
            Context = new Dictionary<string, string>(other.Context);
            Telemetry = other.Telemetry;
        }

        public bool IsSameMessage(LogMessage other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Timestamp and telemetry are ignored. If either side lacks a stack trace entry, the
            // two messages never count as the same.
            return Message.Equals(other.Message)
                   && Type == other.Type
                   && Context.TryGetValue(StackTraceKey, out var leftTrace)
                   && other.Context.TryGetValue(StackTraceKey, out var rightTrace)
                   && leftTrace.Equals(rightTrace);
        }
    }
}
