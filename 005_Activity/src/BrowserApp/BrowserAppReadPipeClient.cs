/*
 * Listens on a local named pipe from a background thread and raises each line it receives as an
 * event. Awake starts the thread. The loop connects to the pipe and waits until the connection
 * completes, the app signals exit, or StopThread signals a break. It then reads one line, raises
 * OnMessageReceived, and reconnects until stopped. StopThread and OnDestroy share two fields with
 * the thread, _runThread and _waitHandle.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using GlobalBehaviours;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace BrowserApp
{
    public class BrowserAppReadPipeClient : MonoBehaviour
    {
        /// <summary>
        /// Raised on the background read thread, not Unity's main thread, once for each non-null
        /// line read.
        /// </summary>
        public event Action<string> OnMessageReceived;

        private const string ThisPcServerName = ".";
        private const string ReadPipeName     = "TelmeViaCommunicatorOutgoingPipe";

        /// <summary>
        /// Signalled by StopThread so that the loop's WaitAny returns even while a connect attempt
        /// is still pending.
        /// </summary>
        private readonly AutoResetEvent _waitHandle = new AutoResetEvent(false);

        /// <summary>
        /// Volatile because the main thread writes it and the read thread polls it.
        /// </summary>
        private volatile bool  _runThread;
        private          Thread _thread;

        private bool _verboseLogging;

        #region Lifecycle

        private void Awake()
        {
            _verboseLogging = false;
            // A background thread does not keep the process alive when the app exits.
            _thread = new Thread(ReadLoop_Threaded) { IsBackground = true };
            _runThread = true;
            _thread.Start();
        }

        private void OnDestroy()
        {
            StopThread();
        }

        /// <summary>
        /// While in play mode, this stops the read thread; the thread is not restarted, so play
        /// must be restarted to read from the pipe again.
        /// </summary>
        private void OnBeforeAssemblyReload()
        {
            if (Application.isPlaying)
            {
                Debug.Log("Assembly reload detected, play must be restarted for input read pipe");
                StopThread();
            }
        }

        private void StopThread()
        {
            // Signals the handle that breakTask is waiting on, so the loop's WaitAny wakes up and
            // then sees _runThread as false.
            _waitHandle.Set();
            _runThread = false;
        }

        #endregion

        #region Read pipe

        private void ReadLoop_Threaded()
        {
            // Both wait tasks are created once for the whole thread run and reused for every
            // connect attempt. After either one completes, later WaitAny calls return at once.
            Task<bool> exitTask =
                Task.Run(() => { return GlobalBehaviour.ExitWaitHandle.WaitOne(); });

            Task<bool> breakTask =
                Task.Run(() => { return _waitHandle.WaitOne(); });
            
            // Outer loop: after an exception, a new pipe client is built on the next pass.
            while (_runThread && !GlobalBehaviour.AppIsQuitting) // keep reconnecting
            {
                try
                {
                    using (var client = new NamedPipeClientStream(ThisPcServerName, ReadPipeName, PipeDirection.In))
                    {
                        while (_runThread) // keep connection alive
                        {
                            DebugLogIfVerbose("BrowserAppReadPipeClient::ReadLoop - Connecting");
                            // ConnectAsync without a timeout stays pending until a server opens
                            // the pipe, which is why it is raced against the two stop tasks.
                            var connectTask = client.ConnectAsync();

                            // wait for first completed
                            Task.WaitAny(connectTask, exitTask, breakTask);

                            // Stop signals are checked before the connection is used, so a stop
                            // that arrives during a connect ends the loop.
                            if (!_runThread || GlobalBehaviour.AppIsQuitting)
                                break;

                            if (client.IsConnected)
                            {
                                DebugLogIfVerbose("BrowserAppReadPipeClient::ReadLoop - Connected");
                                // Disposing the reader also closes the pipe stream, so each
                                // connection delivers at most one line.
                                using (StreamReader reader = new StreamReader(client))
                                {
                                    // ReadLine returns null if the server closes the pipe without
                                    // sending a line; in that case no event is raised.
                                    string msg = reader.ReadLine();
                                    if (msg != null)
                                    {
                                        Debug.Log("BrowserAppReadPipeClient::ReadLoop - Received message: " + msg);

                                        OnMessageReceived?.Invoke(msg);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // After any failure, the thread logs and sleeps for one second, so failed
                    // reconnects repeat at most about once a second.
                    Debug.LogFormat("BrowserAppReadPipeClient::ReadLoop - Exception:{0}{1}", Environment.NewLine, e);
                    Thread.Sleep(TimeSpan.FromSeconds(1));
                }
            }

            Debug.Log("Ending BrowserAppReadPipe thread");
        }

        private void DebugLogIfVerbose(string message)
        {
            if (_verboseLogging)
            {
                Debug.Log(message);
            }
        }

        #endregion
    }
}
