/*
 * Owns the chunks of one mountain and decides when to grow it. The first time the climber enters
 * the newest chunk, one more chunk is requested from LevelChunkGenerator. When under 20 seconds of
 * activity time remain, the top chunk is requested instead, and reaching its start ledge raises
 * MountainScaledEvent. Finished chunks are queued, and the oldest is destroyed once enough pile
 * up. Collected stars are passed on to the score manager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Activity.RockClimbing.Controllers;
using Cinemachine;
using General;
using General.Attributes;
using General.Globals;
using GlobalBehaviours;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Activity.RockClimb {
    public class Mountain : ValvotixMonoBehaviour {
        [FindInScene] private RockClimbActivityController _gameController;
        [FindInScene] private RockClimbScoreManager _scoreManager;

        [SerializeField] private string _mountainName = "Jaltador";

        private readonly List<LevelChunk> _levelChunks = new List<LevelChunk>();
        private readonly Queue<LevelChunk> _levelChunkDeletionQueue = new Queue<LevelChunk>();


        /// <summary>
        /// For example, after chunks 1 and 2 are finished, finishing chunk 3 destroys chunk 1, and
        /// the queue keeps 2 and 3.
        /// </summary>
        private readonly int _deletionQueueThreshold = 3; // how many chunks back do we delete?
        private LevelChunkGenerator _chunkGenerator;
        private LevelChunk _lastTopChunk;


        public event Action<Mountain> MountainScaledEvent;

        public IEnumerator GenerateMountainStart(string nameSeed, LevelChunkGenerator generator) {
            _chunkGenerator = generator;
            _mountainName = nameSeed;
            yield return generator.GenerateMountainStart(transform, true);
            var chunk = generator.LastChunk;
            // false here means entering the start chunk does not generate more. MountainGenerator
            // requests the next chunk itself.
            InitializeAndConnectLevelChunk(chunk, false);
            gameObject.name = GetNameWithPrefix();
            _levelChunks.Add(chunk);
        }

        public IEnumerator GenerateMoreMountain() {
            Debug.Log("Mountain:GenerateMoreMoutain");
            // No chunk is added after the top.
            if (_chunkGenerator.GeneratedMountainTop) {
                yield break;
            }

            const float secondsBeforeTop = 20;


            if (_gameController.ActivityTimer.RemainingTime.TotalSeconds < secondsBeforeTop) {
                yield return _chunkGenerator.GenerateMountainTop();
                var chunk = _chunkGenerator.LastChunk;
                _levelChunks.Add(chunk);
                chunk.StartLedge.OnFocusedEvent.AddListener(ClimbedToTop);
                InitializeAndConnectLevelChunk(chunk, false);
            } else {
                yield return _chunkGenerator.GenerateMoreMountain();
                var chunk = _chunkGenerator.LastChunk;
                _levelChunks.Add(chunk);
                InitializeAndConnectLevelChunk(chunk);

                if (chunk.Type == LevelChunk.ChunkType.Deep) {
                    // After a deep chunk, another chunk is generated one frame later without
                    // waiting for the climber to enter it.
                    StartCoroutine(GenerateMoreMountainAfterDelay());
                }
            }
        }

        private IEnumerator GenerateMoreMountainAfterDelay() {
            // Waits one frame before generating again.
            yield return null;
            yield return GenerateMoreMountain();
        }

        private void InitializeAndConnectLevelChunk(LevelChunk lc, bool generateMoreOnEnter = true) {
            lc.Initialize();


            var gems = lc.GetComponentsInChildren<CollectableStar>();
            foreach (var g in gems) {
                g.StarCollectedEvent += GemCollected;
            }

            if (generateMoreOnEnter) {
                // Only the newest chunk keeps the entry handler, so entering older chunks never
                // triggers generation.
                if (_lastTopChunk != null) {
                    _lastTopChunk.ChunkEnteredForFirstTimeEvent -= ClimberEnteredNewChunk;
                }

                lc.ChunkEnteredForFirstTimeEvent += ClimberEnteredNewChunk;
            }

            lc.ChunkFinishedEvent += LevelFinished;


            // Updated even when no entry handler is added, so the next call unhooks from this
            // chunk.
            _lastTopChunk = lc;
        }

        private void LevelFinished(LevelChunk obj) {
            // While the debug display is visible, finished chunks are kept rather than queued.
            if (Singleton<GlobalBehaviour>.Instance.DebugHelper.DebugVisible) {
                return;
            }


            _levelChunkDeletionQueue.Enqueue(obj);

            if (_levelChunkDeletionQueue.Count >= _deletionQueueThreshold) {
                var chunk = _levelChunkDeletionQueue.Dequeue();
                _levelChunks.Remove(chunk);
                // The instance came from InstantiateAsync, so it is released through Addressables
                // as well as destroyed.
                Addressables.ReleaseInstance(chunk.gameObject);
                Destroy(chunk.gameObject);
            }
        }

        private void ClimberEnteredNewChunk(LevelChunk chunk) {
            StartCoroutine(GenerateMoreMountain());
        }

        private void GemCollected(CollectableStar g) {
            _scoreManager.ScoreStar();
        }


        public void AttachClimberToMountain(RockClimberController rcc) {
            if (_levelChunks.Count > 0) {
                // Bottom is the oldest chunk still in the list.
                var levelOne = GetMountainBottom();
                Debug.Log(string.Format("First level: {0}, start legde: {1}", levelOne, levelOne.StartLedge),
                    levelOne);
                rcc.ClimbToLedge(levelOne.StartLedge, false, true);
            } else {
                Debug.LogError("No chunks to climb in mountain: " + this?.gameObject, this.gameObject);
            }
        }

        /// <summary>
        /// Both ends throw on an empty list. After deletions, the bottom is the oldest remaining
        /// chunk, not the first one generated.
        /// </summary>
        public LevelChunk GetMountainTop() {
            return _levelChunks[_levelChunks.Count - 1];
        }

        public LevelChunk GetMountainBottom() {
            return _levelChunks[0];
        }

        public float GetTotalHeight() {
            // Vertical distance between the origins of the newest and oldest remaining chunks.
            return (GetMountainTop().transform.position - GetMountainBottom().transform.position).y;
        }

        private string GetNameWithPrefix() {
            return "Mt. " + _mountainName;
        }

        private void ClimbedToTop() {
            MountainScaledEvent?.Invoke(this);
        }
    }
}
