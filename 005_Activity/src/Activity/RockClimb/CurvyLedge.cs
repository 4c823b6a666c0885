/*
 * A ledge shaped by a Curvy spline. Its position queries (nearest point, point at a fraction,
 * fraction at a point) go to the spline. Each query catches any exception, logs it and returns a
 * fallback instead of failing. GetAngle and GetNearestSegment are built on these queries. The
 * Button methods are editor tools that rewrite the local positions of the spline's control points
 * in hierarchy order, or remove connection handlers. FreshSpline runs three of them in sequence.
 */
using EasyButtons;
using FluffyUnderware.Curvy;
using UnityEngine;

namespace Activity.RockClimb {
    public class CurvyLedge : Ledge {
        /// <summary>
        /// Spline that all geometry queries use. Nothing here assigns it, so it must be set in the
        /// inspector.
        /// </summary>
        [SerializeField] private CurvySpline _spline;
        public CurvySpline Spline => _spline;

        public override Vector3 ClampPositionToLedge(Vector3 pos) {
            return GetClosestPoint(pos);
        }

        /// <summary>
        /// closestPos starts as the ledge's own position, so that position is the fallback when
        /// Curvy throws.
        /// </summary>
        public override Vector3 GetClosestPoint(Vector3 toPoint) {
            var closestPos = transform.position;
            try {
                _spline.GetNearestPointTF(toPoint, out closestPos);
            } catch (System.Exception e) {
                Debug.LogError("Curvy broke");
                Debug.LogException(e);
            }

            return closestPos;
        }

        /// <summary>
        /// percent is clamped to 0..1 before interpolation, so 1.7 gives the same point as 1.
        /// </summary>
        public override Vector3 GetPositionAlongEdge(float percent) {
            var pos = transform.position;
            try {
                pos = _spline.Interpolate(Mathf.Clamp(percent, 0, 1));

            } catch (System.Exception e) {
                Debug.LogError("Curvy broke");
                Debug.LogException(e);
            }
            return pos;
        }

        /// <summary>
        /// Returns Curvy's TF fraction of the nearest spline point. It is 0 when the call throws.
        /// </summary>
        public override float GetProgressAlongEdge(Vector3 pos) {
            var progress = 0f;
            try {
                progress = _spline.GetNearestPointTF(pos);
            } catch (System.Exception e) {
                Debug.LogError("Curvy broke");
                Debug.LogException(e);
            }

            return progress;
        }

        /// <summary>
        /// Nearest points to the far lower-right and far upper-left stand in for the ledge's two
        /// ends. For a flat ledge running from x=-1 to x=1, pos is (1,0), pos2 is (-1,0), diff is
        /// (-2,0), and Atan2 gives 180°, so the result is 360.
        /// </summary>
        public override float GetAngle() {
            var pos = GetClosestPoint(Vector3.down * 9999 + Vector3.right * 9999);
            var pos2 = GetClosestPoint(Vector3.up * 9999 + Vector3.left * 9999);

            var diff = (pos2 - pos);
            return Mathf.Atan2(diff.y, diff.x) * Mathf.Rad2Deg + 180;
        }

        /// <summary>
        /// Rounds to the closer end of the segment. If the point lies more than halfway along its
        /// segment (onSegF 0.7, say), the next segment is used. Past the last segment, the next
        /// control point is used if there is one.
        /// </summary>
        public virtual CurvySplineSegment GetNearestSegment(Vector3 pos) {
            var t = GetProgressAlongEdge(pos);
            var near = _spline.TFToSegment(t, out var onSegF);
            if (onSegF > .5f) {
                var next = _spline.GetNextSegment(near);
                if (next != null) {
                    near = next;
                } else {
                    var cont = _spline.GetNextControlPoint(near);
                    if (cont != null) near = cont;
                }
            }

            return near;
        }

        public override Vector3 GetLocalScale() {
            return base.GetLocalScale();
        }

        [Button("Reset Z of Spline")]
        public void ResetSegmentZ() {
            var child = GetComponentsInChildren<CurvySplineSegment>();
            foreach (var layer in child) {
                var pos = layer.transform.localPosition;
                pos.z = 0;
                layer.transform.localPosition = pos;
            }
        }

        [Button("Reset Y/Z of Spline")]
        public void ResetSegmentYZ() {
            var child = GetComponentsInChildren<CurvySplineSegment>();
            foreach (var layer in child) {
                var pos = layer.transform.localPosition;
                pos.z = 0;
                pos.y = 0;
                layer.transform.localPosition = pos;
            }
        }

        /// <summary>
        /// Spreads x from -2 to 2 by child index. With five control points, x becomes -2, -1, 0, 1,
        /// 2.
        /// </summary>
        [Button("Spread Spline Evenly")]
        public void AlignXEvenly() {
            var child = GetComponentsInChildren<CurvySplineSegment>();

            var horizDist = 2f;
            var offset = -horizDist;
            var i = 0;
            foreach (var layer in child) {
                var pos = layer.transform.localPosition;
                pos.x = Mathf.Lerp(offset, horizDist, (float) i / (child.Length - 1));
                layer.transform.localPosition = pos;

                i++;
            }
        }

        [Button("Mirror Y")]
        public void MirrorY() {
            var child = GetComponentsInChildren<CurvySplineSegment>();


            // All y values are copied first, so the reversed writes never read a value that is
            // already overwritten. For example, [0, 1, 3] becomes [3, 1, 0].
            var ys = new float[child.Length];

            for (int i = 0; i < child.Length; i++) {
                ys[i] = child[i].transform.localPosition.y;
            }

            for (int i = 0; i < child.Length; i++) {
                var pos = child[i].transform.localPosition;
                pos.y = ys[child.Length - 1 - i];
                child[i].transform.localPosition = pos;
            }
        }

        [Button("Destroy Connections")]
        public void DestroyConnections() {
            var child = GetComponentsInChildren<CurvyLedgeConnectionHandler>();
            foreach (var connHandler in child) {
                // DestroyImmediate is used because these buttons also run in edit mode, where
                // Destroy is not allowed.
                DestroyImmediate(connHandler);
            }
        }

        [Button("Fresh Spline")]
        public void FreshSpline() {
            // Removes connection handlers, flattens y and z, then spreads x. This yields a
            // straight, even spline.
            DestroyConnections();
            ResetSegmentYZ();
            AlignXEvenly();
        }
    }
}
