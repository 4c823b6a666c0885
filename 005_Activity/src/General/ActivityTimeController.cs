/*
 * Per-frame timer in seconds that counts down from a duration given in minutes and fires a
 * one-shot callback at zero, or counts up from zero when no duration is set. Update advances it
 * only while SetTimerActive has enabled it. TimerValue holds the remaining time in countdown mode
 * and the elapsed time otherwise. SaveTimeStamp snapshots the value; enabling, disabling or
 * setting a duration discards that snapshot.
 */
using System;
using UnityEngine;

namespace General
{
    public class ActivityTimeController : MonoBehaviour
    {
        bool _canRunTimer = false;

        public float TimerValue { get; private set; }
        public bool HasDuration { get; private set; }
        
        /// <summary>
        /// Kept after a countdown so GetTimeElapsed and TimeStamp can refer to the full length.
        /// ResetAndEnableTimer does not clear it.
        /// </summary>
        float _totalDuration;
        float _timeStamp;
        bool _hasTimeStamp;

        public float TimeStamp
        {
            get
            {
                // With no saved snapshot, the full duration in seconds is reported. It is 0 if
                // SetTimerDuration was never called.
                if (!_hasTimeStamp) return _totalDuration;
                return _timeStamp;
            }
        }

        public Action OnTimeElapsed;
        
        void Update()
        {
            RunTimer();
        }

        public void SetTimerActive(bool active)
        {
            _canRunTimer = active;
            ResetTimeStamp();
        }

        public void SetTimerDuration(float duration)
        {
            HasDuration = true;
            // For example, 2.5 minutes gives 150 seconds. This only sets the value; the timer
            // starts when SetTimerActive(true) is called.
            TimerValue = duration * 60; // convert to seconds
            _totalDuration = TimerValue;
            ResetTimeStamp();
        }

        public void ResetAndEnableTimer()
        {
            // Switches to count-up mode from zero and starts running.
            TimerValue = 0;
            HasDuration = false;
            SetTimerActive(true);
        }

        public void ResetTimer()
        {
            // HasDuration is kept, so in countdown mode an active timer hits zero on its next
            // frame and fires OnTimeElapsed.
            TimerValue = 0;
            ResetTimeStamp();
        }

        void RunTimer()
        {
            if (!_canRunTimer)
            {
                return;
            }
            if (HasDuration)
            {
                TimerValue -= Time.deltaTime;

                if (TimerValue <= 0)
                {
                    SetTimerActive(false);
                    // Clamps any overshoot from the last frame. For example, 0.02 s left minus a
                    // 0.033 s frame gives -0.013, which is stored as 0.
                    TimerValue = 0;

                    if (OnTimeElapsed != null)
                    {
                        Action handler = OnTimeElapsed;
                        // The handler is cleared before firing, so subscribers must re-register for
                        // each countdown.
                        OnTimeElapsed = null;
                        handler.Invoke();
                    }
                }
            }
            else
            {
                TimerValue += Time.deltaTime;
            }
        }

        public TimeSpan GetTimeElapsed()
        {
            if (HasDuration)
            {
                // Countdown example: a total of 150 with 30 remaining gives 120 seconds elapsed.
                return TimeSpan.FromSeconds(_totalDuration - TimerValue);
            }
            else
            {
                return TimeSpan.FromSeconds(TimerValue);
            }
        }

        public void SaveTimeStamp()
        {
            _timeStamp = TimerValue;
            _hasTimeStamp = true;
        }

        public void ResetTimeStamp()
        {
            _hasTimeStamp = false;
        }
    }
}
