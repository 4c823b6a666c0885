// Stand-in for the Unity engine's Time: written from the callers in this repository, not the engine itself.
// The clocks advance by the step each EngineLoop.Tick is given (scaled by timeScale for time/deltaTime);
// realtimeSinceStartup follows the wall clock and never lags behind the steps the host ran.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        private static readonly Stopwatch Clock = Stopwatch.StartNew();
        private static double _realOffset, _lastTickReal;
        private static float _levelLoadTime;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float smoothDeltaTime => deltaTime;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime => time;
        public static float timeSinceLevelLoad => time - _levelLoadTime;
        public static double realtimeSinceStartupAsDouble => Clock.Elapsed.TotalSeconds + _realOffset;
        public static float realtimeSinceStartup => (float)realtimeSinceStartupAsDouble;

        internal static void Advance(float step)
        {
            var real = realtimeSinceStartupAsDouble;
            if (real - _lastTickReal < step) _realOffset += step - (real - _lastTickReal);
            _lastTickReal = realtimeSinceStartupAsDouble;
            frameCount++;
            unscaledDeltaTime = step;
            unscaledTime += step;
            deltaTime = step * timeScale;
            time += deltaTime;
        }

        internal static void LevelLoaded() => _levelLoadTime = time;
    }
}
