/*
 * Spawns falling rocks above the climber and retires them once they drop to or below the climber's
 * height. GenerateRock starts a coroutine that picks a spawn point, either straight above the
 * climber or at a random x near them. It retries on later frames until the point is far enough
 * from live rocks, then instantiates a random rock prefab, spins it and registers a hazard
 * indicator. Update checks the live list every frame; rocks that pass the climber may create a
 * ground star and raise OnRockDodged unless the climber is invincible.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Activity.RockClimbing.Controllers;
using General;
using General.Attributes;
using UnityEngine;

namespace Activity.RockClimb
{
    public class RockClimbObstacleGenerator : ValvotixMonoBehaviour
    {
        [SerializeField]
        private FallingRock[] _rocksToSpawn;

        [FindInScene]
        private RockClimberController _rockClimber;

        [FindInScene]
        private RockClimbScoreManager _scoreManager;
        [FindInScene]
        private HazardIndicatorController _indicatorController;

        /// <summary>
        /// Entries are pruned only once they compare equal to null, so this can stay true until
        /// destroyed rocks drop out on a later check.
        /// </summary>
        public bool AreRocksOnScreen => _currentRocks.Count > 0;
        
        private List<FallingRock> _currentRocks = new List<FallingRock>();
        /// <summary>
        /// Rocks appear 12 units above the climber, x is kept within ±5 of the world origin, and
        /// near-player spawns deviate up to ±3.25 from the climber's x.
        /// </summary>
        private const float SpawnHeightOffset = 12f;
        private const float MaxSpawnX = 5f;
        private const float NearPlayerX = 3.25f;

        /// <summary>
        /// Minimum spacing a new spawn point must keep from every live rock.
        /// </summary>
        private const float MinDistBetweenRocks = 1.5f;

        private const float RockSpawnTorqueMin = 200f;
        private const float RockSpawnTorqueMax = 500f;

        public event Action OnRockDodged;

        private void Update() {
            if (_currentRocks.Count > 0) {
                CheckForFinishedObstacles();
            }
        }

        public void GenerateRock(bool targetPlayer) {
            StartCoroutine(SpawnRock(targetPlayer));
        }

        private IEnumerator SpawnRock(bool targetPlayer) {
            if (_rockClimber == null) {
                Debug.LogError("SpawnRock: _rockClimber is null");
                yield break;
            }
            
            Vector3 targetPos;
            // Invincible climbers are never targeted directly; they get a random nearby point
            // instead.
            if (targetPlayer && !_rockClimber.IsInvincible) {
                Vector3 playerPos = _rockClimber.transform.position;
                targetPos = playerPos + Vector3.up * SpawnHeightOffset;
            }
            else {
                targetPos = GetRandomRockSpawnPositionNearPlayer();
            }

            if (_currentRocks == null) {
                Debug.LogError("SpawnRock: _currentRocks is null");
                yield break;
            }
            
            // The first two retries stay near the climber; after that, any x in range is tried.
            int timesToTryNear = 2;
            if (_currentRocks.Count > 0) {
                while (_currentRocks.Any(r => r != null && Vector3.Distance(r.transform.position, targetPos) < MinDistBetweenRocks)) {
                    targetPos = timesToTryNear > 0 ? GetRandomRockSpawnPositionNearPlayer() : GetRandomRockSpawnPosition();
                    timesToTryNear--;
                    // Waiting one frame per retry lets live rocks fall further, so a crowded spot
                    // can free up; there is no retry limit.
                    yield return null;
                }
            }

            if (_rocksToSpawn == null) {
                Debug.LogError("SpawnRock: _rocksToSpawn is null");
                yield break;
            }
            
            // The int overload of Random.Range excludes the upper bound, so every index is valid
            // for a non-empty array.
            FallingRock newRock = Instantiate(_rocksToSpawn[UnityEngine.Random.Range(0, _rocksToSpawn.Length)], 
                                              targetPos,
                                              Quaternion.identity);
            
            if (newRock == null || newRock.Rigidbody == null) {
                Debug.LogError($"SpawnRock: newRock or newRock.Rigidbody is null: {newRock}");
                yield break;
            }
            
            newRock.Rigidbody.AddTorque(GetRandomTorque());

            _currentRocks.Add(newRock.GetComponent<FallingRock>());

            if (_indicatorController == null) {
                Debug.LogError("SpawnRock: _indicatorController is null");
                yield break;
            }
            
            _indicatorController.SpawnIndicatorForHazard(newRock);
        }

        private Vector3 GetRandomRockSpawnPositionNearPlayer() {
            float randOffsetX = UnityEngine.Random.Range(-NearPlayerX, NearPlayerX);
            // The clamp keeps the point in range when the climber is near the edge; e.g. climber
            // at x 4 with offset +3 gives 5, not 7.
            return new Vector3(Mathf.Clamp(_rockClimber.transform.position.x + randOffsetX, -MaxSpawnX, MaxSpawnX),
                               _rockClimber.transform.position.y + SpawnHeightOffset,
                               _rockClimber.transform.position.z);
        }

        private Vector3 GetRandomRockSpawnPosition() {
            return new Vector3(UnityEngine.Random.Range(-MaxSpawnX, MaxSpawnX),
                               _rockClimber.transform.position.y + SpawnHeightOffset,
                               _rockClimber.transform.position.z);
        }

        /// <summary>
        /// Each axis gets a magnitude between 200 and 500 and a sign from a roll of 0..99: 51 to 99
        /// gives positive and 0 to 50 negative, so negative is slightly more likely.
        /// </summary>
        private Vector3 GetRandomTorque() {
            return new Vector3 {
                x = (UnityEngine.Random.Range(0, 100) > 50f ? 1f : -1f) * UnityEngine.Random.Range(RockSpawnTorqueMin, RockSpawnTorqueMax),
                y = (UnityEngine.Random.Range(0, 100) > 50f ? 1f : -1f) * UnityEngine.Random.Range(RockSpawnTorqueMin, RockSpawnTorqueMax),
                z = (UnityEngine.Random.Range(0, 100) > 50f ? 1f : -1f) * UnityEngine.Random.Range(RockSpawnTorqueMin, RockSpawnTorqueMax)
            };
        }

        public void CheckForFinishedObstacles() {
            float climberHeight = _rockClimber.transform.position.y;
            // Rebuilding the list drops rocks Unity has already destroyed before iterating.
            _currentRocks = _currentRocks.Where(r => r != null).ToList(); // remove nulls
            foreach (FallingRock rock in _currentRocks) {
                // Rocks still above the climber keep falling; a rock at or below the climber's y
                // counts as passed.
                if (rock.transform.position.y > climberHeight) {
                    continue;
                }

                // While invincible, passed rocks are removed with no star and no dodge event.
                if (!_rockClimber.IsInvincible) {
                    _scoreManager.CheckForCreateGroundStar(rock.transform.position);
                    OnRockDodged?.Invoke();
                }
                
                // Passed rocks are destroyed with true here, whereas ClearAllRocks passes false.
                rock.DestroyObstacle(true);
            }
        }

        /// <summary>
        /// Calls DestroyObstacle(false) on every live rock and replaces the list, so
        /// AreRocksOnScreen turns false at once and no dodge events are raised.
        /// </summary>
        public void ClearAllRocks() {
            foreach (var obstacle in _currentRocks.Where(o => o!=null)) {
                obstacle.DestroyObstacle(false);
            }
            _currentRocks = new List<FallingRock>();
        }
    }
}
