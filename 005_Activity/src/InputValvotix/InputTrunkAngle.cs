using General;
using UnityEngine;
using Globals = General.Globals;

namespace InputValvotix
{
    public class InputTrunkAngle
    {
        /// <summary>
        ///  Given the position of the manager's skeleton determines torso line
        /// </summary>
        public static float GetTrunkAngle()
        {
            var LeftShoulderPos = Globals.Singleton<InputManager>.Instance.Skeleton.GetPosition(MoveNet.BodyPart.ShoulderLeft);
            var RightShoulderPos = Globals.Singleton<InputManager>.Instance.Skeleton.GetPosition(MoveNet.BodyPart.ShoulderRight);

            float deltaX = RightShoulderPos.x - LeftShoulderPos.x;
            float deltaY = RightShoulderPos.y - LeftShoulderPos.y;
            // Degrees, with the sign flipped. Level shoulders with the right shoulder to the +x
            // side give 0. Points (0,0) to (1,1) give -45.
            return ((-1) * Mathf.Atan2(deltaY, deltaX) * 180f / Mathf.PI);
        }

        /// <summary>
        /// Given a skeleton object, will determine torso angle
        /// </summary>
        /// <param name="Skeleton">A Pose Skeleton</param>
        /// <returns>Current Trunk Angle</returns>
        public static float GetTrunkAngle_Skeleton(Skeleton.PoseSkeleton Skeleton)
        {
            var LeftShoulderPos = Skeleton.GetPosition(MoveNet.BodyPart.ShoulderLeft);
            var RightShoulderPos = Skeleton.GetPosition(MoveNet.BodyPart.ShoulderRight);

            float deltaX = RightShoulderPos.x - LeftShoulderPos.x;
            float deltaY = RightShoulderPos.y - LeftShoulderPos.y;
            return ((-1) * Mathf.Atan2(deltaY, deltaX) * 180f / Mathf.PI);
        }
    }
}
