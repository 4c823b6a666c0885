/*
 * Spawns a set number of AI cyclists ahead of the player on the lane spline, then reuses them.
 * When the player passes one, it is respawned ahead of the furthest cyclist after a delay.
 * Initialize must run first, because it builds the lane pool that spawning draws from and hooks
 * the player's chunk-entry event. _beingRecycled tracks each cyclist's recycle state: true while a
 * delayed respawn is pending, false while it is parked inactive because the player's chunk forbids
 * cyclists, and absent otherwise. Entering an allowed chunk re-queues parked cyclists, and each
 * successful respawn makes that cyclist the new _furthestCyclist and raises CyclistRecycledEvent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Activity.Cycling.Controllers;
using Assets.Scripts.General.Utilities;
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Controllers;
using General;
using General.Attributes;
using UnityEngine;
using UnityEngine.Events;
using Random = UnityEngine.Random;

namespace Activity.Cycling
{
    public class CyclingTrackPopulator : ValvotixMonoBehaviour
    {
        [SerializeField] private float _distanceBetweenCyclistsMin = 10;
        [SerializeField] private float _distanceBetweenCyclistsMax = 15;
        [SerializeField] private int _amountOfBikers = 5;
        /// <summary>
        /// Compared against Random.Range(0, 100), which yields 0–99, so values 0–70 pass and 71 of
        /// 100 draws replace the pooled lane with a uniformly random one.
        /// </summary>
        private readonly float _generatorPureRandomChance = 70; //Used in generator for lane pickups
        /// <summary>
        /// Multiplier from reaction time to spacing; e.g. a reaction time of 1.3 gives 13, which
        /// lies within the min/max clamp.
        /// </summary>
        private readonly float _reactionTimeToDistance = 10f;
        
        /// <summary>
        /// Set through SetReactionTime and read on every spawn and respawn, so a change only
        /// affects cyclists placed afterwards.
        /// </summary>
        private float _currentReactionTime = 1;

        [FindInScene]private CyclingLaneController _laneController;
        [FindInScene]private PlayerCycleInputController _playerCycleInput;

        [SerializeField] private CyclistController _aiCyclistPrefab;
        [SerializeField] private ParticleSystem _recycleEffect;
        private readonly Dictionary<CyclistController, bool> _beingRecycled = new();
        private InfiniteRandomNonRepeatingList<int> _possibleLanes;
        private readonly List<CyclistController> _cyclists = new List<CyclistController>();
        
        private bool _initialized;
        
        public List<CyclistController> Cyclists => _cyclists;

        /// <summary>
        /// Respawn anchor: a recycled cyclist is placed one displacement ahead of this one and then
        /// takes its place. PopulateTrack sets it to the last spawned cyclist.
        /// </summary>
        private CyclistController _furthestCyclist;
        
        public void Initialize()
        {
            // Prevents a second subscription to the player's chunk event and a rebuild of the lane
            // pool.
            if (_initialized) return;
            
            _possibleLanes = GetPossibleLanes();

            _initialized = true;
            // Chunk entries that happen before this call do not revive parked cyclists.
            _playerCycleInput.GetCyclist().NewChunkEnteredEvent+= PlayerCyclistEnteredNewChunk;
        }

        private void PlayerCyclistEnteredNewChunk(CyclingLevelChunk chunk)
        {
            // Parked cyclists stay parked through disallowed chunks and wait for the next allowed
            // one.
            if (!chunk.CyclistsAllowed)
                return;

            int counter = 0;
            Debug.Log("Playing entering with this much: "+ _beingRecycled.Count);
            
            // Only parked entries (false) are gathered; pending ones (true) already have a
            // coroutine running.
            List<CyclistController> cyclistsToRecycle = new List<CyclistController>();
            foreach (KeyValuePair<CyclistController, bool> recycle in _beingRecycled)
            {
                if (!recycle.Value)
                {
                    cyclistsToRecycle.Add(recycle.Key);
                    Debug.Log("Recycling: "+recycle.Key, recycle.Key);
                }
            }

            foreach (CyclistController c in cyclistsToRecycle)
            {
                // Marking the entry true before the coroutine starts turns a later pass event for
                // this cyclist into a no-op through TryAdd in RecycleCyclist.
                _beingRecycled[c] = true;
                // Staggered delays: the first parked cyclist waits 0 seconds (counter 0), the
                // second 1.5–3 and the third 3–6, so respawns are spread out instead of
                // simultaneous.
                StartCoroutine(DelayedCycleRecycle(Random.Range(1.5f, 3f) * counter, c));
                counter++;
            }
        }

        /// <summary>
        /// Builds the lane indices 0..LaneCount-1 (e.g. 0, 1, 2 for three lanes) as the pool
        /// AssignNewLaneIndex draws from.
        /// </summary>
        private InfiniteRandomNonRepeatingList<int> GetPossibleLanes()
        {
            List<int> possibleLanes = new List<int>();
            for (int i = 0; i < _laneController.LaneCount; i++) possibleLanes.Add(i);

            return new InfiniteRandomNonRepeatingList<int>(possibleLanes.ToArray());
        }

        public void SetReactionTime(float reactionTime)
        {
            _currentReactionTime = reactionTime;
        }
        
        /// <summary>
        /// Does nothing and raises no event while this component is disabled. Initialize must have
        /// run, since lane assignment uses the pool it builds.
        /// </summary>
        public void PopulateTrack()
        {
            if (!enabled)
                return;
            
            // Spacing is the same for every spawned cyclist: cyclist i sits at (i + 1) ×
            // displacement, e.g. 10, 20, 30, 40, 50 for five bikers at displacement 10.
            float displacement = GetDisplacementBetweenCyclists(_currentReactionTime);
            float currentDisplacement = displacement;

            // Create our AI
            CyclistController newControler = null;
            for (int i = 0; i < _amountOfBikers; i++)
            {
                var newInstance = Instantiate(_aiCyclistPrefab);
                newInstance.name = $"AI Cyclist {i + 1}";

                AssignNewLaneIndex(newInstance);
                newInstance.SetLaneSpline(newInstance.LaneIndex, _laneController.MainSpline);
                // Passing true makes TotalDistanceTraveled equal to the spawn position, so
                // distance comparisons with the player start from matching values.
                newInstance.MoveCyclistTo(currentDisplacement, true);

                newInstance.GetComponent<AICycleInputController>().ReferenceCyclist =
                    _playerCycleInput.GetComponent<CyclistController>();

                currentDisplacement += displacement;
                newControler = newInstance;
                
                // Events
                newInstance.GetComponent<PlayerPassedListener>().PlayerPassedEvent += RecycleCyclist;
                
                // Prepare everything
                newInstance.Prepare();
                
                // Ending
                _cyclists.Add(newInstance);
            }

            // The last cyclist created is the furthest ahead, so it anchors the first respawn.
            _furthestCyclist = newControler;
            PopulatedTrackEvent();
        }

        private void RecycleCyclist(CyclistController player, CyclistController cyclist)
        {
            // TryAdd fails when the cyclist is already pending (true) or parked (false), so
            // repeated pass events never start a second coroutine.
            if (!_beingRecycled.TryAdd(cyclist, true))
                return;
            
            StartCoroutine(DelayedCycleRecycle(2f, cyclist)); 
            
        }

        /// <summary>
        /// After the delay, the player's current chunk is checked; if cyclists are not allowed
        /// there, the cyclist is disabled and parked (false) until PlayerCyclistEnteredNewChunk
        /// re-queues it.
        /// </summary>
        private IEnumerator DelayedCycleRecycle(float delay, CyclistController cyclist)
        {
            yield return new WaitForSeconds(delay);
            
            if (!_playerCycleInput.GetCyclist().GetCurrentSpline().GetComponentInParent<CyclingLevelChunk>().CyclistsAllowed)
            {
                cyclist.gameObject.SetActive(false);
                _beingRecycled[cyclist] = false;
                
                yield break;
            }
            
            // Reactivated before the effect plays, because a cyclist parked earlier is inactive.
            cyclist.gameObject.SetActive(true);
            
            // The single particle system is moved between emits, so one burst of 15 plays at the
            // rider's body and one at the bike.
            _recycleEffect.transform.position = cyclist.RagdollController.GetComponentInChildren<CharacterRig>().CharacterCenterBody.transform.position;
            _recycleEffect.Emit(15);
            _recycleEffect.transform.position = cyclist.BikeController.GetBikeCenter();
            _recycleEffect.Emit(15);
            
            float displacement = GetDisplacementBetweenCyclists(_currentReactionTime);

            AssignNewLaneIndex(cyclist);
            
            // The anchor defaults to the furthest cyclist. If the player has travelled further, or
            // the anchor has no spline, the player is used instead so the respawn lands ahead of
            // the player.
            float newPosition = _furthestCyclist.GetCurrentPositionOnTrack();
            float totalTraveled = _furthestCyclist.TotalDistanceTraveled;
            CurvySpline cyclistSpline = _furthestCyclist.GetCurrentSpline();
            if (_furthestCyclist.TotalDistanceTraveled < _playerCycleInput.GetCyclist().TotalDistanceTraveled || cyclistSpline == null)
            {
                var cyclist1 = _playerCycleInput.GetCyclist();
                newPosition = cyclist1.GetCurrentPositionOnTrack();
                totalTraveled = cyclist1.TotalDistanceTraveled;
                cyclistSpline = cyclist1.GetCurrentSpline();
            }

            // Lane and spline are set at the anchor's position first, then the cyclist is
            // teleported one displacement further; e.g. an anchor at 120 with displacement 12
            // places it at 132.
            cyclist.SetLaneSplinePosition(cyclist.LaneIndex, cyclistSpline, newPosition);
            cyclist.MoveCyclistTo(newPosition + displacement, false);

            // The forward move can cross into a chunk that forbids cyclists; the cyclist is then
            // parked as above.
            if (!cyclist.GetCurrentSpline().GetComponentInParent<CyclingLevelChunk>().CyclistsAllowed)
            {
                cyclist.gameObject.SetActive(false);
                _beingRecycled[cyclist] = false;
                yield break;
            }
            
            // Total distance continues from the anchor's, so ordering by TotalDistanceTraveled
            // matches track order.
            cyclist.TotalDistanceTraveled = totalTraveled + displacement;
            
            cyclist.ReAttachCyclist();
            
            _furthestCyclist = cyclist;
            
            // Removing the entry returns the cyclist to the idle state, so its next pass event can
            // recycle it again.
            _beingRecycled.Remove(cyclist);
            
            CyclistRecycledEvent(cyclist);
        }
        
        private void AssignNewLaneIndex(CyclistController cc)
        {
            // A pooled index is drawn even when the random override below replaces it.
            int laneIndex = _possibleLanes.GetObject();

            cc.LaneIndex = laneIndex;

            // Inject some purely random lane selections
            if (Random.Range(0, 100) <= _generatorPureRandomChance)
                cc.LaneIndex = Random.Range(0, _laneController.LaneCount);
        }

        /// <summary>
        /// Reaction time × 10, clamped to [_distanceBetweenCyclistsMin,
        /// _distanceBetweenCyclistsMax]; with the defaults, 0.5 gives 10, 1.3 gives 13 and 2 gives
        /// 15.
        /// </summary>
        private float GetDisplacementBetweenCyclists(float reactionTime)
        {
            return Mathf.Clamp(reactionTime * _reactionTimeToDistance, _distanceBetweenCyclistsMin, _distanceBetweenCyclistsMax);
        }


        /// <summary>
        /// Both events start with empty handlers, so invoking them needs no null check.
        /// </summary>
        public event Action PopulatedTrackEvent = () => { };
        public event Action<CyclistController> CyclistRecycledEvent = _ => { }; 
    }
}
