/*
 * Builds and looks up the evenly spaced lanes of the cycling road. Prepare must run first: it
 * takes the start chunk's road spline, works out lane spacing and creates the lanes, each with a
 * sideways offset centred on the road. Index lookups then answer which lane sits to a side, which
 * side a lane lies on, and wrap-around access by index.
 */
using System;
using FluffyUnderware.Curvy;
using FluffyUnderware.DevTools.Extensions;
using General;
using JetBrains.Annotations;
using UnityEngine;
using Globals = General.Globals;

namespace Activity.Cycling
{
    public class CyclingLaneController : ValvotixMonoBehaviour
    {
        [SerializeField]
        private float _trackWidth = 8;

        [SerializeField]
        private int _laneCount = 3;

        [SerializeField]
        private float _widthScale = 0.8f;

        private CurvySpline _mainSpline;
        private CyclingLane[] _lanes;
    
        private float _laneWidth = 1f;

        public CurvySpline MainSpline
        {
            get => _mainSpline;
            set => _mainSpline = value;
        }

        public int LaneCount => _lanes.Length;

        public void Prepare(CyclingLevelChunk startChunk)
        {
            // GetLaneByIndex returns null until this has run.
            _mainSpline = startChunk.RoadSpline;

            // Spacing is the scaled track width over the gaps between lanes: 8 times 0.8 gives
            // 6.4, split by 2 gaps into 3.2.
            _laneWidth = GetDistanceBetweenTracks();
            CreateLanes();
        }

        private void CreateLanes()
        {
            _lanes = new CyclingLane[_laneCount];
            float width = LaneWidth;
            // Offsets start at minus half the scaled width, so with the defaults the lanes sit at
            // -3.2, 0 and 3.2 and the outer ones fall on the track edges.
            float offset = -(TrackWidth / 2f);
            for (int i = 0; i < _laneCount; i++)
            {
                _lanes[i] = new CyclingLane(this, width * i + offset);
            }
        }

        public CyclingLane[] GetLanes()
        {
            return _lanes;
        }


        [CanBeNull]
        public CyclingLane GetLaneByIndex(int index)
        {
            if (_lanes == null) return null;
            // Wraps indices past the end, so with 3 lanes an index of 4 gives lane 1.
            index %= _lanes.Length;
            return _lanes[index];
        }

        public int GetIndexOfLane(CyclingLane lane)
        {
            return _lanes.IndexOf(lane);
        }

        public float TrackWidth => GetTrackWidthScaled();
        public float LaneWidth => _laneWidth;
    
        public float GetLaneWidth()
        {
            return LaneWidth;
        }
    
        public float GetTrackWidthScaled()
        {
            return _trackWidth * _widthScale;
        }
    
        public float GetDistanceBetweenTracks()
        {
            return GetTrackWidthScaled() / (_laneCount - 1);
        }

        // Given a certain lane, returns the left or right lane.
        public CyclingLane GetLaneToSide(CyclingLane current, Globals.Side side)
        {
            int currentIndex = _lanes.IndexOf(current);
            // Any side other than Left steps to the higher index, and higher indices are treated
            // as Right.
            int targetIndex = currentIndex + (side == Globals.Side.Left ? -1 : 1);
            // At the outer lanes the clamp returns the current lane itself.
            targetIndex = Mathf.Clamp(targetIndex, 0, _lanes.Length - 1);
            return _lanes[targetIndex];
        }

        public Globals.Side GetSideOfLane(CyclingLane mylane, CyclingLane otherlane)
        {
            int myLaneIndex = GetIndexOfLane(mylane);
            int otherLaneIndex = GetIndexOfLane(otherlane);

            // Decided only by index order: a higher index is to the Right, a lower one to the
            // Left, an equal one None.
            if (otherLaneIndex > myLaneIndex)
            {
                return Globals.Side.Right;
            } 
            
            if (otherLaneIndex < myLaneIndex)
            {
                return Globals.Side.Left;
            }

            return Globals.Side.None; // This shouldn't happen...
        }
    }
}
