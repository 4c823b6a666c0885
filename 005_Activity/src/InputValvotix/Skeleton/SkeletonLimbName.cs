/*
 * Named skeleton segments: shoulders, hips, then paired right and left sides and limbs.
 */
namespace InputValvotix.Skeleton
{
    public enum SkeletonLimbName
    {
        Shoulders,
        Hips,
        Right_Side,
        Left_Side,
        Right_Arm,
        Left_Arm,
        Right_ForeArm,
        Left_ForeArm,
        Right_Thigh,
        Left_Thigh,
        Right_Leg,
        Left_Leg
    }
}
