/*
 * Queues text messages from any thread and delivers them in batches over an outbound named pipe to
 * a reader process. WriteMessage enqueues and signals an AutoResetEvent, and a single background
 * thread started by the constructor wakes on it. That thread opens a fresh server instance and
 * waits for a client, with a timer warning if this takes longer than ConnectExpected. It drops any
 * client whose process id differs from ExpectedClientProcessId, writes every queued message as a
 * line, waits for the reader to drain the pipe, then closes it. Failures are logged and the batch
 * retried after a second.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using OBTENEX.Windows.ClientCommon.Logic;
using log4net;

namespace OBTENEX.Windows.ClientCommon.AppCommunication
{
    class UnityWritePipeServer
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(UnityWritePipeServer));

        // How soon after a message is queued Unity is expected to have connected. A
        // connection taking longer than this is logged as slow.
        private static readonly TimeSpan ConnectExpected = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Reused for every pipe instance the loop creates, one per batch.
        /// </summary>
        private readonly string _writePipeName;

        // The process this app started, whose pipe reads the writers are waiting on.
        // Set from Start() and cleared by SafelyTerminateApp, so 0 means no genuine
        // instance is expected and the connecting pid is not checked.
        public static int ExpectedClientProcessId { get; set; }

        /// <summary>
        /// Shared between caller threads, which enqueue, and the writer thread, which is the only
        /// code here that dequeues.
        /// </summary>
        readonly ConcurrentQueue<string> _messages = new ConcurrentQueue<string>();
        /// <summary>
        /// Several Set calls before one WaitOne collapse into a single wake. The writer therefore
        /// empties the whole queue on each wake rather than handling one message per signal.
        /// </summary>
        readonly AutoResetEvent _waitHandle = new AutoResetEvent(false);

        public UnityWritePipeServer(string pipeName)
        {
            _writePipeName = pipeName;

            // A background thread does not keep the process alive. The loop never returns, so each
            // instance owns this thread for the life of the process.
            var writeThread = new Thread(WriteLoop_Threaded) { IsBackground = true };
            writeThread.Start();
        }

        public void WriteMessage(string message)
        {
            // The message is enqueued before Set, so the writer thread always finds it in the
            // queue when it wakes.
            _messages.Enqueue(message);
            Log.DebugFormat("UnityWritePipeServer::WriteMessage - Enqueued message, notifying thread that event has occurred. [Message: {0}]", message);
            _waitHandle.Set();
        }

        void WriteLoop_Threaded()
        {
            while (true)
            {
                _waitHandle.WaitOne();

                Log.Debug("UnityWritePipeServer::WriteLoop_Threaded - resuming thread, event has occurred");

                // A Set that arrives while a batch is being written leaves the event signaled. If
                // that batch already took the message, the next wake finds an empty queue and goes
                // back to waiting.
                if (_messages.Count == 0)
                {
                    Log.Debug("UnityWritePipeServer::WriteLoop_Threaded - no messages to write, wait handle event must have occurred while messages were being processed");
                    continue;
                }

                try
                {
                    // A new server instance is created for every batch. Out means this side only
                    // writes.
                    using (var pipe = new NamedPipeServerStream(
                        _writePipeName,
                        PipeDirection.Out,
                        NamedPipeServerStream.MaxAllowedServerInstances
                    ))
                    {
                        Log.Debug("UnityWritePipeServer::WriteLoop_Threaded - Waiting for Unity to connect to pipe.");
                        WaitForConnectionLoggingSlowness(pipe);
                        LogConnectedClient(pipe);

                        // Messages are only handed to the Unity this app started; any other
                        // process that took the pipe is dropped and the wait goes on.
                        while (!IsExpectedClient(pipe))
                        {
                            // Disconnect frees this instance so the same stream can accept the
                            // next client.
                            pipe.Disconnect();
                            WaitForConnectionLoggingSlowness(pipe);
                            LogConnectedClient(pipe);
                        }

                        // Disposing the writer also disposes the pipe stream, so the client sees
                        // the pipe close after each batch.
                        using (var writer = new StreamWriter(pipe))
                        {
                            // Messages enqueued while this loop runs are sent in the same batch.
                            while (_messages.Count > 0)
                            {
                                // With this thread as the only consumer, the queue cannot empty
                                // between the Count check and the dequeue. That makes the else
                                // branch unreachable from the code shown.
                                if (_messages.TryDequeue(out string message))
                                {
                                    Log.DebugFormat("UnityWritePipeServer::WriteLoop_Threaded - Writing message: {0}", message);
                                    writer.WriteLine(message);
                                    Log.Debug("UnityWritePipeServer::WriteLoop_Threaded - Flushing message.");
                                    writer.Flush();
                                }
                                else
                                {
                                    Log.Error("Failed to dequeue message... are we unintentionally dequeuing somewhere else?");
                                    break;
                                }
                            }

                            Log.Debug("UnityWritePipeServer::WriteLoop_Threaded - Waiting for Unity to read message.");
                            pipe.WaitForPipeDrain(); //This is important because otherwise we overflow Unity's pipe buffer and crash it
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.ErrorFormat("UnityWritePipeServer::WriteLoop_Threaded - Error Writing Data Pipe! {0}", e);
                    // Messages still queued are tried again after a second, not left until another is sent.
                    Thread.Sleep(TimeSpan.FromSeconds(1));
                    // Re-signals the loop. If the queue is empty by then, the Count check simply
                    // sends it back to waiting.
                    _waitHandle.Set();
                }
            }
        }

        // How a slow connection is logged, without ever logging twice.
        private sealed class SlowConnectFlag
        {
            /// <summary>
            /// The timer callback runs on a thread-pool thread, racing the waiting thread. The
            /// state moves atomically from Waiting to either Warned or Connected, and whichever
            /// side acts first decides what is logged.
            /// </summary>
            const int Waiting = 0;
            const int Warned = 1;
            const int Connected = 2;
            int _state = Waiting;

            // True if the slowness warning should be written, which is the first to act.
            public bool TryWarn() => Interlocked.CompareExchange(ref _state, Warned, Waiting) == Waiting;

            // True if the slowness warning was already written before the connection came
            public bool MarkConnected() => Interlocked.Exchange(ref _state, Connected) == Warned;
        }

        /// <summary>
        /// Blocks until a client connects. With a connection at 45 s, the timer fires at 30 s,
        /// TryWarn moves Waiting to Warned and logs a warning; MarkConnected then sees Warned and
        /// logs the 45 s. With a connection at 10 s, MarkConnected sees Waiting and nothing is
        /// logged. A timer that fires late then finds Connected and stays silent.
        /// </summary>
        static void WaitForConnectionLoggingSlowness(NamedPipeServerStream pipe)
        {
            var flag = new SlowConnectFlag();

            // A timer fires a single slowness warning the moment the expectation is
            // missed, rather than only reporting once Unity connects, so the problem is
            // visible in the log while it is still happening.
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            // Stays null if the timer cannot be created, and the wait then goes ahead without the
            // warning.
            Timer timer = null;
            try
            {
                timer = new Timer(_ =>
                {
                    if (flag.TryWarn())
                    {
                        Log.WarnFormat("UnityWritePipeServer - Unity has not connected to the pipe {0:0} s after a message was queued for it",
                            ConnectExpected.TotalSeconds);
                    }
                }, null, ConnectExpected, Timeout.InfiniteTimeSpan);
            }
            catch (Exception e)
            {
                Log.WarnFormat("UnityWritePipeServer - could not start the slow-connect timer: {0}", e.Message);
            }

            try
            {
                pipe.WaitForConnection();
            }
            finally
            {
                // Disposed in finally so the timer is stopped even when WaitForConnection throws.
                timer?.Dispose();
            }

            // Only a connection that was over-slow is logged afterwards, so the log stays
            // quiet while Unity keeps its expectation.
            if (flag.MarkConnected())
            {
                Log.InfoFormat("UnityWritePipeServer - Unity connected {0:0} s after the message was queued",
                    stopwatch.Elapsed.TotalSeconds);
            }
        }

        // Names the process that connected and whether it is the one this app started.
        void LogConnectedClient(NamedPipeServerStream pipe)
        {
            try
            {
                var handle = pipe.SafePipeHandle.DangerousGetHandle();
                if (!WindowsDllImport.GetNamedPipeClientProcessId(handle, out uint pid))
                {
                    Log.WarnFormat("UnityWritePipeServer - a client connected but could not be identified (Win32 error {0})",
                        System.Runtime.InteropServices.Marshal.GetLastWin32Error());
                    return;
                }

                // A failed session lookup only changes the text to "unknown"; it does not stop the
                // log line.
                var session = WindowsDllImport.ProcessIdToSessionId(pid, out uint sid) ? sid.ToString() : "unknown";

                var expected = ExpectedClientProcessId;
                // When expected is 0, any connecting process is logged as accepted.
                if (expected != 0 && pid != (uint)expected)
                {
                    Log.ErrorFormat("UnityWritePipeServer - process {0} (Windows session {1}) connected, not the Unity this app started (pid {2}); another instance is attached to the pipe, disconnecting it",
                        pid, session, expected);
                }
                else
                {
                    Log.InfoFormat("UnityWritePipeServer - Unity pid {0} (Windows session {1}) connected to read {2} message(s)",
                        pid, session, _messages.Count);
                }
            }
            catch (Exception e)
            {
                // Any failure here is only logged. Acceptance is decided separately by
                // IsExpectedClient.
                Log.WarnFormat("UnityWritePipeServer - could not identify the connected client: {0}", e.Message);
            }
        }

        // False only when a process other than the Unity this app started is connected.
        static bool IsExpectedClient(NamedPipeServerStream pipe)
        {
            var expected = ExpectedClientProcessId;
            if (expected == 0)
            {
                return true;
            }

            try
            {
                var handle = pipe.SafePipeHandle.DangerousGetHandle();
                // The pipe-client lookup failing counts as accepted, so a client that cannot be
                // identified still receives the messages. Only a confirmed different pid is
                // rejected.
                return !WindowsDllImport.GetNamedPipeClientProcessId(handle, out uint pid) || pid == (uint)expected;
            }
            catch (Exception)
            {
                // An exception while reading the handle is also treated as the expected client, so
                // the batch is not held back.
                return true;
            }
        }
    }
}
