using General.Debugging;
using UnityEngine;

namespace GlobalBehaviours
{
    /// <summary>
    /// Assumes the scene will slow/stop updating after a lapse of focus from the operating system
    /// Other wise known as Resume From Sleep
    /// Normally would think this might be after a time scale change, and unavoidable just unscaleddeltatime,
    /// but turn out on android there are more discrancies we dont know about
    /// </summary>
    public class SleepDetector : MonoBehaviour
    {
        private const float SleepDetectionTimeThreshold = 10f;

        /// <summary>
        /// The logging default ensures Invoke never sees a null delegate.
        /// </summary>
        public event System.Action<float> OnSleepMaybeDetected = LogSleepInfo;

        /// <summary>
        /// Any frame longer than 10 s is treated as a possible resume, e.g. a 12.5 s gap triggers,
        /// 9.9 s doesn't.
        /// </summary>
        public static bool SleepDetectedThisFrame => Time.unscaledDeltaTime > SleepDetectionTimeThreshold;

        private void Awake()
        {
            // Frames must keep running in the background for a long unscaled delta to mean sleep
            // and not just lost focus.
            DebugUtils.LogErrorIfFail(Application.runInBackground, $"runInBackground must be true for sleep detection to work correctly");
        }

        private void Update()
        {
            if (SleepDetectedThisFrame)
            {
                OnSleepMaybeDetected.Invoke(Time.unscaledDeltaTime);
            }
        }

        private static void LogSleepInfo(float sleepDuration)
        {
            Debug.LogFormat("Resume from Sleep maybe detected @ {0:F2} s. Duration: {1:F2} s", Time.unscaledTime, sleepDuration);
        }
    }
}
