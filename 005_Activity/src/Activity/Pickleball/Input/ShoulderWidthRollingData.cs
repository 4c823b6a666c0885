/*
 * Tracks the largest shoulder width over the last half second of sensor poses. Each Update
 * measures the distance between the two shoulders and ignores a pose whose timestamp matches the
 * last sample. Otherwise it appends the sample, drops samples at least 0.5 older than the newest,
 * and takes the maximum of what remains.
 */
using System.Collections.Generic;
using System.Linq;
using General.Extensions;
using InputValvotix.MoveNet;
using UnityEngine;

namespace Activity.Pickleball.Input
{
    public class ShoulderWidthRollingData
    {
        private readonly InputValvotix.Skeleton.PoseSkeleton _skeleton;
        private readonly List<TimestampedValue> _data = new List<TimestampedValue>();
        /// <summary>
        /// Window length, in the same units as the sensor pose timestamps.
        /// </summary>
        private const float DataTimeWindow = .5f;

        public ShoulderWidthRollingData(InputValvotix.Skeleton.PoseSkeleton skeleton)
        {
            _skeleton = skeleton;
        }

        /// <summary>
        /// Keeps its last value after Clear until the next Update with a new timestamp.
        /// </summary>
        public float MaxShoulderWidth { get; private set; }

        public void Update()
        {
            float shoulderWidth = Vector3.Distance(_skeleton.GetPosition(BodyPart.ShoulderLeft),
                _skeleton.GetPosition(BodyPart.ShoulderRight));
            float activePoseTimestamp = global::General.Globals.Singleton<InputValvotix.InputManager>.Instance.Sensor.ActivePoseTimestamp;
            var timestampedValue = new TimestampedValue(shoulderWidth, activePoseTimestamp);
            // A repeated timestamp returns early, leaving the history and MaxShoulderWidth
            // unchanged.
            if (_data.Count > 0 && _data.Last().Timestamp == timestampedValue.Timestamp)
            {
                return;
            }

            UpdateDataList(timestampedValue);

            if (_data.Count == 0)
            {
                return;
            }

            MaxShoulderWidth = _data.MaxBy(d => d.Value).Value;
        }

        public void Clear()
        {
            _data.Clear();
        }

        public void RemoveDataOlderThan(float seconds)
        {
            if (_data.Count == 0)
            {
                return;
            }

            float lastTimestamp = _data.Last().Timestamp;
            // Age is measured from the newest sample. For example, with the newest at 4.0 and a
            // 0.5 window, samples at 3.5 or earlier are removed.
            _data.RemoveAll(p => p.Timestamp <= lastTimestamp - seconds);
        }

        private void UpdateDataList(TimestampedValue value)
        {
            _data.Add(value);
            RemoveDataOlderThan(DataTimeWindow);
        }

        /// <summary>
        /// Immutable pair of a shoulder width and the pose timestamp it was measured at.
        /// </summary>
        private class TimestampedValue
        {
            public TimestampedValue(float value, float timestamp)
            {
                Value = value;
                Timestamp = timestamp;
            }

            public float Value { get; }
            public float Timestamp { get; }
        }
    }
}
