/*
 * Decides from one arm's elbow and wrist whether the player holds a forehand or backhand ready
 * pose. It also times how long neither pose has held. Update caches the shoulder-center, elbow and
 * wrist positions and advances the timer, so it must run before ShouldGoToReady,
 * ShouldReturnToIdle or GetHandRaisedSide are read in a frame. Reset zeroes the timer.
 */
using General.Globals;
using InputValvotix.MoveNet;
using UnityEngine;

namespace Activity.Pickleball.Input
{
    public class ReadyChecker
    {
        private readonly BodyPart _elbow;
        private readonly BodyPart _wrist;
        private readonly InputValvotix.Skeleton.PoseSkeleton _skeleton;
        private readonly Side _side;

        /// <summary>
        /// Minimum forearm angle from straight down, in degrees, for either ready pose.
        /// </summary>
        private const float ReadyMinAngle = 35;
        private const float ReturnToIdleAngle = 25;
        /// <summary>
        /// Seconds of continuous no-pose frames needed before ShouldReturnToIdle returns true.
        /// </summary>
        private const float ReturnToIdleTimeThreshold = 0.33f;

        private Vector2 _shoulderCenterPos;
        private Vector2 _elbowPos;
        private Vector2 _wristPos;
        private Vector2 _elbowToWrist;

        private float _returnToIdleTime;

        public ReadyChecker(InputValvotix.Skeleton.PoseSkeleton skeleton, Side side)
        {
            _skeleton = skeleton;
            _side = side;
            if (side == Side.Left)
            {
                _elbow = BodyPart.ElbowLeft;
                _wrist = BodyPart.WristLeft;
            }
            else
            {
                _elbow = BodyPart.ElbowRight;
                _wrist = BodyPart.WristRight;
            }
        }

        public void Update()
        {
            _shoulderCenterPos = _skeleton.GetShoulderCenterPosition();
            _elbowPos = _skeleton.GetPosition(_elbow);
            _wristPos = _skeleton.GetPosition(_wrist);
            _elbowToWrist = _wristPos - _elbowPos;

            CheckReturnToIdle();
        }

        private void CheckReturnToIdle()
        {
            if (!IsForehand() && !IsBackhand())
            {
                // Builds up frame time while no pose holds and drops back to 0 on any posed frame.
                // At 60 fps, 20 frames give 0.333 s, which passes the threshold.
                _returnToIdleTime += Time.deltaTime;
            }
            else
            {
                _returnToIdleTime = 0;
            }
        }

        public bool ShouldGoToReady()
        {
            return IsForehand() || IsBackhand();
        }

        public bool ShouldReturnToIdle()
        {
            return _returnToIdleTime > ReturnToIdleTimeThreshold;
        }

        public void Reset()
        {
            _returnToIdleTime = 0;
        }

        private bool IsForehand()
        {
            bool angleAboveThreshold = GetAngle() >= ReadyMinAngle;
            // Forehand needs the wrist on the same or outer side of its own elbow: x ≤ 0 from
            // elbow to wrist for the left arm, and x ≥ 0 for the right.
            bool wristBehindShoulder = _side == Side.Left ? _elbowToWrist.x <= 0 : _elbowToWrist.x >= 0;
            return angleAboveThreshold && wristBehindShoulder;
        }

        private bool IsBackhand()
        {
            bool angleAboveThreshold = GetAngle() >= ReadyMinAngle;
            bool wristBehindShoulder = false;
            // Backhand needs the wrist to have crossed the shoulder center toward the other side:
            // right of it for the left arm, left of it for the right arm.
            if (_side == Side.Left)
            {
                if (_wristPos.x > _shoulderCenterPos.x)
                {
                    wristBehindShoulder = true;
                }
            }
            else
            {
                if (_wristPos.x < _shoulderCenterPos.x)
                {
                    wristBehindShoulder = true;
                }
            }
            return angleAboveThreshold && wristBehindShoulder;
        }

        private float GetAngle()
        {
            // Unsigned angle from 0 to 180: a forearm hanging straight down reads 0, and a
            // horizontal forearm reads 90.
            return Vector2.Angle(_elbowToWrist, Vector2.down);
        }

        public Side GetHandRaisedSide()
        {
            // A wrist exactly at the shoulder-center x reports Right.
            return _wristPos.x < _shoulderCenterPos.x ? Side.Left : Side.Right;
        }
    }
}
