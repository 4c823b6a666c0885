/*
 * Detects hand raises on each side with a two-state machine per arm. Each machine follows the
 * vertical movement of the elbow and wrist relative to the shoulder center, scaled by shoulder
 * width. Interpret computes the shoulder measures once per call and passes them to the left and
 * then the right SideInput. Each SideInput keeps running minimum and maximum heights, and flips
 * between Down and Up when a joint moves far enough from the extreme seen in its current state. A
 * flip from Down to Up raises that side's HandRaised event, which this class relays, and losing
 * the active pose resets both sides to Down.
 */
using System;
using General;
using General.Debugging;
using General.Globals;
using InputValvotix.MoveNet;
using UnityEngine;
using UnityEngine.Serialization;

namespace InputValvotix.Skeleton
{
    public class SkeletonHandRaiseInput : SkeletonInputInterpreter
    {
        #region Constants
        /// <summary>
        /// Thresholds in shoulder widths: the elbow must move 0.2 widths, or the wrist 0.8 widths,
        /// from its extreme to flip the state.
        /// </summary>
        private const float ElbowMovementThreshold = 0.2f;
        private const float WristMovementThreshold = 0.8f;
        #endregion

        #region Private members
        private readonly SideInput _leftInput;
        private readonly SideInput _rightInput;
        #endregion

        #region Public Interface
        public bool LeftHandRaised { get; private set; }
        public bool RightHandRaised { get; private set; }

        /// <summary>
        /// Raised from inside Interpret while a side is being processed, before LeftHandRaised and
        /// RightHandRaised are updated. Handlers that read those properties therefore see the
        /// values from the previous call.
        /// </summary>
        public event Action<Side> HandRaised;
        #endregion

        public SkeletonHandRaiseInput()
        {
            _leftInput = new SideInput(Side.Left);
            _rightInput = new SideInput(Side.Right);
            _leftInput.HandRaised += OnHandRaised;
            _rightInput.HandRaised += OnHandRaised;
            Reset();
        }

        public override void Interpret(PoseSkeleton skeleton)
        {
            // Without a pose both sides return to Down and lose their extremes. When the pose
            // returns, a raise must again cover the full threshold from a fresh minimum.
            if (skeleton.HasActivePose == false)
            {
                Reset();
                return;
            }
            
            Vector2 shoulderL = skeleton.GetPosition(BodyPart.ShoulderLeft);
            Vector2 shoulderR = skeleton.GetPosition(BodyPart.ShoulderRight);
            // Zero when both shoulders share one position, as with a feeder that reports all
            // zeros. SideInput then uses 0 for both heights.
            float shoulderLength = (shoulderL - shoulderR).magnitude;
            Vector2 shoulderCenter = (shoulderL + shoulderR) / 2.0f;

            _leftInput.Interpret(skeleton, shoulderLength, shoulderCenter);
            _rightInput.Interpret(skeleton, shoulderLength, shoulderCenter);

            LeftHandRaised = _leftInput.IsHandRaised;
            RightHandRaised = _rightInput.IsHandRaised;
        }

        /// <summary>
        /// Writes both sides' state and extremes to the on-screen watch log, but only while the
        /// global debug helper is visible.
        /// </summary>
        public void OnGUI_Debug()
        {
            if (Singleton<GlobalBehaviours.GlobalBehaviour>.Instance.DebugHelper.DebugVisible == false)
            {
                return;
            }

            DebugToScreen.OnGUIWatchLog($"{_leftInput}{Environment.NewLine}{_rightInput}");
        }
        
        #region Utilities

        private void Reset()
        {
            _leftInput.Reset();
            _rightInput.Reset();
            LeftHandRaised = false;
            RightHandRaised = false;
        }
        
        private void OnHandRaised(Side side)
        {
            HandRaised?.Invoke(side);
        }
        #endregion
        
        private class SideInput
        {
            /// <summary>
            /// Up is the only state reported as raised.
            /// </summary>
            public bool IsHandRaised => _state == State.Up;
            
            private State _state;

            /// <summary>
            /// Running extremes of the normalized heights: the minimum is tracked while Down and
            /// the maximum while Up. Infinity means not yet set, so the first reading becomes the
            /// extreme.
            /// </summary>
            private float _elbowMinY = float.PositiveInfinity;
            private float _elbowMaxY = float.NegativeInfinity;
            private float _elbowY;

            private float _wristMinY = float.PositiveInfinity;
            private float _wristMaxY = float.NegativeInfinity;
            private float _wristY;

            private readonly BodyPart _elbow;
            private readonly BodyPart _wrist;
            private readonly Side _side;

            private string _debugTrigger;

            public event Action<Side> HandRaised;

            public SideInput(Side side)
            {
                _side = side;
                
                if (side == Side.Left)
                {
                    _elbow = BodyPart.ElbowLeft;
                    _wrist = BodyPart.WristLeft;
                }
                else
                {
                    _elbow = BodyPart.ElbowRight;
                    _wrist = BodyPart.WristRight;
                }
            }

            public void Reset()
            {
                _state = State.Down;
                _elbowMinY = float.PositiveInfinity;
                _elbowMaxY = float.NegativeInfinity;
                _wristMinY = float.PositiveInfinity;
                _wristMaxY = float.NegativeInfinity;
                UpdateDebugTrigger(false, false);
            }
            
            /// <summary>
            /// Reads the elbow and wrist y, turns them into offsets from the shoulder center
            /// measured in shoulder widths, and then advances the state machine.
            /// </summary>
            public void Interpret(PoseSkeleton skeleton, float shoulderLength, Vector2 shoulderCenter)
            {
                float elbowPrevY = skeleton.GetPosition(_elbow).y;
                float wristPrevY = skeleton.GetPosition(_wrist).y;

                if (shoulderLength > 0)
                {
                    _elbowY = (elbowPrevY - shoulderCenter.y) / shoulderLength;
                    _wristY = (wristPrevY - shoulderCenter.y) / shoulderLength;
                }
                else
                {
                    _elbowY = 0.0f;
                    _wristY = 0.0f;
                }

                // While Down, the minimum is updated before the test, so the first reading after a
                // reset only sets the minimum and cannot trigger by itself.
                if (_state == State.Down)
                {
                    if (_elbowY < _elbowMinY)
                    {
                        _elbowMinY = _elbowY;
                    }
                    if (_wristY < _wristMinY)
                    {
                        _wristMinY = _wristY;
                    }

                    bool elbowTrigger = _elbowY > _elbowMinY + ElbowMovementThreshold;
                    bool wristTrigger = _wristY > _wristMinY + WristMovementThreshold;

                    // Example: wrist minimum -1.0, current -0.15. Since -0.15 > -1.0 + 0.8 = -0.2,
                    // the side flips Up even if the elbow barely moved.
                    if (elbowTrigger || wristTrigger)
                    {
                        _state = State.Up;

                        // The current heights become the maximums for the Up phase and the
                        // minimums are cleared, so the next drop is measured from here.
                        _elbowMaxY = _elbowY;
                        _wristMaxY = _wristY;

                        _elbowMinY = float.PositiveInfinity;
                        _wristMinY = float.PositiveInfinity;

                        UpdateDebugTrigger(elbowTrigger, wristTrigger);
                        
                        // Fires only on Down to Up; lowering the arm raises no event.
                        HandRaised?.Invoke(_side);
                    }
                }
                else
                {
                    // Mirrors the Down branch: the maximum rises with the joint, and a fall of the
                    // threshold below it returns the side to Down.
                    if (_elbowY > _elbowMaxY)
                    {
                        _elbowMaxY = _elbowY;
                    }
                    if (_wristY > _wristMaxY)
                    {
                        _wristMaxY = _wristY;
                    }

                    bool elbowTrigger = _elbowY < _elbowMaxY - ElbowMovementThreshold;
                    bool wristTrigger = _wristY < _wristMaxY - WristMovementThreshold;

                    if (elbowTrigger || wristTrigger)
                    {
                        _state = State.Down;

                        // The lowering position seeds the minimums, so the next raise is measured
                        // from where the lowering was detected, and further lowering pulls the
                        // minimum down with it.
                        _elbowMinY = _elbowY;
                        _wristMinY = _wristY;

                        _elbowMaxY = float.NegativeInfinity;
                        _wristMaxY = float.NegativeInfinity;

                        UpdateDebugTrigger(elbowTrigger, wristTrigger);
                    }
                }
            }

            public override string ToString()
            {
                return $"{_side.ToLetterSymbol()}: {_state} [{_debugTrigger}] | " +
                       $"ElbowY: {_elbowY:F2} | ElbowMin/Max: {_elbowMinY:F2} / {_elbowMaxY:F2} | " +
                       $"WristY:{_wristY:F2} | WristMin/Max: {_wristMinY:F2} / {_wristMaxY:F2}";
            }

            /// <summary>
            /// Records which joint caused the last flip, for the debug string. Reset sets it to
            /// None.
            /// </summary>
            private void UpdateDebugTrigger(bool elbowTrigger, bool wristTrigger)
            {
                if (elbowTrigger && wristTrigger)
                {
                    _debugTrigger = "Both";
                }
                else if (elbowTrigger)
                {
                    _debugTrigger = "Elbow";
                }
                else if (wristTrigger)
                {
                    _debugTrigger = "Wrist";
                }
                else
                {
                    _debugTrigger = "None";
                }
            }
        }
        
        /// <summary>
        /// Shared by both sides. Down is the default value and the state after Reset.
        /// </summary>
        private enum State
        {
            Down,
            Up
        }
    }
}
