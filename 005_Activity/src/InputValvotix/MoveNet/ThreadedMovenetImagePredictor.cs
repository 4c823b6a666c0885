using System.Threading;
using JetBrains.Annotations;
using UnityEngine;
using TensorFlowLite;

namespace InputValvotix.MoveNet
{
    /// <summary>
    /// Runs interpreter invocation on a background thread. Each call to InvokeAsync returns the
    /// most recent finished output and queues at most one new frame.
    /// </summary>
    public class ThreadedMovenetImagePredictor : MoveNetImagePredictor
    {
        [CanBeNull] private readonly Thread _invokeThread;

        /// <summary>
        /// True if invoke thread just started invoking interpreter.
        /// False if invoking is done.
        /// </summary>
        private volatile bool _hasUnprocessedData;

        /// <summary>
        /// Wakes the worker once per queued frame. Set also wakes it for shutdown.
        /// </summary>
        private readonly AutoResetEvent interpreterThreadAutoResetEvent = new AutoResetEvent(false);

        private PoseResult _result;
        private bool _runThread = true;

        public ThreadedMovenetImagePredictor(string modelPath) : base(modelPath)
        {
            _invokeThread = StartInvokeThread();
        }

        public override void Dispose()
        {
            StopInvokeThread();
            base.Dispose();
        }

        private Thread StartInvokeThread()
        {
            var thread = new Thread(InvokeThread)
                { IsBackground = true };

            thread.Start();
            return thread;
        }

        private void StopInvokeThread()
        {
            // Clear the flag before Set so the woken worker leaves its loop. The worker still runs
            // one last invoke on the current input before it checks the flag.
            _runThread = false;
            interpreterThreadAutoResetEvent.Set();
            // Wait for the worker to finish before base.Dispose frees the interpreter the worker
            // uses.
            _invokeThread?.Join();
        }

        private void InvokeThread()
        {
            while (_runThread)
            {
                interpreterThreadAutoResetEvent.WaitOne();

                // Do actual.
                interpreter.SetInputTensorData(0, input0);
                interpreter.Invoke();
                interpreter.GetOutputTensorData(0, output0);

                // Copy the shift only after the output is written, so it always pairs with the
                // frame that produced that output.
                ShiftFractionInOutput = ShiftFractionInInput;
                _hasUnprocessedData = false;
            }
        }

        public override PoseResult InvokeAsync(Texture inputTexture,
            TrackingFractionSettings trackingImprovements, out bool hasNewData)
        {
            // The worker is still busy, so this frame is dropped rather than overwriting input0
            // while it is being read. The previous results are returned, as read while the worker
            // was idle, since output0 may be being written now.
            if (_hasUnprocessedData)
            {
                hasNewData = false;
                return _result;
            }

            // Read the finished output while the worker is idle, before it is woken again.
            _result = GetResults();

            // Sets input0, copy from inputTexture
            ShiftFractionInInput = ToTensor(inputTexture, input0, trackingImprovements);

            // Mark busy before waking the worker; otherwise a second call could write input0
            // during inference.
            _hasUnprocessedData = true;
            interpreterThreadAutoResetEvent.Set();

            hasNewData = true;
            return _result;
        }
    }
}
