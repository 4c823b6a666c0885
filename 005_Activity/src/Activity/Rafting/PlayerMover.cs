/*
 * Moves the player along splines through the required SplineController, easing its speed up to a
 * target derived from reaction time. AdjustSpeed runs each frame and Stop zeroes every speed
 * value. CheckForSplineChange records the current spline, so IsFirstSpline becomes false once a
 * spline has been seen. The distance and time queries read the controller's spline length and
 * relative position.
 */
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Controllers;
using General;
using General.Attributes;
using UnityEngine;

#nullable enable
namespace Activity.Rafting
{
    [RequireComponent(typeof(SplineController))]
    public class PlayerMover : ValvotixMonoBehaviour
    {

        [GetComponent]
        private SplineController _splineController = null!;
        private const float WorldScaleFactor = 3;

        private float _currentSpeed;
        private const float AccelerationFactor = 3;

        public float TargetSpeed { get; private set; }

        public CurvySpline CurrentSpline => _splineController.Spline;
        
        public float CurrentSplineProgress => _splineController.RelativePosition;

        private CurvySpline? _lastRegisteredSpline;
        
        public bool IsFirstSpline => _lastRegisteredSpline == null;

        public void Stop()
        {
            TargetSpeed = 0f;
            _currentSpeed = 0f;
            _splineController.Speed = 0f;
        }

        public void SetSpeed(float reactionTime)
        {
            // A reaction time of 2 gives a target of 10, so shorter reaction times move the player
            // faster.
            TargetSpeed = (20f / reactionTime);
        }

        public void AdjustSpeed()
        {
            // Speed only ever rises here. A lower target leaves the current speed unchanged until
            // Stop resets it.
            if (_currentSpeed >= TargetSpeed)
            {
                return;
            }
            
            // The step is TargetSpeed / 3 per second, so from rest the target is reached in about
            // 3 seconds; a target of 10 rises by about 3.33 each second.
            _currentSpeed = Mathf.MoveTowards(_currentSpeed, TargetSpeed, (TargetSpeed / AccelerationFactor) * Time.deltaTime);
            _splineController.Speed = _currentSpeed;
        }

        public void SetStartSpline(CurvySpline startSpline)
        {
            // Only the first spline assigned is kept; later calls return while the controller
            // already has a spline.
            if (_splineController.Spline != null)
            {
                return;
            }
            
            _splineController.Spline = startSpline;
        }

        /// <summary>
        ///     Gets the time it would take for the player to reach the end point of the given spline if the player is currently moving on that spline
        /// </summary>
        /// <param name="spline">the spline to test</param>
        /// <param name="relativeSplinePos">relative position on the spline (from 0 to 1) that represents where we want to go</param>
        /// <returns></returns>
        public float GetTimeUntilPointReached(CurvySpline spline, float relativeSplinePos)
        {
            float distanceLeft;
            if (spline == _splineController.Spline)
            {
                distanceLeft = spline.Length * (relativeSplinePos - _splineController.RelativePosition);
            }
            else
            {
                // For a different spline, the rest of the current spline is added. At 0.75 of a
                // 100-long spline, heading to 0.2 of a 50-long one, this gives 25 + 10 = 35, which
                // takes 7 seconds at speed 5.
                distanceLeft = (_splineController.Spline.Length * (1 - _splineController.RelativePosition)) +
                               (spline.Length * relativeSplinePos);
            }

            return distanceLeft / _currentSpeed;
        }

        public void CheckForSplineChange()
        {
            _lastRegisteredSpline = CurrentSpline;
        }

        public float GetRemainingDistanceOnCurrentSpline()
        {
            return CurrentSpline.Length * (1 - CurrentSplineProgress);
        }
    }
}
