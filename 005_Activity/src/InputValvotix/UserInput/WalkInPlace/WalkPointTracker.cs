using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace InputValvotix.UserInput.WalkInPlace
{
    /// <summary>
    /// Smooths walk levels over time: rises to Two_SpeedUpLow at once, rises above it one step per half
    /// second, and falls only after half a second without the current level.
    /// </summary>
    public class WalkPointTracker
    {
        public WalkPoint WalkPoints => (WalkPoint) _lastPointChange.Point;
        
        public void UpdatePoints(int leftKneePoints, int rightKneePoints, int shoulderPoints)
        {
            int point = GetCurrentWalkPoints(leftKneePoints, rightKneePoints, shoulderPoints);
            float timestamp = Time.unscaledTime;
            var timestampedPoint = new TimestampedPoint(point, timestamp);
            UpdateDataList(timestampedPoint);
            
            // The just-added point keeps the list nonempty, so this guard never returns here.
            if (_data.Count == 0)
            {
                return;
            }

            if (point > _lastPointChange.Point)
            {
                // Above Two_SpeedUpLow the level climbs one step at a time, e.g. jumping from 2 to 4 takes
                // two half-second steps.
                if (point > (int)WalkPoint.Two_SpeedUpLow)
                {
                    if (timestamp - _lastPointChange.Timestamp > TimeRequiredToIncreasePoints)
                    {
                        _lastPointChange = new TimestampedPoint(_lastPointChange.Point + 1, timestamp);    
                    }
                }
                else
                {
                    _lastPointChange = new TimestampedPoint(point, timestamp);
                }
                
                // A rising frame never lowers the level, even when the delay has not yet elapsed.
                return;
            }

            bool walkHasStarted = _lastPointChange.Point > 0;
            // True when no sample in the last half second reached the current level.
            bool noHigherPointsInThisWindow = !_data
                .Where(i => i.Point >= _lastPointChange.Point)
                .Any(i => timestamp - i.Timestamp < TimeRequiredToDecreasePoints);

            if (walkHasStarted && noHigherPointsInThisWindow)
            {
                // Drops to one below the current frame's point, not one below the held level, so a
                // sudden stop from Four_SpeedUpHigh lands on 0.
                int nextPoint = Mathf.Max(0, point - 1);
                _lastPointChange = new TimestampedPoint(nextPoint, timestamp);
            }
        }
        
        private int GetCurrentWalkPoints(int leftKneePoints, int rightKneePoints, int shoulderPoints)
        {
            // Shoulder sway alone can reach Two_SpeedUpLow at most.
            int shoulderPointsMax = Math.Min(shoulderPoints, (int)WalkPoint.Two_SpeedUpLow);
            int maxKneePoints = Math.Max(leftKneePoints, rightKneePoints);
            int maxPoints = Math.Max(maxKneePoints, shoulderPointsMax);
            
            if (maxPoints == 1 && maxKneePoints == 1 && shoulderPointsMax == 1)
            {
                // This means only small shoulder movements, which should trigger jog, not walk
                maxPoints = 2;
            }

            return maxPoints;
        }

        private void UpdateDataList(TimestampedPoint point)
        {
            _data.Add(point);
            _data.RemoveAll(p => p.Timestamp < point.Timestamp - TimeWindow);
        }
        
        /// <summary>
        /// Must be at least TimeRequiredToDecreasePoints, or the decrease check would lose samples
        /// it needs.
        /// </summary>
        private const float TimeWindow = 1f;
        private const float TimeRequiredToIncreasePoints = .5f;
        private const float TimeRequiredToDecreasePoints = .5f;
        
        private class TimestampedPoint
        {
            public TimestampedPoint(int point, float timestamp)
            {
                Point = point;
                Timestamp = timestamp;
            }

            public int Point { get; }
            public float Timestamp { get; }
        }
        
        private readonly List<TimestampedPoint> _data = new List<TimestampedPoint>();
        /// <summary>
        /// Starts at level 0, stopped, with a timestamp of zero.
        /// </summary>
        private TimestampedPoint _lastPointChange = new TimestampedPoint(0, 0);
    }
}
