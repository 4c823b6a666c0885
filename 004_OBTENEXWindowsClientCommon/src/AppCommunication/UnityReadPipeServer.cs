/*
 * Runs a background thread that loops forever. Each pass opens an inbound named pipe, waits for
 * one client, reads one line, maps it case-insensitively to a Message and raises OnMessageReceived
 * for known messages, then disposes the pipe and opens a new one. Each connection therefore
 * delivers at most one message. Failures are logged once per distinct exception message with a 2 s
 * pause, and the first good pass afterwards logs the recovery.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using log4net;

namespace OBTENEX.Windows.ClientCommon.AppCommunication
{
    class UnityReadPipeServer
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(UnityReadPipeServer));

        private readonly string _readPipeName;

        /// <summary>
        /// None stands for an empty or unrecognised line; the read loop never raises it.
        /// </summary>
        public enum Message
        {
            None,
            HidingUnity,
            UnityIsActive,
            StartCameraFrameCapture,
            StopCameraFrameCapture
        }

        const string MessageHidingUnity = "Hiding Unity";
        const string MessageUnityIsActive = "UnityIsActive";
        const string MessageStartCameraFrameCapture = "StartCameraFrameCapture";
        const string MessageStopCameraFrameCapture = "StopCameraFrameCapture";

        /// <summary>
        /// Starts the read thread at once; as a background thread it does not keep the process
        /// alive on exit.
        /// </summary>
        public UnityReadPipeServer(string pipeName)
        {
            _readPipeName = pipeName;

            var readThread = new Thread(ReadStatusLoop) {IsBackground = true};
            readThread.Start();
        }

        /// <summary>
        /// Text of the last exception seen; empty means no failure since the last successful pass.
        /// </summary>
        string _lastLoopExceptionMessage = string.Empty;

        /// <summary>
        /// Invoked on the read thread, not the caller's thread.
        /// </summary>
        public Action<Message> OnMessageReceived = a => { };

        /// <summary>
        /// Comparisons ignore case; for example, "unityisactive" gives UnityIsActive, while null,
        /// "" or any other text gives None and an error log.
        /// </summary>
        private static Message ConvertStringToMessage(string message)
        {
            if (string.IsNullOrEmpty(message))
            {
                Log.ErrorFormat("Message string is null or empty: {0}", message);
                return Message.None;
            }

            if (string.Equals(message, MessageHidingUnity, StringComparison.OrdinalIgnoreCase))
            {
                return Message.HidingUnity;
            }

            if (string.Equals(message, MessageUnityIsActive, StringComparison.OrdinalIgnoreCase))
            {
                return Message.UnityIsActive;
            }

            if (string.Equals(message, MessageStartCameraFrameCapture, StringComparison.OrdinalIgnoreCase))
            {
                return Message.StartCameraFrameCapture;
            }

            if (string.Equals(message, MessageStopCameraFrameCapture, StringComparison.OrdinalIgnoreCase))
            {
                return Message.StopCameraFrameCapture;
            }

            Log.ErrorFormat("Unrecognized message from Unity read pipe: {0}", message);
            return Message.None;
        }

        void ReadStatusLoop()
        {
            while (true)
            {
                try
                {
                    using (var pipe = new NamedPipeServerStream(
                        _readPipeName,
                        PipeDirection.In,
                        -1 // Unlimited simultaneous connections
                    ))
                    {
                        Log.Debug("UnityReadPipeServer::ReadStatusLoop - Waiting for Unity to connect to pipe.");
                        pipe.WaitForConnection();

                        using (var reader = new StreamReader(pipe))
                        {
                            Log.Debug("UnityReadPipeServer::ReadStatusLoop - Attempting message read...");
                            // Only the first line is read; anything after it on the same
                            // connection is dropped when the reader and pipe are disposed.
                            var firstMessage = reader.ReadLine();
                            Log.DebugFormat("UnityReadPipeServer::ReadStatusLoop - Message received: {0}", firstMessage);

                            var message = ConvertStringToMessage(firstMessage);
                            if (message != Message.None)
                            {
                                OnMessageReceived(message);
                            }
                        }
                    }

                    // Reached only after a full pass without an exception, so the warning marks
                    // the first success after a failure.
                    if (!string.IsNullOrEmpty(_lastLoopExceptionMessage))
                    {
                        Log.WarnFormat("ReadStatusLoop recovered from pipe exception: {0}", _lastLoopExceptionMessage);
                        _lastLoopExceptionMessage = string.Empty;
                    }
                }
                catch (Exception e)
                {
                    // Compared by message text: the same error text repeating is logged once, and
                    // a different text is logged again.
                    if (_lastLoopExceptionMessage != e.Message)
                    {
                        Log.ErrorFormat("Error Reading Status Pipe! Suppressing repeated exception: {0}", e);
                        _lastLoopExceptionMessage = e.Message;
                    }
                    // Every failure pauses here, so a pipe that keeps failing is retried every 2
                    // s.
                    Thread.Sleep(TimeSpan.FromSeconds(2));
                }
            }
        }
    }
}
