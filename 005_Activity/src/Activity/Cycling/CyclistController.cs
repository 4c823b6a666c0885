/*
 * Moves a cyclist along a Curvy spline cart and keeps its lane, ragdoll and bike state in step.
 * Each Update turns pedal input into _velocity, feeds it to the SplineController, adds to
 * TotalDistanceTraveled, reports the move through CyclistMovedEvent and then applies
 * speed-dependent friction. Lane membership (_currentLane, with AttachCyclist/DetachCyclist on the
 * lane) is kept apart from the sideways offset of _cyclistVisual, which is set directly or tweened
 * with DOTween. Prepare must be called once after creation: it hooks the control-point callback
 * that raises NewChunkEnteredEvent, and a frame later it resolves the avatar and ragdoll that
 * KnockOffCyclist and ReAttachCyclist use.
 */
using System;
using System.Collections;
using Activity.Cycling.Controllers;
using Activity.General;
using DG.Tweening;
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Controllers;
using General;
using General.Attributes;
using General.Avatars;
using General.Globals;
using UnityEngine;
using UnityEngine.Events;
// ReSharper disable ArrangeObjectCreationWhenTypeNotEvident

namespace Activity.Cycling
{
    public class CyclistController : ValvotixMonoBehaviour
    {
        /// <summary>
        /// Starting lane, read by Prepare and by the lazy CurrentLane lookup; the populator
        /// overwrites it before placing a cyclist.
        /// </summary>
        [SerializeField] private int _laneIndex = 1;
        [SerializeField] private Transform _cyclistVisual;
        [SerializeField] private Transform _cyclistRoot;
        [SerializeField] private BoxCollider _collider;
        [SerializeField] private float _maxVelocity = 10;
        [SerializeField] private float _gravityScalar = 1;
        /// <summary>
        /// Lower bound applied in CalculateGravity, so with the default of 1 the computed gravity
        /// is never below 1.
        /// </summary>
        [SerializeField] private float _maxBackwardsGravity = 1;
        [SerializeField] private bool _attachToGround = true;

        private PlayerAvatar _playerAvatar;
        private CyclingLevelChunk _currentLevelChunk;

        [FindInScene] private CyclingActivityController _gameControl;
        [GetComponent] private CyclistVisualController _visualController;
        [GetComponent(Mode = GetComponentMode.IncludeChildren)] private CyclingBikeController _bikeController;
        [GetComponent] private CycleInputController _input;
        [GetComponent] private SplineController _splineCart;
        
        private CurvySpline _lastSpline = null;
        
        [GetComponent] private CyclistGrounder _grounder;

        /// <summary>
        /// Grows in Update by velocity × deltaTime; MoveCyclistTo overwrites it when asked to, and
        /// the populator sets it on respawn.
        /// </summary>
        private float _totalDistanceTraveled;
        /// <summary>
        /// Last reported total distance, passed as the 'from' value of CyclistMovedEvent.
        /// </summary>
        private float _previousLocalPosition;

        private Vector3 _previousVisualPosition = Vector3.zero;
        
        private RagdollController _ragdollController;
        /// <summary>
        /// Set by KnockOffCyclist and cleared by ReAttachCyclist; while it is true, Update stops
        /// moving the cyclist.
        /// </summary>
        private bool _isKnockedOff;

        /// <summary>
        /// Friction is interpolated between _staticFriction at speeds up to 1 and _dynamicFriction
        /// at speeds of 12 and above.
        /// </summary>
        private readonly float _dynamicFriction = 2.5f;
        private readonly float _staticFriction = 0.3f;
        private readonly float _dynamicSpeedThreshold = 12;
        private readonly float _staticSpeedThreshold = 1;
        
        private float _velocity;
        [FindInScene] private CyclingLaneController _laneController;
        private CyclingLane _currentLane;
        /// <summary>
        /// Set by MoveTowardsLane after a manual visual move; AlignToCurrentLane only acts while it
        /// is true.
        /// </summary>
        private bool misAligned;
        private readonly float _laneSwitchAnimTime = 1f;
        private Coroutine _switchingLaneRoutine;

        public CyclingActivityController GameControl => _gameControl;
        
        public float Velocity
        {
            get => _velocity;
            set => _velocity = value;
        }

        public CyclingLane CurrentLane
        {
            get
            {
                // When no lane has been assigned yet, the lane is resolved from _laneIndex on
                // first read.
                if (_currentLane == null)
                    _currentLane = LaneController.GetLaneByIndex(_laneIndex);
                return _currentLane;
            }
        }
        
        public int LaneIndex
        {
            get => _laneIndex;
            set => _laneIndex = value;
        }

        public float TotalDistanceTraveled { get => _totalDistanceTraveled; set => _totalDistanceTraveled = value; }
        public float MaxVelocity { get => _maxVelocity; set => _maxVelocity = value; }
        public bool AttachToGround { get => _attachToGround; set => _attachToGround = value; }
        public bool IsKnockedOff => _isKnockedOff;
        public CyclingLaneController LaneController
        {
            get
            {
                // Falls back to a scene search when the injected reference is missing.
                if (_laneController == null)
                    _laneController = FindAnyObjectByType<CyclingLaneController>();
                return _laneController;
            }
        }
        public CyclistVisualController VisualController => _visualController;
        public CyclingBikeController BikeController => _bikeController;
        public Transform CyclistRoot => _cyclistRoot;
        public Transform CyclistVisual => _cyclistVisual;
        public PlayerAvatar Avatar => _playerAvatar;
        public RagdollController RagdollController => _ragdollController;
        public CyclingLevelChunk CurrentLevelChunk => _currentLevelChunk;

        public event Action<CyclistController, float, float> CyclistMovedEvent = (x,y,z) => { };
        public event  Action<PlayerAvatar> PlayerAvatarFoundEvent = (PlayerAvatar pc) => { };
        public event Action<CyclistController> KnockedOffEvent = (c) => {};
        public event Action<CyclingLevelChunk> NewChunkEnteredEvent = (c) => {};
        
        /// <summary>
        /// It saves the cart's spline and position, lets SetLaneSpline attach the lane and offset
        /// the visual (which also moves the cart to the main spline at 0), then restores the saved
        /// spline and position. The net change is to lane state only.
        /// </summary>
        public void Prepare()
        {
            StartCoroutine(DelayedStart());

            _splineCart.OnControlPointReached.AddListener(CyclistSwitchedSplines);
            _currentLevelChunk = _gameControl.LevelGenerator.StartChunk;
            _splineCart.Spline = _currentLevelChunk.RoadSpline;
            CurvySpline oldSpline = _splineCart.Spline;
            float oldPosition = _splineCart.Position;
                
            SetLaneSpline(LaneIndex, _laneController.MainSpline);
                
            _splineCart.Spline = oldSpline;
            _splineCart.Position = oldPosition;
            
        }
        
        private IEnumerator DelayedStart()
        {
            // Avatar lookup waits until the end of the frame. If no avatar is found, no ragdoll is
            // stored and PlayerAvatarFoundEvent is not raised.
            yield return new WaitForEndOfFrame();
            
            _playerAvatar = GetComponentInChildren<PlayerAvatar>();
            if (_playerAvatar != null)
            {
                _ragdollController = _playerAvatar.GetComponentInChildren<RagdollController>();
                // The ragdoll starts disabled and kinematic, so the rider follows the bike until
                // knocked off.
                _ragdollController.DeActivateRagdoll();
                _ragdollController.ActivateKinematic();
                PlayerAvatarFoundEvent(_playerAvatar);
            }
        }
        
        private void Update()
        {
            if (Singleton<GameTimeHelper>.Instance.Paused)
                return;

            // After the finish, the cart is stopped every frame, but _velocity and distance are
            // left as they are.
            if(_gameControl.Finished)
            {
                _splineCart.Speed = 0;
                return;
            }
            
            if (IsKnockedOff)
                return;
            
            if (!_gameControl.IsInGame)
                return;

            float pedalVelocity = GetPedalSpeed();
            // Recovers from backward drift: pedalling above 1 while velocity is negative jumps
            // velocity to 1.5 (static threshold + 0.5) before acceleration is added.
            if (_velocity < 0)
            {
                if (pedalVelocity > 1)
                {
                    _velocity = _staticSpeedThreshold + 0.5f;
                }
            }
            
            // The pedal value acts as acceleration; e.g. pedal 4 at a deltaTime of 0.02 adds 0.08
            // this frame.
            _velocity += pedalVelocity * Time.deltaTime;

            // Keeps max velocity nonzero, matching the guard in GetNormalizedVelocity.
            if (Mathf.Approximately(_maxVelocity, 0))
                _maxVelocity = 0.1f;
            
            GetNormalizedVelocity();
            
            _splineCart.Speed = _velocity;
            // Distance uses the velocity from before this frame's friction is applied.
            _totalDistanceTraveled += _velocity * Time.deltaTime;
            
            _gameControl.MessageManager.RegisterDistanceCycled(_totalDistanceTraveled);
            
            CyclistMovedEvent(this, _previousLocalPosition, _totalDistanceTraveled);
            _previousLocalPosition = _totalDistanceTraveled;

            // Friction runs after the cart speed has been set, so its effect shows up on the next
            // frame.
            ProcessFriction();
        }

        private void ProcessFriction()
        {
            // The interpolator maps speed from [1, 12] to [0, 1]; e.g. a velocity of 6.5 gives
            // (6.5 − 1) / 11 = 0.5, so friction is Lerp(0.3, 2.5, 0.5) = 1.4.
            float distance = _dynamicSpeedThreshold - _staticSpeedThreshold;
            float interpolator =
                (Mathf.Clamp(_velocity, _staticSpeedThreshold, _dynamicSpeedThreshold) - _staticSpeedThreshold) /
                distance;
            float friction = Mathf.Lerp(_staticFriction, _dynamicFriction, interpolator);
            // Mathf.Sign returns 1 for 0, so friction pushes a stopped cyclist slightly backward,
            // and the negative-velocity branch in Update recovers from that. The result is clamped
            // to ±_maxVelocity.
            _velocity = Mathf.Clamp(_velocity - friction * Mathf.Sign(_velocity) * Time.deltaTime, -_maxVelocity, _maxVelocity);
        }
        
        private void ProcessGravity()
        {
            float gravity = CalculateGravity();
            
            _velocity += gravity * Time.deltaTime;
            // Unlike friction, this clamp keeps velocity non-negative.
            _velocity = Mathf.Clamp(_velocity, 0, _maxVelocity);

            if (Mathf.Abs(_velocity) > _maxVelocity)
            {
                _velocity = _maxVelocity * Mathf.Sign(_velocity);
            }
        }
        
        private float CalculateGravity()
        {
            // Slope angle / 90, clamped to [−1, 1], is scaled by world gravity's y and
            // _gravityScalar; e.g. 45° with gravity −9.81 and scalar 1 gives −4.905, which the
            // floor below raises to _maxBackwardsGravity.
            float gravity = Mathf.Clamp(GetCurrentPathAngle() / 90, -1, 1) * Physics.gravity.y * _gravityScalar;

            if (gravity < _maxBackwardsGravity)
                gravity = _maxBackwardsGravity;

            return gravity;
        }

        public void MoveCyclistTo(float newPosition, bool setTravelDistance = false)
        {
            // Resumes cart playback before repositioning.
            _splineCart.Play();
            float prevTotal = _totalDistanceTraveled;
            _previousLocalPosition = newPosition;
            // With setTravelDistance false, total distance is kept, so a teleport does not count
            // as distance cycled.
            if (setTravelDistance)
                _totalDistanceTraveled = newPosition;
            
            // When clamping, we reset the position.. not quite sure why its there
            if (Mathf.Approximately(newPosition, 0)) 
                _splineCart.Position = 0;
            else
            {
                _splineCart.TeleportTo(newPosition);
            }
            
            // The event receives the spline position as its second value, not the total distance.
            CyclistMovedEvent(this, prevTotal, newPosition);
        }

        // Get the forward position of the visual
        public Vector3 GetVisualPosition()
        {
            return CyclistVisual.position;
        }
        
        public Transform GetVisualTransform()
        {
            return CyclistVisual;
        }
        
        /// <summary>
        /// Position on the cart's current spline plus an optional offset; the sum is not wrapped or
        /// clamped.
        /// </summary>
        public float GetCurrentPositionOnTrack(float positionOffset = 0)
        {
            float trackLength = _currentLane.GetTrackLength();
            return _splineCart.Position + positionOffset;
        }

        public float GetNextPositionOnTrack()
        {
            float size = GetNextDisplacement();
            return GetCurrentPositionOnTrack(size);
        }

        /// <summary>
        /// Distance expected this frame, deltaTime × velocity; e.g. 0.02 × 10 = 0.2.
        /// </summary>
        public float GetNextDisplacement()
        {
            float framesPerSecond = Time.deltaTime;
            return framesPerSecond * _velocity;
        }
        
        /// <summary>
        /// Called for each control point the cart reaches. Only connected points count, and the
        /// event fires only when the spline differs from the one at the previous connection; since
        /// _lastSpline starts null, the first connection always fires.
        /// </summary>
        private void CyclistSwitchedSplines(CurvySplineMoveEventArgs splineMoveInfo)
        {
            if (splineMoveInfo.ControlPoint.Connection != null)
            {
                if (_lastSpline != splineMoveInfo.Spline)
                {
                    _currentLevelChunk = splineMoveInfo.Spline.GetComponentInParent<CyclingLevelChunk>();
                    NewChunkEnteredEvent(_currentLevelChunk);
                }

                _lastSpline = splineMoveInfo.Spline;
            }
        }

        public float GetPedalVelocity()
        {
            // Outside gameplay, pedal input counts as zero.
            if (!_gameControl.IsInGame)
                return 0;
            
            return _input.Velocity;
        }

        public float GetPedalSpeed()
        {
            float pedalSpeed = GetPedalVelocity();
            
            // Dead zone: values below 1, such as 0.8 or any negative input, count as no pedalling.
            if(pedalSpeed < 1)
                pedalSpeed = 0;
            
            return pedalSpeed;
        }
        

        public float GetNormalizedVelocity()
        {
            // Speed magnitude divided by max, clamped to [0, 1]; e.g. a velocity of −5 with max 10
            // gives 0.5.
            float maxVelocity = Mathf.Approximately(_maxVelocity, 0) ? 0.1f : _maxVelocity;
            return Mathf.Clamp(Mathf.Abs(_velocity / maxVelocity), 0, 1);
        }

        // Get the current angle of the spline we are projected on
        public float GetCurrentPathAngle()
        {
            Vector3 backWheelPosition = _bikeController.GetBackWheelPosition();
            Vector3 frontWheelPosition = _bikeController.GetFrontWheelPosition();

            // Ground-casting the wheel points measures the slope of the ground under the bike
            // rather than the bike's own tilt.
            if (_attachToGround)
            {
                backWheelPosition = _grounder.GetGroundCastPosition(backWheelPosition);
                frontWheelPosition = _grounder.GetGroundCastPosition(frontWheelPosition);
            }

            Vector3 worldDirection = frontWheelPosition - backWheelPosition;
            Vector3 forward = transform.forward;
            // Flattening forward makes the angle relative to the horizontal; the sign follows
            // rotation about transform.right.
            forward.y = 0;
            return Vector3.SignedAngle(worldDirection.normalized, forward, transform.right);
        }

        public float GetCurrentPathLean()
        {
            return _visualController.SideLean;
        }

        public float GetBikeLength()
        {
            // Length along local z, scaled by the collider transform's own local scale only.
            return _collider.size.z * _collider.transform.localScale.z;
        }

        public CurvySpline GetCurrentSpline()
        {
            return _splineCart.Spline;
        }

        public void ShowCyclistVisuals(bool state)
        {
            _cyclistVisual.gameObject.SetActive(state);
        }

        public SplineController GetSplineCart()
        {
            return _splineCart;
        }

        /// <summary>
        /// Detaches from the old lane before attaching to the new one, so the cyclist belongs to
        /// one lane at a time. It then snaps the visual sideways to the lane offset without a tween
        /// and puts the cart on the given spline at the given position.
        /// </summary>
        public void SetLaneSplinePosition(int laneIndex, CurvySpline spline, float position)
        {
            // Detach ourselves from the current lane
            if (_currentLane != null)
                _currentLane.DetachCyclist(this);

            // Set the new lane and attach this cyclist to it
            _currentLane = _laneController.GetLaneByIndex(laneIndex);
            _currentLane.AttachCyclist(this);
            
            // Fix spline cart
            _cyclistVisual.transform.localPosition = Vector3.right * _currentLane.TrackHorizontalDisplacement;
            _splineCart.Spline = spline;
            _splineCart.Position = position;
        }

        public void SetLaneSpline(int laneIndex, CurvySpline spline)
        {
            SetLaneSplinePosition(laneIndex, spline, 0);
        }

        public CyclingLane GetLaneToSide(Side s)
        {
            return _laneController.GetLaneToSide(_currentLane, s);
        }

        /// <summary>
        /// Probes a box the size of this cyclist's scaled collider, at this cyclist's position
        /// shifted along transform.right by the target lane's offset. Returns the first overlapping
        /// collider that belongs to another cyclist, or null.
        /// </summary>
        public CyclistController GetCyclistToSide(Side side)
        {
            CyclingLane laneToSide = _laneController.GetLaneToSide(_currentLane, side);

            Vector3 colliderSize = _collider.size;
            // Scale is applied per axis; the size is halved below because OverlapBox takes half
            // extents.
            colliderSize.x *= _collider.transform.localScale.x;
            colliderSize.y *= _collider.transform.localScale.y;
            colliderSize.z *= _collider.transform.localScale.z;
            Collider[] hits = Physics.OverlapBox(
                transform.position + laneToSide.TrackHorizontalDisplacement * transform.right,
                colliderSize / 2, _collider.transform.rotation);
            
            if (hits.Length != 0)
            {
                foreach (Collider h in hits)
                {
                    CyclistController c = h.GetComponentInParent<CyclistController>();
                    if(c == this)
                        continue;
                    
                    if(c != null && c != this)
                        return c;
                }
            }

            return null;
        }

        public bool CanSwitchLane(Side side)
        {
            CyclingLane laneToSide = _laneController.GetLaneToSide(_currentLane, side);

            // If the controller returns the current lane for that side, switching is refused.
            bool result = laneToSide != _currentLane;

            Vector3 colliderSize = _collider.size;
            colliderSize.x *= _collider.transform.localScale.x;
            colliderSize.y *= _collider.transform.localScale.y;
            colliderSize.z *= _collider.transform.localScale.z;
            Collider[] hits = Physics.OverlapBox(
                transform.position + laneToSide.TrackHorizontalDisplacement * transform.right,
                colliderSize / 2, _collider.transform.rotation);
            
            if (hits.Length != 0)
            {
                foreach (Collider h in hits)
                {
                    CyclistController c = h.GetComponentInParent<CyclistController>();
                    if(c == this)
                        continue;
                    
                    // Any other cyclist overlapping the target lane blocks the switch.
                    if(c != null && c != this)
                        result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Per-frame lane change: cancels running tweens and moves the visual toward the lane
        /// offset by laneSwitchSpeed × deltaTime (e.g. speed 4 at deltaTime 0.02 moves 0.08). Once
        /// within snapDistance, lane membership is transferred.
        /// </summary>
        public void MoveTowardsLane(CyclingLane lane, float laneSwitchSpeed = 1, float snapDistance = 1)
        {
                _cyclistVisual.DOKill();
                
                Vector3 toLane = Vector3.right * lane.TrackHorizontalDisplacement;
                
                // Lerp the visual closer to our current lane
                Vector3 newPos = Vector3.MoveTowards(_cyclistVisual.transform.localPosition, toLane,
                    Time.deltaTime * laneSwitchSpeed);

                // If our position is close enough to our current lane position, just assign the lane properties and be done
                if (Mathf.Abs(lane.TrackHorizontalDisplacement - newPos.x) < snapDistance && _currentLane != lane)
                {
                    _currentLane.DetachCyclist(this);
                        
                    // Set our new lane to the referenced lane
                    _currentLane = lane;
                    _currentLane.AttachCyclist(this);
                }

                // Set on every call, so AlignToCurrentLane later finishes the offset with a tween.
                misAligned = true;
                _cyclistVisual.transform.localPosition = newPos;
            }
        
            /// <summary>
            /// Finishes any running tween, then tweens the rest of the gap over a time proportional
            /// to the fraction of a lane width left; e.g. half a lane takes 0.5 × 1 s = 0.5 s.
            /// </summary>
            public void AlignToCurrentLane()
            {
                if (!misAligned)
                    return;
            
                _cyclistVisual.DOComplete();

                float laneWidth = _laneController.GetLaneWidth();
                float percent = Mathf.Abs(_cyclistVisual.localPosition.x - _currentLane.TrackHorizontalDisplacement) / laneWidth;
                _cyclistVisual.DOLocalMove(Vector3.right * _currentLane.TrackHorizontalDisplacement,
                    _laneSwitchAnimTime * percent).OnComplete(() => { });
                misAligned = false;
            
            }
        
        /// <summary>
        /// Lane membership moves at once while the visual tweens over 1 second. Completing any
        /// running tween first stops two tweens from fighting over the position.
        /// </summary>
        public void SwitchLanes(CyclingLane lane, Side s)
        {
            _cyclistVisual.DOComplete();
                        
                // Detach ourselves from the current lane
                _currentLane.DetachCyclist(this);
                        
                // Set our new lane to the referenced lane
                _currentLane = lane;
                _currentLane.AttachCyclist(this);
                    
                // Tween the visual to the new lane
                _cyclistVisual.DOLocalMove(Vector3.right * _currentLane.TrackHorizontalDisplacement,
                    _laneSwitchAnimTime).OnComplete(() =>
                {
                });
        }

        /// <summary>
        /// The rider gets a push along the visual's forward (scaled by velocity × deltaTime) plus
        /// an upward impulse, and the bike gets direction × impulse at the contact point. The
        /// cyclist leaves its lane, and Update stops moving it until ReAttachCyclist.
        /// </summary>
        public void KnockOffCyclist(Vector3 point, Vector3 direction, float impulse)
        {
            _ragdollController.Detach();
            _ragdollController.ActivateRagdoll();
            _ragdollController.DeActivateKinematic();
            
            _ragdollController.AddForce(_cyclistVisual.transform.forward * _velocity * Time.deltaTime, Vector3.up * impulse, point);
            
            _currentLane.DetachCyclist(this);
            
            _bikeController.SetPhysicsState(true, true);
            _bikeController.DetachFromCyclist();
            _bikeController.AddForce(direction * impulse, point);
            
            _isKnockedOff = true;
            KnockedOffEvent(this);
        }

        /// <summary>
        /// Reverses KnockOffCyclist for rider, lane and bike physics, so Update moves the cyclist
        /// again.
        /// </summary>
        public void ReAttachCyclist()
        {
            _ragdollController.ReAttach();
            _ragdollController.DeActivateRagdoll();
            _ragdollController.ActivateKinematic();
            
            _currentLane.AttachCyclist(this);
            _bikeController.SetPhysicsState(false, true);

            _isKnockedOff = false;
        }

        /// <summary>
        /// Runs as a coroutine on this component, so deactivating the cyclist's GameObject stops a
        /// pending reattach.
        /// </summary>
        public void ReAttachCyclistAfterDelay(float delay)
        {
            StartCoroutine(ReAttachAfterDelayIENUM(delay));
        }
        
        private IEnumerator ReAttachAfterDelayIENUM(float delay)
        {
            yield return new WaitForSeconds(delay);
            
            ReAttachCyclist();
        }
    }
}
