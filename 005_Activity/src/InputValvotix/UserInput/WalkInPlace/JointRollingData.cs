/*
 * Keeps a rolling one-second history of one joint's position and confidence and derives range
 * statistics from it. Each Update samples the position from the skeleton given to the constructor
 * and reads the confidence from the InputManager's Skeleton. It stamps the pair with unscaled
 * time, drops samples older than TimeWindow and recomputes the extremes. The caller must call
 * Update once per frame for the window to fill.
 */
using System.Collections.Generic;
using System.Linq;
using General;
using General.Globals;
using InputValvotix.MoveNet;
using InputValvotix.Skeleton;
using UnityEngine;

namespace InputValvotix.UserInput.WalkInPlace
{
    public class JointRollingData
    {
        public const float TimeWindow = 1f;
        /// <summary>
        /// The confidence minimum uses only the last 0.3 s, so a brief drop in confidence wears off
        /// sooner than the position extremes.
        /// </summary>
        private const float ConfidenceTimeWindow = 0.3f;

        public int NumData => _data.Count;
        public float MinConfidence { get; private set; }
        public float MaxX { get; private set; }
        public float MaxY { get; private set; }
        public float MinX { get; private set; }
        public float MinY { get; private set; }
        public float MaxDeltaX { get; private set; }
        public float CurrentDeltaY { get; private set; }
        
        public void Update()
        {
            var position = GetPosition();
            var timestampedPosition = GetTimestampedPosition(position);
            UpdateDataList(timestampedPosition);
            
            if (_data.Count == 0)
            {
                return;
            }

            var posX = _data.Select(d => d.Position.x).ToList();
            var posY = _data.Select(d => d.Position.y).ToList();
            var confidence = _data
                .Where(d => d.Timestamp > timestampedPosition.Timestamp - ConfidenceTimeWindow)
                .Select(d => d.Confidence).ToList();
            
            // Never empty: the sample just added always falls inside the 0.3 s window, so Min
            // cannot throw.
            MinConfidence = confidence.Min();
            MaxX = posX.Max();
            MinX = posX.Min();
            MaxY = posY.Max();
            MinY = posY.Min();
            // Horizontal range over the window; for example, x samples -0.1, 0.05 and 0.2 give
            // 0.3.
            MaxDeltaX = posX.Max() - MinX;
            // Current y minus the window's lowest y, so it is 0 or more; for example, ys 0.1, 0.18
            // and 0.25 with 0.25 current give 0.15.
            CurrentDeltaY = position.y - MinY;
        }

        private TimestampedPosition GetTimestampedPosition(Vector2 position)
        {
            float timestamp = Time.unscaledTime;
            float confidence = Singleton<InputManager>.Instance.Skeleton.GetConfidence(_part);
            return new TimestampedPosition(position, confidence, timestamp);
        }

        private void UpdateDataList(TimestampedPosition timestampedPosition)
        {
            _data.Add(timestampedPosition);
            _data.RemoveAll(p => p.Timestamp < timestampedPosition.Timestamp - TimeWindow);
        }

        private Vector2 GetPosition()
        {
            return _skeleton.GetPosition(_part);
        }
        
        public JointRollingData(PoseSkeleton skeleton, BodyPart part)
        {
            _skeleton = skeleton;
            _part = part;
        }

        private readonly BodyPart _part;
        private readonly PoseSkeleton _skeleton;
        private readonly List<TimestampedPosition> _data = new List<TimestampedPosition>();

        private class TimestampedPosition
        {
            public TimestampedPosition(Vector2 position, float confidence, float timestamp)
            {
                Position = position;
                Confidence = confidence;
                Timestamp = timestamp;
            }

            public Vector2 Position { get; }
            public float Confidence { get; }
            public float Timestamp { get; }
        }
    }
}
