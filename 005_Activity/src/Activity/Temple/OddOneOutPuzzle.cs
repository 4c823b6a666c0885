/*
 * Builds a puzzle whose answer is one clue held out of the shown set. All clues are shuffled, the
 * first becomes the solution and the next few become the displayed clues. Those clues plus the
 * solution are offered as choices, with one attempt fewer than the number of choices, clamped by
 * the base class.
 */
using System.Collections.Generic;
using General.Extensions;
using UnityEngine;

namespace Activity.Temple
{
    public class OddOneOutPuzzle : Puzzle
    {
        public override string Instructions => "Temple/PuzzleInstructions/OddOneOut".GetLocalizedText();
        public override string InstructionsAudioKey => "Audio/Temple/PuzzleInstructions/OddOneOutAudio";

        public OddOneOutPuzzle(PuzzleConfig puzzleConfig)
        {
            var clueCount = GetClueCount(puzzleConfig.Difficulty);

            Clues = puzzleConfig.AllClues.ShallowClone();
            Clues.Shuffle();

            // Solution is the first clue
            var solution = Clues[0];
            // Removing the solution here keeps it out of Clues, so the displayed clues never
            // include the answer.
            Clues.RemoveAt(0);
            Solution = new List<Clue> { solution };

            // This needs AllClues to hold at least clueCount + 1 entries, because one was already
            // taken as the solution.
            Clues = Clues.GetRange(0, clueCount);

            PuzzleChoices = Clues.ShallowClone();
            PuzzleChoices.Shuffle();

            // One slot is kept for the solution. For example, difficulty 6 gives 4 clues, and with
            // MaxPuzzleChoices 4 they are cut to 3. The solution makes 4 choices, and 3 attempts
            // are allowed.
            if (PuzzleChoices.Count > puzzleConfig.MaxPuzzleChoices - 1)
            {
                PuzzleChoices = PuzzleChoices.GetRange(0, puzzleConfig.MaxPuzzleChoices - 1);
            }
            PuzzleChoices.Add(solution);
            PuzzleChoices.Shuffle();

            SetAttemptsAllowed(PuzzleChoices.Count - 1);
        }

        /// <summary>
        /// Maps difficulty to the number of shown clues: up to 2 gives 2, 3 to 5 gives 3, 6 to 8
        /// gives 4, and above 8 gives 5.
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
    }
}
