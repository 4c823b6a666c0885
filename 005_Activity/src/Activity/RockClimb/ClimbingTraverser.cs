/*
 * Tracks a vertical climb offset that grows in tweened steps, and turns a body position into a
 * point on a climbing region. StartClimbing records the starting height. Each ClimbUpProgressively
 * call tweens _climbAmount up by one step and raises ClimbingEvent. TraverseWithinClimbingRegion
 * builds a point from the ledges and the region, then lifts it by the current offset.
 * CheckIfNearTop compares the height left to a ledge with the step size, and ResetClimbProgress
 * returns the offset to zero.
 */
using System;
using General;
using General.Globals;
using General.Utilities;
using UnityEngine;
using global::DG.Tweening;
using General.Attributes;

namespace Activity.RockClimb {
    public class ClimbingTraverser : ValvotixMonoBehaviour {
        /// <summary>
        /// Height added by each ClimbUpProgressively call; Start doubles it when the playing side
        /// is left or right.
        /// </summary>
        private float _climbSpeed = DefaultClimbSeed;
        private float _climbDuration = DefaultClimbDuration;
        private const float DefaultClimbSeed = 0.7f;
        private const float DefaultClimbDuration = 0.3f;
        private float _climbAmount;
        private Tweener _climbTween = null;
        private float _targetClimb;
        private Vector3 _startClimbPosition = Vector3.zero;

        protected override void Start() {
            base.Start();
            // Faster climbing for stepping climbing for increased speed
            if (GlobalBehaviours.Global.UserSettings.PlayingSide.IsLeftOrRight()) {
                // Speed and duration are both doubled, so a step covers twice the height in twice
                // the time: 0.7 over 0.3s becomes 1.4 over 0.6s.
                _climbSpeed = DefaultClimbSeed * 2;
                _climbDuration = DefaultClimbDuration * 2;
            }
        }

        /// <summary>
        /// Starts as an empty delegate, so the call in ClimbUpProgressively needs no null check.
        /// </summary>
        public event Action ClimbingEvent = () => { };

        public void StartClimbing() {
            _startClimbPosition = transform.position;
        }

        public void ClimbUpProgressively() {
            // Kill(true) completes the running tween first, so _climbAmount reaches its old target
            // before the new one is built on it: stopped at 0.3 on the way to 0.7, it jumps to 0.7
            // and the next target is 1.4.
            if (_climbTween != null && _climbTween.IsActive()) {
                // Cancel climbs that were previously initiated
                _climbTween.Kill(true);
            }

            // The target is relative to the current amount, so repeated calls stack one step each.
            _targetClimb = _climbAmount + _climbSpeed;
            _climbTween = DOTween.To(() => _climbAmount, 
                    x => _climbAmount = x, _targetClimb, _climbDuration)
                .SetUpdate(true);
            
            ClimbingEvent();
        }

        public void ResetClimbProgress() {
            _climbAmount = 0;
            
            // Killed without completing after the reset, so the tween does not write its end value
            // over the zero.
            if (_climbTween != null && _climbTween.IsActive()) {
                // Cancel climbs that were previously initiated
                _climbTween.Kill(false);
            }
        }

        /// <summary>
        /// Moves the player in a direction that is along a climbing region 
        /// </summary>
        public Vector3 TraverseWithinClimbingRegion(ClimbRegion climbRegion, Ledge reachableLedge, Ledge currentLedge, 
            Vector2 bodyCenter, float yOffset) {

            // Constraint climbing to the plane
            var projectedCenter = currentLedge.GetComponentInParent<LevelChunk>().GetPositionAlongChunk(bodyCenter.x * 0.5f + 0.5f);

            // Only climb that hand's platform
            Vector3 reachableBase;

            // The chunk position above remaps bodyCenter.x with x*0.5+0.5, so -1 maps to 0, 0 to
            // 0.5 and 1 to 1; that point is then clamped to the reachable ledge.
            reachableBase = reachableLedge.ClampPositionToLedge(projectedCenter);

            // The current platform the user is standing on
            var currentPlatformContact = currentLedge.ClampPositionToLedge(projectedCenter);

            
            // Takes x from the reachable ledge, y from the height recorded in StartClimbing and z
            // from the current ledge.
            var reachableContact = new Vector3
                {x = reachableBase.x, y = _startClimbPosition.y, z = currentPlatformContact.z};

            var climbedPoint = climbRegion.ClampPosToClimbCollider(reachableContact);
            // Only x and z keep the collider clamp; y goes back to the start height so that height
            // comes only from the offset added next.
            climbedPoint.y = reachableContact.y;
            
            // Lifts the point along the region's up axis by the tweened climb amount plus the
            // caller's offset.
            climbedPoint += climbRegion.transform.up * (_climbAmount + yOffset);

            return climbedPoint;
        }

        public bool CheckIfNearTop(Vector3 position, Ledge reachableLedge, ClimbRegion climbRegion) {
            var contactPoint = position;

            // Subtracts the position from the ledge's, and the cast to Vector2 keeps only x and y;
            // the y is how far the ledge sits above.
            var ledgeDistY = ((Vector2)(reachableLedge.transform.position - contactPoint)).y;
            // Near the top when less than one climb step remains: with a 0.7 step, a ledge 0.5
            // above returns true.
            return ledgeDistY < _climbSpeed;
        }
    }
}
