/*
 * Fills joints with position and confidence from the active pose of the InputManager's sensor,
 * which it casts to MoveNetSensor, so any other sensor type throws InvalidCastException. Its
 * timestamp is Unity's unscaled time when read, not a value from the pose, and it never requests
 * mirroring.
 */
using General.Globals;
using InputValvotix.MoveNet;
using UnityEngine;
using UnityEngine.Serialization;

namespace InputValvotix.Skeleton
{
    public class MoveNetJointDataFeeder : SkeletonJointDataFeeder
    {
        public override float Timestamp
        {
            get { return Time.unscaledTime; }
        }
        
        public override void FeedPositionDataToJoint(SkeletonJoint joint)
        {
            Vector2 position = ((MoveNetSensor)Singleton<InputManager>.Instance.Sensor).ActivePose.GetPosition(joint.Part);
            joint.UpdatePosition(position);
        }

        public override void FeedConfidenceDataToJoint(SkeletonJoint joint)
        {
            float confidence = ((MoveNetSensor)Singleton<InputManager>.Instance.Sensor).ActivePose.GetConfidence(joint.Part);
            joint.UpdateConfidence(confidence);
        }

        public override bool HasActivePose
        {
            get
            {
                return Singleton<InputManager>.Instance.Sensor.HasActivePose;
            }
        }

        public override bool IsBrowserSensor => 
            false;
    }
}
