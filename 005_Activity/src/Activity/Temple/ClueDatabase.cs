/*
 * Asset holding a list of every clue plus a list of category lists; PuzzleController hands it to
 * PuzzleFactory through PuzzleConfig when creating random puzzles.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace Activity.Temple
{
    [CreateAssetMenu(fileName = "ClueDatabase", menuName = "Jaltador/Temple/ClueDatabase", order = 0)]
    public class ClueDatabase : ScriptableObject
    {
        [SerializeField] private ClueList _allClues;
        
        [SerializeField] private List<ClueList> _categories = new List<ClueList>();

        public ClueList AllClues
        {
            get => _allClues;
            set => _allClues = value;
        }

        public List<ClueList> Categories => _categories;
    }
}
