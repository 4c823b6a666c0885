/*
 * Places one finish line at a given distance along a spline through its SplineController. It hides
 * scenery in a swept zone ahead of the line and settles its visual onto the terrain once. It ends
 * the round when the player enters its trigger. After instantiating it, FinishLineManager calls
 * SetFinishLineParameters and then DisableNearbyItems. RemoveFinishLine re-enables every item the
 * line hid before destroying it. Grounding runs from Update, skips the first frame, and then
 * happens only once.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Controllers;
using General;
using General.Attributes;
using UnityEngine;

namespace Activity.SlalomEasy
{
    public class FinishLine : ValvotixMonoBehaviour
    {
        [SerializeField]
        private SplineController _splineController;
        [FindInScene]
        private RoundController _roundController;
        [SerializeField]
        private Transform _rotationPoint;
        /// <summary>
        /// Items this line has hidden. Each DisableNearby call first restores and forgets the
        /// previous set, so only the latest sweep's items stay hidden.
        /// </summary>
        private List<DisableGameObject> _disabledItems = new List<DisableGameObject>();
        public CurvySpline Spline => _splineController.Spline;
        private bool _isGrounded;
        private bool _isFirstFrame = true;
        private const float DisableRadius = 10f;
        private const float DisableDist = 20f;
        private const float SideCastDist = 10f;
        private const float FwdCastDist = 2f;
        private const float RayLength = 50f;
        private const float Sink = 0.5f;
        /// <summary>
        /// WorldUnits makes targetDist a distance along the spline in world units rather than a 0-1
        /// fraction, so 120 puts the controller 120 units along the spline.
        /// </summary>
        public void SetFinishLineParameters(CurvySpline targetSpline, float targetDist)
        {
            _splineController.Spline = targetSpline;
            _splineController.PositionMode = CurvyPositionMode.WorldUnits;
            _splineController.AbsolutePosition = targetDist;
        }
        public void DisableNearbyItems()
        {
            StartCoroutine(DisableNearby());
        }
        private IEnumerator DisableNearby()
        {
            //Must wait a frame for spline values to update
            yield return null;
            ResetItems();
            // Sweeps a sphere of radius 10 for 20 units along forward, across all layers and
            // including triggers. Each hit maps to the nearest DisableGameObject among its
            // parents, and hits without one are dropped. Because the query is lazy, the Contains
            // filter sees items added earlier in the same loop, so an item reached through several
            // colliders is disabled and recorded once.
            var itemsInRange = Physics
                .SphereCastAll(transform.position, DisableRadius, transform.forward, DisableDist,
                    Physics.AllLayers, QueryTriggerInteraction.Collide)
                .Select(i => i.transform.GetComponentInParent<DisableGameObject>()).Where(d => d)
                .Where(d => !_disabledItems.Contains(d));
            foreach (var item in itemsInRange)
            {
                item.SetEnabled(false);
                _disabledItems.Add(item);
            }
        }
        private void ResetItems()
        {
            foreach (var item in _disabledItems)
            {
                item.SetEnabled(true);
            }
            _disabledItems = new List<DisableGameObject>();
        }
        public void RemoveFinishLine()
        {
            ResetItems();
            Destroy(gameObject);
        }
        /// <summary>
        /// Any collider under a PlayerControl ends the round with EndRound(false).
        /// </summary>
        private void OnTriggerEnter(Collider coll)
        {
            if (!coll.GetComponentInParent<PlayerControl>())
            {
                return;
            }
            _roundController.EndRound(false);
        }
        private void Update()
        {
            //Need to wait a frame to ensure others have been generated
            if (_isFirstFrame)
            {
                _isFirstFrame = false;
                return;
            }
            // Once grounded, Update does nothing further.
            if (_isGrounded)
            {
                return;
            }
            Ground();
        }
        /// <summary>
        /// Resets the rotation point to yaw only, then samples the ground below points 2 units
        /// ahead and behind and 10 units to each side. Pitch comes from the front-back hit line and
        /// roll from the left-right line. A ray that misses keeps its unhit sample point, which
        /// lies level with the rotation point.
        /// </summary>
        private void Ground()
        {
            var groundLayer = SlalomEasyGameControl.GroundLayer;
            _rotationPoint.eulerAngles = new Vector3(0f, _rotationPoint.eulerAngles.y, 0f);
            var frontPoint = _rotationPoint.position + _rotationPoint.forward * FwdCastDist;
            var backPoint = _rotationPoint.position - _rotationPoint.forward * FwdCastDist;
            var leftPoint = _rotationPoint.position - _rotationPoint.right * SideCastDist;
            var rightPoint = _rotationPoint.position + _rotationPoint.right * SideCastDist;
            var frontRay = new Ray(frontPoint + Vector3.up * FwdCastDist, Vector3.down);
            var backRay = new Ray(backPoint + Vector3.up * FwdCastDist, Vector3.down);
            var leftRay = new Ray(leftPoint + Vector3.up * FwdCastDist, Vector3.down);
            var rightRay = new Ray(rightPoint + Vector3.up * FwdCastDist, Vector3.down);
            if (Physics.Raycast(frontRay, out var frontHit, RayLength, groundLayer))
            {
                frontPoint = frontHit.point;
            }
            if (Physics.Raycast(backRay, out var backHit, RayLength, groundLayer))
            {
                backPoint = backHit.point;
            }
            if (Physics.Raycast(leftRay, out var leftHit, RayLength, groundLayer))
            {
                leftPoint = leftHit.point;
            }
            if (Physics.Raycast(rightRay, out var rightHit, RayLength, groundLayer))
            {
                rightPoint = rightHit.point;
            }
            // With the front hit 0.5 above the back hit over 4 units, the angle is about 7.1
            // degrees and becomes -7.1 because the front is higher.
            var pitch = Vector3.Angle(_rotationPoint.forward, frontPoint - backPoint);
            if (frontPoint.y > backPoint.y)
            {
                pitch *= -1f;
            }
            // The roll is the unsigned angle between the right axis and the left-right hit line,
            // and its sign follows which side hit lower.
            var roll = Vector3.Angle(_rotationPoint.right, rightPoint - leftPoint);
            if (rightPoint.y < leftPoint.y)
            {
                roll *= -1f;
            }
            _rotationPoint.eulerAngles = new Vector3(pitch, _rotationPoint.eulerAngles.y, roll);
            //Set position afterwards so it doesn't get set each angle attempt
            var centerPoint = _rotationPoint.position + Vector3.up * FwdCastDist;
            var centerRay = new Ray(centerPoint, Vector3.down);
            // If this ray misses, the rotation still applies but the height does not change, and
            // _isGrounded is set anyway, so there is no retry.
            if (Physics.Raycast(centerRay, out var hit, RayLength, groundLayer))
            {
                _rotationPoint.position = hit.point;
                // Sinks along the finish line's own up axis rather than the rotation point's. On
                // flat ground, a hit at y = 12 puts the point at 11.5.
                _rotationPoint.position -= transform.up * Sink;
            }
            _isGrounded = true;
        }
    }
}
