/*
 * Polls the filtered skeleton each frame through SkeletonHandRaiseInput and exposes whether either
 * arm is raised. When the input reports a raised hand while reaching is allowed, it fires
 * HandReachedEvent once and then disables itself and its canvas until SetActive(true) is called
 * again. The left and right hand objects are shown according to the playing side.
 */
using System;
using General.Globals;
using General.Utilities;
using InputValvotix;
using InputValvotix.Skeleton;
using GlobalBehaviours;
using TMPro;
using UnityEngine;

namespace Activity.RockClimbing.Gameplay {
    /// <summary>
    /// Checks if the user raises a hand above their head, used to start the climbing game. 
    /// </summary>
    public class ReachClimb : MonoBehaviour {
        /// <summary>
        /// Fires when a hand is raised above the user's head
        /// </summary>
        public event Action HandReachedEvent;
        
        /// <summary>
        /// Refreshed only while the sensor is connected; otherwise it keeps its last value.
        /// </summary>
        public bool EitherArmRaised { get; private set; }

        [SerializeField]
        private Canvas _canvas;
        [SerializeField]
        private TextMeshProUGUI _reachActionText;
        [SerializeField]
        private GameObject _leftHand, _rightHand;

        private void Awake() {
            _reachActionText.text = "";
            
            // Replaces the instance from the field initializer, so the handler is attached to the
            // instance that Update interprets.
            _handRaiseInput = new SkeletonHandRaiseInput();
            _handRaiseInput.HandRaised += OnHandRaised;

            _leftHand.SetActive(GlobalBehaviours.Global.UserSettings.PlayingSide.IncludesLeft());
            _rightHand.SetActive(GlobalBehaviours.Global.UserSettings.PlayingSide.IncludesRight());
        }

        private void Update() {
            // Skips interpretation when no sensor is connected.
            if (!Singleton<InputManager>.Instance.Sensor.IsConnected) {
                return;
            }

            _handRaiseInput.Interpret(Singleton<InputManager>.Instance.SkeletonFiltered);
            EitherArmRaised = _handRaiseInput.LeftHandRaised || _handRaiseInput.RightHandRaised;
        }

        private void OnGUI() {
            // Draws the input's debug output on each GUI pass.
            _handRaiseInput.OnGUI_Debug();
        }

        private SkeletonHandRaiseInput _handRaiseInput = new SkeletonHandRaiseInput();

        /// <summary>
        /// Gates OnHandRaised; SetActive sets it and the canvas together.
        /// </summary>
        private bool _allowReach = true;

        public void SetActive(bool active) {
            _allowReach = active;
            _canvas.enabled = active;
        }

        private void OnHandRaised(Side side) {
            if (!_allowReach) {
                return;
            }
            
            HandReachedEvent?.Invoke();
            // Turns itself off after firing, so one raise fires the event only once.
            SetActive(false);
        }
    }
}
