/*
 * Contract for sources that write pose data into joints on request, before PoseSkeleton reads
 * them, and that report timing, whether a pose is present, and whether they are the browser
 * sensor.
 */
using InputValvotix.MoveNet;

namespace InputValvotix.Skeleton
{
    public abstract class SkeletonJointDataFeeder
    {
        public abstract float Timestamp { get; }
        
        public abstract void FeedPositionDataToJoint(SkeletonJoint joint);

        public abstract void FeedConfidenceDataToJoint(SkeletonJoint joint);
        
        public abstract bool HasActivePose { get; }
        public abstract bool IsBrowserSensor { get; }
    }
}
