/*
 * Moves a climber along collider-based ledges and picks the ledge to hop onto next.
 * TraverseWithinLedge sends the normalized body x through the remap delegate onto the parent
 * LevelChunk, clamps that point to the current ledge, and lifts it by half the ledge's local y
 * scale. TraverseBetweenLedges collects the ledges whose colliders overlap the _climbingBox volume
 * on _ledgeMask, keeps the nearest one that passes a height check, and returns it only when it is
 * within reach and lies in the direction of xDelta. GetClosestLedgeToPoint runs the same overlap
 * query but ranks ledges by the distance from the point to each ledge's clamped position.
 */
using System.Collections.Generic;
using General.Utilities;
using UnityEngine;

namespace Activity.RockClimb
{
    public class ColliderLedgeTraverser : LedgeTraverser
    {
        private Vector3 _ledgeCenter = Vector3.zero;
        [SerializeField] private Transform _climbingBox;
        [SerializeField] private LayerMask _ledgeMask;
        private float _yOffset;

        public override Vector3 TraverseWithinLedge(Ledge CurrentLedge, Vector2 bodyCenter, GameMath.RemapDelegate remapDelegate)
        {
            base.TraverseWithinLedge(CurrentLedge, bodyCenter, remapDelegate);

            // Find the center of the ledge
            var ledgeTransform = CurrentLedge.transform;
            var ledgeScale = CurrentLedge.GetLocalScale();
            _ledgeCenter = ledgeTransform.transform.position + (ledgeTransform.transform.right * (ledgeScale.x / 2));

            // Get position offset
            _yOffset = CurrentLedge.GetLocalScale().y / 2;

            // Get mapped position based on bodyCenter
            var chunkPos = CurrentLedge.GetComponentInParent<LevelChunk>().GetPositionAlongChunk(
                remapDelegate(bodyCenter.x, 0, 1, true));

            // The result is the clamped chunk position raised by _yOffset; for example, a ledge
            // with local y scale 0.4 puts the target 0.2 above the clamped point.
            return CurrentLedge.ClampPositionToLedge(chunkPos) + (Vector3.up * _yOffset);
        }

        public override Ledge TraverseBetweenLedges(Ledge CurrentLedge, float xDelta)
        {
            Ledge closestLedge = null;
            // Below this distance a candidate must also pass the top/bottom height test, and the
            // final pick must lie within it to be returned.
            var CONNECT_SNAP = 0.3f;
            var ledges = FindLedges();

            Ledge connectTo = null;
            var shortestDist = float.PositiveInfinity;
            var mustAngleThreshold = 120f;
            // Every sample point sits 0.05 units above the transform.
            var rockerOffset = Vector3.up * 0.05f;

            foreach (var ledge in ledges)
            {
                if (ledge == CurrentLedge) continue;

                // Find closest point from ledge center to other ledges
                var desiredPosDelta =
                    (transform.position + rockerOffset) + (Vector3.right * xDelta);
                // This measures from the sample point shifted along world right by xDelta to the
                // candidate's closest point; for example, xDelta -0.1 measures from 0.1 left of
                // the climber.
                var diffToLedge = ledge.GetClosestPoint((transform.position + rockerOffset)) - (desiredPosDelta);
                var dirToLedge = diffToLedge.normalized;
                var sqrMag = diffToLedge.magnitude;

                // Better distance convention.. closest dist & angle
                var angleSaysRight = Vector2.Angle(dirToLedge, Vector2.right) < mustAngleThreshold;
                var angleSaysLeft = Vector2.Angle(dirToLedge, Vector2.left) < mustAngleThreshold;
                // Only a candidate strictly closer than the best so far can replace it, so on a
                // tie the earlier ledge in overlap order is kept.
                if ((!angleSaysRight && !angleSaysLeft) || sqrMag >= shortestDist) continue;

                // A near candidate is accepted only if its top is higher, if both its top and
                // bottom lie within 0.2 of the current ledge's, or if it is Descendable; a farther
                // candidate is accepted on distance alone and is then judged by the reach test
                // below.
                if (sqrMag < CONNECT_SNAP)
                {
                    // Closest points to spots 999 units up or down stand in for each ledge's top
                    // and bottom; for example, a current top at 1.0 and another top at 1.15 make
                    // topGoUp true.
                    var topStart = CurrentLedge.GetClosestPoint(Vector3.up * 999);
                    var topOther = ledge.GetClosestPoint(Vector3.up * 999);

                    var botStart = CurrentLedge.GetClosestPoint(Vector3.down * 999);
                    var botOther = ledge.GetClosestPoint(Vector3.down * 999);

                    var topDiff = topOther.y - topStart.y;
                    var botDiff = botOther.y - botStart.y;

                    var topGoUp = topOther.y > topStart.y;
                    var snapThresh = 0.2f;
                    var topSnap = Mathf.Abs(topDiff) < snapThresh;
                    var botSnap = Mathf.Abs(botDiff) < snapThresh;

                    // check if we should snap to ledges that are slightly bigger or if we should walk
                    var snapToInstead = topGoUp || (topSnap && botSnap) || ledge.Descendable;
                    if (!snapToInstead) continue;

                    shortestDist = sqrMag;
                    connectTo = ledge;
                }
                else
                {
                    shortestDist = sqrMag;
                    connectTo = ledge;
                }
            }

            // Connect to closest
            if (connectTo != null)
            {
                var currentPos = CurrentLedge.GetClosestPoint(transform.position + rockerOffset);
                var otherPos = connectTo.GetClosestPoint(transform.position + rockerOffset);

                var toLedgeVec = otherPos - (transform.position + rockerOffset);
                // The Vector2 cast drops z, so depth does not count toward reach.
                var toLedgeDist = ((Vector2)toLedgeVec).magnitude;

                var currentPos2 =
                    CurrentLedge.GetClosestPoint(CurrentLedge.transform.position + rockerOffset);
                var otherPos2 =
                    connectTo.GetClosestPoint(CurrentLedge.transform.position + rockerOffset);

                var cToC = currentPos2 - currentPos;
                var cToC2 = otherPos2 - otherPos;
                // trueDir compares how each ledge's closest point shifts when the sample moves
                // from the climber to the current ledge's origin; its x sign is what gets checked
                // against xDelta.
                var trueDir = cToC2 - cToC;

                // With xDelta of 0 the dot product is 0, so no ledge is returned without lateral
                // movement.
                if (toLedgeDist < CONNECT_SNAP &&
                    Vector2.Dot(trueDir.normalized, (Vector2.right * xDelta)) > 0f)
                {
                    if (Mathf.Abs(toLedgeVec.y) > 0.2f)
                    {
                        closestLedge = connectTo;
                    }
                    else
                    {
                        closestLedge = connectTo;
                    }
                }
            }

            return closestLedge;
        }

        public override Ledge GetClosestLedgeToPoint(Vector3 pos)
        {
            return FindClosestLedgeToPoint(pos);
        }

        private List<Ledge> FindLedges()
        {
            // The box uses half the local scale as extents and no rotation, so it is axis-aligned
            // whatever the box transform's rotation is.
            var colliders = Physics.OverlapBox(
                _climbingBox.position,
                _climbingBox.localScale / 2,
                Quaternion.identity,
                _ledgeMask);

            var ledges = new List<Ledge>();

            foreach (var col in colliders)
            {
                // GetComponentInParent lets colliders on child objects count; a ledge with several
                // overlapping colliders is added once per collider.
                var ledge = col.GetComponentInParent<Ledge>();
                if (ledge)
                {
                    ledges.Add(ledge);
                }
            }

            return ledges;
        }

        private Ledge FindClosestLedgeToPoint(Vector3 point)
        {
            var colliders = Physics.OverlapBox(
                _climbingBox.position,
                _climbingBox.localScale / 2,
                Quaternion.identity,
                _ledgeMask);

            Ledge closestLedge = null;
            var closestDist = float.PositiveInfinity;

            foreach (var col in colliders)
            {
                var ledge = col.GetComponentInParent<Ledge>();

                if (ledge != null)
                {
                    // Ranks by the squared distance from the point to where the ledge clamps it,
                    // so a point already on a ledge scores 0.
                    var clampedPoint = ledge.ClampPositionToLedge(point);
                    var diff = point - clampedPoint;
                    var sqrMagnitude = diff.sqrMagnitude;

                    if (sqrMagnitude < closestDist)
                    {
                        closestLedge = ledge;
                        closestDist = sqrMagnitude;
                    }
                }
            }

            return closestLedge;
        }

        /// <summary>
        /// Returns the nearest overlapping ledge other than CurrentLedge, by squared distance from
        /// the transform to its closest point; it returns null when no other ledge overlaps the
        /// box.
        /// </summary>
        private Ledge FindClosestLedge(Ledge CurrentLedge)
        {
            var ledges = FindLedges();

            if (ledges.Count == 0)
            {
                return null;
            }

            var closestDist = float.PositiveInfinity;
            Ledge closestLedge = null;

            foreach (var ledge in ledges)
            {
                if (ledge == CurrentLedge)
                {
                    continue;
                }

                // Find closest distance to ledge
                var diff = ledge.GetClosestPoint(transform.position) - transform.position;

                if (diff.sqrMagnitude < closestDist)
                {
                    closestLedge = ledge;
                    closestDist = diff.sqrMagnitude;
                }
            }

            return closestLedge;
        }
    }
}
