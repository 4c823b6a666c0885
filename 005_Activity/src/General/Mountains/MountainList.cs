/*
 * A ScriptableObject asset holding the list of mountains. In the editor, OnValidate logs an error
 * for each repeated ID. GetMountain returns the first mountain with a matching ID, or null when
 * there is none.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace General.Mountains
{
    [CreateAssetMenu(fileName = "MountainList", menuName = "Jaltador/Mountains/MountainList")]
    public class MountainList : ScriptableObject
    {
        public List<Mountain> Mountains;

        public void OnValidate()
        {
            var names = new HashSet<MountainID>();
            foreach (var mountain in Mountains)
            {
                if (names.Contains(mountain.ID))
                {
                    Debug.LogError($"Mountain SO {mountain.ID} has duplicate name: {mountain.ID}");
                }

                names.Add(mountain.ID);
            }
        }

        public Mountain GetMountain(MountainID mountainID)
        {
            // Linear search. If IDs are duplicated, the earlier entry wins.
            return Mountains.FirstOrDefault(m => m.ID == mountainID);
        }
    }
}
