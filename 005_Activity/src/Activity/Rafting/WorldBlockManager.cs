/*
 * Builds the endless river from world block prefabs. Prepare runs once: it treats players with
 * under 30 s of total rafting time as first-timers, picks the environment, spawns the first block
 * and puts the player on its spline. Each frame, once the newest block has created its items and
 * the player is a quarter of the way along its spline, the next block is joined on and older
 * blocks are destroyed.
 */
using System.Collections.Generic;
using System.Linq;
using FluffyUnderware.Curvy;
using General;
using General.Attributes;
using General.Configuration;
using General.Debugging;
using General.Globals;
using General.PlayHistory;
using UnityEngine;

namespace Activity.Rafting
{
	public class WorldBlockManager : ValvotixMonoBehaviour
	{
		[SerializeField] private List<WorldBlock> _worldBlockPrefabs = new List<WorldBlock>();
		[FindInScene] private PlayerMover _player;

		private List<WorldBlock> _worldBlockPool = new List<WorldBlock>();

		private const int MaxSpawnedBlocks = 2;
		private List<WorldBlock> _spawnedBlocks = new List<WorldBlock>();
		private const float SpawnNextBlockTrigger = 0.25f;

		private WorldBlock _lastSpawnedBlock;
		private WorldBlock _lastBlockReference;
		private bool _prepared;

		private bool _isFirstTimePlayer;

		private void Update()
		{
			CheckForSpawnNext();
		}

		public void Prepare()
		{
			if (_prepared) return;
			_prepared = true;

			CheckForFirstTimePlayer();
			ChooseEnvironment();

			SpawnNextTerrain();

			_player.SetStartSpline(_lastSpawnedBlock.NavSpline);
		}

		private void CheckForSpawnNext()
		{
			if (_lastSpawnedBlock == null) return;
			if (!_lastSpawnedBlock.HasFinishedCreatingItems) return;
			if (_player.CurrentSpline != _lastSpawnedBlock.NavSpline) return;
			if (_player.CurrentSplineProgress < SpawnNextBlockTrigger) return;

			SpawnNextTerrain();
		}

		private void CheckForFirstTimePlayer()
		{
			var timeInRafting = new PlayHistoryData(Singleton<PlayHistoryManager>.Instance)
				.GetTotalTimeSpentInActivity(ModuleType.Rafting);
			_isFirstTimePlayer = timeInRafting < System.TimeSpan.FromMinutes(0.5);
		}

		private void ChooseEnvironment()
		{
			RaftingEnvironment env;
			if (_isFirstTimePlayer)
				env = RaftingEnvironment.River;
			else
				env = (Random.Range(0, 1f) >= 0.5f
					? RaftingEnvironment.River
					: RaftingEnvironment.Mountains);

			_worldBlockPool = _worldBlockPrefabs.Where(t => t.Environment == env).ToList();
		}

		private WorldBlock GetTerrainToSpawn()
		{
			// A first-timer's first block is always the first prefab from the full list, not from
			// the filtered pool.
			if (_lastBlockReference == null && _isFirstTimePlayer)
				return _worldBlockPrefabs[0];

			// Excluding the last prefab prevents the same block from spawning twice in a row.
			var possiblePrefabs = _worldBlockPool.Where(w => w != _lastBlockReference).ToList();
			return possiblePrefabs[Random.Range(0, possiblePrefabs.Count)];
		}

		private void SpawnNextTerrain()
		{
			_lastBlockReference = GetTerrainToSpawn();
			var newBlock = Instantiate<WorldBlock>(_lastBlockReference, transform);

			if (_lastSpawnedBlock != null) {
				var newSpline = newBlock.GetSplineFirstPoint();
				var lastSpline = _lastSpawnedBlock.GetSplineLastPoint();

				// Shifts the new block so its first spline point lands on the previous block's
				// last point, then links the two so the player's movement carries on.
				var move = lastSpline.transform.position - newSpline.transform.position;
				newBlock.transform.position += move;

				var spline = lastSpline.gameObject.AddComponent<CurvyConnection>();
				spline.AddControlPoints(_lastSpawnedBlock.GetSplineLastPoint(), newBlock.GetSplineFirstPoint());

				_lastSpawnedBlock.GetSplineLastPoint().SetFollowUp(newBlock.GetSplineFirstPoint(), ConnectionHeadingEnum.Auto);
			}

			_lastSpawnedBlock = newBlock;

			_spawnedBlocks.Add(newBlock);
			CheckForCleanup();
		}

		private void CheckForCleanup()
		{
			// Destroyed blocks only become null after the frame ends, so pruning happens on the
			// next call. With blocks A, B and C, the third spawn destroys A; the next spawn prunes
			// A and destroys B, leaving two alive afterwards.
			_spawnedBlocks = _spawnedBlocks.Where(s => s != null).ToList();
			
			if (_spawnedBlocks.Count <= MaxSpawnedBlocks)
				return;

			Destroy(_spawnedBlocks[0].gameObject);
		}
	}
}
