/*
 * Fills a level chunk's road spline with randomly chosen cyclist prefabs at startup. They are
 * spaced by random gaps between the serialized minimum and maximum distance, and each one is
 * placed on the chunk's spline with a random lane index.
 */
using FluffyUnderware.Curvy.Controllers;
using General;
using General.Attributes;
using UnityEngine;

namespace Activity.Cycling
{
	public class ChunkCyclistPopulator : ValvotixMonoBehaviour
	{
		[SerializeField]
		private float _minSpawnDistance = 5f;
		
		[SerializeField]
		private float _maxSpawnDistance = 5.5f;

		[SerializeField]
		private CyclistController[] _cyclistPrefabs = null;

		[GetComponent]
		private CyclingLevelChunk _levelChunk = null;
		
		[FindInScene]
		private CyclingLaneController _laneController = null;

		protected override void Start()
		{
			base.Start();
			
			float currentPos = 0f;
			float spawnDistance = Random.Range(_minSpawnDistance, _maxSpawnDistance);

			// Places cyclists only while the next position stays inside the spline. For example,
			// with length 12 and gaps 5, 5.2 and 5, cyclists go at 5 and 10.2, and then 15.2 ends
			// the loop. A spline shorter than the first gap gets no cyclists.
			while (currentPos + spawnDistance < _levelChunk.RoadSpline.Length)
			{
				CyclistController newCyclist = GetNewCyclist();

				var cart = newCyclist.GetSplineCart();
				
				cart.Spline = _levelChunk.RoadSpline;
				
				cart.Position = currentPos + spawnDistance;
				currentPos += spawnDistance;
				
				// Integer Random.Range excludes its upper bound, so indices run from 0 to
				// LaneCount - 1.
				newCyclist.LaneIndex = Random.Range(0, _laneController.LaneCount);

				spawnDistance = Random.Range(_minSpawnDistance, _maxSpawnDistance);
			}
		}
		
		private CyclistController GetNewCyclist()
		{
			return Instantiate(_cyclistPrefabs[Random.Range(0, _cyclistPrefabs.Length)].gameObject,
				transform).GetComponent<CyclistController>();
		}
	}
}
