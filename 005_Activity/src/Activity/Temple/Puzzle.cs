/*
 * Base class for the temple puzzles. Subclasses fill Solution, Clues and PuzzleChoices in their
 * constructors and set the attempt count. OnAnswer then checks each selection against Solution in
 * order, advancing one step per correct pick.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Activity.Temple
{
    public abstract class Puzzle
    {
        public abstract string Instructions { get; }
        public abstract string InstructionsAudioKey { get; }

        public List<Clue> Solution;
        public List<Clue> Clues { get; protected set; }
        public List<Clue> PuzzleChoices { get; protected set; }

        public int AttemptsRemaining { get; private set; } = 3;
        private int _solutionIndex;

        /// <summary>
        /// Any count is held to the range 1 to 3; for example, 5 choices minus one gives 4, which
        /// is stored as 3.
        /// </summary>
        protected void SetAttemptsAllowed(int attempts) => AttemptsRemaining = Mathf.Clamp(attempts, 1, 3);

        /// <summary>
        /// A correct pick advances through Solution and returns Solved after the last one. A wrong
        /// pick costs an attempt and returns Failed when none remain. Otherwise the result is
        /// Correct or Incorrect.
        /// </summary>
        public AnswerResult OnAnswer(ClueSolutionImage clueSolutionImage)
        {
            var correct = clueSolutionImage.Clue == Solution[_solutionIndex];
            if (correct)
            {
                clueSolutionImage.OnSelectCorrect(_solutionIndex, Solution.Count == 1);
                _solutionIndex++;
                if (_solutionIndex >= Solution.Count)
                {
                    return AnswerResult.Solved;
                }
            }
            else
            {
                clueSolutionImage.OnSelectIncorrect();
                AttemptsRemaining--;
                if (AttemptsRemaining <= 0)
                {
                    return AnswerResult.Failed;
                }
            }

            return correct ? AnswerResult.Correct : AnswerResult.Incorrect;
        }
    }
}
