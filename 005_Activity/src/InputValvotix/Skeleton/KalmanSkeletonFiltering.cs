/*
 * Filters each joint's position through its own vector Kalman filter. The constructor creates one
 * filter, with the same two parameters, for every joint the skeleton already holds.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace InputValvotix.Skeleton
{
    public class KalmanSkeletonFiltering : SkeletonFiltering
    {
        public Dictionary<SkeletonJoint, KalmanFilterVector3> filters = new();        

        public KalmanSkeletonFiltering(PoseSkeleton skeleton, float Q = 0.001f, float R = 0.01f) :
         base(skeleton)
        {
            foreach(var pair in Skeleton.Joints)
            {
                filters.Add(pair.Value, new KalmanFilterVector3(Q, R));
            }
        }

        public override Vector3 FilterJoint(SkeletonJoint joint)
        {
            Vector3 estimate = joint.Position;
            // The lookup is by joint instance, so a joint that was not in the skeleton at
            // construction throws KeyNotFoundException.
            Vector3 filteredEstimate = filters[joint].Update(estimate);
            return filteredEstimate;
        }
    }
}
