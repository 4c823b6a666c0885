// Stand-in for the Malee reorderable list (Malee.List: ReorderableArray<T>, the Reorderable attribute):
// a serialized list with the inspector attribute; the list itself is a plain List<T>.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Malee.List
{
    [Serializable]
    public abstract class ReorderableArray<T> : IEnumerable<T>
    {
        [SerializeField]
        private List<T> array = new List<T>();

        public IEnumerator<T> GetEnumerator() => array.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class ReorderableAttribute : PropertyAttribute
    {
    }
}
