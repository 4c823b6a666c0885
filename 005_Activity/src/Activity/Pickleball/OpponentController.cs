/*
 * Drives the computer opponent. Awake spawns a random male or female model with a random skin tone
 * and subscribes CheckBallTrajectory to trajectory changes. A ball aimed at the player sends the
 * opponent back to a neutral X. A ball aimed at the opponent runs MoveToHitBall, which tweens
 * toward the intercept, arms a swing and picks a Z offset. ReactToBall then fires the swing
 * animation once the ball passes that offset. DifficultyFactor scales run speed, timing spread and
 * miss chance.
 */
using System;
using DG.Tweening;
using General;
using General.Attributes;
using General.Avatars;
using General.Avatars.Options;
using General.Globals;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Activity.Pickleball
{
    public class OpponentController : ValvotixMonoBehaviour
    {
        [FindInScene]
        private BallTrajectoryController _trajectoryController;
        [FindInScene]
        private Ball _ball;
        [SerializeField]
        private PickleballSwingController _swingController;

        [SerializeField] private AvatarOptions _avatarOptions;
        [SerializeField] private OpponentModel _maleOpponentPrefab;
        [SerializeField] private OpponentModel _femaleOpponentPrefab;
        
        public PickleballCharacterAnimator Animator { get; private set; }

        /// <summary>
        /// Walking speed, used for neutral and serve moves. Runs use RunSpeed, which goes from 1.65
        /// to 2.8 as DifficultyFactor goes from 0 to 1; at 0.5 it is 2.225.
        /// </summary>
        private const float MoveSpeed = 1.5f;
        private const float MinRunSpeed = 1.65f;
        private const float MaxRunSpeed = 2.8f;
        private const float AccelFactor = 0.4f;
        private const float DeccelAmnt = 7f;

        private float RunSpeed => Mathf.Lerp(MinRunSpeed, MaxRunSpeed, DifficultyFactor);
        
        private Vector3 _targetPosition;
        [SerializeField] private AnimationCurve _moveEase = new AnimationCurve();

        /// <summary>
        /// Neutral and serve positions sit at +1.3 or -1.3 on X, depending on the side.
        /// </summary>
        private const float NeutralPosX = 1.3f;
        private const float Reach = 0.7f;

        private const float SlowReactionTime = 0.4f;
        private const float FastReactionTime = 0.2f;
        
        /// <summary>
        /// This is the Lerp parameter, meant for 0..1. Mathf.Lerp clamps it, so values outside that
        /// range act as 0 or 1.
        /// </summary>
        public float DifficultyFactor;

        private const float MinTimingAccuracyMultiplier = 0.3f;
        private const float MaxTimingAccuracyMultiplier = 1f;
        
        private const float MinChanceToMiss = 0.01f;
        private const float MaxChanceToMiss = 0.07f;
        private const int NumHitsForMaxMissChance = 10;

        /// <summary>
        /// Z offsets from the opponent at which a swing fires. A planned hit uses a random offset
        /// from -0.5 to 0.2; a planned miss uses a fixed 0.35.
        /// </summary>
        private const float FwdSwingDist = 0.5f;
        private const float BwdSwingDist = 0.2f;
        private const float MissSwingDist = 0.35f;
        private const float SideFudge = 0.12f;

        public bool PositionReached { get; private set; }

        /// <summary>
        /// Chosen by MoveToHitBall and read by ReactToBall.
        /// </summary>
        private Side _currentSwingSide;
        private float _nextSwingDist;

        /// <summary>
        /// Falls from 1 to 0.3 as difficulty rises, which narrows the timing offset. At
        /// DifficultyFactor 1, an offset of -0.5 becomes -0.15.
        /// </summary>
        private float TimingAccuracyMultiplier => Mathf.Lerp(MaxTimingAccuracyMultiplier, MinTimingAccuracyMultiplier, DifficultyFactor);
        /// <summary>
        /// Set when a hit is planned and cleared when the swing fires, so each plan swings at most
        /// once.
        /// </summary>
        private bool _swingReady;

        protected override void Awake()
        {
            base.Awake();

            SpawnOpponent();
            _targetPosition = transform.position;

            _trajectoryController.OnTrajectoryChanged += CheckBallTrajectory;
        }

        private void SpawnOpponent()
        {
            AvatarBodyType bodyType = Random.Range(0f, 1f) < 0.5f ? AvatarBodyType.Male : AvatarBodyType.Female;

            OpponentModel model = Instantiate(bodyType == AvatarBodyType.Male ? _maleOpponentPrefab : _femaleOpponentPrefab, transform);
            Animator = model.Animator;
            BodyTypeOption bodyTypeOption = _avatarOptions.BodyTypes.Find((type) => { return type.BodyType == bodyType; });
            // Random.Range with ints excludes the upper bound, so the index stays within
            // SkinTones.
            SkinToneOption skinToneOption = bodyTypeOption.SkinTones[Random.Range(0, bodyTypeOption.SkinTones.Count)];

            if (skinToneOption != null)
            {
                model.SkinnedMeshRenderer.material = skinToneOption.GetMaterial(false);
            }
        }
        
        /// <summary>
        /// Tweens toward xPos and keeps the Y and Z of _targetPosition, which Awake seeds from the
        /// start position. Duration is distance divided by speed; for example, 1.3 units at the
        /// walking speed of 1.5 takes about 0.87 s. Any running tween is killed first, so a new
        /// target replaces the old one. PositionReached becomes true only when the tween completes.
        /// </summary>
        private void MoveToPosition(float xPos, bool run, float delay = 0)
        {
            float moveSpeed = run ? RunSpeed : MoveSpeed;
            _targetPosition.x = xPos;
            float duration = Mathf.Abs(_targetPosition.x - transform.position.x) / moveSpeed;

            PositionReached = false;
            
            transform.DOKill();
            transform.DOMove(_targetPosition, duration).SetDelay(delay).SetEase(_moveEase).OnComplete(() =>
            {
                PositionReached = true;
            });
        }

        public void MoveToServePosition(Side serveSide)
        {
            float xPos = serveSide == Side.Right ? NeutralPosX : -NeutralPosX;
            MoveToPosition(xPos, false);
        }

        public void MoveToHitBall()
        {
            Trajectory trajectory = _trajectoryController.CurrentTrajectory;

            if (trajectory == null)
            {
                return;
            }

            Vector3 myPos = transform.position;
            float xPos = trajectory.InterceptPoint.x;

            // An intercept at greater X than the opponent is taken on the Left side. The target
            // then shifts by SideHitOffset toward the swing side and by up to ±0.12 of random
            // error.
            _currentSwingSide = xPos > myPos.x ? Side.Left : Side.Right;
            float sideHitOffset = _currentSwingSide == Side.Right ? _swingController.SideHitOffset : -_swingController.SideHitOffset;

            xPos += sideHitOffset;
            xPos += Random.Range(-SideFudge, SideFudge);
            
            // Movement starts after a random 0.2–0.4 s delay, which acts as reaction time.
            float reactTime = Random.Range(FastReactionTime, SlowReactionTime);
            MoveToPosition(xPos, true, reactTime);
            
            Animator.SetReady(_currentSwingSide, _currentSwingSide, true);
            
            // A planned hit gets a random offset scaled by timing accuracy. A planned miss keeps
            // the fixed 0.35, unscaled.
            bool swingShouldHitBall = ShouldHitBall();
            _nextSwingDist = swingShouldHitBall ? Random.Range(-FwdSwingDist, BwdSwingDist) : MissSwingDist;

            if (swingShouldHitBall)
            {
                _nextSwingDist *= TimingAccuracyMultiplier;
            }
            
            _swingReady = true;
        }
        
        private void MoveToNeutralPos(float delay)
        {
            // Returns to the neutral X on the side of centre the opponent is on; exactly 0 goes to
            // -1.3.
            float xPos = transform.position.x > 0 ? NeutralPosX : -NeutralPosX;
            MoveToPosition(xPos, false, delay);
        }

        private void OnPositionReached()
        {
            PositionReached = true;
        }

        /// <summary>
        /// Serves toward a point 0.35 closer to centre on X, at height 1 and the opponent's own Z.
        /// At x = 1.3 the target is (0.95, 1, z). The swing animation is played with accuracy 0.
        /// </summary>
        public void ServeBall()
        {
            Vector3 myPos = transform.position;
            Side serveSide = myPos.x > 0 ? Side.Right : Side.Left;
            float sideOffset = myPos.x > 0 ? -MissSwingDist : MissSwingDist;
            
            Vector3 serveTarget = new Vector3(myPos.x + sideOffset, 1, myPos.z);
            _ball.Serve(serveTarget);
            
            Animator.Swing(serveSide, serveSide, 0f);
        }

        public void CheckBallTrajectory(Trajectory trajectory)
        {
            // Trajectory targets other than Player and Opponent are ignored.
            switch (trajectory.Target)
            {
                case BallTargeting.Player:
                    MoveToNeutralPos(SlowReactionTime);
                    break;
                case BallTargeting.Opponent:
                    MoveToHitBall();
                    break;
            }
        }

        /// <summary>
        /// Does nothing until a swing is armed, a trajectory exists that is not aimed at the
        /// player, and the ball's Z has reached the opponent's Z plus _nextSwingDist.
        /// </summary>
        public void ReactToBall()
        {
            if (!_swingReady)
            {
                return;
            }
            
            if (_trajectoryController.CurrentTrajectory == null)
            {
                return;
            }

            if (_trajectoryController.CurrentTrajectory.Target == BallTargeting.Player)
            {
                return;
            }
            
            // Example: with the opponent at z = 10 and an offset of -0.2, the swing fires once the
            // ball's z reaches 9.8.
            if (_ball.transform.position.z < transform.position.z + _nextSwingDist)
            {
                return;
            }
            
            Vector3 swingPosition = _swingController.GetSwingPosition(_currentSwingSide, transform.position);
            float sideAccuracy = _swingController.GetSideAccuracy(swingPosition);
            
            Animator.Swing(_currentSwingSide, _currentSwingSide, sideAccuracy);
            _swingReady = false;
        }

        public void ReadyForServe(Side serveSide)
        {
            Animator.SetReady(serveSide, serveSide, true);
        }

        private bool ShouldHitBall()
        {
            return Random.Range(0f, 1f) > GetChanceToMiss();
        }
        
        /// <summary>
        /// Miss chance grows with the volley's hit count and reaches its cap at 10 hits. The cap
        /// falls from 0.07 to 0.01 as difficulty rises. At DifficultyFactor 0.5 with 5 hits, the
        /// cap is 0.04 and the chance is 0.5 × 0.04 = 0.02. With 0 hits the chance is 0, so the
        /// first return never misses.
        /// </summary>
        private float GetChanceToMiss()
        {
            float maxVal = Mathf.Lerp(MaxChanceToMiss, MinChanceToMiss, DifficultyFactor);

            return Mathf.Clamp01((float) _ball.HitsThisVolley / NumHitsForMaxMissChance) * maxVal;
        }
        
        private void OnDrawGizmos()
        {
            Gizmos.DrawIcon(transform.position + Vector3.up * 0.5f, "avatar", true, Color.red);
        }
    }
}
