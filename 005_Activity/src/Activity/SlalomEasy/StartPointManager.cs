/*
 * Chooses the start spline for a session, cycling through the start splines without repeats by
 * saving the used indices. StartSpline chooses lazily on first read and saves the updated list
 * immediately.
 */
using System.Collections.Generic;
using FluffyUnderware.Curvy;
using General;
using General.Attributes;
using UnityEngine;

namespace Activity.SlalomEasy
{
    public class StartPointManager : ValvotixMonoBehaviour
    {
        [FindInScene] private SlalomEasyGameControl _gameControl;
        [SerializeField] private CurvySpline[] _startSplines;
        private CurvySpline _startSpline;
        public CurvySpline StartSpline
        {
            get
            {
                if (_startSpline == null)
                {
                    _startSpline = GetStartSpline();
                }

                return _startSpline;
            }
        }

        private CurvySpline GetStartSpline()
        {
            List<int>  usedSplines = _gameControl.SaveData.GetUsedStartPaths();
            int index;
            // With no saved history the first spline, index 0, is used.
            if (usedSplines.Count == 0)
            {
                index = 0;
            }
            else
            {
                List<int> freeStartIndices = new List<int>();
                // Once every spline has been used, a new cycle begins: candidates are all indices
                // except the last one used (unless there is only one), and the list restarts so
                // only the new pick is saved. Example: 3 splines with [0, 2, 1] give candidates 0
                // and 2.
                if (usedSplines.Count >= _startSplines.Length)
                {
                    int lastUsedSplineIndex = usedSplines[usedSplines.Count-1];
                    for (int i = 0; i < _startSplines.Length; i++)
                    {
                        if (i != lastUsedSplineIndex || _startSplines.Length == 1)
                        {
                            freeStartIndices.Add(i);
                        }
                    }

                    usedSplines = new List<int>(); //reset 
                }
                else
                {
                    // Otherwise only indices not used yet in this cycle are candidates.
                    for (int i = 0; i < _startSplines.Length; i++)
                    {
                        if (!usedSplines.Contains(i))
                        {
                            freeStartIndices.Add(i);
                        }
                    }
                }
                
                index = freeStartIndices[Random.Range(0, freeStartIndices.Count)];
            }
            
            usedSplines.Add(index);
            _gameControl.SaveData.SaveUsedStartPaths(usedSplines);
            return _startSplines[index];
        }
    }
}
