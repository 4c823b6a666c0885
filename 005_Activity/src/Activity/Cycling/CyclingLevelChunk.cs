/*
 * Describes one level segment: whether cyclists may spawn on it, its road spline with its first
 * and last control points, a link to the following chunk set from outside, and a length taken from
 * its child terrain.
 */
using FluffyUnderware.Curvy;
using UnityEngine;

namespace Activity.Cycling
{
	public class CyclingLevelChunk : MonoBehaviour
	{
		[SerializeField]
		private bool _cyclistsAllowed = true;
		
		private Terrain _terrain = null;
		
		[SerializeField]
		private CurvySpline _roadSpline = null;

		private CyclingLevelChunk _nextChunk = null;
		
		private bool _initialized = false;

		public bool CyclistsAllowed => _cyclistsAllowed;

		public CurvySpline RoadSpline => _roadSpline;

		public CyclingLevelChunk NextChunk
		{
			get => _nextChunk;
			set => _nextChunk = value;
		}

		private void Awake()
		{
			Initialize();
		}

		public void Initialize()
		{
			if (_initialized)
				return;

			_terrain = GetComponentInChildren<Terrain>();
			
			_initialized = false;
		}

		/// <summary>
		/// Reads the terrain depth along z, so Initialize (run from Awake) must already have found
		/// a child Terrain.
		/// </summary>
		public float GetLength()
		{
			return _terrain.terrainData.size.z;
		}

		public CurvySplineSegment GetSplineFirstPoint()
		{
			return _roadSpline.ControlPointsList[0];
		}

		public CurvySplineSegment GetSplineLastPoint()
		{
			return _roadSpline.ControlPointsList[_roadSpline.ControlPointCount - 1];
		}
	}
}
