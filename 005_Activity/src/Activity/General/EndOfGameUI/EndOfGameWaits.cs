using System;
using System.Collections;
using UnityEngine;

namespace Activity.General.EndOfGameUI
{
    /// <summary>
    /// Bounded waits for external finish signals (audio, TTS, agent messages) in the end-of-game flow.
    /// Every signal that arrives still ends the wait promptly; the timeout only stops a signal that
    /// never comes from stranding the presentation, and logs an error when it is hit.
    /// </summary>
    public static class EndOfGameWaits
    {
        // Upper bound on a wait for an external finish signal. Audio and TTS
        // finish callbacks fire far sooner in normal play.
        public const float MaxExternalWaitSeconds = 30f;

        public static IEnumerator WaitUntilBounded(Func<bool> condition, float maxSeconds, string timeoutError)
        {
            float waited = 0f;
            // Waiting uses unscaled delta time so the bound holds while paused. The condition is
            // checked before every frame, so a signal that is already true returns at once.
            while (!condition() && waited < maxSeconds)
            {
                waited += Time.unscaledDeltaTime;
                yield return null;
            }
            // The condition is checked again so that only a real timeout is logged, not a signal
            // that came in on the last frame.
            if (!condition())
            {
                Debug.LogError(timeoutError);
            }
        }
    }
}
