/*
 * Spawns rolling obstacles on a repeating timer as children of this object, each sent along the
 * object's forward axis. Update counts _timer down from _initialDelay and, once it reaches zero,
 * adds one spawn interval and calls SpawnObstacle. The spawned size comes only from _actualSize,
 * so SetDifficulty has to run before the first spawn.
 */
using System.Collections.Generic;
using General.Attributes;
using UnityEngine;

namespace Activity.BallMaze
{
    public class RollingObstacleSpawner : Obstacle
    {
        [FindInScene]
        private BallMazeActivityController _activityController;
        
        [SerializeField]
        private List<RollingObstacle> _obstacles = new List<RollingObstacle>();

        [SerializeField]
        private float _speed = 2f;

        [SerializeField]
        private float _size = 3f;
        
        [SerializeField]
        private float _lifeTime = 60f;

        [SerializeField]
        private float _timeBetweenSpawns = 10f;

        [SerializeField]
        private float _initialDelay;
        private float _timer;
        
        const float MinSizeMultiplier = 0.6f;
        const float MaxSizeMultiplier = 1f;
        /// <summary>
        /// Stays 0 until SetDifficulty runs; with _size 3, ratio 0 gives 3 × 0.6 = 1.8 and ratio 1
        /// gives 3.
        /// </summary>
        private float _actualSize;

        protected override void Awake()
        {
            base.Awake();
            _timer = _initialDelay;
        }

        private void Update()
        {
            if (_activityController.Finished) return;
            
            _timer -= Time.deltaTime;
            if (_timer <= 0.0f)
            {
                // Adding instead of resetting keeps the overshoot: a frame that lands at −0.2
                // schedules the next spawn 9.8 s later with the default interval. At most one
                // spawn happens per frame.
                _timer += _timeBetweenSpawns;
                SpawnObstacle();
            }
        }

        private void SpawnObstacle()
        {
            // With an empty list nothing spawns, but the timer has already been rearmed.
            if (_obstacles.Count == 0) return;
            
            var obstacleToSpawn = _obstacles[Random.Range(0, _obstacles.Count)];
            var newObstacle = Instantiate(obstacleToSpawn, transform);
            
            newObstacle.Prepare(transform.forward, _speed, _actualSize, _lifeTime);
        }
        
        private void OnDrawGizmos()
        {
            Gizmos.color = new Color(0.5f, 0.5f, 0.5f, 0.76f);
            // Drawn at the configured _size, not the difficulty-scaled _actualSize.
            Gizmos.DrawSphere(transform.position, _size/2);
        }

        public override void SetDifficulty(float difficultyRatio)
        {
            _actualSize = _size * Mathf.Lerp(MinSizeMultiplier, MaxSizeMultiplier, difficultyRatio);
        }
    }
}
