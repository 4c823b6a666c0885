/*
 * Watches the filtered skeleton each frame and raises edge-triggered events: _reachDetectedEvent
 * once when the arm condition starts holding and _reachEndedEvent once when it stops. With
 * _bothHands set, both arms must reach; otherwise either arm is enough.
 */
using General;
using InputValvotix;
using InputValvotix.MoveNet;
using UnityEngine;
using UnityEngine.Events;
using Globals = General.Globals;

namespace Activity.General
{
    public class ReachUpDetector : ValvotixMonoBehaviour
    {
        [SerializeField] private float _reachUpAngleThreshold = 30f;
        [SerializeField] private bool _bothHands;

        public UnityEvent _reachDetectedEvent;
        public UnityEvent _reachEndedEvent;
        
        private bool _hasReached;

        protected override void Awake()
        {
            base.Awake();
        }

        /// <summary>
        /// An arm reaches when the elbow is above the shoulder, with y pointing up, and the
        /// elbow-to-hand direction is within the threshold of straight up: at 30 degrees, a forearm
        /// tilted 20 degrees qualifies and one tilted 40 does not.
        /// </summary>
        private bool IsReaching(Vector2 shoulder, Vector2 elbow, Vector2 hand)
        {
            var elbowHand = hand - elbow;

            var angleUF = Vector2.Angle(Vector2.up, elbowHand.normalized);

            if (elbow.y > shoulder.y && angleUF < _reachUpAngleThreshold)
                return true;
            
            
            return false;
        }

        private void Update()
        {
            var left = IsReaching(
                Globals.Singleton<InputManager>.Instance.SkeletonFiltered.GetPosition(BodyPart.ShoulderLeft),
                Globals.Singleton<InputManager>.Instance.SkeletonFiltered.GetPosition(BodyPart.ElbowLeft),
                Globals.Singleton<InputManager>.Instance.SkeletonFiltered.GetPosition(BodyPart.WristLeft));

            var right = IsReaching(
                Globals.Singleton<InputManager>.Instance.SkeletonFiltered.GetPosition(BodyPart.ShoulderRight),
                Globals.Singleton<InputManager>.Instance.SkeletonFiltered.GetPosition(BodyPart.ElbowRight),
                Globals.Singleton<InputManager>.Instance.SkeletonFiltered.GetPosition(BodyPart.WristRight));

            var reaching = _bothHands ? left & right : left | right;

            // _hasReached latches after the detected event, so that event fires once; it fires
            // again only after reaching stops and the ended event resets the latch.
            if (_bothHands & left & right && !_hasReached)
            {
                _reachDetectedEvent.Invoke();
                _hasReached = true;
            }
            else if (!_bothHands && (left | right) && !_hasReached)
            {
                _reachDetectedEvent.Invoke();
                _hasReached = true;
            }else if (_hasReached && !reaching)
            {
                _reachEndedEvent.Invoke();
                _hasReached = false;
            }
        }
    }
}
