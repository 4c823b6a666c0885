/*
 * Builds a puzzle around one randomly picked clue category. Three clues from that category are
 * shown and another member of the same category is the solution. The other choices are drawn only
 * from clues outside that category, so the solution is the single choice from the group. Attempts
 * depend on difficulty rather than on the number of choices.
 */
using System.Collections.Generic;
using General.Extensions;
using UnityEngine;

namespace Activity.Temple
{
    public class PatternPuzzle : Puzzle
    {
        /// <summary>
        /// PuzzleFactory only offers this puzzle type at this difficulty or above.
        /// </summary>
        public const int MinDifficulty = 4;

        public override string Instructions => "Temple/PuzzleInstructions/Pattern".GetLocalizedText();
        public override string InstructionsAudioKey => "Audio/Temple/PuzzleInstructions/PatternAudio";

        private readonly int _clueIndex;

        public PatternPuzzle(PuzzleConfig puzzleConfig)
        {
            var clueList = puzzleConfig.ClueDatabase.Categories.Random();
            var clueCount = 3;

            // Caps the shown clues so the category still has one member left to be the solution.
            EnsureValidClueCount(clueList.Clues.Count, ref clueCount);

            Clues = clueList.Clues.ShallowClone();
            Clues.Shuffle();

            var solution = Clues[0];
            Clues.RemoveAt(0);
            Clues = Clues.GetRange(0, clueCount);

            Solution = new List<Clue> { solution };
            // The solution is added first so the MaxPuzzleChoices break below can never squeeze it
            // out.
            PuzzleChoices = new List<Clue> { solution };

            var allClues = puzzleConfig.AllClues.ShallowClone();
            allClues.Shuffle();
            foreach (var clue in allClues)
            {
                if (PuzzleChoices.Count >= puzzleConfig.MaxPuzzleChoices)
                {
                    break;
                }

                // Skipping every clue of the chosen category keeps a second category member out of
                // the choices.
                if (clueList.Clues.Contains(clue))
                {
                    continue;
                }

                PuzzleChoices.Add(clue);
            }

            PuzzleChoices.Shuffle();

            SetAttemptsAllowed(GetAllowedAttempts(puzzleConfig.Difficulty));
        }

        /// <summary>
        /// Difficulty up to 6 allows 3 attempts, 7 to 9 allows 2, and above 9 allows 1.
        /// </summary>
        private int GetAllowedAttempts(int difficulty)
        {
            if (difficulty <= 6)
            {
                return 3;
            }
            else if (difficulty <= 9)
            {
                return 2;
            }
            else
            {
                return 1;
            }
        }

        private void EnsureValidClueCount(int categorySize, ref int clueCount)
        {
            // For example, a category of 3 clues gives a cap of 2, so the wanted 3 is reduced to 2
            // after a warning.
            var maxAllowedClues = categorySize - 1;
            if (maxAllowedClues < clueCount)
            {
                Debug.LogWarning($"Category too small (size {categorySize}) to show desired number of clues ({clueCount}). " +
                                 $"Reducing number of clues.");
            }

            clueCount = Mathf.Min(clueCount, maxAllowedClues);
        }
    }
}
