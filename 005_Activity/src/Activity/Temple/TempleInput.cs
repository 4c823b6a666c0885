/*
 * Turns the filtered pose skeleton into Temple controls: a squat value, a lateral steering ratio
 * and arm positions for the hand targets. Awake picks a standing or seated squat interpreter based
 * on the user's stance. Update then feeds the skeleton to the lateral mapper and the squat
 * interpreter. LateUpdate passes each active side's shoulder, elbow and hand positions to its
 * TempleHandInput. While the squat is locked, SquatValue reports the highest value seen since the
 * lock began. A short freeze after unlocking keeps that locked result on display.
 */
using System.Collections;
using General.Avatars;
using General.Globals;
using InputValvotix;
using InputValvotix.MoveNet;
using InputValvotix.Skeleton;
using Activity.RockClimb;
using Activity.SlalomEasy;
using General.Utilities;
using UnityEngine;

namespace Activity.Temple {
    public class TempleInput : MonoBehaviour {
        [SerializeField]
        private PlayerAvatarManager _avatarManager;
        private TempleAvatar _avatar;

        [SerializeField]
        private TempleHandInputs _handInputs;

        private PoseSkeleton _skeleton;
        private ISlalomSquatInput _squatInput;
        public bool IsSquatLocked { get; private set; }
        /// <summary>
        /// When the squat is locked, the peak tracked by UpdateLockedSquatValue is returned in
        /// place of the live input, so a brief dip does not lower the reported value.
        /// </summary>
        public float SquatValue => IsSquatLocked ? _highestSquatValue : _squatInput.Value;
        /// <summary>
        /// The threshold is 0.99 rather than 1, so a value that gets close but never reaches
        /// exactly 1 still counts as a full squat.
        /// </summary>
        public bool IsFullySquatting => SquatValue >= 0.99f;

        private float _shoulderCenterXVelocity;
        /// <summary>
        /// The body centre x range of -0.5 to 0.5 is mapped onto -1 to 1 in GetBodyCenterRatio.
        /// </summary>
        private const float MaxBodyInputX = 0.5f;
        private const float MinBodyInputX = -0.5f;

	    private const float LateralAngleDeltaXScalingFactor = 50f;
	    /// <summary>
	    /// Lean angles are clamped to plus or minus 60 degrees and then divided by it, so
	    /// GetLeanRatio always returns a value from -1 to 1.
	    /// </summary>
	    private const float MaxLateralAngle = 60f;
	    
        private float _squatAnimationVelocity;
	    private float _squatAnimationPercentage;
	    private float _highestSquatValue;

        private bool _freezeLock;
        private const float ShoulderSmoothTime = 0.2f;
        private const float HandSmoothTime = 0.2f;

        private Coroutine _handInputCoroutine;
        private Coroutine _freezeCoroutine;

        // Constants for squat depth, retrieved ouside squat input
        // True input is between 0-1 but that seems to be too hard
        // So we have a min and max values (on when the player should cap the meter)
        private const float MinSquatRatio = 0.3f;
        private const float MaxSquatRatio = 0.8f;

        private LateralBodyMappingInput _lateralBodyMappingInput;
        private void Awake() {
            _skeleton = InputManager.Instance.SkeletonFiltered;

            // A standing user squats for real, while a seated user leans forward, so each case
            // gets its own interpreter for the same ISlalomSquatInput.
            if (GlobalBehaviours.Global.UserSettings.Stance.IsStanding()) {
                _squatInput = new SlalomSquatInput();
            } else {
                _squatInput = new SlalomLeanForwardSeatedSquatInput();
            }
            _lateralBodyMappingInput = new LateralBodyMappingInput();

            _avatarManager.OnAvatarSpawned += PrepareAvatar;
        }

        private void Update() {
            _lateralBodyMappingInput.Interpret(_skeleton);
            UpdateSquat();
        }

        public void SetDifficultyMod(float difficultyMod) {
            // Less depth for less difficulty
            float squatRatio = Mathf.Lerp(MinSquatRatio, MaxSquatRatio, difficultyMod);
            _squatInput.SetSquatDepthRatio(squatRatio);
        }

        public float GetXInputRatio(SimpleStance stance) {
	        // A seated player steers by leaning, and every other stance steers by where the body
	        // centre is.
	        if (stance == SimpleStance.Sitting)
                return GetLeanRatio();
            
            return GetBodyCenterRatio();
        }

        private float GetBodyCenterRatio() {
            return GameMath.ScaleRangeWithLimiter(_lateralBodyMappingInput.BodyCenter.x, MinBodyInputX, MaxBodyInputX, -1f, 1f);
        }

        private float GetLeanRatio() {
            var shoulderLeft = _skeleton.GetPosition(BodyPart.ShoulderLeft);
            var shoulderRight = _skeleton.GetPosition(BodyPart.ShoulderRight);
            var shoulderCenter = (shoulderLeft + shoulderRight) / 2f;
            
            var hipLeft = _skeleton.GetPosition(BodyPart.HipLeft);
            var hipRight = _skeleton.GetPosition(BodyPart.HipRight);
            var hipCenter = (hipLeft + hipRight) / 2f;

            // This is the tilt of the line between the shoulders in degrees, with the sign
            // inverted. Level shoulders give 0.
            var angle = -Mathf.Atan2(shoulderRight.y - shoulderLeft.y, shoulderRight.x - shoulderLeft.x) * Mathf.Rad2Deg;

            var deltaX = shoulderCenter.x - hipCenter.x;
            var hipDistance = (hipLeft - hipRight).magnitude;
            // The sideways offset of the shoulders from the hips is scaled by hip width, so body
            // size matters less. Coincident hips give 0 instead of dividing by zero.
            var deltaRatio = hipDistance > 0 ? deltaX / hipDistance : 0;

            var angleFromDeltaX = LateralAngleDeltaXScalingFactor * deltaRatio;
            // The result is the average of shoulder tilt and offset angle. Example: a tilt of 10
            // degrees and a deltaRatio of 0.4, which gives 20 degrees, average to 15 degrees, so
            // the method returns 0.25.
            var lateralAngle = Mathf.Clamp((angle + angleFromDeltaX) / 2f, -MaxLateralAngle, MaxLateralAngle);

            return lateralAngle / MaxLateralAngle;
        }

        private void LateUpdate() {
            UpdateHands();
        }

        private void PrepareAvatar() {
            _avatar = _avatarManager.GetComponentInChildren<TempleAvatar>();
            // Hand targeting stays off whenever a new avatar spawns, until something turns it on
            // explicitly.
            SetHandsInputActive(false);
        }

        public void SetHandsInputActive(bool active, float delay = 0f) {
            // Stopping the pending coroutine means a delayed call made earlier cannot later
            // overwrite a newer request.
            if (_handInputCoroutine != null) {
                StopCoroutine(_handInputCoroutine);
            }
            _handInputCoroutine = StartCoroutine(CO_SetHandsInputActive(active, delay));
        }

        private IEnumerator CO_SetHandsInputActive(bool active, float delay) {
            if (delay != 0) {
                yield return new WaitForSeconds(delay);
            }
            // The parent object and the avatar's hand IK are switched together. Each hand object
            // is then switched by the playing side, so only the sides in play become active when
            // the parent is on.
            _handInputs.gameObject.SetActive(active);
            _avatar.SetHandsIKEnabled(active);

            var playingSide = GlobalBehaviours.Global.UserSettings.PlayingSide;
            _handInputs.LeftHandInput.gameObject.SetActive(playingSide.IncludesLeft());
            _handInputs.RightHandInput.gameObject.SetActive(playingSide.IncludesRight());
        }

        private void UpdateSquat() {
            _squatInput.Update();
            UpdateLockedSquatValue();
        }

        public void NotifySquatObstacleEncountered() {
            _squatInput.NotifySquatObstacleEncountered();
        }

        public void SetSquatLocked(bool isLocked) {
            // During the freeze after an unlock, new lock requests are ignored, so the result
            // stays on screen.
            if (isLocked && _freezeLock) {
                return;
            }

            // if we unlock, freeze for a bit so it can display results for long enough
            if (!isLocked && IsSquatLocked && _freezeCoroutine == null) {
                _freezeCoroutine = StartCoroutine(FreezeSquatLock());   
            }
            IsSquatLocked = isLocked;
            // Every call resets the peak, so each new lock window tracks its own highest squat.
            _highestSquatValue = 0;
        }

        private IEnumerator FreezeSquatLock() {
            _freezeLock = true;
            yield return new WaitForSeconds(0.5f);
            _freezeLock = false;
            _freezeCoroutine = null;
        }

        private void UpdateLockedSquatValue() {
            if (!IsSquatLocked) {
                return;
            }

            // The peak can only rise within a lock window, and SetSquatLocked is what resets it.
            if (_squatInput.Value > _highestSquatValue) {
                _highestSquatValue = _squatInput.Value;
            }
        }

        private void UpdateHands() {
            // While hand inputs are inactive, _avatar is not used here, so nothing is read before
            // the avatar has spawned and hands were switched on.
            if (!_handInputs.gameObject.activeInHierarchy) {
                return;
            }

            var playingSide = GlobalBehaviours.Global.UserSettings.PlayingSide;
            if (playingSide.IncludesLeft()) {
                UpdateHandInput(Side.Left);
            }
            if (playingSide.IncludesRight()) {
                UpdateHandInput(Side.Right);
            }
        }

        private void UpdateHandInput(Side side) {
            var handInput = side == Side.Left ? _handInputs.LeftHandInput : _handInputs.RightHandInput;
            _avatar.GetBodyParts(side, out var shoulder, out var hand, out var elbow);
            // The avatar's forward is the axis TempleHandInput uses to sign the arm angle.
            handInput.UpdatePosition(shoulder.position, elbow.position, hand.position, _avatar.transform.forward);
        }
    }
}
