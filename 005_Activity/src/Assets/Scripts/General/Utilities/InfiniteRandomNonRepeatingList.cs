/*
 * Hands out the elements of a fixed array in random order, removing each pick from a working list
 * so that every element is returned once per pass before the list is refilled from the array. With
 * NoRepeatOnLoop set, GetObject redraws when the pick equals the previous result, for example just
 * after a refill.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.General.Utilities
{
    public class InfiniteRandomNonRepeatingList<T>
    {
	    private readonly T[] _uniqueObjects;
		public bool NoRepeatOnLoop = true;

		private readonly List<T> _availableObjects = new List<T>();
		private T lastObject;

	    public InfiniteRandomNonRepeatingList(T[] uniqueObjects)
	    {
		    _uniqueObjects = uniqueObjects;
		    FillList();
	    }

	    private void FillList()
	    {
		    _availableObjects.AddRange(_uniqueObjects);
	    }

	    public T GetObject()
	    {
		    if (_availableObjects.Count == 0)
		    {
			    FillList();
		    }

		    int index = Random.Range(0, _availableObjects.Count);
		    T nextObject = _availableObjects[index];
		    int attempts = 10;
		    int attemptsSoFar = 0;
		    // Capped at 10 redraws, so a one-element array, or a pass where only values equal to
		    // the previous result remain, still returns a repeat.
		    while (NoRepeatOnLoop && EqualityComparer<T>.Default.Equals(nextObject, lastObject) && attemptsSoFar < attempts)
		    {
			    index = Random.Range(0, _availableObjects.Count);
			    nextObject = _availableObjects[index];
			    attemptsSoFar++;
		    }
		    _availableObjects.RemoveAt(index);
		    lastObject = nextObject;
		    return nextObject;
	    }
	}
}
