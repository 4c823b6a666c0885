/*
 * Base filter that returns joint positions unchanged. Subclasses override FilterJoint, and
 * FilterSkeleton calls it on every joint and discards the results, which only matters for filters
 * that keep state.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace InputValvotix.Skeleton
{
    public class SkeletonFiltering
    {
        public PoseSkeleton Skeleton;

        public SkeletonFiltering(PoseSkeleton skeleton)
        {
            Skeleton = skeleton;
        }

        public virtual void FilterSkeleton()
        {
            foreach (var joint in Skeleton.Joints)
            {
                FilterJoint(joint.Value);
            }
        }
        
        public virtual Vector3 FilterJoint(SkeletonJoint joint)
        {
            return joint.Position;
        }
    }
}
