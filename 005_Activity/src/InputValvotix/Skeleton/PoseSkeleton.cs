/*
 * Holds one SkeletonJoint per body part and answers position and confidence queries. Each query
 * first pulls fresh data from the feeder into the joint, then optionally passes the position
 * through a filter. When the app's MirrorInput setting is on and the feeder is the browser sensor,
 * each query swaps the requested part for its mirrored counterpart, so asking for a left part
 * returns the right part's data.
 */
using System.Collections.Generic;
using General;
using General.Globals;
using UnityEngine;
using InputValvotix.MoveNet;
using UnityEngine.Serialization;

namespace InputValvotix.Skeleton
{
    public class PoseSkeleton
    {
        public float Timestamp => _jointDataFeeder.Timestamp;

        /// <summary>
        /// Unlike Timestamp and the getters, this tolerates a null feeder and reports no pose.
        /// </summary>
        public bool HasActivePose => _jointDataFeeder?.HasActivePose ?? false;

        private bool PartMirroringRequired =>
            Singleton<AppSettings>.Instance.MirrorInput && 
            _jointDataFeeder.IsBrowserSensor;
        
        public readonly Dictionary<BodyPart, SkeletonJoint> Joints = new Dictionary<BodyPart, SkeletonJoint>();

        private readonly SkeletonJointDataFeeder _jointDataFeeder;
        /// <summary>
        /// Optional; when it is null, GetPosition returns the joint's unfiltered position.
        /// </summary>
        public SkeletonFiltering Filtering;

        public PoseSkeleton(SkeletonJointDataFeeder dataFeeder)
        {
            _jointDataFeeder = dataFeeder;
            CreateJoints();
        }

        private void CreateJoints()
        {
            foreach (BodyPart bodyPart in BodyPartHelper.BodyPartList)
            {
                SkeletonJoint newJoint = new SkeletonJoint(bodyPart);
                Joints.Add(bodyPart, newJoint);
            }
        }

        public Vector2 GetPosition(BodyPart part)
        {
            if (PartMirroringRequired)
            {
                part = BodyPartHelper.MirroredPart[part];
            }
            
            SkeletonJoint joint = Joints[part];
            _jointDataFeeder.FeedPositionDataToJoint(joint);
            // The lerp filter advances its state on every call, so with it each GetPosition call
            // for a part moves that part's smoothed value again. The z component is dropped.
            return (Vector2)(Filtering?.FilterJoint(joint) ?? joint.Position);
        }

        public Vector2 GetRawPosition(BodyPart part)
        {
            if (PartMirroringRequired)
            {
                part = BodyPartHelper.MirroredPart[part];
            }
            
            SkeletonJoint joint = Joints[part];
            _jointDataFeeder.FeedPositionDataToJoint(joint);
            // The raw position skips filtering.
            return joint.RawPosition;
        }
        
        public float GetConfidence(BodyPart part)
        {
            if (PartMirroringRequired)
            {
                part = BodyPartHelper.MirroredPart[part];
            }
            
            SkeletonJoint joint = Joints[part];
            _jointDataFeeder.FeedConfidenceDataToJoint(joint);
            return joint.Confidence;
        }

        public Vector2 GetHeadPosition()
        {
            return (GetPosition(BodyPart.EyeLeft) + GetPosition(BodyPart.EyeRight)) / 2.0f;
        }

        public Vector2 GetShoulderCenterPosition()
        {
            return (GetPosition(BodyPart.ShoulderLeft) + GetPosition(BodyPart.ShoulderRight)) / 2.0f;
        }
    }
}
