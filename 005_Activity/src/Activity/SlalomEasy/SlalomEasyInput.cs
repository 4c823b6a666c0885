/*
 * Collects body input for the slalom each frame: a smoothed weight-shift ratio and a squat amount.
 * The squat reader is chosen by stance, SlalomSquatInput when standing or the seated lean-forward
 * input otherwise. Both readers are recalibrated when the skeleton overlay helper starts hiding. A
 * squat lock holds the highest squat value reached while locked. After an unlock, new lock
 * requests are refused for half a second.
 */
using System.Collections;
using Activity.SlalomNew;
using General;
using General.Debugging;
using General.Globals;
using General.Utilities;
using UI.SkeletonDisplay;
using UnityEngine;
using GlobalBehaviour = GlobalBehaviours.GlobalBehaviour;
using static GlobalBehaviours.Global;
using General.Attributes;

namespace Activity.SlalomEasy
{
    public class SlalomEasyInput : ValvotixMonoBehaviour
    {
        public ISlalomSquatInput SquatInput { get; private set; }
        public bool IsSquatLocked { get; private set; }

        private CalibratedWeightShiftInput _calibratedInput;

        [FindInScene]
        private SkeletonOverlayPosHelperOwner _skeletonOverlayPosHelperOwner;

        /// <summary>
        /// Holds the peak squat value since the last SetSquatLocked call. It is updated only while
        /// locked.
        /// </summary>
        private float _highestSquatValue;

        /// <summary>
        /// True for FreezeLockTime seconds after a locked squat is released; during that time lock
        /// requests are ignored.
        /// </summary>
        private bool _freezeLock;
        private const float FreezeLockTime = 0.5f;
        private  Coroutine _freezeCoroutine;

        private GlobalBehaviours.Debugging.DebugHelper _debugHelper;

        protected override void Awake()
        {
            base.Awake();
            _debugHelper = Singleton<GlobalBehaviour>.Instance.DebugHelper;
            this._calibratedInput = new CalibratedWeightShiftInput();

            var isStanding = UserSettings.Stance.IsStanding();
            this.SquatInput = isStanding ? new SlalomSquatInput() : new SlalomLeanForwardSeatedSquatInput();

            // Unsubscribed in OnDestroy, with a null check because the owner may be destroyed
            // first.
            this._skeletonOverlayPosHelperOwner.OnPosHelperVisibleHasStartedChangingTo += OnPosHelperVisibleChangeTo;
        }

        private void OnGUI()
        {
            if (_debugHelper.DebugVisible)
            {
                SquatInput.DebugOnGUI();
            }
        }

        private void OnDestroy()
        {
            if (_skeletonOverlayPosHelperOwner != null)
            {
                this._skeletonOverlayPosHelperOwner.OnPosHelperVisibleHasStartedChangingTo -= OnPosHelperVisibleChangeTo;
            }
        }

        private void OnPosHelperVisibleChangeTo(bool isVisible)
        {
            // Recalibration happens only when the helper starts hiding, not when it appears.
            if (isVisible) return;

            // The weight-shift center is taken again and the squat history cleared, so both
            // baselines restart from the current pose.
            this._calibratedInput.CalibrateCenterPosition();
            this.SquatInput.ResetYPosHistory();
        }

        private void Update()
        {
            this._calibratedInput.Update();
            this.SquatInput.Update();

            UpdateLockedSquatValue();
        }

        private void UpdateLockedSquatValue()
        {
            if (!IsSquatLocked) return;

            // Runs after SquatInput.Update, so the peak includes this frame's value.
            if(SquatInput.Value > _highestSquatValue) _highestSquatValue = SquatInput.Value;
        }

        private float _lastValue;

        private const float MinMovement = 0.5f;
        private const float MaxMovement = 4f;
        private const float TargetConfidence = 0.75f;

        /// <summary>
        /// Moves the returned value toward the calibrated weight-shift value at a rate set by
        /// shoulder confidence. The rate runs from 0.5 per second at zero confidence to 4 per
        /// second at confidence 0.75 or more. For example, confidence 0.375 gives 2.25 per second,
        /// about 0.0375 per frame at 60 fps. Unscaled time keeps the rate the same when the time
        /// scale changes.
        /// </summary>
        public float GetWeightShiftRatio()
        {
            var speedByConfidence = Mathf.Clamp01(_calibratedInput.ShoulderConfidence / TargetConfidence);
            var moveSpeed = Mathf.Lerp(MinMovement, MaxMovement, speedByConfidence);

            _lastValue = Mathf.MoveTowards(_lastValue, _calibratedInput.Value, Time.unscaledDeltaTime * moveSpeed);
            return _lastValue;
        }

        public float GetCurrentSquatAmount()
        {
            // While locked, callers see the held peak rather than the live value.
            return IsSquatLocked ? _highestSquatValue : SquatInput.Value;
        }

        public bool IsSquatting => GetCurrentSquatAmount() > 0.95f;

        public void SetSquatRatio(float squatRatio)
        {
            SquatInput.SetSquatDepthRatio(squatRatio);
        }

        /// <summary>
        /// Unlocking a held lock starts the freeze once, and later lock requests return early until
        /// it ends. Every call that gets past the first check clears the held peak.
        /// </summary>
        public void SetSquatLocked(bool isLocked)
        {
            if (isLocked && _freezeLock) return;
            if (!isLocked && IsSquatLocked && _freezeCoroutine == null)
            {
                _freezeCoroutine = StartCoroutine(FreezeSquatLock());
            }

            IsSquatLocked = isLocked;
            _highestSquatValue = 0;
        }

        private IEnumerator FreezeSquatLock()
        {
            _freezeLock = true;
            yield return new WaitForSeconds(FreezeLockTime);
            _freezeLock = false;
            _freezeCoroutine = null;
        }
    }
}
