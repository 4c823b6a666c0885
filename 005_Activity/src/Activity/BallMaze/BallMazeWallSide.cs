/*
 * Builds one side wall of a path as a chain of spline-driven wall generators, with gaps where
 * holes were chosen. SetupWallGenerators starts a coroutine once. The coroutine keeps the runs
 * holed on this side, merges runs that touch, and spawns one generator per hole plus one. It then
 * trims their spline ranges so that each wall ends where a hole starts. The work is spread over
 * frames, and FinishedSetup turns true at the end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Generator;
using FluffyUnderware.Curvy.Generator.Modules;
using UnityEngine;
using General.Globals;

namespace Activity.BallMaze
{

	public class BallMazeWallSide : MonoBehaviour
	{
		public bool FinishedSetup { get; private set; }
		
		[SerializeField]
		private Side _side;

		private bool generationStarted = false;
		
		public void SetupWallGenerators(List<BallMazeWallManager.Segment> segments, CurvyGenerator wallGeneratorPrefab, CurvySpline spline)
		{
			if(generationStarted)
			{
				return;
			}
			// Later calls are ignored, even if they pass different segments.
			generationStarted = true;
			StartCoroutine(SetupWalls(segments, wallGeneratorPrefab,spline));
		}
		
		private IEnumerator SetupWalls(List<BallMazeWallManager.Segment> segments, CurvyGenerator wallGeneratorPrefab, CurvySpline spline)
		{
			var holes = GetHolesList(segments);
			
			var startPoint = spline.FirstVisibleControlPoint;
			var endpoint = spline.LastVisibleControlPoint;
			
			List<CurvyGenerator> walls = new List<CurvyGenerator>();
			
			// There is one more wall than holes. Each wall starts out covering the whole visible
			// spline and is created on its own frame.
			while (walls.Count < holes.Count + 1)
			{
				var wallHolder = Instantiate(wallGeneratorPrefab, transform);
				walls.Add(wallHolder);
				var path = wallHolder.GetComponentInChildren<InputSplinePath>();
				path.Spline = spline;
				path.SetRange(startPoint, endpoint);
				
				yield return null;
			}
			
			if (holes.Count > 0)
			{
				// With holes A and B: wall 0 becomes start to A's start, wall 1 becomes A's end to
				// B's start, and wall 2 becomes B's end to the spline end. Each wall's end is
				// trimmed on the pass after the one that sets its start.
				for (int i = 1; i < walls.Count; i++)
				{
					InputSplinePath prevWallPath = walls[i - 1].GetComponentInChildren<InputSplinePath>();
					InputSplinePath wallPath = walls[i].GetComponentInChildren<InputSplinePath>();

					BallMazeWallManager.Segment hole = holes[i - 1];

					wallPath.SetRange(hole.EndPoint, endpoint);
					prevWallPath.SetRange(prevWallPath.StartCP, hole.StartPoint);
					
					yield return null;
				}
			}

			FinishedSetup = true;
		}

		private List<BallMazeWallManager.Segment> GetHolesList(List<BallMazeWallManager.Segment> holes)
		{
			// Keeps the runs holed on this side or on both sides.
			List<BallMazeWallManager.Segment> brokenUpList = holes
				.Where(h => h.HoleSide == Side.Both || h.HoleSide == _side)
				.ToList();

			if (brokenUpList.Count == 0)
			{
				return new List<BallMazeWallManager.Segment>();
			}
			
			// Merge segments which overlap
			if (brokenUpList.Count > 1)
			{
				for (int i = 1; i < brokenUpList.Count; i++)
				{
					var segment = brokenUpList[i];
					var prevSegment = brokenUpList[i - 1];

					// The earlier run's EndPoint is extended in place, and i steps back so the
					// merged run is compared with the one after it.
					if (prevSegment.EndPoint == segment.StartPoint)
					{
						prevSegment.EndPoint = segment.EndPoint;
						brokenUpList.Remove(segment);

						i--;
					}
				}
			}
			
			return brokenUpList;
		}
	}
}
