/*
 * Builds a puzzle that asks for the clue at a random position in the shown sequence. It takes a
 * difficulty-sized run of shuffled clues and picks one index as the solution. Choices are the
 * other shown clues, then the solution, then random further clues until MaxPuzzleChoices is
 * reached. The chosen index also drives the localized instruction text and which audio key is
 * used.
 */
using System.Collections.Generic;
using General.Extensions;
using UnityEngine;

namespace Activity.Temple
{
    public class PositionPuzzle : Puzzle
    {
        /// <summary>
        /// This is the one-based position of the answer; for example, _clueIndex 1 gives 2. It
        /// feeds both the ordinal in the text and the audio key, which becomes Position2Audio.
        /// </summary>
        private int CluePosition => _clueIndex + 1;
        private string Nth => CluePosition.LocalizedOrdinal();

        public override string Instructions =>
            string.Format("Temple/PuzzleInstructions/Position".GetLocalizedText(), Nth);

        public override string InstructionsAudioKey => $"Audio/Temple/PuzzleInstructions/Position{CluePosition}Audio";

        private readonly int _clueIndex;

        public PositionPuzzle(PuzzleConfig puzzleConfig)
        {
            var clueCount = GetClueCount(puzzleConfig.Difficulty);
            // Clamps the count to the clue pool size so the GetRange below stays in bounds.
            EnsureValidClueCount(puzzleConfig, ref clueCount);

            Clues = puzzleConfig.AllClues.ShallowClone();
            Clues.Shuffle();
            Clues = Clues.GetRange(0, clueCount);

            // Random.Range with int arguments excludes the upper bound, so the index always lands
            // inside Clues.
            _clueIndex = Random.Range(0, Clues.Count);
            var solution = Clues[_clueIndex];
            Solution = new List<Clue> { solution };

            PuzzleChoices = Clues.ShallowClone();
            PuzzleChoices.Remove(solution);
            PuzzleChoices.Shuffle();

            // One slot is kept for the solution, which is appended after the trim so it is never
            // cut.
            if (PuzzleChoices.Count > puzzleConfig.MaxPuzzleChoices - 1)
            {
                PuzzleChoices = PuzzleChoices.GetRange(0, puzzleConfig.MaxPuzzleChoices - 1);
            }

            PuzzleChoices.Add(solution);

            // Tops up with clues not already offered. For example, 3 shown clues and
            // MaxPuzzleChoices 5 give 2 others plus the solution, then 2 random extras. That makes
            // 5 choices, and the 4 attempts are clamped to 3.
            if (PuzzleChoices.Count < puzzleConfig.MaxPuzzleChoices)
            {
                var additionalChoices = puzzleConfig.AllClues.ShallowClone();
                additionalChoices.Shuffle();
                foreach (var clueChoice in additionalChoices)
                {
                    if (PuzzleChoices.Count >= puzzleConfig.MaxPuzzleChoices)
                    {
                        break;
                    }

                    // The Contains check stops a shown clue or the solution from appearing twice.
                    if (PuzzleChoices.Contains(clueChoice))
                    {
                        continue;
                    }

                    PuzzleChoices.Add(clueChoice);
                }
            }

            PuzzleChoices.Shuffle();

            SetAttemptsAllowed(PuzzleChoices.Count - 1);
        }

        /// <summary>
        /// Difficulty up to 2 gives 2 clues, 3 to 5 gives 3, 6 to 8 gives 4, and above 8 gives 5.
        /// </summary>
        private int GetClueCount(int difficulty)
        {
            if (difficulty <= 2)
            {
                return 2;
            }
            else if (difficulty <= 5)
            {
                return 3;
            }
            else if (difficulty <= 8)
            {
                return 4;
            }
            else
            {
                return 5;
            }
        }

        private void EnsureValidClueCount(PuzzleConfig puzzleConfig, ref int clueCount)
        {
            if (puzzleConfig.AllClues.Count < clueCount)
            {
                Debug.LogWarning($"Not enough clues ({puzzleConfig.AllClues.Count}) to show desired number of clues ({clueCount}). " +
                                 $"Reducing number of clues.");
            }

            clueCount = Mathf.Min(clueCount, puzzleConfig.AllClues.Count);
        }
    }
}
