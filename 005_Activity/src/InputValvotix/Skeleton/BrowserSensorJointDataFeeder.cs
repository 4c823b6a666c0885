/*
 * Fills skeleton joints with position, raw position, confidence and timestamp taken from the
 * active pose of the sensor held by the InputManager singleton. It reports itself as the browser
 * sensor, which is what lets PoseSkeleton swap left and right parts when input mirroring is on.
 */
using General.Globals;
using InputValvotix.MoveNet;
using UnityEngine;
using UnityEngine.Serialization;

namespace InputValvotix.Skeleton
{
    public class BrowserSensorJointDataFeeder : SkeletonJointDataFeeder
    {
        public override float Timestamp
        {
            get
            {
                return Singleton<InputManager>.Instance.Sensor.ActivePose.Timestamp;
            }
        }
        
        /// <summary>
        /// Writes both the processed and the raw position for the joint's part, which gives
        /// PoseSkeleton.GetRawPosition real data with this feeder.
        /// </summary>
        public override void FeedPositionDataToJoint(SkeletonJoint joint)
        {
            joint.UpdatePosition(Singleton<InputManager>.Instance.Sensor.ActivePose.GetPosition(joint.Part));
            joint.UpdateRawPosition(Singleton<InputManager>.Instance.Sensor.ActivePose.GetRawPosition(joint.Part));
        }

        public override void FeedConfidenceDataToJoint(SkeletonJoint joint)
        {
            joint.UpdateConfidence(Singleton<InputManager>.Instance.Sensor.ActivePose.GetConfidence(joint.Part));
        }

        public override bool HasActivePose
        {
            get
            {
                return Singleton<InputManager>.Instance.Sensor.HasActivePose;
            }
        }

        public override bool IsBrowserSensor => 
            true;
    }
}
