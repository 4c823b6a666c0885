/*
 * The 17 body keypoints in MoveNet output order, so each member's value is its keypoint index.
 */
namespace InputValvotix.MoveNet
{
    public enum BodyPart
    {
        Nose,
        EyeLeft,
        EyeRight,
        EarLeft,
        EarRight,
        ShoulderLeft,
        ShoulderRight,
        ElbowLeft,
        ElbowRight,
        WristLeft,
        WristRight,
        HipLeft,
        HipRight,
        KneeLeft,
        KneeRight,
        AnkleLeft,
        AnkleRight
    }
}
