/*
 * A ScriptableObject holding an ordered list of spawn types; PatternQueue hands out a new queue
 * copy on every access.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Activity.Temple
{
    [CreateAssetMenu(menuName = "Jaltador/Temple/TempleObstaclePattern")]
    public class TempleObstaclePattern : ScriptableObject
    {
        [SerializeField]
        public List<TempleSpawnableType> Pattern = new List<TempleSpawnableType>();

        public Queue<TempleSpawnableType> PatternQueue => new Queue<TempleSpawnableType>(Pattern);
    }
}
