/*
 * Reports whether the player's active hand is raised, judged from wrist, elbow and shoulder
 * positions on the InputManager's skeleton. It is a plain class, so a caller must invoke Update
 * before reading IsGestureDetected, which keeps that result until the next Update. A hand counts
 * when both joints lie inside the accepted vertical band, optionally sit out past the shoulder,
 * and the wrist clears the elbow by a third of the shoulder-to-elbow height.
 */
using System;
using General;
using General.Globals;
using GlobalBehaviours;
using InputValvotix.MoveNet;
using UnityEngine;

namespace InputValvotix.UserInput
{
    public class HandRaiseInput
    {
        public bool IsGestureDetected { get; private set; }

        /// <summary>
        /// When true, the wrist must also be horizontally at or beyond its own shoulder, measured
        /// from the shoulder centre.
        /// </summary>
        public bool CheckHandRaiseIsOutsideShoulder { get; set; }
        
        public void Update()
        {
            IsGestureDetected = false;

            Side activeSide = Global.UserSettings.PlayingSide;

            // If the playing side includes both, either hand counts; the left check runs first and
            // short-circuits.
            IsGestureDetected =
                (activeSide.IncludesLeft() && IsRaised(Side.Left)) ||
                (activeSide.IncludesRight() && IsRaised(Side.Right));
        }

        private bool IsRaised(Side side)
        {
            BodyPart wrist, elbow, shoulder;
            switch (side)
            {
                case Side.Left:
                    wrist = BodyPart.WristLeft;
                    elbow = BodyPart.ElbowLeft;
                    shoulder = BodyPart.ShoulderLeft;
                    break;
                case Side.Right:
                    wrist = BodyPart.WristRight;
                    elbow = BodyPart.ElbowRight;
                    shoulder = BodyPart.ShoulderRight;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(side), side, null);
            }
            
            var wristPos = Singleton<InputManager>.Instance.Skeleton.GetPosition(wrist);
            var elbowPos = Singleton<InputManager>.Instance.Skeleton.GetPosition(elbow);
            var shoulderPos = Singleton<InputManager>.Instance.Skeleton.GetPosition(shoulder);
            
            // A wrist or shoulder y at or beyond ±0.95 fails this check, and the hand is then not
            // counted as raised.
            bool isWristAccurate = wristPos.y > -0.95f && wristPos.y < 0.95f;
            bool isShoulderAccurate = shoulderPos.y > -0.95f && shoulderPos.y < 0.95f;

            if (!isWristAccurate || !isShoulderAccurate)
            {
                return false;
            }

            if (CheckHandRaiseIsOutsideShoulder)
            {
                var shoulderCenter = Singleton<InputManager>.Instance.Skeleton.GetShoulderCenterPosition();
                
                var shoulderDistFromCenter = Mathf.Abs(shoulderPos.x - shoulderCenter.x);
                const float minHorDisFromShoulder = 1;
                bool isXValid = true;

                switch (side)
                {
                    case Side.Left:
                        // Example: centre x 0 and left shoulder x -0.2 give an offset of 0.2, so
                        // the left wrist needs x at or below -0.2; the right side mirrors this.
                        if (wristPos.x > shoulderCenter.x - shoulderDistFromCenter * minHorDisFromShoulder)
                        {
                            isXValid = false;
                        }

                        break;
                    case Side.Right:
                        if (wristPos.x < shoulderCenter.x + shoulderDistFromCenter * minHorDisFromShoulder)
                        {
                            isXValid = false;
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(side), side, null);
                }

                if (!isXValid)
                {
                    return false;
                }
            }

            const float minHandMovement = 3;
            // Example: shoulder y 0.3 and elbow y 0 give a margin of 0.1, so the wrist needs y
            // above 0.1.
            var minimumDistanceForHandRaise = Mathf.Abs(shoulderPos.y - elbowPos.y) / minHandMovement;
            
            return wristPos.y > elbowPos.y + minimumDistanceForHandRaise;
        }
    }
}
