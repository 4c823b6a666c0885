/*
 * Gives every joint a zero position and raw position with full confidence. It reports a pose as
 * always present with a zero timestamp, and since it is not the browser sensor, PoseSkeleton never
 * mirrors parts with it.
 */
using InputValvotix.MoveNet;
using UnityEngine;
using UnityEngine.Serialization;

namespace InputValvotix.Skeleton
{
    public class EmptyJointDataFeeder : SkeletonJointDataFeeder
    {
        public override float Timestamp
        {
            get { return 0.0f; }
        }

        public override void FeedPositionDataToJoint(SkeletonJoint joint)
        {
            joint.UpdatePosition(new Vector2(0.0f, 0.0f));
            joint.UpdateRawPosition( new Vector2(0.0f, 0.0f));
        }

        public override void FeedConfidenceDataToJoint(SkeletonJoint joint)
        {
            joint.UpdateConfidence(1.0f);
        }

        public override bool HasActivePose
        {
            get
            {
                return true;
            }
        }

        public override bool IsBrowserSensor => 
            false;
    }
}
