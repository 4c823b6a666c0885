/*
 * Builds the climb by loading chunk prefabs through Addressables and placing each one on top of
 * the last. Each chunk is linked to the previous one as next and previous. Normal chunks and deep
 * chunks come from two random non-repeating lists. A deep chunk is chosen after a randomly drawn
 * number of normal ones. GenerateMountainStart must run before the other generate methods, because
 * it builds the random lists and sets the parent. Mountain reads the new chunk through LastChunk
 * after each call.
 */
using System.Collections;
using System.Collections.Generic;
using Activity.RockClimbing;
using Activity.RockClimbing.Controllers;
using Assets.Scripts.General.Utilities;
using General;
using General.Globals;
using GlobalBehaviours;
using SceneControllers;
using UI.ActivitySelection;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Assertions;
using UnityEngine.ResourceManagement.AsyncOperations;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

namespace Activity.RockClimb {
    public class LevelChunkGenerator : ValvotixMonoBehaviour {

        [SerializeField] private Transform _levelParent;

        [Header("Prefabs")] [SerializeField] private AssetReference _tutorialChunk;
        [SerializeField] private AssetReference _mountainTop;
        [SerializeField] private AssetReference[] _levelChunks;
        [SerializeField] private AssetReference[] _deepLevelChunks;

        /// <summary>
        /// Created only in GenerateMountainStart when resetGen is true.
        /// </summary>
        private InfiniteRandomNonRepeatingList<AssetReference> _randomChunks;
        private InfiniteRandomNonRepeatingList<AssetReference> _randomDeepChunks;


        private readonly List<LevelChunk> _generatedChunks = new List<LevelChunk>();

        /// <summary>
        /// Added along z to each normal chunk after it is placed on the previous chunk's top.
        /// </summary>
        private readonly float _chunkForwardDisplacement = .5f; //the z axis direction these chunks have

        private readonly int _chunksUntilDeepChunkMin = 6;
        private readonly int _chunksUntilDeepChunkMax = 8;
        /// <summary>
        /// Random.Range with ints excludes the maximum, so the target is 6 or 7.
        /// </summary>
        private int _nextDeepChunk;
        /// <summary>
        /// Counts GenerateMoreMountain calls since the last deep chunk. The start chunk is not
        /// counted.
        /// </summary>
        private int _deepChunkGenCounter;

        public LevelChunk LastChunk {
            get {
                return _generatedChunks.Count > 0 ? _generatedChunks[_generatedChunks.Count - 1] : null;
            }
        }

        public bool GeneratedMountainTop { get; private set; }

        protected override void Awake() {
            base.Awake();
            CalculateNextDeepChunkIndex();
        }

        public IEnumerator GenerateMountainStart(Transform target, bool resetGen = true) {
            if (resetGen) {
                _generatedChunks.Clear();
                _randomChunks = new InfiniteRandomNonRepeatingList<AssetReference>(_levelChunks);
                _randomDeepChunks = new InfiniteRandomNonRepeatingList<AssetReference>(_deepLevelChunks);

                GeneratedMountainTop = false;
            }

            _levelParent = target;

            
            // Uses the tutorial chunk unless the player's save data says to skip it. In that case
            // a random normal chunk is used.
            AssetReference chunkToCreate = Global.SyncedUserSaveData.Data.RockClimb.SkipTutorial ? _randomChunks.GetObject(): _tutorialChunk;
            yield return CreateChunkFromPrefab(chunkToCreate);
        }

        public IEnumerator GenerateMoreMountain() {
            var chunks = _randomChunks;
            // With target 6 and counter starting at 0, the first six calls make normal chunks and
            // the seventh makes a deep one. The counter then resets and is raised to 1 at the end,
            // so later runs use one fewer normal chunk.
            if (_deepChunkGenCounter >= _nextDeepChunk) {
                chunks = _randomDeepChunks;
                CalculateNextDeepChunkIndex();
                _deepChunkGenCounter = 0;
            }
            
            // The previous chunk is captured first, because CreateChunkFromPrefab changes
            // LastChunk.
            var prevChunk = LastChunk;
            yield return CreateChunkFromPrefab(chunks.GetObject());

            var chunk = LastChunk;
            chunk.transform.localPosition = prevChunk.GetTop();
            chunk.transform.localPosition += Vector3.forward * _chunkForwardDisplacement;

            // Runs after CreateChunkFromPrefab has set prevChunk.NextChunk, which this call needs.
            prevChunk.UpdateChunkTransitions();

            _deepChunkGenCounter++;
        }

        public IEnumerator GenerateMountainTop() {
            Debug.Log("GENERATING TOP LEVEL CHUNK GEN");

            var prevChunk = LastChunk; //grab the previous chunk to base off
            yield return CreateChunkFromPrefab(_mountainTop);


            GeneratedMountainTop = true;

            var chunk = LastChunk;
            // Unlike normal chunks, the top is not shifted forward along z.
            chunk.transform.localPosition = prevChunk.GetTop();
            chunk.PrevChunk = prevChunk;
            // CreateChunkFromPrefab already linked these. Assigning the same NextChunk again
            // removes the exit listener and adds it back, leaving one.
            prevChunk.NextChunk = chunk;

            chunk.PrevChunk.UpdateChunkTransitions();
        }

        private void CalculateNextDeepChunkIndex() {
            _nextDeepChunk = Random.Range(_chunksUntilDeepChunkMin, _chunksUntilDeepChunkMax);
        }

        private IEnumerator CreateChunkFromPrefab(AssetReference assetReference) {

            Debug.Log($"Generating chunk from prefab: {assetReference}");
            // The instance is created with no parent, then reparented and reset in
            // AttachToLevelParent.
            var handle = assetReference.InstantiateAsync(null, false);
            yield return handle;

            if (handle.Status == AsyncOperationStatus.Failed) {
                Debug.LogError("Failed to load rock climbing level chunk. Something is terribly wrong.");
                Singleton<SceneFlowManager>.Instance.GoToActivitySelectScreen(ActivitySelectMenuState.HomeScreen);
            }
            
            var go = handle.Result;
            
            var chunk = go.GetComponent<LevelChunk>();
            if (chunk == null) {
                Debug.LogError("Instantiated chunk does not contain a CyclingLevelChunk component: " + go.name);
                Singleton<SceneFlowManager>.Instance.GoToActivitySelectScreen(ActivitySelectMenuState.HomeScreen);
            }

            AttachToLevelParent(chunk);

            // Links the new chunk to the current last chunk before adding it to the list.
            if (_generatedChunks.Count > 0) {
                var prevHunk = _generatedChunks[_generatedChunks.Count - 1];
                prevHunk.NextChunk = chunk;
                chunk.PrevChunk = prevHunk;
            }

            _generatedChunks.Add(chunk);
            // Index counts from 1, so the first chunk gets 1.
            chunk.ChunkIndex = _generatedChunks.Count;
            Assert.AreEqual(chunk, LastChunk);
        }

        private void AttachToLevelParent(LevelChunk chunk) {
            // Local position, scale and rotation are reset, so callers position the chunk relative
            // to the level parent.
            chunk.transform.SetParent(_levelParent);
            chunk.transform.localPosition = Vector3.zero;
            chunk.transform.localScale = Vector3.one;
            chunk.transform.localRotation = Quaternion.identity;
        }
    }
}
