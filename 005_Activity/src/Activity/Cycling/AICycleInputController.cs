/*
 * Drives a non-player cyclist by setting its speed cap, pedal velocity and lane moves, measured
 * against a reference cyclist that defaults to the player's. Start launches a per-frame routine
 * that eases the cyclist's speed cap toward the reference's velocity and reports a fixed pedal
 * velocity. Lane changes run as coroutines that raise an arm, wait and recheck before switching,
 * unless the move is aggressive. PassPlayer sets override flags that pause the default pedal and
 * lane behaviour while the cyclist speeds past the reference and steps into a chosen lane, then
 * clears them.
 */
using System.Collections;
using System.Collections.Generic;
using General;
using UnityEngine;
using UnityEngine.Assertions;
using Globals = General.Globals;

namespace Activity.Cycling
{
    public class AICycleInputController : CycleInputController
    {
        /// <summary>
        /// Cyclist whose speed, distance and lane this AI measures itself against; left empty,
        /// Start fills it with the player's cyclist.
        /// </summary>
        [SerializeField]
        protected CyclistController _referenceCyclist;

        [SerializeField]
        protected float _maxPedalSpeed = 5;
        [SerializeField]
        protected float _minPedalSpeed = 0.4f;
        [SerializeField]
        protected float _minRandomLaneSwitchCooldown = 2;
        [SerializeField]
        protected float _maxRandomLaneSwitchCooldown = 5;
        /// <summary>
        /// Gap in distance units used both as the margin beyond the reference's bike and as the
        /// required excess when checking room to cut in ahead.
        /// </summary>
        [SerializeField]
        protected float _passingClearance = 2;
        [SerializeField]
        protected float _maxSpeedRelativeToPlayer = 1f;
        /// <summary>
        /// Lerp factor per second for easing the speed cap toward the reference, so the cap drifts
        /// slowly rather than matching at once.
        /// </summary>
        [SerializeField]
        protected float _maxSpeedAdjustmentRate = 0.1f;
        [SerializeField]
        protected float _minMaxSpeed = 5f;
        /// <summary>
        /// Seconds the arm stays raised before a non-aggressive switch is rechecked and carried
        /// out.
        /// </summary>
        protected float _signalingDelay = 2;
        

        /// <summary>
        /// Both start at zero, so the first random switch can happen as soon as Time.time is above
        /// zero.
        /// </summary>
        protected float switchLaneCooldown;
        protected float lastSwitchedTime;

        protected float _velocity;

        /// <summary>
        /// Set while a pass is running so the per-frame routine stops overwriting the velocities
        /// the pass sets.
        /// </summary>
        protected bool _overrideDefaultPedalBehaviour;
        protected bool _overrideDefaultLaneBehaviour;
        protected bool _disableRandomLangeChanges;

        public CyclistController ReferenceCyclist
        {
            get => _referenceCyclist;
            set => _referenceCyclist = value;
        }

        public override float Velocity => _velocity;

        protected override void Start()
        {
            base.Start();
            _cyclist.NewChunkEnteredEvent += NewChunkEntered;
            // Falls back to the cyclist of the scene's player input controller, found once at
            // start.
            if (ReferenceCyclist == null) _referenceCyclist = FindAnyObjectByType<PlayerCycleInputController>().GetCyclist();
            StartCoroutine(CyclistAIRoutine());
        }

        private void NewChunkEntered(CyclingLevelChunk newChunk)
        {
            // Cyclists skid out when they reach a chunk that does not allow them.
            if(!newChunk.CyclistsAllowed)
                _cyclist.VisualController.PlaySkidOutFromRelevantSideAnimation();
        }

        protected IEnumerator CyclistAIRoutine()
        {
            
            while (true)
            {
                // While a pass owns the speed, the loop only waits, so the pass routine's velocity
                // writes are not undone.
                if(_overrideDefaultPedalBehaviour)
                {
                    yield return new WaitForEndOfFrame();
                    continue;
                }
                
                DefaultBehaviourLoop();
            
                yield return new WaitForEndOfFrame();     
                
            }
        }

        protected virtual void DefaultBehaviourLoop()
        {
            _cyclist.MaxVelocity = CalculateMaxVelocity();
            _velocity = CalculatePedalVelocity();
        }


        protected float CalculateMaxVelocity()
        {
            // Eases the current cap toward the reference's velocity, then keeps it between
            // _minMaxSpeed and the reference's velocity. Example: cap 6, reference 8, factor 1,
            // deltaTime 0.02, rate 0.1 gives lerp t 0.002 and 6.004, which the clamp keeps.
            return Mathf.Clamp(Mathf.Lerp(_cyclist.MaxVelocity, _referenceCyclist.Velocity * _maxSpeedRelativeToPlayer, Time.deltaTime * _maxSpeedAdjustmentRate), _minMaxSpeed, _referenceCyclist.Velocity);
        }
        
        protected float CalculatePedalVelocity()
        {
            return _minPedalSpeed;
        }

        protected IEnumerator CyclistSwitchLaneRoutine()
        {
            yield return new WaitForEndOfFrame(); // due to the needing for access to other cyclists in the lane, we need to wait until the frame before it starts doing anything else.
            List<CyclistController> _tempCyclists = new List<CyclistController>();
            while (true)
            {
                Globals.Side side;
                if (_overrideDefaultLaneBehaviour)
                {
                    yield return new WaitForEndOfFrame();
                    continue;
                }

                // A single entry in the lane is this cyclist itself, so there is nothing to avoid.
                if (_cyclist.CurrentLane._cyclists.Count > 1)
                {
                    _tempCyclists.Clear();
                    // Iterating a copy keeps the foreach valid if the lane's list changes while
                    // the switch coroutine runs across frames.
                    _tempCyclists.AddRange(_cyclist.CurrentLane._cyclists);
                    foreach (CyclistController c in _tempCyclists)
                    {
                        if (c == _cyclist) continue; // we don't want to check ourselves...
                        // Reacts only to a cyclist ahead and within three bike lengths; with a
                        // bike length of 2 that is closer than 6 units.
                        if (Mathf.Abs(DistanceFromCyclist(c)) < _cyclist.GetBikeLength() * 3 && c.TotalDistanceTraveled > _cyclist.TotalDistanceTraveled)
                        {
                            side = GetNewLaneSide();
                            yield return StartCoroutine(SwitchLanesIENUM(side));
                        }

                    }
                }
                
                // Random switches also wait out the cooldown set by the last successful switch.
                if (!_disableRandomLangeChanges && Time.time - lastSwitchedTime > switchLaneCooldown)
                {
                    side = GetNewLaneSide();
                    yield return StartCoroutine(SwitchLanesIENUM(side));
                }

                yield return new WaitForEndOfFrame();
            }
        }

        protected IEnumerator SwitchLanesIENUM(Globals.Side side, bool aggressive = false)
        {
            Globals.Side switchSide = side;
            CyclingLane newLane = _cyclist.GetLaneToSide(switchSide);
            
            
            if (switchSide != Globals.Side.None)
            {
                // When trailing the reference in its own lane, or when forced, the switch happens
                // at once with no signal.
                if ((IsBehindPlayer() && _cyclist.CurrentLane == _referenceCyclist.CurrentLane) || aggressive)
                {
                    
                    _cyclist.SwitchLanes(newLane, switchSide);
                    switchLaneCooldown = UnityEngine.Random.Range(_minRandomLaneSwitchCooldown, _maxRandomLaneSwitchCooldown);
                    lastSwitchedTime = Time.time;
                    
                }
                else
                {
                    _cyclist.VisualController.RaiseArm(switchSide);
                    yield return new WaitForSeconds(_signalingDelay);
                    
                    // The lane is rechecked after the signalling wait, since neighbours may have
                    // moved during it.
                    bool canSwitchSide = _cyclist.CanSwitchLane(switchSide); // This shouldn't result in the cyclist ending up outside the level...
                    bool playerIsInTargetLane = _referenceCyclist.CurrentLane == newLane;
                    if (canSwitchSide)
                    {
                        // Moving into the reference's lane needs room ahead of the reference; any
                        // other lane only needs CanSwitchLane.
                        if (!playerIsInTargetLane || (playerIsInTargetLane && HasClearanceAheadOfPlayer()))
                        {
                            _cyclist.SwitchLanes(newLane, switchSide);
                            switchLaneCooldown = UnityEngine.Random.Range(_minRandomLaneSwitchCooldown, _maxRandomLaneSwitchCooldown);
                            lastSwitchedTime = Time.time;
                        }
                    }

                    // The arm is lowered whether or not the switch happened.
                    _cyclist.VisualController.LowerArm();
                    
                }
            }
            
        }

        private Globals.Side GetNewLaneSide()
        {
            Globals.Side newSide = Globals.Side.Left;
            bool leftCheck = _cyclist.CanSwitchLane(Globals.Side.Left);
            bool rightCheck = _cyclist.CanSwitchLane(Globals.Side.Right);
            
            // None tells SwitchLanesIENUM to do nothing.
            if (!rightCheck && !leftCheck)
            {
                return Globals.Side.None;
            } 
            
            if (rightCheck && leftCheck)
            {
                // Random.Range with ints excludes 100, so 51 to 99 picks Right (49 of 100 values)
                // and Left otherwise.
                newSide = UnityEngine.Random.Range(0,100) > 50 ? Globals.Side.Right : Globals.Side.Left;
            } else if (rightCheck)
            {
                newSide = Globals.Side.Right;
            }

            return newSide; 
            
        }

        private float DistanceFromCyclist(CyclistController cc)
        {
            float playerDistance = cc.TotalDistanceTraveled;
            // Positive when the other cyclist has travelled further, that is, is ahead.
            return playerDistance - _cyclist.TotalDistanceTraveled;
        }

        public float DistanceFromPlayer()
        {
            return DistanceFromCyclist(_referenceCyclist);
        }

        private bool HasClearanceAheadOfCyclist(CyclistController cc)
        {
            if (!IsBehindCyclist(cc))
            {
                // Example: reference at 100 with bike length 2 and clearance 2 gives 104, so this
                // cyclist needs more than 106 to count as clear.
                float playerBackEdge = cc.TotalDistanceTraveled + cc.GetBikeLength() + _passingClearance; // checking for clearance between the ai and the player.
                if (_cyclist.TotalDistanceTraveled - playerBackEdge > _passingClearance) return true;
                return false;
            }   

            // Being behind the given cyclist counts as clear.
            return true;
        }
        
        private bool HasClearanceAheadOfPlayer()
        {
            return HasClearanceAheadOfCyclist(_referenceCyclist);
        }

        private bool IsBehindCyclist(CyclistController cc)
        {
            
            // Example: at 95 with bike length 2 against 100, 97 is less than 100, so this cyclist
            // is behind.
            if (_cyclist.TotalDistanceTraveled + _cyclist.GetBikeLength() < cc.TotalDistanceTraveled) // We add the length of the bike to this calculation to compensate for the fact that Cyclist distancetraveled is the fron wheel's traveled distance
            {
                return true;
            }

            return false;
        }
        
        public bool IsBehindPlayer()
        {
            return IsBehindCyclist(_referenceCyclist);
        }

        public void PassPlayer(float passDistance, CyclingLane lane)
        {
            StartCoroutine(PassPlayerRoutine(passDistance, lane));
        }

        protected IEnumerator PassPlayerRoutine(float passDistance, CyclingLane lane)
        {
            bool pass = false;
            _disableRandomLangeChanges = true;
            // The target moves with the reference: with passDistance 10 and the reference at 200,
            // the loop runs until this cyclist passes 210 plus however far the reference has gone
            // on.
            while (_cyclist.TotalDistanceTraveled < (_referenceCyclist.TotalDistanceTraveled + passDistance))
            {
                // Once past the reference by more than the clearance, the lane move starts
                // alongside the loop, and the pass flag keeps it to one start.
                if (!IsBehindPlayer() && _cyclist.TotalDistanceTraveled - _referenceCyclist.TotalDistanceTraveled > _passingClearance && !pass)
                {
                    StartCoroutine(PassIntoSpecificLaneRoutine(lane));
                    pass = true;
                }
                _overrideDefaultPedalBehaviour = true;
                // Rewritten every frame, so other writes in between are replaced, and the cap sits
                // at 1.2 times the reference's cap.
                _cyclist.Velocity = _maxPedalSpeed; // set evel to a higher speed
                _cyclist.MaxVelocity = _referenceCyclist.MaxVelocity * 1.2f;
                yield return new WaitForEndOfFrame();
            }
            // Finishes the lane move before the flags are cleared, in case it was not started or
            // not done in the loop.
            yield return StartCoroutine(PassIntoSpecificLaneRoutine(lane));
            _overrideDefaultPedalBehaviour = false;
            _disableRandomLangeChanges = false;
            
        }

        protected IEnumerator PassIntoSpecificLaneRoutine(CyclingLane lane)
        {
            _overrideDefaultLaneBehaviour = true;
            // Steps one neighbouring lane at a time with aggressive switches, so there is no
            // signalling delay.
            while (_cyclist.CurrentLane != lane)
            {
                Globals.Side sideOfLane = _cyclist.LaneController.GetSideOfLane(_cyclist.CurrentLane, lane);
                // None means the indices match, so there is no side left to move toward.
                if (sideOfLane == Globals.Side.None) break;
                yield return StartCoroutine(SwitchLanesIENUM(sideOfLane, true));
            }
            _overrideDefaultLaneBehaviour = false;
        }
        
    }
}
