/*
 * Holds one day's list of activities together with a UTC timestamp and a stance, all three kept in
 * fields marked for serialization. The parameterless constructor gives an empty list, the default
 * DateTime and Sitting. The two-argument constructor stamps the current UTC time.
 */
using System;
using System.Collections.Generic;
using General.Configuration;
using General.Globals;
using JetBrains.Annotations;
using UnityEngine;

namespace Jaltador.Serializable
{
    [System.Serializable]
    public class DailyProgram
    {
        [ES3Serializable] private List<ModuleType> _activities;
        [ES3Serializable] private DateTime _dateTimeUtc;
        [ES3Serializable] private SimpleStance _stance;

        public List<ModuleType> Activities => _activities;
        public DateTime DateTimeUtc => _dateTimeUtc;
        public SimpleStance Stance => _stance;

        public DailyProgram() : this(new List<ModuleType>(), default, SimpleStance.Sitting)
        {
            
        }
        
        /// <summary>
        /// The time is taken from DateTime.UtcNow when the object is constructed, not supplied by
        /// the caller.
        /// </summary>
        public DailyProgram(List<ModuleType> activities, SimpleStance stance) : this(activities, DateTime.UtcNow, stance)
        {
        }

        public DailyProgram(List<ModuleType> activities, DateTime dateTime, SimpleStance stance)
        {
            // The caller's list is stored by reference, so later changes to that list show through
            // Activities.
            _activities = activities;
            _dateTimeUtc = dateTime;
            _stance = stance;
        }
    }
}
