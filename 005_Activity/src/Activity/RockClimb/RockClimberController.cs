/*
 * Drives a rock-climbing avatar each frame from tracked body input. In LateUpdate it either keeps
 * the body on the current ledge or moves it up a climbing region, then handles hops between ledges
 * and the reach prompt. Climb regions register a target ledge in a dictionary, and the best-scored
 * entry becomes the reachable ledge; a hand-reach event from the prompt starts or advances a
 * climb. Changing CurrentLedge raises LedgeChangedEvent, and the ledge left behind is scored by
 * the height gained since the last transition. Wobbling past a fall-off edge or being hit by a
 * falling rock knocks the climber down, and a rock hit also starts a two-second invincibility
 * window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Activity.General.Reminders;
using Activity.RockClimb;
using Activity.RockClimbing.Controllers;
using Activity.RockClimbing.Gameplay;
using General;
using General.Attributes;
using General.Avatars;
using General.Globals;
using static General.Utilities.GameMath;
using InputValvotix;
using UnityEngine;
using Globals = General.Globals;

namespace Activity.RockClimb
{
    public class RockClimberController : ValvotixMonoBehaviour
    {
        
        #region Declarations

        /// <summary>
        /// Each event starts with an empty handler so it can be invoked without a null check;
        /// ClimberMovedEvent receives the old and new position from MoveBody, with the Vector3
        /// values converted implicitly to Vector2, which drops z.
        /// </summary>
        public event Action<Vector2, Vector2> ClimberMovedEvent = (x, y) => { };
        public event Action ClimbingLadderStartEvent = () => { };
        public event Action ZiplineTakenEvent = () => { };
        public event Action ZiplineEndedEvent = () => { };
        public event Action<MovingPlatform> ElevatorTakenEvent = x => { };
        public event Action<Ledge> LedgeChangedEvent = x => { };

        [Header("Gameplay Settings")]
        [SerializeField] private float _characterOffset = -0.2f;

        [FindInScene] private RockClimbActivityController _gameControl;
        [FindInScene] private RockClimbScoreManager _scoreManager;
        [FindInScene] private MoveBackPrompt _moveBackReminder;
        [FindInScene] private ReachClimb _reachClimbPrompt;
        
        [GetComponent] private LedgeTraverser _ledgeTraverser;
        [GetComponent] private ClimbingTraverser _climbingTraverser;

        [GetComponent] private RockClimberVisualController _visualController;
        [GetComponent] private Rigidbody _rigidBody;

        [Header("Fill these manually")]
        [SerializeField] private ExternalCollision _obstacleCollider;

        private Ledge _currentLedge;

        /// <summary>
        /// While false, LateUpdate does nothing and obstacle hits are ignored.
        /// </summary>
        public bool InputOn = true;
        /// <summary>
        /// LateUpdate only reaches HandleLedgeTraversal when control input is accepted, so hops
        /// between ledges stay disabled until SetCanClimbActive sets this.
        /// </summary>
        private bool _canClimb;
        /// <summary>
        /// When set, new ledge registrations are refused, ClimbUp does nothing, and
        /// HandleLedgeTraversal stops toggling the reach prompt.
        /// </summary>
        public bool ReachActionOverride;
        /// <summary>
        /// Maximum speed in units per second for non-teleport moves; at a smoothed frame time of
        /// about 0.0167 s this allows roughly 0.27 units per frame.
        /// </summary>
        private readonly float _maxMovementDistanceDelta = 16;
        private PlayerAvatarManager _avatarManager;
        private const float InvincibleTime = 2;
        private float _invincibleTimer;

        /// <summary>
        /// Baseline altitude for FinishLedge: the height scored for a ledge is the current y minus
        /// this value.
        /// </summary>
        private float _altAtLastLedgeTransition;

        //Climbing Variables
        private ClimbRegion _climbableRegion;
        /// <summary>
        /// Snapshots of the region and ledge taken when a climb starts, so later changes in
        /// registrations do not switch the target mid-climb.
        /// </summary>
        private Ledge _reachableLedge;

        //Wobble
        private float _wobbleStartTime;
        /// <summary>
        /// Seconds the body must stay past the edge threshold before wobbling starts.
        /// </summary>
        private readonly float _wobbleDelay = 0.7f;
        private bool _preWobble;

        #endregion

        #region Properties

        public ReachClimb ReachClimbPrompt => _reachClimbPrompt;

        public Vector3 Position => transform.position;

        public AnimatorIKController IKController => _visualController.IKController;

        /// <summary>
        /// The setter raises LedgeChangedEvent on every assignment, including when the same ledge
        /// is assigned again.
        /// </summary>
        public Ledge CurrentLedge
        {
            get => _currentLedge;
            private set
            {
                _currentLedge = value;
                LedgeChangedEvent.Invoke(value);
            }
        }

        public CharacterRig Character { get; private set; }
        public Animator ClimbAnimator { get; private set; }

        public LateralBodyMappingInput LateralBodyInputMapper { get; private set; }

        #endregion

        #region Awake/Start

        /// <summary>
        /// The avatar manager is initialized before the rig and animator are looked up under it;
        /// the reach prompt and obstacle trigger subscriptions are made here, once per instance.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            LateralBodyInputMapper = new LateralBodyMappingInput();
            _avatarManager = GetComponentInChildren<PlayerAvatarManager>();
            _avatarManager.Initialize();

            Character = _avatarManager.GetComponentInChildren<CharacterRig>();
            ClimbAnimator = _avatarManager.GetComponentInChildren<Animator>();

            ConnectToReachPrompt();

            _obstacleCollider.OnTriggerEnterEvent += ObstacleColliderTriggered;
            InputOn = true;
        }

        /// <summary>
        /// Hooks the traverser's ClimbingEvent and hides the reach prompt until a ledge becomes
        /// reachable.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            _climbingTraverser.ClimbingEvent += AscendingClimbingRegion;

            DetectReaches(false);
        }

        private void LateUpdate()
        {
            // Nothing moves while falling, while input is off, or before any ledge has been
            // assigned.
            if (_visualController.IsFalling || !InputOn || !_currentLedge) return;
            // Without a connected sensor and an active pose, or while paused, finished or not
            // accepting control, the body still follows its ledge (centered when control is not
            // accepted) and the feet are placed, but traversal and the invincibility countdown are
            // skipped.
            if (!Singleton<InputManager>.Instance.Sensor.IsConnected || !Singleton<InputManager>.Instance.Sensor.HasActivePose ||
                Singleton<GameTimeHelper>.Instance.Paused || _gameControl.Finished || !_gameControl.CanAcceptControlInput)
            {
                PlaceBodyOnLedge();
                _visualController.PlaceFeetOnLedge(transform.position);
                return;
            }

            _visualController.AlignCharacterArmsWithSkeleton();

            // Ledge mode and climbing mode use different placement; feet are only pinned to the
            // ledge outside a climb, and foot IK is turned off while climbing.
            if (!IsClimbing)
            {
                PlaceBodyOnLedge();
            }
            else
            {
                PlaceBodyOnClimbingRegion();
            }

            if (!IsClimbing)
            {
                _visualController.PlaceFeetOnLedge(transform.position);
            }
            else
            {
                _visualController.SetFootIKTracking(false);
            }

            if (!IsClimbing)
            {
                // Hops to other ledges are only evaluated while standing on a ledge.
                HandleLedgeTraversal();
            }

            CheckInvincibleTimer();
        }

        #endregion

        #region Climbing

        public void DetectReaches(bool state)
        {
            _reachClimbPrompt.SetActive(state);
        }

        #endregion

        /// <summary>
        /// Calculate which ledge we should be on, accounting for player input and collision considerations.
        /// </summary>
        private void CalculateBodyReferences()
        {
            // Reads the filtered skeleton once per placement; the too-close flag and side-step
            // metric both come from this interpretation.
            LateralBodyInputMapper.Interpret(Singleton<InputManager>.Instance.SkeletonFiltered);
            CheckIsUserTooClose(LateralBodyInputMapper);
            if (_gameControl.IsInGame)
            {
                FigureOutSideStepAmountForMetrics();
            }
        }

        private void CheckIsUserTooClose(LateralBodyMappingInput input)
        {
            _moveBackReminder.PlayerTooClose = !input.HipConfidenceValid;
        }

        private void FigureOutSideStepAmountForMetrics()
        {
            // The raw lateral delta is scaled by Lerp(2, 0.3, shoulderLength), which clamps to
            // that range: a shoulder length of 0.5 gives 1.15, so an xDelta of 0.4 reports 0.46.
            var coinSideStepDistanceRaw = LateralBodyInputMapper.xDelta;
            var lowerBound = .3f;
            var upperBound = 2;
            var shoulderLength = LateralBodyInputMapper.GetShoulderLength();
            var maxDistanceKnob = Mathf.Lerp(upperBound, lowerBound, shoulderLength);
            var finalSideStepDistance = coinSideStepDistanceRaw * maxDistanceKnob;
            _gameControl.RockClimbMetricManager.ReportSideStepDistance(finalSideStepDistance);
        }

        /// <summary>
        /// Places the body in between the left and right ledges.
        /// </summary>
        private void PlaceBodyOnLedge(bool teleport = false)
        {
            CalculateBodyReferences();
            // A zero input makes the traverser return the ledge center.
            var input = _gameControl.CanAcceptControlInput
                ? LateralBodyInputMapper.BodyCenter
                : Vector2.zero; // if we don't expect control input, then go to center
            var dest = _ledgeTraverser.TraverseWithinLedge(CurrentLedge, input, LateralBodyInputMapper.MapLateralOutput);
            dest += _characterOffset * Vector3.up;
            MoveBody(dest, teleport);
            HandleWobbling();
        }

        private void PlaceBodyOnClimbingRegion(bool teleport = false)
        {
            // The region is captured before input is read; the rest of the method also uses the
            // snapshot taken at climb start.
            var climbingRegion = _climbableRegion;
            CalculateBodyReferences();
            var input = LateralBodyInputMapper.BodyCenter;
            var destination = _climbingTraverser.TraverseWithinClimbingRegion(climbingRegion,
                _reachableLedge, CurrentLedge, input, _characterOffset);
            MoveBody(destination, teleport);
            // The head is approximated as one unit above the body origin for the near-top test.
            var headPos = transform.position + Vector3.up;
            // On reaching the top, the climb ends, progress resets, the body moves to the region's
            // target ledge without a hop, the climb-up animation gets RegisterCurrentAltitude as
            // its callback, and the ladder is scored.
            if (_climbingTraverser.CheckIfNearTop(headPos, _reachableLedge, climbingRegion))
            {
                DetectReaches(false);
                IsClimbing = false;
                _visualController.EndClimbing();
                _climbingTraverser.ResetClimbProgress();
                ClimbToLedge(_climbableRegion.TargetLedge);
                _visualController.ClimbUp(_climbableRegion.TargetLedge, RegisterCurrentAltitude);

                _scoreManager.ScoreLadder();
            }
            else
            {
                // Below the top the prompt stays on, so each further hand reach advances the climb
                // through ClimbUp.
                DetectReaches(true);
            }
        }


        /// <summary>
        /// Animate the movement from one position to another in a fixed way
        /// </summary>
        /// <param name="destination"></param>
        /// <param name="teleport"></param>
        private void MoveBody(Vector3 destination, bool teleport)
        {
            // The rigidbody position is set directly rather than moved by physics, and listeners
            // get both endpoints of the step.
            var src = transform.position;
            var dest = GetBodyMoveDestination(destination, teleport);
            _rigidBody.position = dest;
            ClimberMovedEvent(src, dest);
        }

        private Vector3 GetBodyMoveDestination(Vector3 destination, bool teleport)
        {
            var dest = destination;
            if (!teleport)
            {
                // MoveTowards caps the step and never overshoots; teleport skips the cap and jumps
                // straight to the destination.
                dest = Vector3.MoveTowards(transform.position, destination,
                    _maxMovementDistanceDelta * Time.smoothDeltaTime);
            }

            return dest;
        }

        private void HandleLedgeTraversal()
        {
            if (!_canClimb && _gameControl.CanAcceptControlInput)
                return;
            // A null result means the lateral input did not carry the body onto another ledge.
            var nextLedge = _ledgeTraverser.TraverseBetweenLedges(CurrentLedge, LateralBodyInputMapper.xDelta);
            if (nextLedge != null)
            {
                ClimbToLedge(nextLedge, true);
            }

            // ReachableLedge recomputes the closest entry on each access, so the prompt follows
            // registrations as they change.
            if (ReachableLedge != null)
            {
                if (ReachActionOverride) return;
                DetectReaches(true);
            }
            else
            {
                if (ReachActionOverride) return;
                DetectReaches(false);
            }
        }

        public void SetCanClimbActive()
        {
            _canClimb = true;
        }

        /// <summary>
        /// Both properties rescan the dictionary on every access; with no registrations the default
        /// pair makes both null.
        /// </summary>
        public Ledge ReachableLedge => GetClosestReachableLedge().Value;
        public ClimbRegion ClimbableRegion => GetClosestReachableLedge().Key;

        private readonly Dictionary<ClimbRegion, Ledge> _reachableLedges =
            new Dictionary<ClimbRegion, Ledge>();

        /// <summary>
        /// One ledge per region: a second registration for the same region returns false and keeps
        /// the first ledge.
        /// </summary>
        public bool RegisterLedgeForReaching(ClimbRegion registerer, Ledge l)
        {
            if (ReachActionOverride) return false;
            if (_reachableLedges.ContainsKey(registerer))
            {
                return false;
            }

            _reachableLedges.Add(registerer, l);
            return true;
        }

        /// <summary>
        /// Removal is by region key only; unknown regions are ignored.
        /// </summary>
        public void UnRegisterLedgeForReaching(ClimbRegion registerer, Ledge l)
        {
            if (!_reachableLedges.ContainsKey(registerer))
            {
                return;
            }

            _reachableLedges.Remove(registerer);
        }

        public KeyValuePair<ClimbRegion, Ledge>
            GetClosestReachableLedge() //for situations where a ledge is underneath another and this/that ledge is clostest
        {
            
            // Each region whose target ledge is not the current one is scored as 10000 minus the
            // horizontal distance plus how far the ledge's closest point lies above the climber. A
            // ledge 1 unit to the side and 2 units above scores 10001, which beats one 0.5 to the
            // side and 1 below at 9998.5. Ties keep the entry iterated first, and a score must
            // exceed 0 to be picked.
            if (_reachableLedges.Count == 0)
            {
                return new KeyValuePair<ClimbRegion, Ledge>();
            }

            float
                valueToBeat = 0; // This value is used to determine the next ledge true to its name 
            var useLedge = new KeyValuePair<ClimbRegion, Ledge>();

            foreach (var data in _reachableLedges)
            {
                if(data.Value==null)
                    Debug.Log("NULL LEDGE: " + data.Key, data.Key);
                if (data.Key.TargetLedge == _currentLedge) continue;
                var closestPoint = data.Value.GetClosestPoint(Position);
                var distance = Position - closestPoint;
                var horiDistance = Mathf.Abs(distance.x);
                var vertDistance = 10000 - horiDistance;
                var heightReduction = -distance.y;
                var heightWeightedDistance = vertDistance + heightReduction;
                if (heightWeightedDistance > valueToBeat)
                {
                    valueToBeat = heightWeightedDistance;
                    useLedge = new KeyValuePair<ClimbRegion, Ledge>(data.Key, data.Value);
                }
            }

            return useLedge;
        }

        #region Climbing

        private void ConnectToReachPrompt()
        {
            // Each hand reach reported by the prompt either starts a climb or advances the one in
            // progress.
            _reachClimbPrompt.HandReachedEvent += ClimbUp;
        }

        public bool IsClimbing { get; private set; }

        private void ClimbUp()
        {
            if (ReachActionOverride) return;
            // During a climb each reach adds progress. Otherwise, if a region is reachable, the
            // climb starts with snapshots of the region and ledge, and the ledge being left is
            // scored.
            if (IsClimbing)
            {
                _climbingTraverser.ClimbUpProgressively();
            }
            else if (ClimbableRegion && !IsClimbing)
            {
                IsClimbing = true;
                _visualController.BeginClimbing();
                _climbingTraverser.ResetClimbProgress();
                _climbableRegion = ClimbableRegion;
                _reachableLedge = ReachableLedge;
                _climbingTraverser.StartClimbing();
                ClimbingLadderStartEvent();
                FinishLedge(CurrentLedge);
            }
        }

        #endregion


        public void ClimbToLedge(Ledge l, bool hop = false, bool teleport = false)
        {
            // The ledge must be non-null because its name is read first. Focus moves from the old
            // ledge to the new one, and a hop reparents the avatar under this object and runs the
            // hop animation. In game, a successful climb is reported and the old ledge is scored.
            Ledge oldLedge = null;
            Debug.Log("Climbing To: " + l.name, l.gameObject);
            if (CurrentLedge != null)
            {
                oldLedge = CurrentLedge;
                oldLedge.Focused = false;
            }

            CurrentLedge = l;
            CurrentLedge.Focused = true;
         

            if (hop)
            {
                _avatarManager.transform.SetParent(transform);
                StartCoroutine(_visualController.HopRoutine());
            }

            PlaceBodyOnLedge(teleport);
            if (_gameControl.IsInGame)
            {
                _gameControl.RockClimbMessageManager.RegisterLedgeClimbResult(true);
                FinishLedge(oldLedge);
            }
        }

        private void FinishLedge(Ledge ledge)
        {
            // Example: last transition at y 3 and now at 5.5 scores 2.5, then the baseline becomes
            // 5.5.
            var height = transform.position.y - _altAtLastLedgeTransition;
            RegisterCurrentAltitude();

            _scoreManager.ScoreLedge(ledge, height);
        }

        private void RegisterCurrentAltitude()
        {
            _altAtLastLedgeTransition = transform.position.y;
        }

        private void AscendingClimbingRegion()
        {
            // Raised by the climbing traverser on each ascent step, which feeds the arm-raise
            // metric and the climb animation.
            _gameControl.RockClimbMetricManager.ReportArmRaise();
            _visualController.ClimbMore();
        }

        private void HandleWobbling()
        {
            if (_gameControl.Finished) return;
            // BodyCenter.x * 0.5 + 0.5 maps -1..1 onto 0..1 along the chunk; y and z are replaced
            // with the climber's, so only the lateral position matters for the edge test.
            if (CurrentLedge.CanFallOff)
            {
                var chunkPosNorm = CurrentLedge.GetComponentInParent<LevelChunk>()
                    .GetPositionAlongChunk(LateralBodyInputMapper.BodyCenter.x * 0.5f + 0.5f);
                chunkPosNorm.y = Position.y;
                chunkPosNorm.z = Position.z;
                CurrentLedge.GetClosestPoint(chunkPosNorm, out var closestPoint);
                var xDistAbs = Mathf.Abs(closestPoint.x);
                float closeToFallDistThreshold = .3f; // if we're close to the edge, go into pre-fall
                // Beyond 0.3 on either side, a timer starts on the first frame; after 0.7 s
                // wobbling runs each frame until UpdateWobbleState returns true. That triggers the
                // fall, records a failed climb and tells the ledge which side was left. Returning
                // inside the threshold cancels the timer.
                if (xDistAbs > closeToFallDistThreshold)
                {
                    var sideDir = closestPoint.x > 0 ? Globals.Side.Right : Globals.Side.Left;
                    // Sides the ledge does not allow falling from leave the wobble state
                    // unchanged.
                    if (!CurrentLedge.CanFallOffSide(sideDir)) return;
                    if (!_preWobble)
                    {
                        _preWobble = true;
                        _wobbleStartTime = Time.time;
                    }

                    if (_preWobble && Time.time - _wobbleStartTime > _wobbleDelay)
                    {
                        _visualController.StartWobbling(closestPoint.x);
                        if (_visualController.UpdateWobbleState(closestPoint.x))
                        {
                            _visualController.StopWobbling();
                            _visualController.FallDown(3.0f);
                            _gameControl.RockClimbMessageManager.RegisterLedgeClimbResult(false);
                            _preWobble = false;
                            CurrentLedge.ReportPlayerFellOff(sideDir);
                        }
                    }
                }
                else
                {
                    _preWobble = false;
                    _visualController.StopWobbling();
                }
            }
            else
            {
                _visualController.StopWobbling();
            }
        }

        private void ObstacleColliderTriggered(Collider other, GameObject obj)
        {
            // A hit is ignored when finished, input is off, already falling or invincible;
            // otherwise the rock is destroyed and the climber falls and becomes invincible.
            if (_gameControl.Finished) return;
            if (!InputOn) return;
            if (_visualController.IsFalling) return;
            if (IsInvincible) return;
            var collidingWith = other.GetComponent<FallingRock>();
            if (collidingWith != null)
            {
                collidingWith.DestroyObstacle(true);
                _visualController.FallDown(3);
                MakeInvincible();
            }
        }

        public void MakeInvincible()
        {
            // Starts a 2-second window, reduced by frame time only on frames where LateUpdate
            // reaches CheckInvincibleTimer; at 60 fps that is about 120 such frames.
            _invincibleTimer = InvincibleTime;
        }

        public bool IsInvincible => _invincibleTimer > 0;

        private void CheckInvincibleTimer()
        {
            if (_invincibleTimer > 0)
            {
                _invincibleTimer -= Time.deltaTime;
            }
        }

        public void TakingZipline()
        {
            ZiplineTakenEvent?.Invoke();
        }

        public void EndedZipline()
        {
            ZiplineEndedEvent?.Invoke();
        }

        /// <summary>
        /// Passes the platform taken to ElevatorTakenEvent listeners; this and the zipline methods
        /// only raise events.
        /// </summary>
        public void TakingElevator(MovingPlatform platform)
        {
            ElevatorTakenEvent(platform);
        }
    }
}
