/*
 * Cuts gaps into the two side walls of a maze path. It splits the parent path's spline into runs
 * heading forward, left or right, marks some forward runs as holes on the left, right or both
 * sides, then hands the forward runs to each BallMazeWallSide to build its wall pieces.
 * GetRemovalIterator turns difficulty into the spacing between holes, and FinishedSetup reports
 * when both sides are done.
 */
using General.Globals;
using System.Collections.Generic;
using System.Linq;
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Generator;
using UnityEngine;
using CurvySpline = FluffyUnderware.Curvy.CurvySpline;

namespace Activity.BallMaze
{
	public class BallMazeWallManager : MonoBehaviour
	{
		[SerializeField]
		private BallMazeWallSide _leftSide;
		[SerializeField]
		private BallMazeWallSide _rightSide;
		[SerializeField]
		private CurvyGenerator _wallGeneratorPrefabLeft;
		[SerializeField]
		private CurvyGenerator _wallGeneratorPrefabRight;

		private BallMazePathCreator _pathCreator;
		
		public bool FinishedSetup
		{
			get
			{
				// True only once both sides' coroutines have finished placing their walls.
				return _leftSide.FinishedSetup && _rightSide.FinishedSetup;
			}
		}

		private const float MaxRemovalIterator = 4f;
		private const float MinRemovalIterator = 1f;
		/// <summary>
		/// At difficulty 0.4 and above, a hole may take out both walls.
		/// </summary>
		private const float CanRemoveBothSidesDifficulty = .4f;
		
		public void RemoveWallsIterator(float difficultyRatio, float removalIterator, float startingIteratorPosition, out float remainingIterator)
		{
			// Looked up on each call, so the wall manager must sit under a BallMazePathCreator.
			_pathCreator = GetComponentInParent<BallMazePathCreator>();
			
			// Segments
			CurvySpline spline = _pathCreator.Spline;
			// Only forward runs can hold holes or be passed to the wall sides.
			List<Segment> segments = GetSegmentsFromSpline(spline)
				.Where(s => s.SegmentDirection == Segment.Direction.Forward)
				.ToList();
			
			// Hole creation
			remainingIterator = startingIteratorPosition;
			// The counter is carried in from outside; each forward run uses up 1, and a hole is
			// made whenever it reaches 0. Starting at 2 with a spacing of 2.5 gives holes at runs
			// 2 and 5, and with five runs 2 is left in the out value. A spacing of zero or less,
			// as GetRemovalIterator returns at difficulty 0, leaves every run without a hole.
			if (removalIterator > 0)
			{
				foreach (var segment in segments)
				{
					remainingIterator -= 1f;
					if (remainingIterator <= 0f)
					{
						segment.HoleSide = GetRandomSideToRemove(difficultyRatio);
						remainingIterator += removalIterator;
					}
				}
			}
			
			// Set up wall pieces
			_leftSide.SetupWallGenerators(segments, _wallGeneratorPrefabLeft, spline);
			_rightSide.SetupWallGenerators(segments, _wallGeneratorPrefabRight, spline);
		}

		private List<Segment> GetSegmentsFromSpline(CurvySpline spline)
		{
			var controlPoints = spline.ControlPointsList;

			// Splines with four control points or fewer yield no runs.
			if (controlPoints.Count <= 4)
			{
				return new List<Segment>();
			}
			
			List<Segment> splineSegments = new List<Segment>();
			Segment.Direction prevDirection = Segment.Direction.None;

			// Starts at the third point and stops before the last one, so the first and last legs
			// are never measured.
			for (int i = 2; i < controlPoints.Count - 1; i++)
			{
				var prevPoint = controlPoints[i - 1];
				var currentPoint = controlPoints[i];
				var vectorToCheck = currentPoint.transform.position - prevPoint.transform.position;

				// A leg is Forward when it goes further toward +z than sideways; otherwise the
				// sign of x picks Right or Left.
				Segment.Direction direction = vectorToCheck.z > Mathf.Abs(vectorToCheck.x)
					? Segment.Direction.Forward
					: vectorToCheck.x > 0f
						? Segment.Direction.Right
						: Segment.Direction.Left;

				// Consecutive legs in one direction merge: forward, forward, right gives one
				// forward run over two legs and one right run.
				if (direction == prevDirection)
				{
					splineSegments[^1].EndPoint = currentPoint;
				}
				else
				{
					splineSegments.Add(new Segment(prevPoint, currentPoint, direction));
					prevDirection = direction;
				}
			}

			return splineSegments;
		}

		/// <summary>
		/// A run of control points in one direction. HoleSide starts as None and is set by the hole
		/// pass.
		/// </summary>
		public class Segment
		{
			public readonly CurvySplineSegment StartPoint;
			public CurvySplineSegment EndPoint;
			public Side HoleSide;
				
			public readonly Direction SegmentDirection;
			
			public Segment(CurvySplineSegment startPoint, CurvySplineSegment endPoint, Segment.Direction direction)
			{
				StartPoint = startPoint;
				EndPoint = endPoint;
				HoleSide = Side.None;
				SegmentDirection = direction;
			}
			
			public enum Direction
			{
				None, Forward, Left, Right
			}
		}

		private Side GetRandomSideToRemove(float difficultyRatio)
		{
			// Below difficulty 0.4 it is an even choice between left and right; above that, left,
			// right and both each get about a third.
			float sideNum = Random.value;
			if (difficultyRatio >= CanRemoveBothSidesDifficulty)
			{
				if (sideNum < .33f)
				{
					return Side.Left;
				}
				if (sideNum > .66f)
				{
					return Side.Right;
				}
				else
				{
					return Side.Both;
				}
			}
			else
			{
				return sideNum > .5f ? Side.Left : Side.Right;
			}
		}

		public static float GetRemovalIterator(float difficultyRatio)
		{
			// Returns -1 at difficulty 0, so RemoveWallsIterator makes no holes.
			if (Mathf.Approximately(difficultyRatio, 0f))
			{
				return -1f;
			}

			// Lerp clamps difficulty to 0..1: at 0.5 there is a hole every 2.5 forward runs, at 1
			// one on every run.
			return Mathf.Lerp(MaxRemovalIterator, MinRemovalIterator, difficultyRatio);
		}
	}
}
