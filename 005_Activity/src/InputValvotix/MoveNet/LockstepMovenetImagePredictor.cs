/*
 * Runs MoveNet inference on a background thread that takes turns with the Unity thread through two
 * auto-reset events. InvokeAsync fills input0 and wakes the worker. The worker copies input0 into
 * the interpreter, releases the caller, then runs inference and copies the result into output0.
 * The caller therefore reads output0 without waiting for inference on its own frame. Dispose stops
 * the thread before the base releases the interpreter.
 */
using System;
using System.Threading;
using TensorFlowLite;
using UnityEngine;

namespace InputValvotix.MoveNet
{
    public class LockstepMovenetImagePredictor : MoveNetImagePredictor
    {
        private readonly Thread _invokeThread;
        private readonly AutoResetEvent invokeThreadAutoResetEvent = new AutoResetEvent(false);
        private readonly AutoResetEvent unityThreadAutoResetEvent = new AutoResetEvent(false);
        private bool _runThread = true;

        public LockstepMovenetImagePredictor(string modelPath) : base(modelPath)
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
            var thread = new Thread(InvokeThread) { IsBackground = true };
            thread.Start();
            return thread;
        }

        private void StopInvokeThread()
        {
            // The flag is cleared before both events are set so each woken thread sees it and
            // neither side stays blocked; Join then lets the worker finish before base.Dispose
            // releases the interpreter.
            _runThread = false;
            unityThreadAutoResetEvent.Set();
            invokeThreadAutoResetEvent.Set();
            _invokeThread.Join();
        }

        private void InvokeThread()
        {
            try
            {
                while (_runThread)
                {
                    invokeThreadAutoResetEvent.WaitOne();

                    interpreter.SetInputTensorData(0, input0);

                    // Release the Unity thread before running inference on the new input.
                    unityThreadAutoResetEvent.Set();
                    interpreter.Invoke();
                    interpreter.GetOutputTensorData(0, output0);
                    ShiftFractionInOutput = ShiftFractionInInput;
                }
            }
            catch (Exception exception)
            {
                // Clearing the flag and releasing the Unity thread stops InvokeAsync from waiting
                // forever once the worker has died.
                _runThread = false;
                unityThreadAutoResetEvent.Set();
                Debug.LogException(exception);
            }
        }

        public override PoseResult InvokeAsync(Texture inputTexture, TrackingFractionSettings trackingImprovements,
            out bool hasNewData)
        {
            ShiftFractionInInput = ToTensor(inputTexture, input0, trackingImprovements);
            invokeThreadAutoResetEvent.Set();
            // Skipped once the worker has stopped, since nothing would signal the event again.
            if (_runThread) unityThreadAutoResetEvent.WaitOne();

            hasNewData = true;
            return GetResults();
        }
    }
}
