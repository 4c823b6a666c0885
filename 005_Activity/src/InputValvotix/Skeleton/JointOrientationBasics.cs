using System.Collections.Generic;
using InputValvotix.MoveNet;
using UnityEngine;

namespace InputValvotix.Skeleton
{
    /// <summary>
    /// Joint smoothing for a whole skeleton.
    /// </summary>
    public static class JointOrientationBasics
    {
        public struct FilteredJoint
        {
            public Vector3 Position;
        }

        /// <summary>
        /// Holt double exponential smoothing per joint: a smoothed position and a trend, with
        /// samples inside the jitter radius damped and the forecast kept within the maximum
        /// deviation radius of the raw sample.
        /// </summary>
        public class DoubleExponentialFilter
        {
            private float _smoothing;
            private float _correction;
            private float _prediction;
            private float _jitterRadius;
            private float _maxDeviationRadius;

            private readonly Dictionary<BodyPart, History> _history = new Dictionary<BodyPart, History>();
            private readonly Dictionary<BodyPart, FilteredJoint> _filtered = new Dictionary<BodyPart, FilteredJoint>();

            public void Init(float smoothing, float correction, float prediction, float jitterRadius,
                float maxDeviationRadius)
            {
                _smoothing = smoothing;
                _correction = correction;
                _prediction = prediction;
                _jitterRadius = jitterRadius;
                _maxDeviationRadius = maxDeviationRadius;
                _history.Clear();
                _filtered.Clear();
            }

            /// <summary>
            /// Has the feeder write a fresh sample into every joint of the skeleton, then advances
            /// each joint's filter one step.
            /// </summary>
            public void Update(PoseSkeleton skeleton)
            {
                foreach (BodyPart part in skeleton.Joints.Keys)
                {
                    skeleton.GetRawPosition(part);
                }

                foreach (SkeletonJoint joint in skeleton.Joints.Values)
                {
                    _filtered[joint.Part] = new FilteredJoint { Position = UpdateJoint(joint.Part, joint.Position) };
                }
            }

            /// <summary>
            /// The last filtered value of the joint; the origin before its first Update.
            /// </summary>
            public FilteredJoint GetFilteredJoint(BodyPart part)
            {
                return _filtered.TryGetValue(part, out FilteredJoint joint) ? joint : default;
            }

            private Vector3 UpdateJoint(BodyPart part, Vector3 raw)
            {
                if (!_history.TryGetValue(part, out History prev))
                {
                    prev = new History();
                }

                Vector3 filtered;
                Vector3 trend;
                if (prev.FrameCount == 0)
                {
                    filtered = raw;
                    trend = Vector3.zero;
                }
                else if (prev.FrameCount == 1)
                {
                    filtered = (raw + prev.Raw) * 0.5f;
                    trend = Vector3.Lerp(prev.Trend, filtered - prev.Filtered, _correction);
                }
                else
                {
                    // Small moves are treated as jitter and pulled towards the last estimate.
                    float distance = (raw - prev.Filtered).magnitude;
                    if (distance <= _jitterRadius && _jitterRadius > 0f)
                    {
                        float t = distance / _jitterRadius;
                        raw = raw * t + prev.Filtered * (1f - t);
                    }

                    filtered = raw * (1f - _smoothing) + (prev.Filtered + prev.Trend) * _smoothing;
                    trend = (filtered - prev.Filtered) * _correction + prev.Trend * (1f - _correction);
                }

                Vector3 predicted = filtered + trend * _prediction;

                // The forecast may not stray further than the maximum deviation from the sample.
                float deviation = (predicted - raw).magnitude;
                if (deviation > _maxDeviationRadius)
                {
                    float t = _maxDeviationRadius / deviation;
                    predicted = predicted * t + raw * (1f - t);
                }

                _history[part] = new History
                {
                    Raw = raw,
                    Filtered = filtered,
                    Trend = trend,
                    FrameCount = prev.FrameCount + 1
                };

                return predicted;
            }

            private struct History
            {
                public Vector3 Raw;
                public Vector3 Filtered;
                public Vector3 Trend;
                public int FrameCount;
            }
        }
    }
}
