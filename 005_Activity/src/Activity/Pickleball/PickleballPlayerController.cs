/*
 * Moves the user's avatar along the court's x axis and forwards swing input. For standing users,
 * each in-game frame maps the tracked body center to an x position, holds that position while a
 * ball approaches, and reports the movement as sidestep distance. For seated users,
 * PickleballController subscribes ReactToBall, so DOTween moves the avatar toward the ball's
 * intercept or back to a neutral spot. Each in-game frame also passes the swing controller's
 * trigger states to the swing input, and shows the move-back prompt while hip confidence is
 * invalid.
 */
using System;
using Activity.RockClimb;
using Activity.General.Reminders;
using Activity.Pickleball.Usability;
using DG.Tweening;
using General;
using General.Attributes;
using General.Extensions;
using General.Globals;
using General.Utilities;
using InputValvotix;
using InputValvotix.Skeleton;
using TMPro;
using UnityEngine;


namespace Activity.Pickleball
{
    [RequireComponent(typeof(PickleballSwingController))]
    public class PickleballPlayerController : ValvotixMonoBehaviour
    {
        [FindInScene]
        private PickleballController _gameControl;
        public PickleballCharacterAnimator Animator => _swingInput.Animator;

        [FindInScene]
        private MoveBackPrompt _moveBackReminder;

        [FindInScene]
        private PositioningRing _positionRing;
        
        [GetComponent]
        private PickleballSwingInput _swingInput;

        [GetComponent]
        private PickleballSwingController _swingController;
        public PickleballSwingController SwingController => _swingController;
        
        [SerializeField]
        private Ball _ball;

        private PoseSkeleton _skeleton;
        
        private LateralBodyMappingInput _lateralBodyMappingInput;

        public LateralBodyTrackingType LateralTrackingType
        {
            get => _lateralBodyMappingInput.TrackingType;
            set => _lateralBodyMappingInput.TrackingType = value;
        }

        /// <summary>
        /// A body center x between -MaxBodyInputX and +MaxBodyInputX spans the full -1 to 1 ratio
        /// in GetBodyCenterRatio.
        /// </summary>
        public float MaxBodyInputX { get; set; } = 0.45f;
        private float MinBodyInputX => -MaxBodyInputX;
        /// <summary>
        /// When false, UpdateLateralPosition never holds the avatar's x as the ball approaches.
        /// </summary>
        public bool LockEnabled { get; set; } = true;
       
        private const float StartLockAdditionalZ = 2;
        
        /// <summary>
        /// Only OnDrawGizmos reads this depth.
        /// </summary>
        private float StartLockZ => Position.z + _swingController.ForwardLimit + StartLockAdditionalZ;
        /// <summary>
        /// Depth past which the ball counts as behind the player; it ends the lock window and
        /// restarts the search for a lock position.
        /// </summary>
        private float BehindPlayerZ => Position.z - _swingController.BackwardLimit;
        
        public const float MaxPosX = 2.6f;
        
        /// <summary>
        /// After a lock ends, the smoothing time eases from SlowSmoothTime back to
        /// DefaultSmoothTime over SlowSmoothingDuration seconds, so the avatar glides back to the
        /// body instead of snapping.
        /// </summary>
        private const float DefaultSmoothTime = 0.05f;
        private const float SlowSmoothTime = 0.5f;
        private const float SlowSmoothingDuration = 2f;
        private float _sideMovementVelocity;
        private float _smoothTime;
        
        private float _lockedPosX;
        private float _lastLockTime;
        /// <summary>
        /// Smallest gap between body x and ball landing x seen during the current approach;
        /// float.MaxValue means no candidate has been recorded yet.
        /// </summary>
        private float _minDistToIdeal = float.MaxValue;
        private bool _shouldLock;

        private const float DebugPosGizmosSize = 0.3f;
        private Vector3 _debugRealAvatarPos;

        private Vector3 Position
        {
            get => transform.position;
            set => transform.position = value;
        }

        [SerializeField]
        private AnimationCurve _autoMoveEase = new AnimationCurve();

        private const float MoveSpeed = 1.75f;
        private const float BaseRunSpeed = 2.2f;
        private const float NeutralPosX = 1f;
        /// <summary>
        /// The seated auto-move has to finish within this fraction of the ball's estimated time to
        /// intercept.
        /// </summary>
        private const float InterceptTimeFactor = 0.4f;

        protected override void Awake()
        {
            base.Awake();
            _skeleton = Singleton<InputManager>.Instance.Skeleton;
            _lateralBodyMappingInput = new LateralBodyMappingInput(LateralBodyTrackingType.HipShoulderWeighted);
        }

        void Update()
        {
            if (!_gameControl.IsInGame)
                return;
            
            // Interpreted every frame, seated users included, because CheckIsUserTooClose reads
            // the same input.
            _lateralBodyMappingInput.Interpret(_skeleton);
            if (!_gameControl.IsSitting)
                UpdateLateralPosition();

            var leftBallTrigger = _swingController.LeftBallTrigger;
            var rightBallTrigger = _swingController.RightBallTrigger;
            _swingInput.UpdateInput(leftBallTrigger, rightBallTrigger);

            CheckIsUserTooClose(_lateralBodyMappingInput);
        }
        
        /// <summary>
        /// Maps body center x onto -1..1. For example, x = 0.225 with the default limit 0.45 gives
        /// a ratio of 0.5, which UpdateLateralPosition turns into an avatar x of 1.3.
        /// </summary>
        private float GetBodyCenterRatio() => 
            GameMath.ScaleRangeWithLimiter(_lateralBodyMappingInput.BodyCenter.x, MinBodyInputX, MaxBodyInputX, -1, 1);
        
        private void UpdateLateralPosition()
        {
            float bodyCenterRatio = GetBodyCenterRatio();
            Vector3 currPos = Position;
            
            float prevX = currPos.x;
            float posX = bodyCenterRatio * MaxPosX;
            float targetX = posX;
            
            _debugRealAvatarPos = new Vector3(posX, currPos.y, currPos.z);

            // A ball going to the opponent or already behind the player ends the approach, so the
            // next approach starts its closest-position search from scratch.
            var isBallBehindUser = _ball.Position.z < BehindPlayerZ;
            if (_ball.CurrentTarget == BallTargeting.Opponent || isBallBehindUser)
            {
                _minDistToIdeal = float.MaxValue;
            }
            
            const float lockDepthOffset = 2f;
            // The lock window runs from just behind the hit zone to 2 units in front of the
            // avatar, and applies only while the ball is heading to the player.
            float targetPlane = Position.z + lockDepthOffset;
            bool ballInZRange = _ball.Position.z.InRange(BehindPlayerZ, targetPlane);

            _shouldLock = LockEnabled && _ball.CurrentTarget == BallTargeting.Player && ballInZRange;
            if (_shouldLock)
            {
                // During the lock, the avatar stays at the body x that came closest to the ring's
                // landing x. A later, closer body position replaces it, and a farther one is
                // ignored.
                var ballLandingPosX = _positionRing.GetPositionX();

                var distToIdeal = Math.Abs(posX - ballLandingPosX);
                if (distToIdeal < _minDistToIdeal)
                {
                    _minDistToIdeal = distToIdeal;
                    _lockedPosX = posX;
                }

                targetX = _lockedPosX;
                // The lock time is refreshed on every locked frame, so the slow-smoothing ramp
                // starts when the lock ends.
                _lastLockTime = Time.timeSinceLevelLoad;
            }
            
            float delta = Time.timeSinceLevelLoad - _lastLockTime;
            if (!_shouldLock && delta < SlowSmoothingDuration)
            {
                // Example: 1 second after the lock ends, t = 0.5 and the smoothing time is 0.275;
                // after 2 seconds it is back to 0.05.
                var t = Mathf.Clamp01(delta / SlowSmoothingDuration);
                _smoothTime = Mathf.Lerp(SlowSmoothTime, DefaultSmoothTime, t);
            }
            else
            {
                _smoothTime = DefaultSmoothTime;
            }
            
            // A NaN velocity would make SmoothDamp produce a NaN position, so it is reset to zero
            // first.
            if (float.IsNaN(_sideMovementVelocity))
            {
                _sideMovementVelocity = 0.0f;
            }

            float smoothX = Mathf.SmoothDamp(currPos.x, targetX, ref _sideMovementVelocity, _smoothTime);
            Position = new Vector3(smoothX, currPos.y, currPos.z);

            // The absolute per-frame x change is reported, so moving left and moving right both
            // add to the sidestep distance.
            var positionDiffAmount = Mathf.Abs(prevX - smoothX);
            _gameControl.PickleballMetricManager.ReportSideStepAmount(positionDiffAmount);
        }

        private void CheckIsUserTooClose(LateralBodyMappingInput input)
        {
            // The prompt shows whenever hip confidence is invalid, read from the input interpreted
            // earlier in this frame.
            _moveBackReminder.PlayerTooClose = !input.HipConfidenceValid;
        }

        public void ReactToBall(BallTargeting target)
        {
            switch (target)
            {
                case BallTargeting.Player:
                    MoveToBallPosition();
                    break;
                case BallTargeting.Opponent:
                    MoveToNeutralPosition();
                    break;
            }
        }

        private void MoveToBallPosition()
        {
            var interceptX = _ball.CurrentTrajectory.InterceptPoint.x;

            var swingOffset = _swingController.SideHitOffset;
            var pos = transform.position;
            // The offset puts the nearer swing side on the ball instead of the body. An avatar
            // right of the intercept moves to interceptX + SideHitOffset, so its left swing
            // position (x minus the offset) lands on interceptX.
            if (pos.x > interceptX)
                interceptX += swingOffset;
            else
                interceptX -= swingOffset;

            // Example: a 1.1 unit move with 1 second to intercept must finish in 0.4 seconds,
            // which gives 2.75 units per second; slower results are raised to BaseRunSpeed.
            var time = _ball.EstimateTimeToIntercept() * InterceptTimeFactor;
            var moveSpeed = Mathf.Max(Mathf.Abs(pos.x - interceptX) / (float)time.TotalSeconds, BaseRunSpeed);

            MoveToPosition(interceptX, moveSpeed);
        }

        private void MoveToNeutralPosition()
        {
            var position = transform.position;
            // Inside -1..1 the avatar stays put. Beyond that range it returns to ±1 on its current
            // side, for example from x = 2 to x = 1 in about 0.57 seconds after a 0.5 second
            // delay.
            if (Mathf.Abs(position.x) < NeutralPosX)
                return;
            
            var neutralPos = position.x > 0 ? NeutralPosX : -NeutralPosX;
            const float delay = 0.5f;
            MoveToPosition(neutralPos, MoveSpeed, delay);
        }

        private void MoveToPosition(float xPos, float moveSpeed, float delay = 0f)
        {
            var duration = Mathf.Abs(xPos - transform.position.x) / moveSpeed;
            // Killing running tweens first lets a new move replace one still in progress, so two
            // tweens never fight over x.
            transform.DOKill();
            transform.DOMoveX(xPos, duration).SetDelay(delay).SetEase(_autoMoveEase);
        }

        void OnDrawGizmos()
        {
            if (!Application.isPlaying)
                return;
            
            const float planeDepth = 1f;

            // Gizmo colours: yellow while locked, green while easing back after a lock, and a
            // white wire sphere during normal tracking.
            var isSlowSmoothing = !Mathf.Approximately(_smoothTime, DefaultSmoothTime);
            if (_shouldLock)
            {
                Gizmos.color = Color.yellow;
                Gizmos.DrawSphere(_debugRealAvatarPos, DebugPosGizmosSize);
            }
            else if (isSlowSmoothing)
            {
                Gizmos.color = Color.green;
                Gizmos.DrawSphere(_debugRealAvatarPos, DebugPosGizmosSize);
            }
            else
            {
                Gizmos.color = Color.white;
                Gizmos.DrawWireSphere(_debugRealAvatarPos, DebugPosGizmosSize);
            }
            
            Gizmos.color = Color.yellow;
            var testPlane = new Vector3(Position.x, planeDepth, StartLockZ);
            
            var dangerCullDepth = new Vector3(Position.x, planeDepth, BehindPlayerZ);
            Gizmos.DrawLine(testPlane, dangerCullDepth);
        }
    }
}
