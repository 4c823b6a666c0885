/*
 * Serializable progress records for a mountain climb: the overall fraction complete, start and end
 * times, and one completion time per camp. The copy constructors deep-copy the camp list, so a
 * snapshot stays unchanged as the live state moves on. MountainStateAndData pairs a mountain
 * definition with its current state and an optional previous one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

namespace General.Mountains
{
    [Serializable]
    public class MountainState
    {
        public MountainState(MountainID id)
        {
            MountainID = id;
        }

        public MountainState(MountainState other)
        {
            MountainID = other.MountainID;
            FractionComplete = other.FractionComplete;
            StartTime = other.StartTime;
            EndTime = other.EndTime;
            Camps = new List<CampState>(other.Camps.Select(camp => new CampState(camp)));
        }

        public MountainID MountainID;
        
        public float FractionComplete;
        /// <summary>
        /// Fractions above 1 also count as complete.
        /// </summary>
        public bool IsComplete => FractionComplete >= 1f;
        public DateTime StartTime = DateTime.MinValue;
        public DateTime EndTime = DateTime.MinValue;
        public List<CampState> Camps = new List<CampState>();
    }

    [Serializable]
    public class CampState
    {
        public CampState(){}

        public CampState(CampState other)
        {
            CompletedTime = other.CompletedTime;
        }
        
        public DateTime CompletedTime = DateTime.MinValue;
    }

    public class MountainStateAndData
    {
        public Mountain Mountain;
        [CanBeNull] public MountainState PrevState;
        public MountainState CurrentState;
    }
}
