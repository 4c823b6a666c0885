/*
 * Smooths skeleton joints with a double exponential filter, set up once from the constructor
 * parameters. FilterSkeleton hands the whole skeleton to the filter's Update. FilterJoint returns
 * the result the filter holds for the joint's part rather than the joint's current position, so
 * its output reflects the last Update.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace InputValvotix.Skeleton
{
    public class DoubleExpSkeletonFiltering : SkeletonFiltering
    {
        private readonly JointOrientationBasics.DoubleExponentialFilter DEFilter;

        public DoubleExpSkeletonFiltering(PoseSkeleton skeleton, float smoothing = 0.25f, float correction = 0.25f, float prediction = 0.25f, float jitterRadius = 0.03f, float maxDeviationRadius = 0.05f) :
         base(skeleton)
        {
            DEFilter = new JointOrientationBasics.DoubleExponentialFilter();
            DEFilter.Init(smoothing, correction, prediction, jitterRadius, maxDeviationRadius);
        }

        public override void FilterSkeleton()
        {
            DEFilter.Update(Skeleton);
        }

        public override Vector3 FilterJoint(SkeletonJoint joint)
        {
            return DEFilter.GetFilteredJoint(joint.Part).Position;
        }
    }
}
