using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace General.Debugging
{
    /// <summary>
    /// Renders a structured, one-line diagnostic event as text (<c>[tag] key=value key=value</c>)
    /// and keeps a typed key/value payload alongside it. The event name is carried in the payload
    /// only, not in <see cref="Text"/>.
    /// </summary>
    public class TelemetryEvent
    {
        // Set for the duration of Log() and handed to the first sink that calls TakePendingFields().
        [ThreadStatic] private static Dictionary<string, object> _pendingFields;

        private readonly StringBuilder _text = new StringBuilder();

        private readonly Dictionary<string, object> _fields = new Dictionary<string, object>();

        /// <summary>Starts an event; [tag] is always the first token of the text.</summary>
        public TelemetryEvent(string tag, string eventName)
        {
            _text.Append('[').Append(tag).Append(']');
            _fields["event"] = eventName;
        }

        /// <summary>
        /// Convenience constructor for the generic duration event.
        /// </summary>
        public static TelemetryEvent Timing(string tag, string name, float seconds, string outcome)
        {
            return new TelemetryEvent(tag, "timing").Add("name", name).Ms("duration", seconds).Add("outcome", outcome);
        }

        public TelemetryEvent Add(string key, string value)
        {
            // A null or empty string still shows as "-" in the text but is left out of the
            // payload, so sinks see no key rather than an empty value.
            AppendText(key, string.IsNullOrEmpty(value) ? "-" : value);
            if (!string.IsNullOrEmpty(value))
            {
                _fields[key] = value;
            }

            return this;
        }

        public TelemetryEvent Add(string key, int value)
        {
            AppendText(key, value.ToString(CultureInfo.InvariantCulture));
            _fields[key] = value;
            return this;
        }

        public TelemetryEvent Add(string key, bool value)
        {
            // bool.ToString gives "True"/"False", capitalised, unlike the lower-case keys.
            AppendText(key, value.ToString());
            _fields[key] = value;
            return this;
        }

        /// <summary>Decimal value rounded to the stated precision.</summary>
        public TelemetryEvent Add(string key, float value, int decimals)
        {
            // Default banker's rounding: 2.5 at 0 decimals becomes 2, not 3.
            double rounded = Math.Round(value, decimals);
            AppendText(key, rounded.ToString(CultureInfo.InvariantCulture));
            _fields[key] = rounded;
            return this;
        }

        /// <summary>Duration value in seconds, stored as whole milliseconds.</summary>
        public TelemetryEvent Ms(string key, float seconds)
        {
            // Any negative seconds value collapses to -1 so MsFromMs writes "-"; 1.2345s becomes
            // 1234.5ms.
            return MsFromMs(key, seconds < 0f ? -1f : seconds * 1000f);
        }

        /// <summary>Duration already measured in milliseconds; negative values are written as "-".</summary>
        public TelemetryEvent MsFromMs(string key, float milliseconds)
        {
            // A negative duration adds no payload field, only the "-" in the text.
            if (milliseconds < 0f)
            {
                AppendText(key, "-");
                return this;
            }

            // The cast truncates toward zero, so 1234.9 becomes 1234ms; values past int range do
            // not fit.
            int milliseconds32 = (int)milliseconds;
            AppendText(key, milliseconds32.ToString(CultureInfo.InvariantCulture) + "ms");
            // The payload key gets a "_ms" suffix while the text keeps the bare key, e.g. text
            // "duration=1234ms", field "duration_ms".
            _fields[key + "_ms"] = milliseconds32;
            return this;
        }

        /// <summary>
        /// Duration as decimal seconds (1 dp), e.g. <c>347.2s</c>.
        /// </summary>
        public TelemetryEvent Seconds(string key, float seconds)
        {
            // Away-from-zero rounding here, unlike Add(float), so 0.25 becomes 0.3 and prints
            // "0.3s".
            double rounded = Math.Round(seconds, 1, MidpointRounding.AwayFromZero);
            AppendText(key, rounded.ToString("F1", CultureInfo.InvariantCulture) + "s");
            _fields[key + "_s"] = rounded;
            return this;
        }

        public string Text => _text.ToString();

        /// <summary>Typed key/value payload of the event.</summary>
        public IReadOnlyDictionary<string, object> Fields => _fields;

        /// <summary>Emits at <see cref="LogType.Log"/> level.</summary>
        public void Log()
        {
            Log(LogType.Log);
        }

        public void Log(LogType level)
        {
            // Local time with its offset from UTC.
            DateTimeOffset now = DateTimeOffset.Now;
            // Stamped on every Log call, so logging the same event twice overwrites these two
            // fields with the later time.
            _fields["local_hour"] = now.Hour;
            // Offset in whole minutes, e.g. UTC+05:30 gives 330; negative west of UTC.
            _fields["utc_offset_min"] = (int)now.Offset.TotalMinutes;
            // Must be set before the Debug call so a sink invoked synchronously from it can take
            // the payload; the finally clears it even if logging throws.
            _pendingFields = _fields;
            try
            {
                switch (level)
                {
                    case LogType.Error:
                        Debug.LogError(Text);
                        break;
                    case LogType.Warning:
                        Debug.LogWarning(Text);
                        break;
                    default:
                        Debug.Log(Text);
                        break;
                }
            }
            finally
            {
                _pendingFields = null;
            }
        }

        /// <summary>
        /// Hands the payload of the event being logged to the first receiving sink and clears it,
        /// so it does not outlive the message.
        /// </summary>
        internal static Dictionary<string, object> TakePendingFields()
        {
            // Clearing on take means only the first sink on this thread receives the payload;
            // later callers get null.
            Dictionary<string, object> pending = _pendingFields;
            _pendingFields = null;
            return pending;
        }

        private void AppendText(string key, string value)
        {
            _text.Append(' ').Append(key).Append('=').Append(value);
        }
    }
}
