/*
 * Counts down a goal by the caller's frame delta: SetTimeGoal fills RemainingTime, StartTimer arms
 * it, and UpdateTimer subtracts delta seconds until the time goes below zero, then raises
 * TimeGoalReachedEvent once and disarms.
 */
using System;

namespace Activity.General
{
    public class ActivityTimer
    {
        public bool TimerActive { get; private set; }
        public TimeSpan RemainingTime { get; private set; }
        public TimeSpan TimeGoal { get; private set; }
        public TimeSpan TimeElapsed => TimeGoal - RemainingTime;
        public bool HasTimeGoal => TimeGoal > TimeSpan.Zero;

        /// <summary>
        /// Fraction of the goal used: with a 60 s goal and 15 s remaining this is 45 / 60 = 0.75.
        /// </summary>
        public float GetPercentTimeCompleted =>
            (float)((TimeSpan.FromSeconds(TimeElapsed.TotalSeconds).TotalSeconds) /
                    TimeSpan.FromSeconds(TimeGoal.TotalSeconds).TotalSeconds);

        public Action TimeGoalReachedEvent = () => { };

        public void SetTimeGoal(TimeSpan goal)
        {
            TimeGoal = goal;
            RemainingTime = TimeGoal;
        }

        public void StartTimer()
        {
            TimerActive = true;
        }

        public void UpdateTimer(float deltaTime)
        {
            if (!TimerActive)
                return;
            RemainingTime -= TimeSpan.FromSeconds(deltaTime);
            if (RemainingTime >= TimeSpan.Zero)
                return;
            TimeGoalReachedEvent?.Invoke();
            TimerActive = false;
        }
    }
}
