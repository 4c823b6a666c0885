/*
 * Asset holding an ordered item pattern. Each PatternQueue read builds a new queue, so dequeuing
 * never changes the stored list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Activity.Rafting
{
    [CreateAssetMenu(menuName = "Jaltador/Kayak/SpawnableItemPattern")]
    public class SpawnableItemPattern : ScriptableObject
    {
        [SerializeField]
        public List<ItemInfo> Pattern = new List<ItemInfo>();

        public Queue<ItemInfo> PatternQueue => new Queue<ItemInfo>(Pattern);
    }
}
