// Stand-in for Curvy splines (FluffyUnderware.Curvy: CurvySpline, CurvySplineSegment, CurvyConnection):
// a spline's control points are the CurvySplineSegment children of its object, in sibling order, and
// positions along it run straight from one control point to the next. TF is the fraction of its
// length; distances are in world units. Written from the callers.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

namespace FluffyUnderware.Curvy
{
    public enum CurvyPositionMode
    {
        Relative,
        WorldUnits
    }

    public enum ConnectionHeadingEnum
    {
        Minus = -1,
        Sharp = 0,
        Plus = 1,
        Auto = 2
    }

    public class CurvySpline : MonoBehaviour
    {
        /// <summary>The control points, the CurvySplineSegment children of this object in sibling order.</summary>
        public ReadOnlyCollection<CurvySplineSegment> ControlPointsList
        {
            get
            {
                var points = new List<CurvySplineSegment>();
                for (var i = 0; i < transform.childCount; i++)
                {
                    var point = transform.GetChild(i).GetComponent<CurvySplineSegment>();
                    if (point != null) points.Add(point);
                }
                return points.AsReadOnly();
            }
        }

        public int ControlPointCount => ControlPointsList.Count;

        /// <summary>
        /// Always true in this stub; in Curvy it stays false until the spline has been initialized.
        /// </summary>
        public bool IsInitialized => true;

        /// <summary>The length in world units, along straight runs between the control points.</summary>
        public float Length
        {
            get
            {
                var points = WorldPoints();
                var length = 0f;
                for (var i = 1; i < points.Count; i++) length += Vector3.Distance(points[i - 1], points[i]);
                return length;
            }
        }

        public CurvySplineSegment FirstVisibleControlPoint => ControlPointsList.FirstOrDefault();

        public CurvySplineSegment LastVisibleControlPoint => ControlPointsList.LastOrDefault();

        /// <summary>The first control point that starts a segment: none with fewer than two points.</summary>
        public CurvySplineSegment FirstSegment => ControlPointCount >= 2 ? ControlPointsList[0] : null;

        /// <summary>Adds control points at the given local positions, at the end.</summary>
        public CurvySplineSegment[] Add(params Vector3[] controlPointsLocalPosition)
        {
            var added = new CurvySplineSegment[controlPointsLocalPosition.Length];
            for (var i = 0; i < added.Length; i++)
            {
                var go = new GameObject("CP" + (ControlPointCount + 1).ToString("D4"));
                go.transform.SetParent(transform, false);
                go.transform.localPosition = controlPointsLocalPosition[i];
                added[i] = go.AddComponent<CurvySplineSegment>();
            }
            return added;
        }

        /// <summary>Reverses the order of the control points.</summary>
        public void Flip()
        {
            var points = ControlPointsList;
            for (var i = 0; i < points.Count; i++) points[i].transform.SetSiblingIndex(points.Count - 1 - i);
        }

        public CurvySplineSegment GetNextControlPoint(CurvySplineSegment controlPoint)
        {
            var points = ControlPointsList;
            var index = points.IndexOf(controlPoint);
            return index >= 0 && index + 1 < points.Count ? points[index + 1] : null;
        }

        /// <summary>The next control point that starts a segment, or null at the last segment.</summary>
        public CurvySplineSegment GetNextSegment(CurvySplineSegment segment)
        {
            var points = ControlPointsList;
            var index = points.IndexOf(segment);
            return index >= 0 && index + 2 < points.Count ? points[index + 1] : null;
        }

        /// <summary>The segment at <paramref name="tf"/>, and how far along that segment it lies (0..1).</summary>
        public CurvySplineSegment TFToSegment(float tf, out float localF)
        {
            // TF here is shared out by length, so a longer segment takes a larger share; in Curvy
            // each segment takes an equal share of TF, so the two agree only when every segment is
            // equally long.
            localF = 0f;
            var points = ControlPointsList;
            if (points.Count < 2) return points.FirstOrDefault();
            var world = WorldPoints();
            var target = Mathf.Clamp01(tf) * Length;
            var travelled = 0f;
            for (var i = 1; i < world.Count; i++)
            {
                var run = Vector3.Distance(world[i - 1], world[i]);
                if (travelled + run >= target || i == world.Count - 1)
                {
                    localF = run > 0f ? Mathf.Clamp01((target - travelled) / run) : 0f;
                    return points[i - 1];
                }
                travelled += run;
            }
            return points[points.Count - 2];
        }

        /// <summary>The position at <paramref name="tf"/>, in the spline's local space.</summary>
        public Vector3 Interpolate(float tf) => transform.InverseTransformPoint(WorldPositionAtDistance(Mathf.Clamp01(tf) * Length));

        public float GetNearestPointTF(Vector3 localPosition) => GetNearestPointTF(localPosition, out _);

        public float GetNearestPointTF(Vector3 localPosition, out Vector3 nearestPoint)
        {
            var distance = NearestDistance(transform.TransformPoint(localPosition), out var world);
            nearestPoint = transform.InverseTransformPoint(world);
            var length = Length;
            return length > 0f ? distance / length : 0f;
        }

        public Vector3 GetNearestPoint(Vector3 position, Space space)
        {
            var world = space == Space.World ? position : transform.TransformPoint(position);
            NearestDistance(world, out var nearest);
            return space == Space.World ? nearest : transform.InverseTransformPoint(nearest);
        }

        internal List<Vector3> WorldPoints() => ControlPointsList.Select(p => p.transform.position).ToList();

        internal Vector3 WorldPositionAtDistance(float distance)
        {
            var points = WorldPoints();
            if (points.Count == 0) return transform.position;
            var travelled = 0f;
            for (var i = 1; i < points.Count; i++)
            {
                var run = Vector3.Distance(points[i - 1], points[i]);
                if (travelled + run >= distance && run > 0f)
                    return Vector3.Lerp(points[i - 1], points[i], (distance - travelled) / run);
                travelled += run;
            }
            return distance <= 0f ? points[0] : points[points.Count - 1];
        }

        internal Vector3 WorldTangentAtDistance(float distance)
        {
            var points = WorldPoints();
            var travelled = 0f;
            for (var i = 1; i < points.Count; i++)
            {
                var run = Vector3.Distance(points[i - 1], points[i]);
                if (travelled + run >= distance || i == points.Count - 1) return (points[i] - points[i - 1]).normalized;
                travelled += run;
            }
            return Vector3.forward;
        }

        /// <summary>The distance along the spline of the point nearest <paramref name="world"/>.</summary>
        private float NearestDistance(Vector3 world, out Vector3 nearest)
        {
            var points = WorldPoints();
            nearest = points.Count > 0 ? points[0] : transform.position;
            var best = float.MaxValue;
            var bestDistance = 0f;
            var travelled = 0f;
            for (var i = 1; i < points.Count; i++)
            {
                var a = points[i - 1];
                var ab = points[i] - a;
                var run = ab.magnitude;
                var t = run > 0f ? Mathf.Clamp01(Vector3.Dot(world - a, ab) / (run * run)) : 0f;
                var candidate = a + ab * t;
                var gap = (world - candidate).sqrMagnitude;
                if (gap < best)
                {
                    best = gap;
                    nearest = candidate;
                    bestDistance = travelled + run * t;
                }
                travelled += run;
            }
            return bestDistance;
        }
    }

    public class CurvySplineSegment : MonoBehaviour
    {
        /// <summary>
        /// The handles are stored but nothing reads them, since positions here run straight between
        /// control points; Curvy's Bezier splines bend along HandleIn and HandleOut.
        /// </summary>
        public bool AutoHandles = true;
        public Vector3 HandleIn;
        public Vector3 HandleOut;
        public bool ConnectionSyncPosition;

        public CurvySpline Spline => transform.parent != null ? transform.parent.GetComponent<CurvySpline>() : null;

        public CurvyConnection Connection { get; internal set; }

        public CurvySplineSegment FollowUp { get; private set; }

        /// <summary>The distance of this control point from the spline's start, in world units.</summary>
        public float Distance
        {
            get
            {
                var spline = Spline;
                if (spline == null) return 0f;
                var distance = 0f;
                Vector3? previous = null;
                foreach (var point in spline.ControlPointsList)
                {
                    var position = point.transform.position;
                    if (previous.HasValue) distance += Vector3.Distance(previous.Value, position);
                    if (point == this) return distance;
                    previous = position;
                }
                return distance;
            }
        }

        /// <summary>This segment's run, from this control point to the next, in the spline's local space.</summary>
        public List<Vector3> PositionsApproximation
        {
            get
            {
                var spline = Spline;
                var next = spline != null ? spline.GetNextControlPoint(this) : null;
                var points = new List<Vector3> { transform.localPosition };
                if (next != null) points.Add(next.transform.localPosition);
                return points;
            }
        }

        public void SetFollowUp(CurvySplineSegment followUpControlPoint, ConnectionHeadingEnum heading = ConnectionHeadingEnum.Auto)
        {
            // The heading argument is ignored; Curvy keeps it as FollowUpHeading, the direction a
            // controller takes on the follow-up spline.
            FollowUp = followUpControlPoint;
        }
    }

    /// <summary>Joins control points of several splines, so a controller may move from one to another.</summary>
    public class CurvyConnection : MonoBehaviour
    {
        private readonly List<CurvySplineSegment> _controlPoints = new List<CurvySplineSegment>();

        public ReadOnlyCollection<CurvySplineSegment> ControlPointsList => _controlPoints.AsReadOnly();

        public static CurvyConnection Create(params CurvySplineSegment[] controlPoints)
        {
            var connection = new GameObject("Connection").AddComponent<CurvyConnection>();
            connection.AddControlPoints(controlPoints);
            return connection;
        }

        public void AddControlPoints(params CurvySplineSegment[] controlPoints)
        {
            foreach (var point in controlPoints)
            {
                if (point == null || _controlPoints.Contains(point)) continue;
                _controlPoints.Add(point);
                point.Connection = this;
            }
        }
    }
}
