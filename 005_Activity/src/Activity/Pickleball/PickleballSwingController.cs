/*
 * Decides whether and how a swing hits the ball, for the user or the opponent depending on _owner.
 * Awake builds left and right HitBounds, mirrored for the opponent. Update refreshes each side's
 * trigger state every frame, and PickleballPlayerController reads those states as swing input.
 * SwingOnSide checks turn and range, then derives accuracy from the ball's predicted x at swing
 * depth and a lob amount from its depth. It classifies the hit, lowers accuracy for seated users,
 * calls Ball.HitBall and raises OnSwingSuccess.
 */
using Activity.Pickleball.Leaderboard;
using System;
using DG.Tweening;
using General;
using General.Attributes;
using General.Globals;
using InputValvotix;
using InputValvotix.Skeleton;
using UnityEngine;
using Globals = General.Globals;


namespace Activity.Pickleball
{
    public class PickleballSwingController : ValvotixMonoBehaviour
    {
        [FindInScene]
        private PickleballController _gameController;
        
        [SerializeField]
        private Ball _ball;

        /// <summary>
        /// Which target this controller swings for; it sets the sign mirroring and the turn that
        /// SwingOnSide accepts.
        /// </summary>
        [SerializeField]
        private BallTargeting _owner;

        #region Hit Zone Properties

        [Header("Hit Zone Properties")]
        [SerializeField]
        private float _sideHitOffset = 0.65f;
        [SerializeField]
        private float _outerSideLimit = 0.4f;
        [SerializeField]
        private float _innerSideLimit = 0.8f;
        [SerializeField]
        private float _forwardLimit = .85f;
        [SerializeField]
        private float _backwardLimit = .55f;

        private HitBounds _leftBounds;
        private HitBounds _rightBounds;

        public BallTriggerState LeftBallTrigger => _leftBounds.BallTriggerState;
        public BallTriggerState RightBallTrigger => _rightBounds.BallTriggerState;

        public float SideHitOffset => _sideHitOffset;
        public float ForwardLimit => _forwardLimit;
        public float BackwardLimit => _backwardLimit;
        
        /// <summary>
        /// Horizontal distance that maps to the ends of the 0..1 range in GetSideAccuracy and
        /// GetSideDistFromBall.
        /// </summary>
        private const float MaxDistFromCenter = 0.45f;
        /// <summary>
        /// Depths in front of and behind the owner that map to a timing value of 1 in GetLobAmount.
        /// </summary>
        public const float MaxForwardDist = 0.9f;
        public const float MaxBackwardDist = 0.3f;
        #endregion

        #region Sweet Spots

        [Header("Sweet Spots")]
        [SerializeField] 
        private bool _canHitSweetSpots;
        
        [SerializeField] 
        private AnimationCurve _distSweetSpotCurve = new AnimationCurve();
        
        [SerializeField] 
        private AnimationCurve _timingSweetSpotCurve = new AnimationCurve();
        
        /// <summary>
        /// A Super hit needs accuracy above 0.875 and lob below 0.15; a Good hit needs accuracy
        /// above 0.725 and lob below 0.3.
        /// </summary>
        private const float SideSuperHitCutoff = 0.875F;
        private const float LobSuperHitCutoff = 0.15f;
        private const float SideGoodHitCutoff = 0.725f;
        private const float LobGoodHitCutoff = 0.3f;

        /// <summary>
        /// Seated accuracy loss is drawn from 0 up to a limit. The limit falls from 0.75 on the
        /// first hit of a volley to 0.20 from the 14th hit on.
        /// </summary>
        private const float NumHitsForMaxAccuracy = 14f; 
        private const float MaxAccuracyVariability = 0.20f; 
        private const float MinAccuracyVariability = 0.75f; 
        #endregion

        [SerializeField]
        private bool _debug;

        #region Events

        /// <summary>
        /// Arguments are the swing side, the final accuracy and 1 minus the lob amount.
        /// </summary>
        public Action<Globals.Side, float, float> OnSwingSuccess;

        #endregion

        protected override void Awake()
        {
            base.Awake();
            // For the player, the left bounds are outer -0.4, inner +0.8, forward +0.85 and back
            // -0.55 with the defaults. The opponent faces the other way, so each sign flips.
            bool isPlayer = _owner == BallTargeting.Player;
            float forward = isPlayer ? _forwardLimit : -_forwardLimit;
            float back = isPlayer ? -_backwardLimit : _backwardLimit;
            float outerLeft = isPlayer ? -_outerSideLimit : _outerSideLimit;
            float innerLeft = isPlayer ? _innerSideLimit : -_innerSideLimit;
            _leftBounds = new HitBounds(outerLeft, innerLeft, forward, back);
            
            float outerRight = isPlayer ? _outerSideLimit : -_outerSideLimit;
            float innerRight = isPlayer ? -_innerSideLimit : _innerSideLimit;
            _rightBounds = new HitBounds(outerRight, innerRight, forward, back);
        }

        private void Update()
        {
            Vector3 playerTransform = transform.position;
            // Both swing positions are recomputed every frame from the current transform, so the
            // trigger states follow the owner's movement.
            var leftHitBox = GetSwingPosition(Globals.Side.Left, playerTransform);
            var rightHitBox = GetSwingPosition(Globals.Side.Right, playerTransform);

            _leftBounds.UpdateBallTriggerState(leftHitBox, _ball);
            _rightBounds.UpdateBallTriggerState(rightHitBox, _ball);
        }
        
        public void SwingOnSide(Globals.Side side)
        {
            // A swing counts only when the ball is heading to this owner and the chosen side's
            // trigger state is not Outside; otherwise nothing happens and no event fires.
            if (_ball.CurrentTarget != _owner)
                return;
            if (!BallInRange(side))
                return;
            GetHitDetails(side, out float accuracy, out float lobAmnt, out HitType hitType);
            if (_owner == BallTargeting.Player 
                && _gameController.IsSitting)
                accuracy = GetAccuracyForSeatedMode(accuracy);
            
            _ball.HitBall(accuracy, lobAmnt, hitType);

            // Example: a lob amount of 0.2 reports a tracking accuracy of 0.8.
            var trackingAccuracy = 1 - lobAmnt;
            OnSwingSuccess?.Invoke(side, accuracy, trackingAccuracy);
        }

        public Vector3 GetSwingPosition(Globals.Side side, Vector3 pos)
        {
            // Player swing positions sit at +offset on the right and -offset on the left; the
            // opponent's are swapped, so "left" still means the user's left.
            if (_owner == BallTargeting.Player)
                pos.x = side == Globals.Side.Right ? pos.x + _sideHitOffset : pos.x - _sideHitOffset;
            else // Make left correspond to User's left for opponent too (Also to be able to limit hit to opponent's side)
                pos.x = side == Globals.Side.Right ? pos.x - _sideHitOffset : pos.x + _sideHitOffset;
            
            return pos;
        }
        
        void GetHitDetails(Globals.Side side, out float accuracy, out float lobAmnt, out HitType hitType)
        {
            Vector3 swingPosition = GetSwingPosition(side, transform.position);
            accuracy = GetSideAccuracy(swingPosition); 
            lobAmnt = GetLobAmount(); 
            hitType = GetHitType(accuracy, lobAmnt);
        }

        public float GetSideDistFromBall(Globals.Side side)
        {
            var swingPosition = GetSwingPosition(side, transform.position);
            var toBall = (_ball.transform.position - swingPosition);
            
            // Example: the ball 0.225 units from a left swing position gives 0.5. It becomes -0.5
            // when the ball is at a greater x than that swing position; for the right side, the
            // sign flips when the ball is at a smaller x.
            var dist = Mathf.Clamp01(Mathf.Abs(toBall.x) / MaxDistFromCenter);
            if (side == Globals.Side.Left && toBall.x > 0 ||
                side == Globals.Side.Right && toBall.x < 0)
            {
                dist *= -1;
            }
            
            return dist;
        }
        
        public float GetSideAccuracy(Vector3 swingPosition)
        {
            // Without a trajectory there is no predicted x, so accuracy is 0.
            if (_ball.CurrentTrajectory == null)
                return 0f;
            
            // Compares the ball's predicted x at the swing depth with the swing x. Example: a 0.09
            // unit gap gives 0.2 before the curve; with an identity curve, accuracy is 0.8.
            var xPos = Mathf.Clamp01(Mathf.Abs(_ball.CurrentTrajectory.GetXForZ(swingPosition.z) - swingPosition.x) / MaxDistFromCenter);
            xPos = _distSweetSpotCurve.Evaluate(xPos);
            return 1 - xPos;
        }

        float GetAccuracyForSeatedMode(float accuracy)
        {
            // Example: 7 hits this volley gives hitVar 0.5 and a loss of up to 0.475, and the
            // result is clamped at 0.
            var hitVar = Mathf.Clamp01(_ball.HitsThisVolley / NumHitsForMaxAccuracy);
            var diffVar = Mathf.Lerp(MinAccuracyVariability, MaxAccuracyVariability, hitVar);
            return Mathf.Clamp01(accuracy - UnityEngine.Random.Range(0f, diffVar));
        }

        public float GetLobAmount()
        {
            // Example: a ball 0.45 units in front gives a timing value of 0.5, and so does one
            // 0.15 units behind; the curve then turns that value into the lob amount.
            float distFromPos = _ball.transform.position.z - transform.position.z;
            float hitTime =  distFromPos >= 0 ? 
                Mathf.Clamp01(distFromPos / MaxForwardDist) : 
                Mathf.Clamp01(-distFromPos / MaxBackwardDist);

            return _timingSweetSpotCurve.Evaluate(hitTime);
        }
        
        HitType GetHitType(float accuracy, float lobAmnt)
        {
            HitType result = HitType.Normal;
            // Without sweet spots, every hit is Normal.
            if (_canHitSweetSpots)
            {
                if (accuracy > SideSuperHitCutoff && lobAmnt < LobSuperHitCutoff)
                    result = HitType.Super;
                else if (accuracy > SideGoodHitCutoff && lobAmnt < LobGoodHitCutoff)
                    result = HitType.Good;
            }
            return result;
        }

        private bool BallInRange(Globals.Side side) =>
            (side == Globals.Side.Left ? _leftBounds : _rightBounds).BallTriggerState != BallTriggerState.Outside;
    
        public bool GetIsNearBallIntercept()
        {
            if (_ball.CurrentTrajectory == null)
                return false;
            
            Vector3 interceptPoint = _ball.CurrentTrajectory.InterceptPoint;
            // With the default offset of 0.65, the margin is 0.8 units.
            return Mathf.Abs(transform.position.x - interceptPoint.x) < SideHitOffset + LobSuperHitCutoff;
        }

        public bool GetIsBallBehindHitZone()
        {
            // Behind means a smaller z for the player and a larger z for the opponent, measured
            // past the backward limit.
            if (_owner == BallTargeting.Player)
                return _ball.transform.position.z < transform.position.z - _backwardLimit;
            
            return _ball.transform.position.z > transform.position.z + _backwardLimit;
        }

        private void OnDrawGizmos()
        {
            bool isPlayer = _owner == BallTargeting.Player;

            // Right hitbox
            Gizmos.color = new Color(0, 0, 1, .5F);
            Vector3 rightHitBox = GetSwingPosition(Globals.Side.Right, transform.position);
            rightHitBox.y = 1;
            
            // While playing, the runtime bounds are drawn; in the editor the serialized limits are
            // used. Abs removes the sign mirroring, and the isPlayer checks below reapply
            // direction.
            var innerSide = Mathf.Abs(Application.isPlaying ? _rightBounds.InnerSideLimit : _innerSideLimit);
            var outerSide = Mathf.Abs(Application.isPlaying ? _rightBounds.OuterSideLimit : _outerSideLimit);
            var back = Mathf.Abs(Application.isPlaying ? _rightBounds.BackwardLimit : _backwardLimit);
            var forward = Mathf.Abs(Application.isPlaying ? _rightBounds.ForwardLimit : _forwardLimit);
            
            // The opponent's marker x is mirrored across zero before the limit markers are placed.
            if (isPlayer == false)
                rightHitBox.x *= -1;
            
            Vector3 lPos = isPlayer ? rightHitBox + new Vector3(outerSide, 0f, 0f)
                : rightHitBox - new Vector3(outerSide, 0f, 0f);
            Vector3 rPos = isPlayer ? rightHitBox - new Vector3(innerSide, 0f, 0f)
                : rightHitBox + new Vector3(innerSide, 0f, 0f);
            
            Vector3 fPos = isPlayer ? rightHitBox + new Vector3(0f, 0f, forward)
                : rightHitBox - new Vector3(0f, 0f, forward);
            Vector3 bPos = isPlayer ? rightHitBox - new Vector3(0f, 0f, back)
                : rightHitBox + new Vector3(0f, 0f, back);
            
            Gizmos.DrawSphere(rightHitBox, 0.05f);
            Gizmos.DrawSphere(rPos, 0.025f);
            Gizmos.DrawSphere(lPos, 0.025f);
            Gizmos.DrawSphere(fPos, 0.025f);
            Gizmos.DrawSphere(bPos, 0.025f);
            Gizmos.DrawLine(rPos, lPos);
            Gizmos.DrawLine(fPos, bPos);

            // Left hitbox
            Gizmos.color = new Color(0, 1, 0, .5F);
            Vector3 leftHitBox = GetSwingPosition(Globals.Side.Left, transform.position);
            leftHitBox.y = 1;
            
            innerSide = Mathf.Abs(Application.isPlaying ? _leftBounds.InnerSideLimit : _innerSideLimit);
            outerSide = Mathf.Abs(Application.isPlaying ? _leftBounds.OuterSideLimit : _outerSideLimit);
            back = Mathf.Abs(Application.isPlaying ? _leftBounds.BackwardLimit : _backwardLimit);
            forward = Mathf.Abs(Application.isPlaying ? _leftBounds.ForwardLimit : _forwardLimit);
            
            if (isPlayer == false)
                leftHitBox.x *= -1;
            
            lPos = isPlayer ? leftHitBox - new Vector3(outerSide, 0f, 0f)
                : leftHitBox + new Vector3(outerSide, 0f, 0f);
            rPos = isPlayer ? leftHitBox + new Vector3(innerSide, 0f, 0f)
                : leftHitBox - new Vector3(innerSide, 0f, 0f);

            fPos = isPlayer ? leftHitBox + new Vector3(0f, 0f, forward)
                : leftHitBox - new Vector3(0f, 0f, forward);
            bPos = isPlayer ? leftHitBox - new Vector3(0f, 0f, back)
                : leftHitBox + new Vector3(0f, 0f, back);
            
            Gizmos.DrawSphere(leftHitBox, 0.05f);
            Gizmos.DrawSphere(rPos, 0.025f);
            Gizmos.DrawSphere(lPos, 0.025f);
            Gizmos.DrawSphere(fPos, 0.025f);
            Gizmos.DrawSphere(bPos, 0.025f);
            Gizmos.DrawLine(rPos, lPos);
            Gizmos.DrawLine(fPos, bPos);
        }

        /// <summary>
        /// Rebuilds both bounds with the player-side signs used in Awake and keeps the serialized
        /// forward limit; the backward limit is given as a positive distance and stored as
        /// negative.
        /// </summary>
        public void SetDebugSize(float outerLimit, float innerLimit, float bwdLimit)
        {
            float forward = _forwardLimit;
            float back = -bwdLimit;
            float outerLeft = -outerLimit;
            float innerLeft = innerLimit;
            _leftBounds = new HitBounds(outerLeft, innerLeft, forward, back);
            
            float outerRight = outerLimit;
            float innerRight = -innerLimit;
            _rightBounds = new HitBounds(outerRight, innerRight, forward, back);
        }
    }
}
