/*
 * Keeps a temple track extending ahead of the player by spawning TempleLevel instances one after
 * another and destroying old ones. Update checks whether the spline follower has moved to a new
 * spline. If so, every level refreshes its active chunks, and entering the newest level's
 * third-to-last chunk starts the next spawn. SpawnNextLevel builds the level, adds obstacles,
 * joins it to the previous one, registers its puzzles and keeps at most two levels alive. The
 * finish line is placed a given distance ahead, deferred until enough track exists, and a mode
 * without clues or puzzles can be switched on.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using FluffyUnderware.Curvy;

namespace Activity.Temple
{
    public class TempleLevelGenerator : MonoBehaviour
    {
        [SerializeField] private PuzzleController _puzzleController;
        [SerializeField] private TempleObstacleGenerator _obstacleGenerator;
        [SerializeField] private TempleSplineFollower _splineFollower;


        [SerializeField] private Transform _levelsParent;
        [SerializeField] private TempleLevel _levelPrefab;
        [SerializeField] private TempleFinishLine _finishLinePrefab;
        [SerializeField] private CamelController _camelPrefab;

        [SerializeField] private List<TempleChunk> _chunkPrefabs;
        [SerializeField] private List<TempleChunk> _puzzleChunkPrefabs;

        /// <summary>
        /// Oldest level first; LastSpawnedLevel is the newest, or null before the first spawn.
        /// </summary>
        private readonly List<TempleLevel> _spawnedLevels = new();

        private TempleLevel LastSpawnedLevel => _spawnedLevels.Any() ? _spawnedLevels.Last() : null;

        private int _levelCounter;

        private const int MaxSpawnedLevels = 2;

        /// <summary>
        /// Set for the whole SpawnNextLevel coroutine; it blocks chunk updates and a second spawn
        /// running at once.
        /// </summary>
        private bool _isSpawningLevel;
        
        /// <summary>
        /// Chunk updates run only when the follower's spline changes, so a spawn triggers once per
        /// entry into the trigger chunk rather than every frame.
        /// </summary>
        private CurvySpline _lastCheckedSpline;
        
        /// <summary>
        /// Once set, every later level also has its clues and puzzles disabled.
        /// </summary>
        private bool _noPuzzleMode;
        /// <summary>
        /// Set when the finish line lies beyond the track spawned so far; _finishLineDistance holds
        /// the distance still left past the chunks already counted.
        /// </summary>
        private bool _finishLinePending;
        private float _finishLineDistance;

        /// <summary>
        /// Chunks whose length has already been subtracted, so retried placements do not subtract
        /// them twice.
        /// </summary>
        private readonly List<TempleChunk> _chunksCountedForFinishLine = new();

        private void Update()
        {
            UpdateEnabledChunks();
        }

        private void UpdateEnabledChunks()
        {
            if (!LastSpawnedLevel || _isSpawningLevel)
            {
                return;
            }

            var splineFollowerSpline = _splineFollower.Spline;

            if (!splineFollowerSpline || splineFollowerSpline == _lastCheckedSpline)
            {
                return;
            }

            _lastCheckedSpline = splineFollowerSpline;

            foreach (var level in _spawnedLevels)
            {
                level.UpdateEnabledChunks(splineFollowerSpline);
            }

            var lastChunksInLevel = LastSpawnedLevel.Chunks;

            // The trigger is the newest level's third-to-last chunk, for example index 5 of 8, or
            // its first chunk when it has fewer than three.
            var lastChunksSpline0 = lastChunksInLevel.Count >= 3
                ? lastChunksInLevel[^3].NavSpline
                : lastChunksInLevel[0].NavSpline;

            if (splineFollowerSpline == lastChunksSpline0)
            {
                StartCoroutine(SpawnNextLevel(true));
            }
        }

        public void SetDifficultyMod(float difficultyMod)
        {
            _obstacleGenerator.SetDifficultyMod(difficultyMod);
        }
        
        public IEnumerator SpawnFirstLevel()
        {
            yield return SpawnNextLevel(false);

            // The first level is built without per-frame delays, so the follower can start on its
            // first chunk right away.
            _splineFollower.AttachToSpline(LastSpawnedLevel.Chunks[0].NavSpline);

            yield return null;

            PlaceStartingCamel();
        }

        private void PlaceStartingCamel()
        {
            var camel = Instantiate(_camelPrefab, LastSpawnedLevel.Chunks[0].transform);

            var splineFollowerTransform = _splineFollower.transform;

            // The camel is placed 2.5 units ahead of the follower and 2.5 units to its left,
            // facing the follower.
            camel.transform.position = splineFollowerTransform.position +
                                       splineFollowerTransform.forward * 2.5f +
                                       splineFollowerTransform.right * -2.5f;

            camel.transform.LookAt(splineFollowerTransform, Vector3.up);

            // A ray cast downward 10 units from 5 units above drops the camel onto any surface it
            // hits; otherwise the camel keeps its height.
            if (Physics.Raycast(camel.transform.position + Vector3.up * 5, Vector3.down, out var hit, 10))
            {
                camel.transform.position = hit.point;
            }

            camel.SetLieDown(true, 7);
        }

        public void EnableNoPuzzleMode(TemplePuzzleObject currentPuzzle)
        {
            _noPuzzleMode = true;

            DisableUpcomingCluesAndPuzzles();

            // Activated after the sweep, so the player's current puzzle ends up active whatever
            // the sweep did to it.
            currentPuzzle.gameObject.SetActive(true);
        }

        private void DisableUpcomingCluesAndPuzzles()
        {
            foreach (var level in _spawnedLevels)
            {
                foreach (var chunk in level.Chunks)
                {
                    chunk.DisableAllCluesAndPuzzles();
                }
            }
        }

        private IEnumerator SpawnNextLevel(bool withDelays)
        {
            if (_isSpawningLevel)
            {
                Debug.LogError("Cannot spawn a level: another is already being spawned");

                yield break;
            }

            _isSpawningLevel = true;

            var newLevel = Instantiate(_levelPrefab, _levelsParent);
            newLevel.name = $"TempleLevel{_levelCounter++}";

            // LastSpawnedLevel is still the previous level, since the new one joins _spawnedLevels
            // later; it supplies the starting heading.
            yield return newLevel.Initialize(LastSpawnedLevel, _chunkPrefabs, _puzzleChunkPrefabs, _puzzleController,
                withDelays);

            yield return null;

            _obstacleGenerator.GenerateObstacles(newLevel);

            if (LastSpawnedLevel != null)
            {
                var lastLevelChunks = LastSpawnedLevel.Chunks;
                // Moves the whole new level so its first chunk's spline starts at the end of the
                // previous level's last chunk.
                LastSpawnedLevel.ConnectChunks(
                    lastLevelChunks[^1],
                    newLevel.Chunks[0],
                    newLevel.transform
                );
            }

            foreach (var (puzzleObject, puzzle) in newLevel.Puzzles)
            {
                _puzzleController.SetUpPuzzle(puzzle, puzzleObject);
            }

            // Skipped while the follower has no spline, as during SpawnFirstLevel.
            if (_splineFollower.Spline)
            {
                newLevel.UpdateEnabledChunks(_splineFollower.Spline);
            }

            _spawnedLevels.Add(newLevel);

            CheckForCleanup();

            if (_noPuzzleMode)
            {
                // Applies no-puzzle mode to the freshly spawned level as well.
                DisableUpcomingCluesAndPuzzles();
            }

            _isSpawningLevel = false;

            // A finish line deferred for lack of track is retried now that more chunks exist.
            if (_finishLinePending)
            {
                PlaceFinishLine(_finishLineDistance);
            }
        }

        /// <summary>
        /// With MaxSpawnedLevels at 2, adding a third level destroys the oldest, leaving the two
        /// newest.
        /// </summary>
        private void CheckForCleanup()
        {
            if (_spawnedLevels.Count <= MaxSpawnedLevels)
            {
                return;
            }

            Destroy(_spawnedLevels[0].gameObject);
            _spawnedLevels.RemoveAt(0);
        }

        /// <summary>
        /// Walks chunks from the player's current one onward, subtracting each uncounted chunk's
        /// length until the distance falls inside one, and places the line there. The first call
        /// adds the player's position so the distance counts from the current spline's start.
        /// Example: 30 ahead at position 5 gives 35; with lengths 20 and 20 the line lands 15 into
        /// the second chunk. If chunks run out, the rest is stored and retried after the next
        /// spawn.
        /// </summary>
        public void PlaceFinishLine(float remainingDistance)
        {
            if (!_finishLinePending)
            {
                remainingDistance += _splineFollower.PlayerPositionOnSpline;
            }

            var addDist = false;
            foreach (var level in _spawnedLevels)
            {
                foreach (var chunk in level.Chunks)
                {
                    var isPlayerInChunk = chunk.NavSpline == _splineFollower.Spline;
                    if (addDist || isPlayerInChunk)
                    {
                        addDist = true;

                        if (!_chunksCountedForFinishLine.Contains(chunk))
                        {
                            var splineLength = chunk.NavSpline.Length;
                            if (remainingDistance < splineLength)
                            {
                                StartCoroutine(PlaceFinishLineOnSpline(chunk, remainingDistance));
                                _finishLinePending = false;
                                return;
                            }

                            remainingDistance -= splineLength;
                            _chunksCountedForFinishLine.Add(chunk);
                        }
                    }
                }
            }

            _finishLinePending = true;
            _finishLineDistance = remainingDistance;
        }

        private IEnumerator PlaceFinishLineOnSpline(TempleChunk chunk, float distanceFromSplineStart)
        {
            // Chunks outside the enabled window are inactive, so the line is created only once its
            // chunk becomes active.
            if (!chunk.isActiveAndEnabled)
            {
                yield return new WaitUntil(() => chunk.isActiveAndEnabled);
            }

            var finishLine = Instantiate(_finishLinePrefab, chunk.transform);
            finishLine.Initialize(chunk.NavSpline, distanceFromSplineStart);
        }
    }
}
