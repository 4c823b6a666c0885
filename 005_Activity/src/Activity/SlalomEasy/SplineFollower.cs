/*
 * Drives the player's Curvy SplineController speed each frame. While a round is active and the
 * game is in play, speed eases toward TargetSpeed. Otherwise it falls to zero at 20 units per
 * second. Start zeroes the speed and installs the scene's ConnectionHandler as the controller's
 * connection selector, which decides the branch taken at junctions.
 */
using FluffyUnderware.Curvy.Controllers;
using General;
using General.Attributes;
using General.Extensions;
using UnityEngine;

namespace Activity.SlalomEasy
{
    public class SplineFollower : ValvotixMonoBehaviour
    {
        [SerializeField] private SplineController _controller;
        [FindInScene] private RoundController _roundController;
        [FindInScene] private StartPointManager _startPointManager;
        [FindInScene] private SlalomEasyGameControl _gameControl;
        private const float AccelerationFactor = 3f;
        private const float StopSpeed = 20f;
        public float TargetSpeed { get; private set; }
        public float PlayerPositionOnSpline => _controller.AbsolutePosition;
        
        #region UnityFunctions

        protected override void Start()
        {
            base.Start();
            _controller.Speed = 0;
            _controller.ConnectionCustomSelector = FindAnyObjectByType<ConnectionHandler>();
        }

        private void Update()
        {
            if (_roundController.RoundActive && _gameControl.IsInGame)
            {
                if (!Mathf.Approximately(_controller.Speed, TargetSpeed))
                {
                    // Rate is TargetSpeed / 3 per second, so from rest TargetSpeed 12 is reached
                    // in 3 s; a TargetSpeed of 0 gives rate 0 and the speed stays where it is.
                    _controller.Speed = Mathf.MoveTowards(_controller.Speed, TargetSpeed, (TargetSpeed / AccelerationFactor) * Time.deltaTime);
                }
                
                return;
            }

            _controller.Speed = Mathf.MoveTowards(_controller.Speed, 0f, StopSpeed * Time.deltaTime);
        }

        #endregion
        
        private void UpdateSpeed()
        {
        }
        
        #region Methods

        public void HalveSpeed()
        {
            // Only the current speed is halved; while the round is active Update accelerates it
            // back toward TargetSpeed.
            _controller.Speed = _controller.Speed * 0.5f;
        }

        public void SetTargetSpeed(float targetSpeed)
        {
            TargetSpeed = targetSpeed;
        }
        
        public void Reset()
        {
            // Returns the follower to the beginning of the chosen start spline at rest.
            _controller.Spline = _startPointManager.StartSpline;
            _controller.Speed = 0f;
            _controller.Position = 0f;
        }

        public void SetTargetSpline(FluffyUnderware.Curvy.CurvySpline spline)
        {
            _controller.Spline = spline;
        }

        #endregion
    }
}
