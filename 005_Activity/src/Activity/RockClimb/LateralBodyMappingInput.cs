/*
 * Turns a tracked pose into a normalized lateral body position and a per-call horizontal movement.
 * Each Interpret reads the shoulders and hips and uses the shoulder center when hip confidence is
 * low or TrackingType is ShoulderOnly; otherwise it blends hips and shoulders by TrackingType.
 * xDelta is the raw center's change since the previous call, and the center's x is then rescaled
 * from ScreenEdgeMin..ScreenEdgeMax to -1..1 with clamping. Without a connected sensor or active
 * pose, the previous center is reused, so xDelta becomes 0.
 */
using General.Globals;
using General.Utilities;
using InputValvotix;
using InputValvotix.MoveNet;
using InputValvotix.Skeleton;
using UnityEngine;

namespace Activity.RockClimb
{
    public class LateralBodyMappingInput : SkeletonInputInterpreter
    {
        public LateralBodyMappingInput()
        {
            // The parameterless constructor defaults to hip tracking.
            TrackingType = LateralBodyTrackingType.HipPriority;
        }

        public LateralBodyMappingInput(LateralBodyTrackingType trackingType)
        {
            TrackingType = trackingType;
        }

        private bool _hipConfidenceValid;
        public float ScreenEdgeMin { get; set; } = -0.75f;
        public float ScreenEdgeMax { get; set; } = 0.75f;

        private float _hipConfidenceThresholdForBodyTracking = 0.25f;

        public float HipConfidenceThresholdForBodyTracking
        {
            get { return _hipConfidenceThresholdForBodyTracking; }
            set { _hipConfidenceThresholdForBodyTracking = value; }
        }

        public LateralBodyTrackingType TrackingType { get; set; }

        // Non-inspector
        private Vector3 _shoulderLeft = Vector3.zero;
        private Vector3 _shoulderRight = Vector3.zero;
        private Vector3 _shoulderCenter = Vector3.zero;

        private Vector3 _hipLeft = Vector3.zero;
        private Vector3 _hipRight = Vector3.zero;
        private Vector3 _hipCenter = Vector3.zero;

        private Vector2 _bodyCenter = Vector2.zero;
        private Vector3 _previousPoseBodyCenter = Vector3.zero;

        public bool HipConfidenceValid => _hipConfidenceValid;
        public float xDelta => _xDelta;

        public Vector2 BodyCenter => _bodyCenter;

        public override void Interpret(PoseSkeleton skeleton)
        {
            CalculateBodyPosition(skeleton);
        }

        private float _xDelta = 0;

        private void CalculateBodyPosition(PoseSkeleton skeleton)
        {
            _shoulderLeft = skeleton.GetPosition(BodyPart.ShoulderLeft);
            _shoulderRight = skeleton.GetPosition(BodyPart.ShoulderRight);
            _shoulderCenter = Vector3.Lerp(_shoulderLeft, _shoulderRight, 0.5f);

            _hipLeft = skeleton.GetPosition(BodyPart.HipLeft);
            _hipRight = skeleton.GetPosition(BodyPart.HipRight);
            _hipCenter = Vector3.Lerp(_hipLeft, _hipRight, 0.5f);

            // Calculate hip confidence
            if(InputManager.Instance.Sensor.IsConnected && InputManager.Instance.Sensor.HasActivePose)
            {
                // Confidence is read from InputManager's filtered skeleton, not from the skeleton
                // passed to Interpret, and the two hip values are averaged.
                var hipConfidence = (InputManager.Instance.SkeletonFiltered.GetConfidence(BodyPart.HipLeft) + 
                                     InputManager.Instance.SkeletonFiltered.GetConfidence(BodyPart.HipRight)) / 2f;

                // If we're below the confidence threshold for hip tracking, use the shoulders only
                _hipConfidenceValid = true;
                if (hipConfidence < _hipConfidenceThresholdForBodyTracking)
                {
                    _hipConfidenceValid = false;
                }
                else if (_hipConfidenceValid && hipConfidence < 0.20f)
                {
                    _hipConfidenceValid = false;
                }

                if(_hipConfidenceValid == false || TrackingType == LateralBodyTrackingType.ShoulderOnly)
                {
                    _bodyCenter = _shoulderCenter;
                }
                else
                {
                    // Weighted uses t 0.3, which is 70% hip and 30% shoulder; for example, hip x 0
                    // and shoulder x 1 give 0.3. The Vector2 casts drop z.
                    var pos = TrackingType switch
                    {
                        LateralBodyTrackingType.HipShoulderAverage => Vector2.Lerp(_hipCenter, _shoulderCenter, 0.5f),
                        LateralBodyTrackingType.HipPriority => (Vector2)_hipCenter,
                        LateralBodyTrackingType.HipShoulderWeighted => Vector2.Lerp(_hipCenter, _shoulderCenter, 0.3f),
                        _ => (Vector2)_hipCenter
                    };

                    _bodyCenter = pos;
                }
            }
            else
            {
                _bodyCenter = _previousPoseBodyCenter;
            }


            // Calculate xDelta
            _xDelta = _bodyCenter.x - _previousPoseBodyCenter.x;
            _previousPoseBodyCenter = _bodyCenter;

            // Only BodyCenter is rescaled; xDelta keeps the raw units.
            _bodyCenter.x = GameMath.ScaleRange(
                _bodyCenter.x,
                ScreenEdgeMin,
                ScreenEdgeMax,
                -1, 1,
                true
            );
        }

        /// <summary>
        /// Goes the other way: a value in -1..1, such as BodyCenter.x, is mapped into the caller's
        /// minRange..maxRange.
        /// </summary>
        public float MapLateralOutput(float value, float minRange, float maxRange, bool clamp = false)
        {
            return GameMath.ScaleRange(value, -1, 1, minRange, maxRange, clamp);
        }

        public float GetShoulderLength()
        {
            // Uses the shoulders from the last Interpret, so it is 0 before the first call.
            return (_shoulderLeft - _shoulderRight).magnitude;
        }
    }
}
