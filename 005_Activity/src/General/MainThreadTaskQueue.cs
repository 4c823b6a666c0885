/*
 * Runs actions queued from any thread on the main thread: each Update drains the queue, including
 * actions added during the drain, and an action that throws leaves the rest for the next frame.
 */
using System;
using System.Collections.Concurrent;
using General.Globals;
using UnityEngine;

namespace General
{
    // Restricts a set of actions to the main thread
    public class MainThreadTaskQueue : Singleton<MainThreadTaskQueue>
    {
        public ConcurrentQueue<Action> Queue { get; } = new();

        private void Update()
        {
            while (Queue.Count > 0)
            {
                if (!Queue.TryDequeue(out var action))
                {
                    break;
                }

                action.Invoke();
            }
        }
    }
}
