/*
 * Draws editor gizmos for the CurvySpline on the same object. For each segment's approximation
 * points it draws two red lines offset 1.9 units to either side, outlining a corridor along the
 * path.
 */
using System;
using FluffyUnderware.Curvy;
using UnityEngine;

namespace Activity.Temple
{
    public class SplinePreview : MonoBehaviour
    {
        private void OnDrawGizmos()
        {
            var spline = GetComponent<CurvySpline>();
            if (!spline || !spline.IsInitialized)
            {
                return;
            }

            Gizmos.color = Color.red;
            // The points are in the spline's local space, and this matrix places the lines in
            // world space.
            Gizmos.matrix = spline.transform.localToWorldMatrix;

            var segment = spline.FirstSegment;
            // The walk is capped at 100 segments, so a spline that loops back on itself cannot
            // keep the gizmo pass running.
            for (var useSegment = 0;
                 segment != null && useSegment < 100;
                 useSegment++)
            {
                for (var i = 0; i < segment.PositionsApproximation.Count - 1; i++)
                {
                    var p1 = segment.PositionsApproximation[i];
                    var p2 = segment.PositionsApproximation[i + 1];
                    // Crossing the step direction with local up gives a horizontal sideways
                    // vector. The 1.9 offset equals MovingState.MaxGameX.
                    var perpendicular = Vector3.Cross((p2 - p1).normalized, Vector3.up) * 1.9f;
                    DrawLine(p1 + perpendicular, p2 + perpendicular);
                    DrawLine(p1 - perpendicular, p2 - perpendicular);
                }

                try
                {
                    // If GetNextSegment throws, the walk ends quietly instead of breaking gizmo
                    // drawing.
                    segment = spline.GetNextSegment(segment);
                }
                catch (Exception)
                {
                    break;
                }
            }
        }

        private void DrawLine(Vector3 p1, Vector3 p2)
        {
            Gizmos.DrawLine(p1, p2);
        }
    }
}
