using System;
using InputValvotix.UserInput.WalkInPlace;
using UnityEngine;
using Xunit;

namespace Activity.Tests
{
    /// <summary>
    /// Pose input: the skeleton's filters and the gestures read from it.
    /// </summary>
    [Collection("Engine")]
    public class InputTests : IDisposable
    {
        public InputTests()
        {
            EngineLoop.Reset();
            Time.timeScale = 1f;
        }

        public void Dispose()
        {
            EngineLoop.Reset();
        }

        /// <summary>
        /// Feeds the tracker the same knee and shoulder points every 0.1 s frame for the given time.
        /// </summary>
        private static void Walk(WalkPointTracker tracker, float seconds, int leftKnee, int rightKnee, int shoulders)
        {
            for (float t = 0f; t < seconds - 0.001f; t += 0.1f)
            {
                EngineLoop.Tick(0.1f);
                tracker.UpdatePoints(leftKnee, rightKnee, shoulders);
            }
        }

        [Fact]
        public void Walking_in_place_jogs_at_once_climbs_a_step_each_half_second_and_stops_after_half_a_second()
        {
            var tracker = new WalkPointTracker();

            Walk(tracker, 0.1f, 2, 0, 0);
            Assert.Equal(WalkPoint.Two_SpeedUpLow, tracker.WalkPoints);

            // Full knee lifts climb one step after more than half a second, then another.
            Walk(tracker, 0.3f, 4, 4, 0);
            Assert.Equal(WalkPoint.Two_SpeedUpLow, tracker.WalkPoints);
            Walk(tracker, 0.3f, 4, 4, 0);
            Assert.Equal(WalkPoint.Three_SpeedUpMedium, tracker.WalkPoints);
            Walk(tracker, 0.6f, 4, 4, 0);
            Assert.Equal(WalkPoint.Four_SpeedUpHigh, tracker.WalkPoints);

            // Standing still holds the level for half a second, then drops below the current point.
            Walk(tracker, 0.3f, 0, 0, 0);
            Assert.Equal(WalkPoint.Four_SpeedUpHigh, tracker.WalkPoints);
            Walk(tracker, 0.4f, 0, 0, 0);
            Assert.Equal(WalkPoint.Zero_SlowDownQuickly, tracker.WalkPoints);
        }

        [Theory]
        [InlineData(0, 0, 4, WalkPoint.Two_SpeedUpLow)]       // shoulder sway alone reaches jog at most
        [InlineData(1, 0, 1, WalkPoint.Two_SpeedUpLow)]       // small knee and shoulder moves together jog
        [InlineData(1, 0, 0, WalkPoint.One_SlowDownSlowly)]
        [InlineData(0, 2, 1, WalkPoint.Two_SpeedUpLow)]       // the higher knee counts
        public void A_frame_scores_its_highest_knee_or_capped_shoulder_points(int left, int right, int shoulders, WalkPoint expected)
        {
            var tracker = new WalkPointTracker();

            Walk(tracker, 0.1f, left, right, shoulders);

            Assert.Equal(expected, tracker.WalkPoints);
        }

        [Fact]
        public void Only_the_three_upper_walk_points_speed_up()
        {
            Assert.False(0.IsSpeedUp());
            Assert.False(1.IsSpeedUp());
            Assert.True(2.IsSpeedUp());
            Assert.True(3.IsSpeedUp());
            Assert.True(4.IsSpeedUp());
            Assert.Throws<ArgumentOutOfRangeException>(() => 5.IsSpeedUp());
        }
    }
}
