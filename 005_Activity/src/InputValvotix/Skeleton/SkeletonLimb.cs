/*
 * Maps a named limb to the pair of body parts at its ends, chosen once in the constructor.
 * Shoulders and hips run left to right, and each side runs from shoulder to hip. Arms run from
 * shoulder to elbow, forearms from elbow to wrist, thighs from hip to knee, and legs from knee to
 * ankle.
 */
using InputValvotix.MoveNet;
using UnityEngine;
using UnityEngine.Serialization;

namespace InputValvotix.Skeleton
{
    public class SkeletonLimb
    {
        public SkeletonLimbName Limb;

        public BodyPart startJoint;
        public BodyPart endJoint;

        public SkeletonLimb(SkeletonLimbName limb)
        {
            // A limb name without a case here leaves both ends at the default BodyPart value.
            switch(limb)
            {
                case SkeletonLimbName.Shoulders:
                    startJoint = BodyPart.ShoulderLeft;
                    endJoint = BodyPart.ShoulderRight;
                    break;
                case SkeletonLimbName.Hips:
                    startJoint = BodyPart.HipLeft;
                    endJoint = BodyPart.HipRight;
                    break;
                case SkeletonLimbName.Right_Side:
                    startJoint = BodyPart.ShoulderRight;
                    endJoint = BodyPart.HipRight;
                    break;
                case SkeletonLimbName.Left_Side:
                    startJoint = BodyPart.ShoulderLeft;
                    endJoint = BodyPart.HipLeft;
                    break;
                // Arm here means the upper arm only; the wrist belongs to ForeArm, so a whole arm
                // needs both limbs.
                case SkeletonLimbName.Left_Arm:
                    startJoint = BodyPart.ShoulderLeft;
                    endJoint = BodyPart.ElbowLeft;
                    break;
                case SkeletonLimbName.Right_Arm:
                    startJoint = BodyPart.ShoulderRight;
                    endJoint = BodyPart.ElbowRight;
                    break;
                case SkeletonLimbName.Left_ForeArm:
                    startJoint = BodyPart.ElbowLeft;
                    endJoint = BodyPart.WristLeft;
                    break;
                case SkeletonLimbName.Right_ForeArm:
                    startJoint = BodyPart.ElbowRight;
                    endJoint = BodyPart.WristRight;
                    break;
                case SkeletonLimbName.Left_Thigh:
                    startJoint = BodyPart.HipLeft;
                    endJoint = BodyPart.KneeLeft;
                    break;
                case SkeletonLimbName.Right_Thigh:
                    startJoint = BodyPart.HipRight;
                    endJoint = BodyPart.KneeRight;
                    break;
                // Likewise, Leg starts at the knee; the hip-to-knee segment is the Thigh.
                case SkeletonLimbName.Left_Leg:
                    startJoint = BodyPart.KneeLeft;
                    endJoint = BodyPart.AnkleLeft;
                    break;
                case SkeletonLimbName.Right_Leg:
                    startJoint = BodyPart.KneeRight;
                    endJoint = BodyPart.AnkleRight;
                    break;
            }
        }
    }
}
