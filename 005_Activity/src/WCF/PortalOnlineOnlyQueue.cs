/*
 * Runs queued web commands one at a time on a single background thread, in arrival order.
 * AddCommand enqueues a command and signals an auto-reset event; the worker sleeps while the queue
 * is empty, wakes on that event or the global exit handle, and passes each command with the
 * optional indicator to the executor. Commands added before InitializeAndStartThread stay queued
 * until the thread starts.
 */
namespace WCF
{
    using System;
    using System.Collections.Concurrent;
    using System.Threading;
    using Commands;
    using GlobalBehaviours;
    using JetBrains.Annotations;
    using UnityEngine;

    public class PortalOnlineOnlyQueue
    {
        private readonly ConcurrentQueue<WebCommandBase> _commands = new ConcurrentQueue<WebCommandBase>();
        /// <summary>
        /// One Set wakes the worker once, and several adds collapse into one signal; that is enough
        /// because the worker drains the queue before it waits again.
        /// </summary>
        private readonly AutoResetEvent _autoEvent = new AutoResetEvent(false);
        private bool _shouldThreadRun = true;
        private Thread _thread;
        [CanBeNull] private PortalServiceIndicator _indicator;
        private PortalCommandExecutor _executor;

        public void InitializeAndStartThread (PortalCommandExecutor executor, PortalServiceIndicator indicator = null)
        {
            _executor = executor;
            _indicator = indicator;
            _thread = new Thread(ExecuteCommands_async)
            {
                IsBackground = true,
            };
            _thread.Start();
        }

        public void StopThread ()
        {
            // Takes effect only when the loop next checks the flag, so an idle worker stays
            // blocked until it is signalled.
            _shouldThreadRun = false;
        }

        public void AddCommand (WebCommandBase command)
        {
            var cmdName = command.GetType().Name;
            Debug.LogFormat("PortalOnlineOnlyQueue::AddCommand - " + cmdName);

            _commands.Enqueue(command);
            _autoEvent.Set();
        }

        private void ExecuteCommands_async ()
        {
            var waitHandles = new WaitHandle[] { _autoEvent, GlobalBehaviour.ExitWaitHandle };
            try
            {
                while (_shouldThreadRun)
                {
                    if (_commands.Count == 0)
                    {
                        WaitHandle.WaitAny(waitHandles);
                        if (GlobalBehaviour.AppIsQuitting)
                            break;
                        continue;
                    }

                    if (!_commands.TryDequeue(out var command))
                        continue;

                    _executor.Execute_async(command, _indicator);
                }
            }
            catch (Exception e)
            {
                Debug.LogFormat("ExecuteCommands - exception: {0}", e);
                throw;
            }
        }
    }
}
