/*
 * Keeps a rolling history of one joint's position relative to the shoulder center, stamped with
 * the sensor's active pose timestamp. On every Update it adds at most one sample per new
 * timestamp, drops samples outside a 3-second window, and recomputes the x and y ranges. It also
 * records which extreme came later, which gives the swing direction, and takes the earlier extreme
 * as the swing's start position. Callers read these properties after Update and can shorten the
 * history with RemoveDataOlderThan or empty it with Clear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using General.Extensions;
using UnityEngine;

namespace Activity.Pickleball.Input
{
    public class JointRollingData
    {
        private readonly InputValvotix.MoveNet.BodyPart _part;
        private readonly InputValvotix.Skeleton.PoseSkeleton _skeleton;
        private readonly List<TimestampedPosition> _data = new List<TimestampedPosition>();
        /// <summary>
        /// Window length, measured in the same units as the sensor pose timestamps.
        /// </summary>
        private const float TimeWindow = 3.0f;

        public JointRollingData(InputValvotix.Skeleton.PoseSkeleton skeleton, InputValvotix.MoveNet.BodyPart part)
        {
            _skeleton = skeleton;
            _part = part;
        }

        public int NumData => _data.Count;
        /// <summary>
        /// True when the sample with the highest x is newer than the one with the lowest x, meaning
        /// the joint moved toward +x.
        /// </summary>
        public bool PositiveDirectionForDeltaX { get; private set; }
        public bool PositiveDirectionForDeltaY { get; private set; }
        public float MaxDeltaX { get; private set; }
        public float MaxDeltaY { get; private set; }

        private float MaxX { get; set; }
        private float MaxY { get; set; }
        private float MinX { get; set; }
        private float MinY { get; set; }
        public Vector2 XSwingStartPos { get; private set; }
        public Vector2 YSwingStartPos { get; private set; }

        public void Update()
        {
            var shoulderCenterPosition = _skeleton.GetShoulderCenterPosition();
            // Subtracting the shoulder center keeps whole-body movement from counting as joint
            // movement.
            var position = GetPosition() - shoulderCenterPosition;

            float activePoseTimestamp = global::General.Globals.Singleton<InputValvotix.InputManager>.Instance.Sensor.ActivePoseTimestamp;
            var timestampedPosition = new TimestampedPosition(position, activePoseTimestamp);
            // Frames that repeat the last pose timestamp add nothing, so the history holds one
            // sample per sensor pose.
            if (_data.Count <= 0 || _data.Last().Timestamp != timestampedPosition.Timestamp)
            {
                UpdateDataList(timestampedPosition);
            }

            if (_data.Count == 0)
            {
                MaxX = 0;
                MinX = 0;
                MaxY = 0;
                MinY = 0;
                PositiveDirectionForDeltaX = false;
                PositiveDirectionForDeltaY = false;
                XSwingStartPos = Vector2.zero;
                YSwingStartPos = Vector2.zero;
            }
            else
            {
                var dataMaxX = _data.MaxBy(d => d.Position.x);
                var dataMinX = _data.MinBy(d => d.Position.x);
                var dataMaxY = _data.MaxBy(d => d.Position.y);
                var dataMinY = _data.MinBy(d => d.Position.y);

                MaxX = dataMaxX.Position.x;
                MinX = dataMinX.Position.x;
                MaxY = dataMaxY.Position.y;
                MinY = dataMinY.Position.y;
                PositiveDirectionForDeltaX = dataMaxX.Timestamp > dataMinX.Timestamp;
                PositiveDirectionForDeltaY = dataMaxY.Timestamp > dataMinY.Timestamp;

                // The swing starts at whichever extreme is older. For example, min x −0.3 at t 1.0
                // and max x 0.2 at t 1.4 give positive direction, a start at the min sample, and
                // MaxDeltaX 0.5.
                TimestampedPosition swingX = dataMaxX.Timestamp > dataMinX.Timestamp ? dataMinX : dataMaxX;
                XSwingStartPos = swingX.Position;
                TimestampedPosition swingY = dataMaxY.Timestamp > dataMinY.Timestamp ? dataMinY : dataMaxY;
                YSwingStartPos = swingY.Position;
            }

            MaxDeltaX = MaxX - MinX;
            MaxDeltaY = MaxY - MinY;
        }

        public void Clear()
        {
            _data.Clear();
        }

        /// <summary>
        /// Age is measured from the newest sample, not the current time. For example, with the
        /// newest at 10 and seconds = 3, samples at 7 or earlier go; without new poses, old samples
        /// stay.
        /// </summary>
        public void RemoveDataOlderThan(float seconds)
        {
            if (_data.Count == 0)
            {
                return;
            }

            float lastTimestamp = _data.Last().Timestamp;
            _data.RemoveAll(p => p.Timestamp <= lastTimestamp - seconds);
        }

        private void UpdateDataList(TimestampedPosition timestampedPosition)
        {
            _data.Add(timestampedPosition);
            RemoveDataOlderThan(TimeWindow);
        }

        private Vector2 GetPosition()
        {
            return _skeleton.GetPosition(_part);
        }

        /// <summary>
        /// Immutable pair of a relative position and the pose timestamp it came from.
        /// </summary>
        private class TimestampedPosition
        {
            public TimestampedPosition(Vector2 position, float timestamp)
            {
                Position = position;
                Timestamp = timestamp;
            }

            public Vector2 Position { get; }
            public float Timestamp { get; }
        }
    }
}
