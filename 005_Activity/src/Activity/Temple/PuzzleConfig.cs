/*
 * Carries the difficulty, choice limit and clue database into the puzzle constructors. AllClues
 * reads through to the database on every access, and the constructors call ShallowClone on it
 * before shuffling.
 */
using System.Collections.Generic;

namespace Activity.Temple
{
    public class PuzzleConfig
    {
        public int Difficulty;
        public int MaxPuzzleChoices;
        public ClueDatabase ClueDatabase;
        public List<Clue> AllClues => ClueDatabase.AllClues.Clues;
    }
}
