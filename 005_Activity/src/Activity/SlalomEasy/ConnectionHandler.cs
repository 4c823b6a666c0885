/*
 * Chooses which branch a spline controller takes at a Curvy connection by reading the player's
 * weight shift, then reports the chosen control point through OnConnectionHandled. The candidates
 * are the connection's other control points that carry a SplineConnector. A Forced candidate wins
 * outright. Otherwise two candidates map to Left or Right, and three map to Left, Center or Right
 * with a dead zone around zero.
 */
using System;
using System.Linq;
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Controllers;
using UnityEngine;

namespace Activity.SlalomEasy
{
    public class ConnectionHandler : ConnectedControlPointsSelector
    {
        [SerializeField]
        private SlalomEasyInput _input;
        /// <summary>
        /// Half-width of the dead zone for three-way junctions. A ratio of magnitude 0.4 or less
        /// keeps Center, so 0.5 picks Right and -0.3 stays Center.
        /// </summary>
        private const float CentralDirCutoff = 0.4f;
        public Action<CurvySplineSegment> OnConnectionHandled;
        public override CurvySplineSegment SelectConnectedControlPoint(SplineController caller,
            CurvyConnection connection, CurvySplineSegment currentControlPoint)
        {
            // Drops the point the controller arrived on and any point without a SplineConnector,
            // so the later GetComponent<SplineConnector>() calls on options never return null.
            var options = connection.ControlPointsList
                .Where(p => p != currentControlPoint && p.GetComponent<SplineConnector>()).ToList();
            var forcedSegment = options.FirstOrDefault(p =>
                p.GetComponent<SplineConnector>().ConnectionDirection == SplineConnectionDirection.Forced);
            if (forcedSegment != null)
            {
                OnConnectionHandled?.Invoke(forcedSegment);
                return forcedSegment;
            }

            var weighshiftRatio = _input.GetWeightShiftRatio();
            var dir = SplineConnectionDirection.Center;
            switch (options.Count)
            {
                case 2:
                {
                    // Positive ratio selects Right and zero or negative selects Left, so a ratio
                    // of exactly 0 goes Left.
                    dir = weighshiftRatio > 0f ? SplineConnectionDirection.Right : SplineConnectionDirection.Left;
                    break;
                }
                case 3:
                {
                    if (weighshiftRatio > CentralDirCutoff)
                    {
                        dir = SplineConnectionDirection.Right;
                    }
                    else if (weighshiftRatio < -CentralDirCutoff)
                    {
                        dir = SplineConnectionDirection.Left;
                    }

                    break;
                }
                // With zero, one, or four or more candidates, the controller stays on its current
                // control point and OnConnectionHandled is not raised.
                default:
                {
                    return currentControlPoint;
                }
            }

            // If no candidate carries the chosen direction, selectedNode is null, and null is both
            // reported and returned.
            var selectedNode = options.FirstOrDefault(p =>
                p.GetComponent<SplineConnector>().ConnectionDirection == dir);
            OnConnectionHandled?.Invoke(selectedNode);
            return selectedNode;
        }
    }
}
