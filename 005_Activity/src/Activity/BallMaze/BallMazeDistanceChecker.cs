/*
 * Tracks which spline the ball is on and the splines it has left behind. It can also turn the
 * ball's position into a distance along the current spline.
 */
using FluffyUnderware.Curvy;
using UnityEngine;
using System.Collections.Generic;

namespace Activity.BallMaze
{
    public class BallMazeDistanceChecker : MonoBehaviour
    {
        private readonly List<CurvySpline> _previousSplines = new List<CurvySpline>();
        private CurvySpline _currentSpline;

        /// <summary>
        /// Moving to a different spline adds the old one to the list unless the new one is already
        /// there; the first registration only stores the spline.
        /// </summary>
        public void RegisterCurrentSpline(CurvySpline spline)
        {
            // no current stored spline, don't add distance
            if (_currentSpline != null && _currentSpline != spline)
            {
                if (!_previousSplines.Contains(spline))
                {
                    AddCurrentSplineDistance();
                }
            }
            
            _currentSpline = spline;
        }

        private void AddCurrentSplineDistance()
        {
            if (_currentSpline == null) return;
            
            _previousSplines.Add(_currentSpline);
            _currentSpline = null;
        }

        private float GetDistanceAlongCurrentSpline()
        {
            if (_currentSpline == null)
            {
                return 0;
            }
            // The nearest-point TF runs from 0 to 1, so multiplying by the length gives world
            // distance. For example, 0.25 on a 200-unit spline gives 50.
            return _currentSpline.GetNearestPointTF(transform.position) * _currentSpline.Length;
        }
    }
}
