/*
 * Moves a climber along spline-based CurvyLedges and hands off to connected ledges.
 * TraverseWithinLedge stores the current ledge in _lastLedge, maps body x onto the chunk, keeps
 * the climber's own y and z, and snaps the result to the nearest spline point.
 * TraverseBetweenLedges relies on that stored ledge, so TraverseWithinLedge must have run first.
 * It picks the ledge's connection handler nearest the climber and asks it for a target. When that
 * handler is 0.5 or more away, the climber must also be within 0.1 in x and 0.2 in y of the target
 * spline. GetClosestLedgeToPoint ignores the point and returns the stored ledge.
 */
using System.Linq;
using FluffyUnderware.Curvy;
using General.Attributes;
using General.Globals;
using General.Utilities;
using UnityEngine;

namespace Activity.RockClimb
{
    public class CurvyLedgeTraverser : LedgeTraverser
    {
        private readonly float distanceToSegmentBeforeTraversal = 0.5f;
        [GetComponent] private RockClimberController _rockClimber;

        private CurvyLedge _lastLedge;

        private const float DistForYParity = 0.2f;
        private const float DistForXParity = 0.1f;

        public override Vector3 TraverseWithinLedge(Ledge CurrentLedge, Vector2 bodyCenter,
            GameMath.RemapDelegate remapDelegate)
        {
            var position = transform.position;

            var curvyLedge = CurrentLedge as CurvyLedge;
            // _lastLedge is the state shared with TraverseBetweenLedges and
            // GetClosestLedgeToPoint.
            _lastLedge = curvyLedge;

            var chunkPos = CurrentLedge.GetComponentInParent<LevelChunk>().GetPositionAlongChunk(
                remapDelegate(bodyCenter.x, 0, 1, true));

            // Match parity with player
            chunkPos.z = position.z;
            // Only x comes from the body mapping; y and z stay at the climber's current values
            // before the spline snap.
            chunkPos.y = position.y;

            return curvyLedge.GetClosestPoint(chunkPos);
        }

        public override Ledge TraverseBetweenLedges(Ledge CurrentLedge, float xDelta)
        {
            var connectionHandler = GetNearestConnectionHandler(_lastLedge, _rockClimber.Position);

            if (connectionHandler == null)
            {
                return null;
            }

            // Within 0.5 of the handler the target is taken without the parity check.
            var forTransition = Vector3.Distance(connectionHandler.transform.position, _rockClimber.Position) <
                                distanceToSegmentBeforeTraversal;
            var transitionLedge = connectionHandler.GetTransitionLedge(this);

            if (!forTransition)
            {
                if (transitionLedge == null || transitionLedge.Spline == null)
                {
                    return null;
                }
                
                // Check if we're close enough to the target
                var canTransition = CheckForPointParity(transitionLedge.Spline, _rockClimber.Position);

                if (!canTransition)
                {
                    return null;
                }
            }

            // The target is returned only when it differs from the ledge the climber is already
            // on.
            return transitionLedge != null && transitionLedge != CurrentLedge ? transitionLedge : null;
        }

        private bool CheckForPointParity(CurvySpline nextSpline, Vector3 playerPos)
        {
            var nearestPointOnTarget = nextSpline.GetNearestPoint(_rockClimber.Position, Space.World);

            var xMatch = Mathf.Abs(nearestPointOnTarget.x - playerPos.x) < DistForXParity;
            // Both axes must match; for example, an x gap of 0.08 with a y gap of 0.25 fails.
            var yMatch = Mathf.Abs(nearestPointOnTarget.y - playerPos.y) < DistForYParity;

            return xMatch && yMatch;
        }

        [JetBrains.Annotations.CanBeNull]
        private CurvyLedgeConnectionHandler GetNearestConnectionHandler(CurvyLedge ledge,
            Vector3 playerPos)
        {
            // Searches the ledge and its active children; FirstOrDefault gives null when there are
            // no handlers.
            return ledge.GetComponentsInChildren<CurvyLedgeConnectionHandler>()
                .OrderBy(h => { return Vector3.Distance(h.transform.position, playerPos); })
                .FirstOrDefault();
        }

        public override Ledge GetClosestLedgeToPoint(Vector3 pos)
        {
            return _lastLedge;
        }
    }
}
