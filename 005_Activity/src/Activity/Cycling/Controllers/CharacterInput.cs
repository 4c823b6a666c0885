using System;
using System.Collections;
using General;
using General.Extensions;
using General.Globals;
using General.Utilities;
using InputValvotix;
using InputValvotix.MoveNet;
using InputValvotix.UserInput.WalkInPlace;
using TMPro;
using UnityEngine;

namespace Activity.Cycling.Controllers
{
    /// <summary>
    /// A combination of the input scripts and their interactions with the player.
    /// </summary>
    public class CharacterInput : ValvotixMonoBehaviour
    {
        #region FIELDS
        [SerializeField]
        private float _increasingMultiplier = 2.5f;
        [SerializeField]
        private float _decreasingMultiplier = 20;
	    
        [SerializeField]
        private TextMeshProUGUI _leftKneeDebugText;
        [SerializeField]
        private TextMeshProUGUI _rightKneeDebugText;
        [SerializeField]
        private TextMeshProUGUI _inputDebugText;

        #endregion FIELDS
        
        #region PROPERTIES
        public IWalkInput KneeInput { get; private set; }

        /// <summary>
        /// How fast we should be going in the current frame, calculated based on input.
        /// </summary>
        public float RawVelocity { get; private set; }

        /// <summary>
        /// A smoothed velocity value. This is the velocity that should be used in movement calculations.
        /// </summary>
        public float SmoothedVelocity { get; private set; }

        private float _timeSinceLastInput;
        private float _timeSinceLastSmallInput;
        private const float TimeToWaitBeforeSlowDown = 0.5f;
        #endregion PROPERTIES

        #region UNITY_EVENT_FUNCTIONS
        protected override void Awake()
        {
            base.Awake();
            
            // Added at runtime in Awake, so OnWalk is hooked up before any Update polls input.
            KneeInput = gameObject.AddComponent<RollingDataWalkInput>();
            KneeInput.OnWalk += OnWalk;
        }

        protected override void Start()
        {
            base.Start();

            RawVelocity = 0;
        }

        private void Update()
        {
            if (!Singleton<InputManager>.Instance.Sensor.HasActivePose)
            {
                // Don't use this script if we have a sensor not working.
                return;
            }
            
            // Only update the player's speed if we're not paused.
            if (Time.timeScale >= 0.9f)
            {
                KneeInput.UpdateInput();
                UpdateDebugText();
            }
            
            // Get smoothed out velocity.
            SmoothedVelocity = Mathf.Lerp(SmoothedVelocity, RawVelocity, Time.deltaTime);
            
            _timeSinceLastInput += Time.unscaledDeltaTime;
            _timeSinceLastSmallInput += Time.unscaledDeltaTime;

            // Decay starts only after 0.5 seconds of unscaled time without either a big or a small
            // input.
            if (_timeSinceLastInput >= TimeToWaitBeforeSlowDown && _timeSinceLastSmallInput >= TimeToWaitBeforeSlowDown)
            {
                DecreaseRawVelocity();
            }

            // Raw is clamped to 5, the same as 2 × 2.5. Smoothed gets a cap of 6, and
            // ChangeVelocity can set it higher until this clamp runs.
            RawVelocity = Mathf.Clamp(RawVelocity, 0, 5);
            SmoothedVelocity = Mathf.Clamp(SmoothedVelocity, 0, 6);
        }
        #endregion UNITY_EVENT_FUNCTIONS
        
        #region CALLBACK EVENTS

		public event Action OnKneeUp = () => {};
		
        private void IncreaseBigVelocity()
        {
            if (Time.timeScale < 0.9f)
            {
                return;
            }
            
            // A big boost is allowed at most once per 0.5 seconds, so repeated high readings
            // cannot stack.
            if (_timeSinceLastInput < TimeToWaitBeforeSlowDown)
            {
	            return;
            }
            
            // The velocity is set, not added to, so each big input resets it to twice the
            // multiplier (5 by default).
            RawVelocity = _increasingMultiplier * 2f;
            _timeSinceLastInput = 0f;
            
            OnKneeUp.Invoke();
        }

        private void IncreaseSmallRawVelocity()
        {
            if (_timeSinceLastSmallInput < 0.4f)
            {
                return;
            }
            
            // Raises the velocity only when it is at or below one multiplier, so a small input
            // never lowers a faster speed.
            if (RawVelocity <= _increasingMultiplier)
            {
                RawVelocity = _increasingMultiplier * 1;
                _timeSinceLastSmallInput = 0f;
            }
        }

        private void IncreaseRawVelocityByMinimum()
        {
            if (_timeSinceLastSmallInput < 0.4f)
            {
                return;
            }
            
            // This is the lowest walk speed that exists. As such, prevent our character from slowing down as much as they would otherwise.
            if (RawVelocity <= _increasingMultiplier * 0.5f)
            {
                RawVelocity = _increasingMultiplier * 0.5f;
                _timeSinceLastSmallInput = 0f;
            }
        }

        private void OnWalk(WalkPoint point)
        {
            switch (point)
            {
                case WalkPoint.One_SlowDownSlowly:
                    IncreaseRawVelocityByMinimum();
                    break;
                
                case WalkPoint.Two_SpeedUpLow:
                    IncreaseSmallRawVelocity();
                    break;
                case WalkPoint.Three_SpeedUpMedium:
                case WalkPoint.Four_SpeedUpHigh:
                    IncreaseBigVelocity();
                    break;
                
                // Zero adds nothing and lets the normal decay slow the player.
                case WalkPoint.Zero_SlowDownQuickly:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(point), point, null);
            }
        }

        private void DecreaseRawVelocity()
        {
            // Scaled deltaTime is used, so decay stops while time is paused, unlike the unscaled
            // input timers.
            RawVelocity -= Time.deltaTime * _decreasingMultiplier;
        }

        /// <summary>
        /// Used externally and by button presses.
        /// </summary>
        /// <param name="newRawVelocity"></param>
        /// <param name="durationOfChanges">
        /// The duration of the speed change. After this elapses, the player's speed will be controlled by input once again.
        /// Leave as 0 for permanent effect.
        /// </param>
        public void ChangeVelocity(float newRawVelocity, float durationOfChanges = 0)
        {
            SmoothedVelocity = newRawVelocity;
            RawVelocity = newRawVelocity;

            // If we want to have a temporary effect, start a cool-down coroutine.
            if (durationOfChanges != 0)
            {
                StartCoroutine(SpeedCooldown(newRawVelocity, durationOfChanges));
            }
        }

        private IEnumerator SpeedCooldown(float speed, float duration)
        {
            float timer = default;
            while (timer < duration)
            {
                // Reasserted every frame for the duration so input and decay cannot override it.
                // Overlapping calls each keep forcing their own value.
                RawVelocity = speed;
                timer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
        }

        private void UpdateDebugText()
        {
            if (_leftKneeDebugText)
            {
                _leftKneeDebugText.text = KneeInput.LeftDebugText;
            }

            if (_rightKneeDebugText)
            {
                _rightKneeDebugText.text = KneeInput.RightDebugText;
            }

            if (_inputDebugText)
            {
                _inputDebugText.text = KneeInput.DebugText;
            }
        }
        #endregion CALLBACK EVENTS
    }
}
