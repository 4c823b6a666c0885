/*
 * Builds a puzzle where a run of clues must be picked in order. The first few shuffled clues form
 * both the solution and the shown clues. The remaining clues from the same shuffle fill the
 * choices up to MaxPuzzleChoices, and the base class checks picks one by one against Solution.
 */
using System.Collections.Generic;
using System.Linq;
using General.Extensions;
using Debug = UnityEngine.Debug;

namespace Activity.Temple
{
    public class SequencePuzzle : Puzzle
    {
        public override string Instructions => "Temple/PuzzleInstructions/Sequence".GetLocalizedText();
        public override string InstructionsAudioKey => "Audio/Temple/PuzzleInstructions/SequenceAudio";

        private int _solutionIndex;

        public SequencePuzzle(PuzzleConfig puzzleConfig)
        {
            var solutionLength = GetSolutionLength(puzzleConfig.Difficulty);
            // Keeps the solution short enough to fit both the choice slots and the clue pool.
            EnsureValidSolutionLength(puzzleConfig, ref solutionLength);

            var clues = puzzleConfig.AllClues.ShallowClone();
            clues.Shuffle();
            Solution = clues.GetRange(0, solutionLength);

            // Clues gets the same order as Solution, so the shown sequence is the order to
            // reproduce.
            Clues = Solution.ShallowClone();

            PuzzleChoices = Clues.ShallowClone();
            if (PuzzleChoices.Count < puzzleConfig.MaxPuzzleChoices)
            {
                // Extras come from the part of the shuffled list after the solution, so no
                // solution clue is offered twice.
                var additionalChoiceCount = clues.Count - solutionLength;
                var additionalChoices = clues.GetRange(solutionLength, additionalChoiceCount);
                // For example, take 10 clues, MaxPuzzleChoices 6 and difficulty 7. The length is
                // 3, leaving 7 spare clues, and min(7, 3) = 3 are added. That gives 6 choices, and
                // the 5 attempts are clamped to 3.
                var additionalChoicesCount = UnityEngine.Mathf.Min(additionalChoices.Count, puzzleConfig.MaxPuzzleChoices - PuzzleChoices.Count);
                var additionalChoicesTrimmed = additionalChoices.Take(additionalChoicesCount);
                PuzzleChoices.AddRange(additionalChoicesTrimmed);
            }
            
            PuzzleChoices.Shuffle();
            SetAttemptsAllowed(PuzzleChoices.Count - 1);
        }

        /// <summary>
        /// Difficulty up to 5 gives 2, 6 to 9 gives 3, and above 9 gives 4.
        /// </summary>
        private int GetSolutionLength(int difficulty)
        {
            if (difficulty <= 5)
            {
                return 2;
            }
            else if (difficulty <= 9)
            {
                return 3;
            }
            else
            {
                return 4;
            }
        }
        
        private void EnsureValidSolutionLength(PuzzleConfig puzzleConfig, ref int solutionLength)
        {
            if (puzzleConfig.MaxPuzzleChoices < solutionLength)
            {
                Debug.LogWarning($"Not enough puzzle choice slots ({puzzleConfig.MaxPuzzleChoices}) to generate solution of length ({solutionLength}). " +
                                 $"Reducing solution size.");
            }

            if (puzzleConfig.AllClues.Count < solutionLength)
            {
                Debug.LogWarning($"Not enough clues ({puzzleConfig.AllClues.Count}) to generate solution of length ({solutionLength}). " +
                                 $"Reducing solution size.");
            }

            // Both limits are applied after the warnings; for example, a wanted length of 4 with 3
            // slots and 10 clues becomes 3.
            solutionLength = UnityEngine.Mathf.Min(solutionLength, puzzleConfig.MaxPuzzleChoices, puzzleConfig.AllClues.Count);
        }
    }
}
