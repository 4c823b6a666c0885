/*
 * Drives the speed of a Curvy SplineController each frame. A nonzero OverrideSpeed is applied
 * directly; otherwise, while moving, the speed eases toward TargetSpeed at Acceleration units per
 * second. Updates stop once the activity controller reports Finished. StartMoving only sets a
 * flag, so AttachToSpline and a TargetSpeed are needed before any movement builds up from zero.
 */
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Controllers;
using UnityEngine;

namespace Activity.Temple
{
    public class TempleSplineFollower : MonoBehaviour
    {
        [SerializeField]
        private TempleActivityController _activityController;

        [SerializeField]
        private SplineController _controller;
        public CurvySpline Spline => _controller.Spline;

        public float TargetSpeed;
        private const float DefaultAcceleration = 3.0f;
        public float Acceleration = DefaultAcceleration;
        public float OverrideSpeed;

        private bool _moving;
        private const float SmoothAttachTime = 2f;


        public float Speed => _controller.Speed;
        public float PlayerPositionOnSpline => _controller.AbsolutePosition;

        private void Update()
        {
            if (_activityController.Finished)
                return;

            UpdateSpeed();
        }

        private void UpdateSpeed()
        {
            if (OverrideSpeed != 0f)
            {
                _controller.Speed = OverrideSpeed;
                return;
            }

            // Once the target is reached, Acceleration resets to the default, so a custom value
            // lasts for only one ramp.
            if (Mathf.Approximately(_controller.Speed, TargetSpeed))
            {
                Acceleration = DefaultAcceleration;
                return;
            }

            if (_moving && _controller.Spline != null)
            {
                // With Acceleration 3 at 60 fps the step is 0.05 per frame, so going from 0 to 6
                // takes 2 seconds. Abs makes the sign of Acceleration irrelevant.
                float accelerationPerFrame = Mathf.Abs(Acceleration) * Time.deltaTime;
                _controller.Speed = Mathf.MoveTowards(_controller.Speed, TargetSpeed, accelerationPerFrame);
            }
        }

        public void AttachToSpline(CurvySpline spline)
        {
            _controller.Spline = spline;
            _controller.Speed = 0;
            // Starts 5 units along the spline rather than at its beginning.
            _controller.AbsolutePosition = 5f;
        }

        public void StartMoving() => _moving = true;

        public void StopMoving()
        {
            _moving = false;
            _controller.Speed = 0f;
            TargetSpeed = 0f;
        }

        public void HalveSpeed()
        {
            _controller.Speed = _controller.Speed * 0.5f;
            Acceleration = DefaultAcceleration;
        }

        public void DisableOverride()
        {
            OverrideSpeed = 0f;
            // Resumes at speed 5, then eases toward TargetSpeed on later frames.
            _controller.Speed = 5f;
        }
    }
}
