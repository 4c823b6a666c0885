/*
 * Places standard obstacles, falling pairs and collectibles along a level's chunks, taking spawn
 * points in order. Random pattern queues choose each type. A point is used only once its distance
 * from the last placed point reaches a gap that shrinks as the difficulty modifier rises. Each
 * type keeps at most one pending instance, reused until it clears every spacer in its chunk;
 * leftovers are destroyed at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using General.Extensions;
using UnityEngine;
using General.Globals;
using static Activity.Temple.TempleDifficulty;

namespace Activity.Temple
{
    public class TempleObstacleGenerator : MonoBehaviour
    {
        /// <summary>
        /// In the first chunk with spawn points, leading points nearer than this to its first point
        /// are skipped.
        /// </summary>
        private const float MinDistanceToFirstObstacle = 25;

        /// <summary>
        /// Used both as the easiest gap after a falling pair and as the radius of that pair's
        /// trigger sphere.
        /// </summary>
        private const float FallingTriggerDistance = 12;

        /// <summary>
        /// Per type, Item1 is the gap at modifier 0 and Item2 at 1. Collectibles and standard
        /// obstacles shrink from 10 to 7 units, falling pairs from 12 to 9.
        /// </summary>
        private readonly Dictionary<TempleSpawnableType, Tuple<float, float>> _minDistanceAfterObstacles;
        /// <summary>
        /// Interpolation factor for gaps, where Mathf.Lerp clamps it to 0..1, and the input to
        /// ShouldShowBothFallingSides.
        /// </summary>
        private float                                                         _difficultyMod;
        /// <summary>
        /// Vector3.zero marks that no spawn point has been seen yet; GenerateObstacles resets it to
        /// that for each level.
        /// </summary>
        private Vector3                                                       _lastSpawnPosition;
        /// <summary>
        /// Set once the start gap has been applied, and nothing in this class clears it, so later
        /// levels get no start gap.
        /// </summary>
        private bool                                                          _minDistanceReached;
        private float                                                         _distanceUntilNextObstacle;
        /// <summary>
        /// Pending instances are made on demand and kept, deactivated, while they overlap a spacer.
        /// They are set to null once placed, so the next request instantiates a new prefab.
        /// </summary>
        private TempleObstacle                                                _instantiatedObstacle;
        private FallingObstacleManager                                        _instantiatedFallingObstacle;
        private TempleCollectible                                             _instantiatedCollectible;

        [SerializeField]
        private DodgeTrigger _dodgeTriggerPrefab;

        [SerializeField]
        private List<TempleObstaclePattern> _obstaclePatterns;

        [SerializeField]
        private List<TempleObstacle> _standardObstacles;

        [SerializeField]
        private List<FallingObstacleManager> _fallingObstacles;

        [SerializeField]
        private List<TempleCollectible> _collectibles;

        public TempleObstacleGenerator()
        {
            _minDistanceAfterObstacles = new Dictionary<TempleSpawnableType, Tuple<float, float>>
            {
                { TempleSpawnableType.Collectible, new Tuple<float, float>(10f, 7f) },
                { TempleSpawnableType.Standard, new Tuple<float, float>(10f, 7f) },
                { TempleSpawnableType.Falling, new Tuple<float, float>(FallingTriggerDistance, 9) },
            };
            // Medium's modifier applies until SetDifficultyMod is called.
            _difficultyMod = DifficultyModifiers[Difficulty.Medium];
        }

        public void SetDifficultyMod(float difficultyMod)
        {
            _difficultyMod = difficultyMod;
        }

        /// <summary>
        /// All chunks share one last position and gap, so spacing carries across chunk borders.
        /// </summary>
        public void GenerateObstacles(TempleLevel level)
        {
            _lastSpawnPosition = Vector3.zero;
            foreach (TempleChunk temple_chunk in level.Chunks)
            {
                GenerateObstacles(temple_chunk);
            }

            DestroyUnplacedObstacles();
        }

        private void DestroyUnplacedObstacles()
        {
            try
            {
                if (_instantiatedObstacle)
                {
                    Destroy(_instantiatedObstacle.gameObject);
                    _instantiatedObstacle = null;
                }

                if (_instantiatedFallingObstacle)
                {
                    Destroy(_instantiatedFallingObstacle.gameObject);
                    _instantiatedFallingObstacle = null;
                }

                if (_instantiatedCollectible)
                {
                    Destroy(_instantiatedCollectible.gameObject);
                    _instantiatedCollectible = null;
                }
            }
            catch (NullReferenceException)
            {
            }
        }

        private void GenerateObstacles(TempleChunk chunk)
        {
            List<Transform> spawns = GetObstacleSpawns(chunk);
            if (!spawns.Any())
            {
                return;
            }

            // Only this chunk's spacers are checked.
            List<TempleObstacleSpacer> temple_spacers = chunk.GetComponentsInChildren<TempleObstacleSpacer>().ToList();

            // A new empty queue makes every chunk start a freshly drawn pattern; within a chunk,
            // another is drawn once the current one is used up.
            Queue<TempleSpawnableType> pattern = new Queue<TempleSpawnableType>();
            foreach (Transform spawn in spawns)
            {
                if (pattern.Count == 0)
                {
                    pattern = GetObstaclePattern();
                }

                SpawnObstacle(spawn, temple_spacers, pattern);
            }
        }

        private List<Transform> GetObstacleSpawns(TempleChunk chunk)
        {
            List<Transform> spawns = chunk.GetObstacleSpawns();
            if (!spawns.Any())
            {
                return spawns;
            }

            // The level's first point becomes the reference for the start gap and the first
            // distance check.
            if (_lastSpawnPosition == Vector3.zero)
            {
                _lastSpawnPosition = spawns.First().transform.position;
                spawns.RemoveAt(0); //Doesn't need to spawn obstacles at the very first spawn point.
            }

            if (_minDistanceReached)
            {
                return spawns;
            }

            _minDistanceReached = true;
            // SkipWhile drops only the leading run of near points: distances 10, 20, 30 and 22
            // keep the last two. If the first chunk had only its first point, the list is already
            // empty, yet the flag is still set.
            return spawns.SkipWhile(spawn => Vector3.Distance(_lastSpawnPosition, spawn.transform.position) < MinDistanceToFirstObstacle)
                         .ToList();
        }

        private void SpawnObstacle(Component spawn, IReadOnlyCollection<TempleObstacleSpacer> spacers, Queue<TempleSpawnableType> pattern)
        {
            // Measured from the last placed point. With a 10-unit gap, points 6 and 9 units away
            // are passed over without using a pattern entry.
            if (Vector3.Distance(_lastSpawnPosition, spawn.transform.position) < _distanceUntilNextObstacle)
            {
                return;
            }

            TempleSpawnableType obstacle_type = pattern.Dequeue();
            bool                spawned       = false;
            if (obstacle_type == TempleSpawnableType.Falling)
            {
                spawned = SpawnFallingObstacle(spawn, spacers);
            }
            else if (obstacle_type == TempleSpawnableType.Collectible)
            {
                spawned = SpawnCollectible(spawn, spacers);
            }

            // A failed falling or collectible placement falls back to a standard obstacle at the
            // same point. If that overlaps too, the entry is spent and the gap and position stay
            // unchanged.
            if (obstacle_type == TempleSpawnableType.Standard || !spawned)
            {
                spawned = SpawnStandardObstacle(spawn, spacers);
            }

            if (spawned)
            {
                // The gap follows the dequeued type even when a standard obstacle stood in for it.
                _distanceUntilNextObstacle = GetDistanceBetweenObstacles(obstacle_type);
                _lastSpawnPosition         = spawn.transform.position;
            }
        }

        private bool SpawnCollectible(Component spawn, IEnumerable<TempleObstacleSpacer> spacers)
        {
            if (_instantiatedCollectible == null)
            {
                var prefab = _collectibles.Random();
                _instantiatedCollectible = Instantiate(prefab);
            }

            TempleCollectible collectible = _instantiatedCollectible;
            // The candidate goes onto the spawn and into a random lane, and is rejected if its
            // bounds touch any spacer. A rejected candidate is deactivated but stays pending, so
            // the next attempt reuses it.
            ChildObstacleToSpawn(collectible, spawn.transform);

            RandomizeXPosition(collectible.transform, collectible.Collider.bounds);
            if (spacers.Any(spacer => collectible.Collider.bounds.Intersects(spacer.Collider.bounds)))
            {
                collectible.gameObject.SetActive(false);
                return false;
            }

            _instantiatedCollectible = null;
            return true;
        }

        private bool SpawnStandardObstacle(Component spawn, IEnumerable<TempleObstacleSpacer> spacers)
        {
            if (_instantiatedObstacle == null)
            {
                var prefab = _standardObstacles.Random();
                _instantiatedObstacle = Instantiate(prefab);
            }

            TempleObstacle obstacle = _instantiatedObstacle;
            ChildObstacleToSpawn(obstacle, spawn.transform);

            RandomizeXPosition(obstacle.transform, obstacle.Collider.bounds);
            if (spacers.Any(spacer => obstacle.Collider.bounds.Intersects(spacer.Collider.bounds)))
            {
                obstacle.gameObject.SetActive(false);
                return false;
            }

            // Only sphere-collider obstacles get a random yaw of 0 to 359 degrees. A sphere's
            // bounds do not depend on rotation, so the overlap test above still holds.
            if (obstacle.Collider is SphereCollider)
            {
                obstacle.Pivot.SetLocalEulerAnglesY(UnityEngine.Random.Range(0, 360));
            }

            _instantiatedObstacle = null;
            // The dodge trigger is a child of the placed obstacle, so it moves and is destroyed
            // with it.
            AddDodgeTrigger(obstacle);
            return true;
        }

        private bool SpawnFallingObstacle(Component spawn, IEnumerable<TempleObstacleSpacer> spacers)
        {
            if (_instantiatedFallingObstacle == null)
            {
                var prefab = _fallingObstacles.Random();
                _instantiatedFallingObstacle = Instantiate(prefab);
            }

            FallingObstacleManager falling_obstacle = _instantiatedFallingObstacle;
            ChildObstacleToSpawn(falling_obstacle, spawn.transform);
            // Pushes the new pose to physics, so the spacer bounds read below belong to the spawn
            // point. Falling pairs are tested by their own spacer and get no random lane.
            Physics.SyncTransforms();

            Bounds    spacer_bounds = falling_obstacle.Spacer.Collider.bounds;
            if (spacers.Any(spacer => spacer_bounds.Intersects(spacer.Collider.bounds)))
            {
                falling_obstacle.gameObject.SetActive(false);
                return false;
            }

            bool show_both_falling_sides = ShouldShowBothFallingSides(_difficultyMod);
            // The side is a coin flip. Both halves, even a hidden one, then move apart by XOffset
            // along their local x axes.
            falling_obstacle.SetFallingSide(UnityEngine.Random.value > 0.5 ? Side.Right : Side.Left, show_both_falling_sides);
            falling_obstacle.LeftObstacle.transform.Translate(falling_obstacle.XOffset * Vector3.left);
            falling_obstacle.RightObstacle.transform.Translate(falling_obstacle.XOffset * Vector3.right);
            falling_obstacle.Trigger.SetColliderRadius(FallingTriggerDistance);

            _instantiatedFallingObstacle = null;
            AddDodgeTrigger(falling_obstacle);
            return true;
        }

        private Queue<TempleSpawnableType> GetObstaclePattern()
        {
            // PatternQueue builds a new queue each call, so dequeuing never changes the asset.
            return _obstaclePatterns.Random().PatternQueue;
        }

        /// <summary>
        /// Picks uniformly between a difficulty-based minimum and 1.2 times it. For Standard,
        /// modifier 0.5 gives 8.5 to 10.2, and modifier 1 gives 7 to 8.4.
        /// </summary>
        private float GetDistanceBetweenObstacles(TempleSpawnableType spawnableType)
        {
            Tuple<float, float> minMaxDistance = _minDistanceAfterObstacles[spawnableType];
            float               minDistance    = Mathf.Lerp(minMaxDistance.Item1, minMaxDistance.Item2, _difficultyMod);
            float               maxDistance    = minDistance * 1.2f;
            return Mathf.Lerp(minDistance, maxDistance, UnityEngine.Random.value);
        }

        /// <summary>
        /// Reactivates a rejected instance. Parenting with worldPositionStays false, then zeroing
        /// local position and rotation, puts it exactly on the spawn's pose.
        /// </summary>
        private void ChildObstacleToSpawn(Component obstacle, Transform spawn)
        {
            obstacle.gameObject.SetActive(true);
            obstacle.transform.SetParent(spawn, false);
            obstacle.transform.localPosition = Vector3.zero;
            obstacle.transform.localRotation = default;
        }

        /// <summary>
        /// Picks left, center or right with about a third chance each, then shifts along local x
        /// within that range. For a collider 1 unit wide, left is -1.4 to -1.15, center -1.15 to
        /// 1.15 and right 1.15 to 1.4.
        /// </summary>
        private void RandomizeXPosition(Transform obstacleTransform, Bounds colliderBounds)
        {
            float colliderOffset = colliderBounds.size.x / 2;
            var   leftRange      = (-1.9f + colliderOffset, -1.9f + 1.5f * colliderOffset);
            var   rightRange     = (1.9f - 1.5f * colliderOffset, 1.9f - colliderOffset);
            var   centerRange    = (leftRange.Item2, rightRange.Item1);

            float random    = UnityEngine.Random.value;
            var   spawnRange = random switch
                               {
                                   < 0.33f => leftRange,
                                   < 0.66f => centerRange,
                                   _ => rightRange
                               };

            float xOffset = UnityEngine.Random.Range(spawnRange.Item1, spawnRange.Item2);
            var   offset  = Vector3.right * xOffset;
            obstacleTransform.Translate(offset);
            Physics.SyncTransforms();
        }

        private void AddDodgeTrigger(BaseTempleObstacle obstacle)
        {
            var dodgeTrigger = Instantiate(_dodgeTriggerPrefab, obstacle.transform);
            dodgeTrigger.SetAttachedObstacle(obstacle);
        }

        private bool ShouldShowBothFallingSides(float difficultyMod)
        {
            if (difficultyMod < 0.5f)
            {
                return false;
            }

            // Never below 0.5; above it the chance rises linearly, so 0.75 gives 0.5 and 1 gives
            // 1.
            float twoSideFallingChance = (difficultyMod - 0.5f) / 0.5f;
            return UnityEngine.Random.value < twoSideFallingChance;
        }
    }
}
