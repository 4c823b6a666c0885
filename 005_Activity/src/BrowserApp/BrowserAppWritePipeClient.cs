/*
 * Sends short text commands to another local process over a named pipe from a background thread.
 * SendMessage, called on the Unity thread, formats the message, queues it and signals an event.
 * The writer thread then wakes, opens a new client connection, and writes every queued line with a
 * flush after each. It waits until the reader has drained the pipe, closes the connection and
 * waits again. The thread ends when _runThread is cleared or the exit handle fires with
 * AppIsQuitting set. On an exception it waits a second and signals itself to retry.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using General;
using GlobalBehaviours;
using UnityEngine;

namespace BrowserApp
{
    /// <summary>
    /// Connects as a client to the named pipe 'TelmeViaCommunicatorIncomingPipe' and writes queued messages to it. The Browser App reads them at the other end of the pipe.
    /// </summary>
    public class BrowserAppWritePipeClient : MonoBehaviour
    {
        private const string ThisPcServerName = ".";
        private const string WritePipeName = "TelmeViaCommunicatorIncomingPipe";

        private readonly ConcurrentQueue<string> _messages = new ConcurrentQueue<string>();
        /// <summary>
        /// Auto-reset, so several SendMessage calls before the thread wakes collapse into one
        /// wake-up. Each wake drains the whole queue, so no queued message is left waiting for a
        /// signal.
        /// </summary>
        private readonly AutoResetEvent _waitHandle = new AutoResetEvent(false);

        private volatile bool _runThread;
        private Thread _thread;

        private readonly bool _verboseLogging = false;
        /// <summary>
        /// Keeps the could-not-connect warning to one log per run of failed attempts; it resets
        /// after a successful connection.
        /// </summary>
        private bool _loggedConnectionWarning = false;

        private void Awake()
        {
            // A background thread, so it does not keep the process alive on exit.
            _thread = new Thread(WriteLoop_Threaded)
            {
                IsBackground = true
            };

            _runThread = true;
            _thread.Start();
        }

        private void OnDestroy()
        {
            StopThread();
        }

        private void OnBeforeAssemblyReload()
        {
            if(Application.isPlaying)
            {
                Debug.Log($"Assembly reload detected, play must be restarted for input read pipe");
                StopThread();
            }
        }

        private void StopThread()
        {
            // Wakes the writer thread from WaitAny so the loop condition is checked again.
            _waitHandle.Set();
            _runThread = false;
        }

        public void SendMessage(Message message)
        {
            Debug.LogFormat("BrowserAppWritePipeClient::SendMessage - {0}", message);
            // ToPortalString throws for an unlisted Message, in which case nothing is queued.
            _messages.Enqueue(message.ToPortalString());
            _waitHandle.Set();
        }

        private void WriteLoop_Threaded()
        {
            WaitHandle[] waitHandles = { _waitHandle, GlobalBehaviour.ExitWaitHandle };
            // Wraps the exit handle in a Task so it can be raced against ConnectAsync below.
            // ConnectAsync has no timeout, so without this an exit while no server exists would
            // not end the wait.
            Task<bool> exitTask = Task.Run(() => GlobalBehaviour.ExitWaitHandle.WaitOne());

            while(_runThread)
            {
                //Standby for new messages or game exit
                WaitHandle.WaitAny(waitHandles);

                if (GlobalBehaviour.AppIsQuitting)
                {
                    break;
                }

                DebugLogIfVerbose("BrowserAppWritePipeClient::WriteLoop - resuming");

                if (_messages.Count == 0)
                {
                    DebugLogIfVerbose("BrowserAppWritePipeClient::WriteLoop - no messages");
                    continue;
                }

                try
                {
                    using (NamedPipeClientStream serverPipe = new NamedPipeClientStream(ThisPcServerName, WritePipeName, PipeDirection.Out))
                    {
                        DebugLogIfVerbose("BrowserAppWritePipeClient::WriteLoop - Connecting");
                        Task connectTask = serverPipe.ConnectAsync();
                        // Returns when a server accepts the connection, the connect attempt ends
                        // without connecting, or the app starts exiting.
                        Task.WaitAny(connectTask, exitTask);

                        if (!_runThread || GlobalBehaviour.AppIsQuitting)
                        {
                            break;
                        }
                        else if (!serverPipe.IsConnected)
                        {
                            if (!_loggedConnectionWarning)
                            {
                                Debug.LogWarning($"BrowserAppWritePipeClient::WriteLoop - Could not connect to pipe '{WritePipeName}'. BrowserApp may not be running or pipe name may be misconfigured.");
                                _loggedConnectionWarning = true;
                            }
                            continue;
                        }

                        _loggedConnectionWarning = false;

                        using (StreamWriter streamWriter = new StreamWriter(serverPipe))
                        {
                            while (_messages.Count > 0)
                            {
                                if (_messages.TryDequeue(out string result))
                                {
                                    DebugLogIfVerbose($"BrowserAppWritePipeClient::WriteLoop - Writing: '{result}'");
                                    streamWriter.WriteLine(result);
                                    DebugLogIfVerbose("BrowserAppWritePipeClient::WriteLoop - Flushing");
                                    // Flushing after each line pushes every message to the reader
                                    // as soon as it is written.
                                    streamWriter.Flush();
                                }
                                else
                                {
                                    Debug.LogError("Failed to dequeue message...");
                                    break;
                                }
                            }

                            DebugLogIfVerbose("BrowserAppWritePipeClient::WriteLoop - Waiting for BrowserApp");
                            // Blocks until the reader has consumed every written byte, so the
                            // connection is not closed under unread data.
                            serverPipe.WaitForPipeDrain();
                            DebugLogIfVerbose("BrowserAppWritePipeClient::WriteLoop - BrowserApp read message");
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogFormat("BrowserAppWritePipeClient::WriteLoop - Exception:{0}{1}", Environment.NewLine, e);
                    // After repeated failures, retries happen about once per second. The Set makes
                    // the next loop pass try again with whatever is still queued.
                    Thread.Sleep(TimeSpan.FromSeconds(1)); // Delay before trying again
                    _waitHandle.Set();
                }
            }
            
            Debug.Log("Ending BrowserAppWritePipe thread");
        }

        private void DebugLogIfVerbose(string message)
        {
            if(_verboseLogging)
            {
                Debug.Log(message);
            }
        }
    }
}
