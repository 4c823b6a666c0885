/*
 * Picks a puzzle type uniformly at random, builds it from the config, and logs its clues and
 * solution by sprite name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Activity.Temple
{
    public static class PuzzleFactory
    {
        public static Puzzle CreateRandomPuzzle(PuzzleConfig config)
        {
            var puzzleTypes = new List<PuzzleType>
            {
                PuzzleType.Sequence,
                PuzzleType.OddOneOut,
                PuzzleType.Position,
            };
            // Below PatternPuzzle.MinDifficulty there are three equally likely types. At that
            // difficulty or above there are four, each with a one-in-four chance.
            if (config.Difficulty >= PatternPuzzle.MinDifficulty)
            {
                puzzleTypes.Add(PuzzleType.Pattern);
            }
            
            // Random.Range with int bounds excludes the top value, so the index stays within the
            // list.
            var puzzleType = puzzleTypes[UnityEngine.Random.Range(0, puzzleTypes.Count)];

            Puzzle puzzle = puzzleType switch
            {
                 PuzzleType.Sequence  => new SequencePuzzle(config),
                 PuzzleType.OddOneOut => new OddOneOutPuzzle(config),
                 PuzzleType.Position  => new PositionPuzzle(config),
                 PuzzleType.Pattern   => new PatternPuzzle(config),
                 _ => throw new ArgumentOutOfRangeException(),
            };
            
            Debug.Log($"Created puzzle. Type: {puzzle.GetType()}, clues: {CluesString(puzzle.Clues)}, " +
                      $"solution: {CluesString(puzzle.Solution)}");
            return puzzle;
        }

        private static string CluesString(IEnumerable<Clue> clues)
        {
            // Joins the sprite names with commas for the log line.
            return string.Join(", ", clues.Select(clue => clue.Sprite.name));
        }
    }
}
