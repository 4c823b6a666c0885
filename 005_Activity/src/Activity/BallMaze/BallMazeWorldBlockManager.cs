/*
 * Streams the maze world as a chain of prefab blocks. One block is spawned on Awake and another
 * whenever the player nears the end of the newest one. Each new block is a random prefab of the
 * current biome, placed at the end of the previous block's chosen path, and only the two newest
 * blocks stay alive. Biomes alternate every two blocks, and BiomeChanged is raised on each switch.
 * It also keeps the ordered checkpoint list that GetNextCheckpoint walks.
 */
using General.Attributes;
using System.Collections.Generic;
using System.Linq;
using System;
using General;
using JetBrains.Annotations;
using UnityEngine;

namespace Activity.BallMaze
{
	public class BallMazeWorldBlockManager : ValvotixMonoBehaviour
	{
		public event Action<BlockBiome> BiomeChanged; 
		
		[FindInScene] private BallMazeActivityController _gameController;
		[FindInScene] private BallMazeSphere _player;
		[SerializeField] private List<BallMazeBlock> _blocks = new ();
		[SerializeField] private List<BallMazeConnectorCheckpoint> _checkpoints = new ();

		private readonly List<BallMazeBlock> _spawnedBlocks = new ();
		private BlockBiome _currentBiome = BlockBiome.River;
		/// <summary>
		/// Holds the prefab chosen last, so the same prefab is never picked twice in a row.
		/// </summary>
		private BallMazeBlock _lastSpawnedBlock;
		/// <summary>
		/// Starts equal to NumBlocksPerBiome.
		/// </summary>
		private int _numBlocksLeftInBiome = 2;

		private const float SpawnDistTrigger = 75f;
		private const int NumBlocksPerBiome = 2;

		protected override void Awake()
		{
			base.Awake();
			SpawnNextBlock();
		}

		private void Update()
		{
			CheckForNextSpawn();
		}

		private void CheckForNextSpawn()
		{
			if (_spawnedBlocks.Count == 0)
			{
				return;
			}
			// Spawns once the player is more than 225 past the newest block's origin; a block at z
			// 600 triggers a spawn at player z 825.
			if (_spawnedBlocks[^1].transform.position.z + 300f - _player.transform.position.z < SpawnDistTrigger)
			{
				SpawnNextBlock();
			}
		}

		private void SpawnNextBlock()
		{
			// Spawn a random block in the current biome
			var blocksInCurrentBiome = _blocks
				.Where(b => b.Biome == _currentBiome && b != _lastSpawnedBlock)
				.ToArray();
			// Needs at least one prefab in the current biome other than the one chosen last.
			var blockToSpawn = blocksInCurrentBiome[UnityEngine.Random.Range(0, blocksInCurrentBiome.Length)];
			_lastSpawnedBlock = blockToSpawn;

			_numBlocksLeftInBiome--;

			// The switch follows the block just chosen. From River, two River blocks spawn, and
			// BiomeChanged(Lakes) fires while the second one is being spawned.
			if (_numBlocksLeftInBiome <= 0)
			{
				_currentBiome = GetNextBiome();
				_numBlocksLeftInBiome = NumBlocksPerBiome;
				BiomeChanged?.Invoke(_currentBiome);
			}


			var spawnPos = Vector3.zero;
			if (_spawnedBlocks.Count > 0)
			{
				// The next block begins where the previous block's chosen path ends; the first
				// block sits at the origin.
				spawnPos = _spawnedBlocks[^1].ChosenPath.GetEndPosition();
			}

			var spawnedBlock = Instantiate(blockToSpawn, spawnPos, Quaternion.identity);
			spawnedBlock.transform.parent = transform;
			spawnedBlock.SetUpBlock(_gameController.DifficultyRatio);
			
			// Align block
			var blockStartPos = spawnedBlock.ChosenPath.GetStartPosition();
			// Only x is corrected, sliding the block sideways so its path starts in line with the
			// previous path's end.
			float discrepancy = spawnPos.x - blockStartPos.x;
			spawnedBlock.transform.position += Vector3.right * discrepancy;

			_spawnedBlocks.Add(spawnedBlock);
			CleanUpSpawnedBlocks();
		}

		private BlockBiome GetNextBiome()
		{
			return _currentBiome switch
			{
				BlockBiome.Lakes => BlockBiome.River,
				BlockBiome.River => BlockBiome.Lakes,
				_ => BlockBiome.Lakes,
			};
		}

		private void CleanUpSpawnedBlocks()
		{
			// The oldest blocks are destroyed until only the newest two remain.
			while (_spawnedBlocks.Count > 2)
			{
				Destroy(_spawnedBlocks[0].gameObject);
				_spawnedBlocks.RemoveAt(0);
			}
		}

		public void AddCheckpointsToList(BallMazeConnectorCheckpoint[] checkpoints)
		{
			// Unity's null comparison also drops checkpoints whose objects were destroyed.
			_checkpoints = _checkpoints.Where(c => c != null).ToList(); // Remove missing checkpoints
			// Only entries flagged IsCheckpoint are kept, in the order given.
			_checkpoints.AddRange(checkpoints.Where(c => c.IsCheckpoint));
		}

		[CanBeNull]
		public BallMazeConnectorCheckpoint GetNextCheckpoint(BallMazeConnectorCheckpoint currentCheckpoint)
		{
			if (_checkpoints.Count == 0)
			{
				return null;
			}

			// Returns the entry after currentCheckpoint, or null when that checkpoint is last or
			// not in the list.
			for (int i = 0; i < _checkpoints.Count; i++)
			{
				if (_checkpoints[i] == currentCheckpoint)
				{
					if (i == _checkpoints.Count - 1)
					{
						return null;
					}
					return _checkpoints[i + 1];
				}
			}

			return null;
		}

		public BlockBiome GetCurrentBiome()
		{
			return _currentBiome;
		}
	}
}
