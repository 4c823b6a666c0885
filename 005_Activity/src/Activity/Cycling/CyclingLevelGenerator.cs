using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.General.Utilities;
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Controllers;
using General;
using General.Attributes;
using General.Globals;
using SceneControllers;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Random = UnityEngine.Random;

namespace Activity.Cycling
{
    /// <summary>
    /// Generates a cycling level 
    /// </summary>
    public class CyclingLevelGenerator : ValvotixMonoBehaviour
    {
        #region FIELDS
        [SerializeField]
        private AssetReference[] _levelAssetReferences;
        private InfiniteRandomNonRepeatingList<AssetReference> _randomChunkList;

        [SerializeField]
        private List<CyclingLevelChunk> _starterChunks = new();

        [SerializeField]
        private SpecialWorldArea[] _specialAreas;
        private SpecialWorldArea _currentSpecialArea;
        /// <summary>
        /// Should we spawn a special world area soonish?
        /// </summary>
        private bool _shouldSpawnSpecialArea;
        private int _chunksTillSpecialArea;

        [FindInScene]
        private PlayerCycleInputController _playerCyclist;
        [FindInScene]
        private CyclingLaneController _laneController;
        [FindInScene]
        private StarGenerator _starGenerator;
        [FindInScene]
        private CyclingTrackPopulator _trackPopulator;

        private CyclingLevelChunk _lastChunk;
        private bool _generatingChunk;
        private CurvySpline _currentSpline;

        /// <summary>
        /// Random.Range(0f, 1f) never returns a negative value, so with -1 both special-area rolls
        /// always fail.
        /// </summary>
        private const float ChanceForSpecialArea = -1f;
        /// <summary>
        /// The int Random.Range excludes this value, so the countdown starts at 1 to 4.
        /// </summary>
        private const int MaxChunksTillSpecialArea = 5;
        #endregion FIELDS
        
        #region PROPERTIES
        public CyclingLevelChunk StartChunk { get; private set; }

        public bool FinishedPreparation { get; private set; }
        #endregion PROPERTIES

        public void PrepareStart(Action<float, bool> progressCallback, Action<bool> isCompletedCallback)
        {
            StartCoroutine(PrepareInitialArea(progressCallback, isCompletedCallback));
        }

        /// <summary>
        /// Runs over several frames. It sets up the start chunk, lanes, chunk list and stars before
        /// the callbacks report that preparation has finished.
        /// </summary>
        private IEnumerator PrepareInitialArea(Action<float, bool> progressCallback, Action<bool> isCompletedCallback)
        {
            // Instantiate a starter chunk, one where the player will start on.
			// Randomly chose whether to use a special world area sequence, or a regular chunk.
			if (Random.Range(0f, 1f) < ChanceForSpecialArea)
            {
				// Chose a random special world area.
	            _currentSpecialArea = _specialAreas[Random.Range(0, _specialAreas.Length)];
	            
	            // Now load the first block in that special area.
				_currentSpecialArea.GetNextBlock(out _).InstantiateAsync().Completed += OnChunkInstantiated;
				
				// Wait for it to be instantiated.
                while (_lastChunk == null)
                {
					// Waits for OnChunkInstantiated to set _lastChunk. A failed load leaves it
					// null, so this loop would never exit.
					yield return null;
                }
                
                StartChunk = _lastChunk;
                // Chunks loaded through Addressables are not parented here, so the parent is set
                // after loading. The starter-prefab branch passes its parent to Instantiate.
                StartChunk.transform.parent = transform;
            }
			else
			{
				StartChunk = Instantiate(_starterChunks[UnityEngine.Random.Range(0, _starterChunks.Count)], transform);
				StartChunk.Initialize();
			}
			
			// Gives the new chunk one frame before the lanes are prepared from it.
			yield return null;
			
            // Initialize this level component.
            _laneController.Prepare(StartChunk);

            _randomChunkList = new InfiniteRandomNonRepeatingList<AssetReference>(_levelAssetReferences);
			
			// This is the first chunk, set the last chunk to be this one, so chunks are always spawned in an ascending
			// position.
			_lastChunk = StartChunk;

            // Prepare the star system.
            _starGenerator.Initialize();
            
            yield return null;
			
            StartGeneration();
			
			FinishedPreparation = true;
			
			progressCallback.Invoke(1f, true);
			isCompletedCallback.Invoke(true);
        }

        public void StartGeneration()
        {
            // Prepare the lane system: we're starting with the main lane.
            _laneController.MainSpline = StartChunk.RoadSpline;

            // Set the current spline to the initial spline.
            _currentSpline = _laneController.MainSpline;

            // Assign the player to the first spline at index 1. The middle one.
            _playerCyclist.GetCyclist().SetLaneSpline(1, _currentSpline);

            // The initial move makes CyclistMovedEvent-driven spline work happen. It runs before
            // PlayerMoved subscribes, so this first move does not trigger generation.
            _playerCyclist.GetCyclist().MoveCyclistTo(2f);

            // We only generate spline positions or rotation when moved, we have to kick-start it on this initial move.
            _playerCyclist.GetCyclist().CyclistMovedEvent += PlayerMoved;
			
			_shouldSpawnSpecialArea = Random.Range(0f, 1f) < ChanceForSpecialArea;
			if (_shouldSpawnSpecialArea)
			{
				_chunksTillSpecialArea = Random.Range(1, MaxChunksTillSpecialArea);
			}

            // Fires at control points. PlayerSwitchedSplines uses it to destroy chunks the cyclist
            // has left.
            _playerCyclist.GetCyclist().GetSplineCart().OnControlPointReached.AddListener(PlayerSwitchedSplines);

            _trackPopulator.Initialize();

            StartCoroutine(DelayedTrackPopulator());
        }
        
        private IEnumerator DelayedTrackPopulator()
        {
            // We will wait four frames, to give all Curvy components a chance to recalculate.
            var frameDelay = 4;
            for (var i = 0; i < frameDelay; i++)
            {
                // Each yield waits one end of frame, so population starts four frames after
                // generation starts.
                yield return new WaitForEndOfFrame();
            }
            
            _trackPopulator.PopulateTrack();
        }
		
		/// <summary>
		/// Runs at every control point the cart reaches, but acts only at connections. When the
		/// spline has changed, the chunk owning the old spline is destroyed.
		/// </summary>
		private void PlayerSwitchedSplines(CurvySplineMoveEventArgs splineMoveInfo)
		{
			// If we're not on a connection, do nothing.
            if (splineMoveInfo.ControlPoint.Connection == null)
            {
                return;
            }

			// If we've recently switched lanes, we should destroy the last level chunk and unload it.
			if (_currentSpline != splineMoveInfo.Spline && _currentSpline != null)
			{
                // Get a reference to the chunk that currently owns the spline segment we've just left.
                var previousChunk = _currentSpline.GetComponentInParent<CyclingLevelChunk>().gameObject;
				
				Debug.Log("Releasing and destroying chunk: " + previousChunk.name);
				
                // StartChunk may come from Instantiate instead of Addressables, so only other
                // chunks are released through Addressables.
                if (StartChunk == null || previousChunk != StartChunk.gameObject)
                {
                    // Release memory from this chunk as we're leaving it behind.
                    Addressables.ReleaseInstance(previousChunk);
                }

                // Destroy the GameObject. We're done with it.
                Destroy(previousChunk);
			}
			
			// Set the current spline to be the current one.
			_currentSpline = splineMoveInfo.Spline;
		}
		
		/// <summary>
		/// Ratio example: at 60 along a 100-long spline the ratio is 0.6, so generation can run.
		/// Generation keeps at most two chunks queued ahead of the inhabited one.
		/// </summary>
		private void PlayerMoved(CyclistController player, float prevPos, float currentPos)
		{
			// Get the end point of the spline, and return how far we've moved? On a scale of 0 -> 1, where 1 is the end
			// of the spline. If we're over 0.5, we should generate another chunk.
			CurvySpline playerCurrentSpline = player.GetCurrentSpline();
			
			// Get the length of the spine.
			float splineLength = playerCurrentSpline.Length;

			// Get the player distance as a 0-1 ratio.
			float playerDistance = player.GetCurrentPositionOnTrack() / splineLength;

			// Get the currently inhabited chunk.
			CyclingLevelChunk inhabitedChunk = playerCurrentSpline.GetComponentInParent<CyclingLevelChunk>();
			
			// Generate the next chunk if the player is past halfway and the chunks ahead are not yet generated.
			if (!_generatingChunk && playerDistance > 0.5f)
			{
				if (inhabitedChunk.NextChunk == null || inhabitedChunk.NextChunk.NextChunk == null)
				{
					// _generatingChunk stays true until the load callback runs, so only one load
					// is ever in flight.
					GenerateNextChunk();
				}
			}
		}

        private void GenerateNextChunk()
		{
			Debug.Log("GENERATING NEXT CHUNK");

            // The player has passed the halfway mark. If we need to, instantiate a new chunk.
            if (_generatingChunk)
            {
                return;
            }

			// This flag is cleared only on a successful placement. A failed load or a chunk
			// without the component leaves it set, and generation stops.
			_generatingChunk = true;

			// Should we spawn a special world area soon?
			if (_shouldSpawnSpecialArea && _chunksTillSpecialArea <= 0 && _currentSpecialArea == null)
			{
				_currentSpecialArea = _specialAreas[Random.Range(0, _specialAreas.Length)];

				_shouldSpawnSpecialArea = false;
			}
			else if (_shouldSpawnSpecialArea)
			{
				_chunksTillSpecialArea--;
			}
			
			AssetReference levelToSpawn;
			if (_currentSpecialArea != null)
			{
				levelToSpawn = _currentSpecialArea.GetNextBlock(out var isFinished);
				
				if (isFinished)
				{
					// Clearing the area after its outro is placed returns generation to the random
					// chunk list.
					_currentSpecialArea = null;
				}
			}
			else
			{
				levelToSpawn = _randomChunkList.GetObject();
			}

			levelToSpawn.InstantiateAsync(transform).Completed += OnChunkInstantiated;
		}

        /// <summary>
        /// Shared by the start chunk and every later chunk. It aligns the new chunk's first spline
        /// point with the previous chunk's last point and then connects the two splines.
        /// </summary>
        private void OnChunkInstantiated(AsyncOperationHandle<GameObject> handle)
        {
            if (handle.Status == AsyncOperationStatus.Failed)
            {
                Debug.LogError("Failed to load cycling level chunk. Something is terribly wrong.");
                
                // Go back to the main menu.
                Singleton<SceneFlowManager>.Instance.GoToActivitySelectScreen();
                return;
            }
            
            // As soon as we load the next chunk, transform it to be in the correct spot in the level.
            var newChunkObject = handle.Result;
			var newChunkPrefab = newChunkObject.GetComponent<CyclingLevelChunk>();
			
			if (newChunkPrefab == null)
			{
				Debug.LogError("Instantiated chunk does not contain a CyclingLevelChunk component: " + newChunkObject.name);
				return;
			}

			Debug.Log("Loaded chunk asset: " + newChunkPrefab.name);

			// Initialize runs before the spline points are read, because their positions are
			// needed for the alignment below.
			newChunkPrefab.Initialize();

			// Position the chunk at the origin initially, and move it from there to match it up.
            newChunkPrefab.transform.position = Vector3.zero;

			// When there is no previous chunk, the offset is measured from the origin. The new
			// chunk's first point then lands at zero.
			Vector3 lastChunkPosition = _lastChunk != null
				? _lastChunk.GetSplineLastPoint().transform.position
				: Vector3.zero;

			Vector3 newChunkPosition = newChunkPrefab.GetSplineFirstPoint().transform.position;

			// Move the chunk so that it's position aligns its the end of the last chunk.
			Vector3 mappedLocation = lastChunkPosition - newChunkPosition;

			// We've now moved the next chunk to align with the previous one. Now it's time to create a connection between them.
			newChunkPrefab.transform.position += mappedLocation;

			// Set the last control point in the existing level to be attached to the first control point in this new chunk.
			if (_lastChunk != null)
			{
				CurvySplineSegment lastPoint = _lastChunk.RoadSpline.ControlPointsList.Last();
				CurvySplineSegment firstPoint = newChunkPrefab.RoadSpline.FirstSegment;

				// This will create a connection between the end of the previous chunk and the new chunk that was just instantiated.
				CurvySplineSegment[] twoPointsInOrder = {lastPoint, firstPoint};

				// Creates a connection between the end of the last chunk, and the start of this new chunk.
				// If the spline in the last chunk had multiple lanes, this would also create connections between those.
				CurvyConnection.Create(twoPointsInOrder);

				// Set this chunk, so we can access it via NextChunk.
				_lastChunk.NextChunk = newChunkPrefab;
			}

			// Set the last chunk to be this chunk.
			_lastChunk = newChunkPrefab;

            // Cleared last, so PlayerMoved cannot request another chunk until this one is linked
            // in.
            _generatingChunk = false;
		}
    }
}
