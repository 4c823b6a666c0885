/*
 * Drives the Temple runner's body. Every LateUpdate it smooths the lateral position toward
 * TargetXPos and pans the camera to match. It also smooths the squat animation toward SquatValue
 * and scales animation speed with spline speed. TargetXPos, XPosSmoothTime and SquatValue are
 * public fields that this class reads but never writes. Forward speed is handled by setting a
 * target speed and an acceleration on the spline follower. An obstacle collision halves speed,
 * shakes the camera and plays a hit sound panned by lateral position.
 */
using General.Avatars;
using General.Extensions;
using General.UnityUtilities;
using UnityEngine;

namespace Activity.Temple {
    public class TemplePlayerController : MonoBehaviour {
        [SerializeField]
        private PlayerAvatarManager _avatarManager;

        [SerializeField]
        private TempleInput _input;
        public TempleInput Input => _input;

        [SerializeField]
        private Transform _playerMover;
        public Transform PlayerMover => _playerMover;

        [SerializeField]
        private TempleSplineFollower _splineFollower;
        public TempleSplineFollower SplineFollower => _splineFollower;

        [SerializeField]
        private TemplePlayerCollisionManager _collisionManager;
        public TemplePlayerCollisionManager CollisionManager => _collisionManager;

        [SerializeField]
        private TemplePlayerCamera _playerCamera;
        [SerializeField]
        private CinemachineShake _cameraShake;

        /// <summary>
        /// The top speed stays 5 until SetDifficultyMod changes it.
        /// </summary>
        public float MaxForwardSpeed { get; private set; } = 5f;

        [SerializeField]
        private PlayerSoundManager _soundManager;

        [SerializeField]
        private EndGameParticles _endGameParticles;
        public EndGameParticles EndGameParticles => _endGameParticles;
        
        [SerializeField]
        private TempleActivityController _activityController;

        private static readonly int AnimatorIdleKey = Animator.StringToHash("Idle");
        private static readonly int AnimatorSquatKey = Animator.StringToHash("Squat");

        [System.NonSerialized]
        public float SquatValue;
        private float _squatAnimationVelocity;
        private float _squatAnimationPercentage;

        [System.NonSerialized]
        public float TargetXPos;
        [System.NonSerialized]
        public float XPosSmoothTime;
        private float _sideMovementVelocity;

        [System.NonSerialized]
        public bool XInputAllowed = true;

        private void Awake() {
            _avatarManager.OnAvatarSpawned += PrepareAvatar;
        }

        private void Start() {
            CollisionManager.OnCollidedWithObstacle += OnCollidedWithObstacle;
        }

        private void LateUpdate() {
            UpdateSideInput();
            _playerCamera.UpdateCameraPan();
            UpdateSquat();
            UpdateAnimationSpeed();
        }

        public void SetDifficultyMod(float difficultyMod) {
            // Example: difficultyMod 0 gives 5, 0.5 gives 6.25 and 1 gives 7.5.
            MaxForwardSpeed = Mathf.Lerp(5f, 7.5f, difficultyMod);
            _input.SetDifficultyMod(difficultyMod);
        }

        public void AccelerateOverTime(float timeToAccelerate) {
            var startSpeed = _splineFollower.Speed;
            _splineFollower.TargetSpeed = MaxForwardSpeed;

            // This is constant acceleration from the current speed to the target within the given
            // time. Example: going from 0 to 5 in 2 seconds gives 2.5 per second squared.
            var acceleration = (_splineFollower.TargetSpeed - startSpeed) / timeToAccelerate;
            _splineFollower.Acceleration = acceleration;
            _splineFollower.StartMoving();
        }

        public void ChangeSpeedOverDistance(float targetSpeed, float distance) {
            var startSpeed = _splineFollower.Speed;
            // From v^2 = u^2 + 2as, solved for a. Example: slowing from 5 to 2.5 over 10 units
            // gives (6.25 - 25) / 20 = -0.9375, a deceleration.
            var acceleration = (Mathf.Pow(targetSpeed, 2) - Mathf.Pow(startSpeed, 2)) / (2 * distance);

            _splineFollower.TargetSpeed = targetSpeed;
            _splineFollower.Acceleration = acceleration;
        }
        
        public void StopMoving() {
            _splineFollower.StopMoving();
        }

        public void TeleportToCenter() {
            _playerMover.SetLocalPositionX(0f);
        }

        private void PrepareAvatar() {
            // A newly spawned avatar starts in the idle animation, and its footstep events are
            // routed to PlayFootstep.
            SetIdle(true);

            var footstepSounds = _avatarManager.GetComponentInChildren<TempleFootstepSounds>();
            footstepSounds.OnFootstep += PlayFootstep;
        }

        public void SetIdle(bool idle) {
            _avatarManager.AvatarAnimator.SetBool(AnimatorIdleKey, idle);
        }

        private void UpdateSideInput() {
            var baseX = _playerMover.transform.localPosition.x;
            // A NaN velocity would make SmoothDamp return NaN every frame from then on, so it is
            // reset before use.
            if (float.IsNaN(_sideMovementVelocity)) {
                _sideMovementVelocity = 0f;
            }
            var xPos = Mathf.SmoothDamp(baseX, TargetXPos, ref _sideMovementVelocity, XPosSmoothTime);
            _playerMover.SetLocalPositionX(xPos);

            // The amount reported is the distance actually moved this frame, not the distance to
            // the target.
            if (_activityController.TempleMetricManager != null) {
                _activityController.TempleMetricManager
                    .ReportSideStepDistance(Mathf.Abs(xPos - baseX));
            }
        }

        private void UpdateSquat() {
            _squatAnimationPercentage = Mathf.SmoothDamp(_squatAnimationPercentage, SquatValue, ref _squatAnimationVelocity, 0.1f);
            // The clamp keeps the animator's squat parameter between 0 and 1 whatever SquatValue
            // holds.
            _squatAnimationPercentage = Mathf.Clamp01(_squatAnimationPercentage);
            _avatarManager.AvatarAnimator.SetFloat(AnimatorSquatKey, _squatAnimationPercentage);
        }

        private void UpdateAnimationSpeed() {
            // Animation speed is spline speed divided by 5, with a floor of 0.5. Example: speed 5
            // gives 1, speed 10 gives 2 and speed 2 gives 0.5.
            _avatarManager.AvatarAnimator.speed = Mathf.Max(0.5f, SplineFollower.Speed / 5f);
        }

        private void OnCollidedWithObstacle() {
            _splineFollower.HalveSpeed();
            _cameraShake.ShakeCamera(1f, 0.5f);

            // The lateral position is turned into a ratio for the hit sound. Example: x = -0.85
            // gives -0.5. The same mapping is used for footsteps.
            var hitRatio = _playerMover.localPosition.x / 1.6999999f;
            _soundManager.PlayHitSound(hitRatio);
        }

        private void PlayFootstep() {
            var stepRatio = _playerMover.localPosition.x / 1.6999999f;
            _soundManager.PlayFootstep(stepRatio, _playerMover.position);
        }
    }
}
