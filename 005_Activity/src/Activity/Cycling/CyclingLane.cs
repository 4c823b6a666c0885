/*
 * Groups the cyclists riding at one horizontal offset and measures distances along the lane
 * controller's main spline. Cyclists are kept in a hash set, so attaching twice or detaching an
 * absent one changes nothing. Track length and looped distance read MainSpline each time they are
 * called, so they follow whichever spline the controller holds at that moment.
 */
using System.Collections.Generic;
using FluffyUnderware.Curvy;
using UnityEngine;

namespace Activity.Cycling
{
    public class CyclingLane
    {
        #region FIELDS
        public float TrackHorizontalDisplacement => _trackHorizontalDisplacement;
        
        private readonly CyclingLaneController _laneController;
        private readonly float _trackHorizontalDisplacement;
        public HashSet<CyclistController> _cyclists = new HashSet<CyclistController>();
        #endregion FIELDS

        public CyclingLane(CyclingLaneController laneController, float trackHorizontalDisplacement)
        {
            _laneController = laneController;
            _trackHorizontalDisplacement = trackHorizontalDisplacement;
        }

        public void AttachCyclist(CyclistController _cyclist)
        {
            if (!_cyclists.Contains(_cyclist))
            {
                _cyclists.Add(_cyclist);
            }
        }

        public void DetachCyclist(CyclistController _cyclist)
        {
            if (_cyclists.Contains(_cyclist))
            {
                _cyclists.Remove(_cyclist);
            }
        }

        public float GetTrackLength()
        {
            return _laneController.MainSpline.Length;
        }

        public float GetLoopedDistanceBetween(float cPos1, float cPos2)
        {
            return GetLoopedDistanceBetween(cPos1, cPos2, _laneController.MainSpline);
        }
        
        /// <summary>
        /// Treats the spline as a loop and returns the smaller of the direct gap and the
        /// wrap-around gap, for positions within one length. With Length 100, positions 10 and 90
        /// give a direct gap of 80 and a wrap gap of 20, so 20 is returned.
        /// </summary>
        public static float GetLoopedDistanceBetween(float cPos1, float cPos2, CurvySpline spline)
        {
            // Get shortest distance between the two cyclist positions.
            float shortestDistance = cPos2 - cPos1;
            float otherDistance = spline.Length - Mathf.Abs(shortestDistance);
                
            return Mathf.Min(Mathf.Abs(shortestDistance), otherDistance);
        }
    }
}
