/*
 * Measures how often Update_OnNewFrame is called. FPS is recomputed about once a second as the
 * frames counted divided by the stopwatch time, and ClearFramerate returns it to 0.
 */
using System;
using System.Diagnostics;

namespace InputValvotix.MoveNet
{
    public class FramerateCounter
    {
        private readonly Stopwatch _stopwatch = new Stopwatch();
        private DateTime _nextStatusUpdate = DateTime.MinValue;

        private int _framesSinceFpsUpdate;

        public float FPS { get; private set; }

        public int FPSInt => UnityEngine.Mathf.RoundToInt(FPS);

        public void ClearFramerate()
        {
            _stopwatch.Reset();
            _framesSinceFpsUpdate = 0;
            _nextStatusUpdate = DateTime.MinValue;
            FPS = 0;
        }
        
        public void Update_OnNewFrame()
        {
            _framesSinceFpsUpdate++;

            // The first call after creation or a clear only starts timing and reports 0; after
            // that, for example, 30 calls over 1.0 s give 30.
            if (DateTime.Now >= _nextStatusUpdate)
            {
                double framerate = 0;
                if (_stopwatch.IsRunning)
                {
                    _stopwatch.Stop();
                    double seconds = _stopwatch.Elapsed.TotalSeconds;
                    framerate = seconds > 0 ? _framesSinceFpsUpdate / seconds : 0;
                    _stopwatch.Reset();
                }

                _nextStatusUpdate = DateTime.Now + TimeSpan.FromSeconds(1);
                FPS = (float)framerate;
            }

            // The count restarts at 0 together with the stopwatch, so the call that closes a
            // window is counted in that window and not in the next.
            if (!_stopwatch.IsRunning)
            {
                _framesSinceFpsUpdate = 0;
                _stopwatch.Start();
            }
        }
    }
}
