/*
 * Records the sequence of right and wrong answers for each puzzle by listening to a
 * PuzzleController, then turns those records into one whole-number difficulty step. Each start
 * event opens a new list and each answer goes into the newest one, so an answer must follow at
 * least one start.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Activity.Temple
{
	public class PuzzleResultTracker
	{
		private const float MaxDifficultyDecrease = -2.5f;
		private const float MaxDifficultyIncrease = 2.5f;

		private readonly List<List<bool>> _puzzleResults = new List<List<bool>>();

		public PuzzleResultTracker(PuzzleController puzzleController)
		{
			puzzleController.OnStarted += HandlePuzzleStart;
			puzzleController.OnAnswer += HandlePuzzleAnswer;
		}

		public void Reset()
		{
			_puzzleResults.Clear();
		}

		public int ResultsToDifficultyChange()
		{
			List<float> diffPerPuzzle = _puzzleResults.Where(results => results.Count > 0)
			                                          .Select(PuzzleDifficultyChange)
			                                          .ToList();
			
			// Each answered puzzle maps into -2.5..2.5 and the average is rounded; for example 3
			// of 4 right gives 1.25 and all wrong gives -2.5, whose average -0.625 rounds to -1;
			// with no answered puzzle the result is 0.
			return (diffPerPuzzle.Any()) ? Mathf.RoundToInt(diffPerPuzzle.Average()) : 0;
		}

		private float PuzzleDifficultyChange(List<bool> results)
		{
			int answerAttempts = results.Count;
			// Puzzles that started but got no answers are left out by the caller, so this is never 0.
			float accuracy = (float)results.Count(result => result) / answerAttempts;
			
			return Mathf.Lerp(MaxDifficultyDecrease, MaxDifficultyIncrease, accuracy);
		}

		private void HandlePuzzleStart()
		{
			_puzzleResults.Add(new List<bool>());
		}

		private void HandlePuzzleAnswer(bool correctAnswer)
		{
			_puzzleResults[_puzzleResults.Count - 1].Add(correctAnswer);
		}
	}
}
