/*
 * Smooths joint positions by moving each one part of the way from its last output toward the new
 * reading, keeping one remembered output per joint.
 */
using General.Globals;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace InputValvotix.Skeleton
{
    public class LerpSkeletonFiltering : SkeletonFiltering
    {
        public Dictionary<SkeletonJoint, Vector3> previousPosition = new();
        public float Smoothing = 4;

        public LerpSkeletonFiltering(PoseSkeleton skeleton) :
         base(skeleton)
        {
            foreach(var pair in Skeleton.Joints)
            {
                previousPosition.Add(pair.Value, Vector3.zero);
            }
        }

        public override Vector3 FilterJoint(SkeletonJoint joint)
        {
            Vector3 estimate = joint.Position;
            // The fraction is deltaTime × Smoothing, about 0.067 per call at 60 fps, and Lerp
            // clamps it to 1 once a frame exceeds 0.25 s. Outputs start from the origin, and every
            // call advances the remembered output.
            Vector3 filteredEstimate = Vector3.Lerp(previousPosition[joint], estimate, Time.deltaTime * Smoothing);
            previousPosition[joint] = filteredEstimate;
            return filteredEstimate;
        }
    }
}
