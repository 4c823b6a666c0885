using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Net;
using System.Text;
using System.Threading;
using log4net.Appender;
using log4net.Core;

namespace OBTENEX.Windows.ClientCommon.Loggly
{
    /// <summary>
    /// Sends each log event to the logging service's HTTP input, RootUrl + "inputs/{InputKey}/tag/{Tag}/",
    /// as one plain-text line. RootUrl comes from the settings (Logger.Setup points it at the portal's
    /// proxy). Events are queued and posted from a background thread, so logging never waits on the
    /// network; a failed post is reported once through the appender's error handler and dropped.
    /// </summary>
    public class ValvotixLogglyAppender : AppenderSkeleton
    {
        private readonly BlockingCollection<string> _queue = new BlockingCollection<string>();
        private Thread _sender;

        public string RootUrl { get; set; }
        public string InputKey { get; set; }
        public string Tag { get; set; }

        private string InputUrl
        {
            get
            {
                string root = RootUrl ?? "";
                if (root.Length > 0 && !root.EndsWith("/"))
                {
                    root += "/";
                }

                return root + "inputs/" + InputKey + "/tag/" + Tag + "/";
            }
        }

        public override void ActivateOptions()
        {
            base.ActivateOptions();

            if (_sender == null)
            {
                _sender = new Thread(SendLoop) { IsBackground = true, Name = "Loggly sender" };
                _sender.Start();
            }
        }

        protected override void Append(LoggingEvent loggingEvent)
        {
            if (!_queue.IsAddingCompleted)
            {
                _queue.Add(Format(loggingEvent));
            }
        }

        private static string Format(LoggingEvent loggingEvent)
        {
            var line = new StringBuilder();
            line.Append(loggingEvent.TimeStampUtc.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture));
            line.Append(" UTC ").Append(loggingEvent.Level?.Name);
            line.Append(' ').Append(loggingEvent.LoggerName);
            line.Append(" [").Append(Environment.MachineName).Append('/').Append(Environment.UserName).Append("] - ");
            line.Append(loggingEvent.RenderedMessage);

            string exception = loggingEvent.GetExceptionString();
            if (!string.IsNullOrEmpty(exception))
            {
                line.Append(Environment.NewLine).Append(exception);
            }

            return line.ToString();
        }

        private void SendLoop()
        {
            foreach (string line in _queue.GetConsumingEnumerable())
            {
                try
                {
                    using (var client = new WebClient())
                    {
                        client.Encoding = Encoding.UTF8;
                        client.Headers[HttpRequestHeader.ContentType] = "text/plain";
                        client.UploadString(InputUrl, "POST", line);
                    }
                }
                catch (Exception ex)
                {
                    ErrorHandler.Error("Could not send a log event to " + InputUrl, ex, ErrorCode.WriteFailure);
                }
            }
        }

        protected override void OnClose()
        {
            // What is queued gets a short time to go out before the process ends.
            _queue.CompleteAdding();
            _sender?.Join(TimeSpan.FromSeconds(2));
            base.OnClose();
        }
    }
}
