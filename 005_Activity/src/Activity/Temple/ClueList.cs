/*
 * Asset wrapping an editable list of Clue assets, used by ClueDatabase both as its full set and as
 * each category.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace Activity.Temple
{
    [CreateAssetMenu(fileName = "ClueList", menuName = "Jaltador/Temple/ClueList", order = 0)]
    public class ClueList : ScriptableObject
    {
        [SerializeField] private List<Clue> _clues = new List<Clue>();

        public List<Clue> Clues
        {
            get => _clues;
            set => _clues = value;
        }
    }
}
