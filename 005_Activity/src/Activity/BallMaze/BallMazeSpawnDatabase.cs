/*
 * Hands out advanced maze sections by size and places checkpoints along a generated path. Each
 * size has an authored list and a working spawn list. The spawn list is refilled from the authored
 * one, filtered to sections whose DifficultyRatio is at most the requested ratio, only when it is
 * empty. Each pick removes the section, so sections repeat only after the filtered pool is used
 * up.
 */
using System.Collections.Generic;
using System.Linq;
using FluffyUnderware.Curvy.Controllers;
using UnityEngine;

namespace Activity.BallMaze
{
	public class BallMazeSpawnDatabase : MonoBehaviour
	{
		[Header("Advanced Sections")]
		[SerializeField] private List<BallMazeAdvancedSection> _xSmallSections = new List<BallMazeAdvancedSection>();
		[SerializeField] private List<BallMazeAdvancedSection> _smallSections = new List<BallMazeAdvancedSection>();
		[SerializeField] private List<BallMazeAdvancedSection> _mediumSections = new List<BallMazeAdvancedSection>();
		[SerializeField] private List<BallMazeAdvancedSection> _largeSections = new List<BallMazeAdvancedSection>();
		[SerializeField] private List<BallMazeAdvancedSection> _xLargeSections = new List<BallMazeAdvancedSection>();
		
		private List<BallMazeAdvancedSection> _xSmallSectionsSpawnList = new List<BallMazeAdvancedSection>();
		private List<BallMazeAdvancedSection> _smallSectionsSpawnList = new List<BallMazeAdvancedSection>();
		private List<BallMazeAdvancedSection> _mediumSectionsSpawnList = new List<BallMazeAdvancedSection>();
		private List<BallMazeAdvancedSection> _largeSectionsSpawnList = new List<BallMazeAdvancedSection>();
		private List<BallMazeAdvancedSection> _xLargeSectionsSpawnList = new List<BallMazeAdvancedSection>();

		public BallMazePathCreator PathCreatorPrefab => _pathCreatorPrefab;
		public BallMazeConnectorCheckpoint ConnectorCheckpointPrefab => _connectorCheckpointPrefab;

		[SerializeField] private BallMazePathCreator _pathCreatorPrefab;
		[SerializeField] private BallMazeConnectorCheckpoint _connectorCheckpointPrefab;

		
		private const float MinSegmentLength = 40f;
		private const float MaxSegmentLength = 70f;

		/// <summary>
		/// The difficulty filter is applied only on refill, so a changed difficultyRatio takes
		/// effect once the current list runs out; a size outside the five cases falls back to the
		/// XS list.
		/// </summary>
		private List<BallMazeAdvancedSection> GetSpawnListForSize(BallMazeAdvancedSection.Size sectionSize, float difficultyRatio)
		{
			switch (sectionSize)
			{
				case BallMazeAdvancedSection.Size.XS:
					if (_xSmallSectionsSpawnList.Count == 0)
					{
						_xSmallSectionsSpawnList = new List<BallMazeAdvancedSection>(_xSmallSections.Where(s => s.DifficultyRatio <= difficultyRatio));
					}

					return _xSmallSectionsSpawnList;
				case BallMazeAdvancedSection.Size.Small:
					if (_smallSectionsSpawnList.Count == 0)
					{
						_smallSectionsSpawnList = new List<BallMazeAdvancedSection>(_smallSections.Where(s => s.DifficultyRatio <= difficultyRatio));
					}

					return _smallSectionsSpawnList;
				case BallMazeAdvancedSection.Size.Medium:
					if (_mediumSectionsSpawnList.Count == 0)
					{
						_mediumSectionsSpawnList = new List<BallMazeAdvancedSection>(_mediumSections.Where(s => s.DifficultyRatio <= difficultyRatio));
					}

					return _mediumSectionsSpawnList;
				case BallMazeAdvancedSection.Size.Large:
					if (_largeSectionsSpawnList.Count == 0)
					{
						_largeSectionsSpawnList = new List<BallMazeAdvancedSection>(_largeSections.Where(s => s.DifficultyRatio <= difficultyRatio));
					}

					return _largeSectionsSpawnList;
				case BallMazeAdvancedSection.Size.XL:
					if (_xLargeSectionsSpawnList.Count == 0)
					{
						_xLargeSectionsSpawnList = new List<BallMazeAdvancedSection>(_xLargeSections.Where(s => s.DifficultyRatio <= difficultyRatio));
					}

					return _xLargeSectionsSpawnList;
			}

			if (_xSmallSectionsSpawnList.Count == 0)
			{
				_xSmallSectionsSpawnList = new List<BallMazeAdvancedSection>(_xSmallSections.Where(s => s.DifficultyRatio <= difficultyRatio));
			}

			return _xSmallSectionsSpawnList;
		}

		/// <summary>
		/// Precondition: at least one section of that size must pass the difficulty filter;
		/// otherwise Random.Range(0, 0) returns 0 and indexing the empty list throws.
		/// </summary>
		public BallMazeAdvancedSection GetAdvancedSectionToSpawn(BallMazeAdvancedSection.Size sectionSize, float difficultyRatio)
		{
			var sectionListForSize = GetSpawnListForSize(sectionSize, difficultyRatio);

			var randomSection = sectionListForSize[Random.Range(0, sectionListForSize.Count)];
			sectionListForSize.Remove(randomSection);
			
			return randomSection;
		}
		
		/// <summary>
		/// Spacing shrinks from 70 at difficulty 0 to 40 at 1, since Mathf.Lerp clamps the ratio.
		/// Example: spline length 200 at difficulty 0.5 gives 55, floor(3.6) = 3 intervals, and
		/// checkpoints at 1/3 and 2/3; one interval or fewer places none.
		/// </summary>
		public void GenerateCheckpointsOnPath(BallMazePathCreator path, float difficultyRatio)
		{
			var segmentLength = Mathf.Lerp(MaxSegmentLength, MinSegmentLength, difficultyRatio);
			var numberOfCheckpoints = Mathf.FloorToInt(path.Spline.Length / segmentLength);
			if (numberOfCheckpoints <= 1)
			{
				return;
			}
			
			var segment = 1f / numberOfCheckpoints;
			
			// Only interior division points get a checkpoint, none at the spline's ends; each is
			// parented to the path and placed by a SplineController at a 0..1 relative position.
			for (var i = 0; i < numberOfCheckpoints - 1; i++)
			{
				var checkpoint = Instantiate(_connectorCheckpointPrefab, path.transform);
				checkpoint.SetState(BallMazeConnectorCheckpoint.ConnectorState.Checkpoint);
				
				var splineController = checkpoint.gameObject.AddComponent<SplineController>();
				splineController.Spline = path.Spline;
				splineController.RelativePosition = segment * (i + 1);
			}
		}
	}
}
