/*
 * Attaches one collectable star to each cyclist on the cycling track, set beside the rider's
 * visual by a multiple of the lane width. Awake subscribes to the track populator so stars are
 * added when the track is populated and when a cyclist is recycled. A cyclist's star is hidden
 * when it is knocked off. GenerateStars rebuilds the random lane list from the lane controller
 * and, if cyclist stars are on, runs the same pass over every cyclist.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Activity.General;
using Assets.Scripts.General.Utilities;
using General;
using General.Attributes;
using UnityEngine;

namespace Activity.Cycling
{
	public class StarGenerator : ValvotixMonoBehaviour
	{
		[SerializeField]
		private bool _generateCyclistStars = true;
		
		[SerializeField]
		private GameObject _starPrefab = null;

		[FindInScene]
		private CyclingLaneController _laneController = null;
		
		[FindInScene]
		private CyclingTrackPopulator _trackPopulator = null;

		private InfiniteRandomNonRepeatingList<CyclingLane> _laneRandomList = null;

		private Dictionary<Collectable, float> _starLanePositions = new Dictionary<Collectable, float>();

		private float _distancePerStar = 20f;

		private readonly bool _initialized = false;

		protected override void Awake()
		{
			base.Awake();

			_trackPopulator.PopulatedTrackEvent += GenerateStarsOnCyclists;
			_trackPopulator.CyclistRecycledEvent += AddStarToCyclist;
		}

		public void Initialize()
		{
			if (_initialized)
				return;
			
			_laneRandomList = new InfiniteRandomNonRepeatingList<CyclingLane>(_laneController.GetLanes());
		}

		public void GenerateStars()
		{
			if (!enabled)
				return;
			
			_laneRandomList = new InfiniteRandomNonRepeatingList<CyclingLane>(_laneController.GetLanes());

			if (_generateCyclistStars) 
				GenerateStarsOnCyclists();
		}

		public void GenerateStarsOnCyclists()
		{
			if (!enabled)
				return;
			
			foreach (var cc in _trackPopulator.Cyclists)
			{
				// Knocking a cyclist off only hides its star; the star stays a child until
				// AddStarToCyclist replaces it.
				cc.KnockedOffEvent += TurnOffStar;
				AddStarToCyclist(cc);
			}
		}
		
		private void AddStarToCyclist(CyclistController cc)
		{
			Transform visualTransform = cc.GetVisualTransform();
			
			// Inactive stars are found too, so a hidden star is destroyed before the new one is
			// parented and a cyclist never holds two.
			var currentStar = cc.GetComponentInChildren<Collectable>(true);

			if (currentStar != null)
				DestroyImmediate(currentStar.gameObject);
			
			float beginningOffset = UnityEngine.Random.Range(0, 100);

			currentStar = GetStar();
			currentStar.transform.SetParent(visualTransform);
			currentStar.gameObject.SetActive(true);

			Vector3 currentPos;
			float posMultiplier = 1f;
			float scaleMultiplier = 1f;
			
			// Integer Random.Range excludes the maximum, so outer lanes place the star 1 or 2 lane
			// widths out, with lane 2 mirrored to the left.
			if (cc.LaneIndex == 0)
				scaleMultiplier = UnityEngine.Random.Range(1, 3);

			if (cc.LaneIndex == 2)
			{
				scaleMultiplier = UnityEngine.Random.Range(1, 3);
				posMultiplier = -1;
			}

			if (cc.LaneIndex == 1)
			{
				// Range(-1, 1) gives -1 or 0, and Mathf.Sign(0) is 1, so the middle lane puts the
				// star one lane width to either side.
				posMultiplier = Mathf.Sign(UnityEngine.Random.Range(-1, 1));
			}
			
			currentStar.transform.localPosition = Vector3.right * _laneController.GetLaneWidth() * scaleMultiplier * posMultiplier;

			currentPos = Vector3.up * 1f;

			currentStar.transform.localPosition += currentPos;
		}

		private void TurnOffStar(CyclistController cc)
		{
			// Throws if the cyclist has no Collectable child.
			cc.GetComponentInChildren<Collectable>(true).gameObject.SetActive(false);
		}

		private Collectable GetStar()
		{
			// The new instance has no parent until AddStarToCyclist sets one.
			return Instantiate(_starPrefab).GetComponent<Collectable>();
		}

		private IEnumerator AddStarToCyclistAfterDelay(CyclistController cc, float delay)
		{
			yield return new WaitForSeconds(delay);
			AddStarToCyclist(cc);
		}

		public void SetDistancePerStar(float distancePerStar)
		{
			_distancePerStar = distancePerStar;
		}
	}
}
