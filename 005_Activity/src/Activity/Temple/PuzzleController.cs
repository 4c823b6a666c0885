/*
 * Runs the temple's clue puzzles from setup to reward. SetUpPuzzle queues a puzzle with its scene
 * object and binds each choice image to HandleAnswer; StartNextPuzzle dequeues it, shows the UI
 * and torches, pauses messages and turns off black bars. Each answer goes to the puzzle, plays
 * audio, raises OnAnswer, and then either updates the torches or, on Solved or Failed, runs the
 * finishing coroutine. That coroutine clears the current puzzle, awards 10 points per lit torch
 * half a second apart, restores black bars and messages and opens the object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using General;
using General.Attributes;
using General.Globals;
using UnityEngine;
using InputValvotix;

namespace Activity.Temple
{
    public class PuzzleController : ValvotixMonoBehaviour
    {
        [FindInScene] private TempleActivityController _activityController;
        [SerializeField] private PuzzleUi _puzzleUi;
        [SerializeField] private ClueDatabase _clueDatabase;
        [SerializeField] private PuzzleAudio _puzzleAudio;

        public class PuzzleInfo
        {
            public Puzzle Puzzle;
            public TemplePuzzleObject Object;
        }

        public Action OnStarted;
        public Action<bool> OnAnswer;
        public Action<PuzzleInfo> OnSolved;
        public Action<PuzzleInfo> OnFinished;

        /// <summary>
        /// Passed as Difficulty to every puzzle created after it is set; defaults to 1.
        /// </summary>
        private int _puzzleDifficulty = 1;
        
        /// <summary>
        /// Puzzles are set up ahead of time and started in the same order; StartNextPuzzle throws
        /// if the queue is empty.
        /// </summary>
        private readonly Queue<PuzzleInfo> _puzzleQueue = new Queue<PuzzleInfo>();
        private PuzzleInfo _currentPuzzle;
        private const float FadeDuration = 1.0f;

        private InputValvotix.Skeleton.TrackingImprovements TrackingImprovements => Singleton<InputValvotix.InputManager>.Instance.TrackingImprovements;

        /// <summary>
        /// Holds the black-bar setting from before the puzzle so it can be restored when the puzzle
        /// ends.
        /// </summary>
        private bool _wasBlackBarsEnabled = false;

        public int PuzzleDifficulty => _puzzleDifficulty;

        public bool PuzzleActive => _currentPuzzle != null;
        public PuzzleInfo CurrentPuzzle => _currentPuzzle;

        protected override void Awake()
        {
            base.Awake();
            _puzzleUi.gameObject.SetActive(false);
        }

        public void SetDifficulty(int puzzleDifficulty)
        {
            _puzzleDifficulty = puzzleDifficulty;
        }
        
        public Puzzle CreatePuzzle()
        {
            return PuzzleFactory.CreateRandomPuzzle(new PuzzleConfig()
            {
                Difficulty = _puzzleDifficulty,
                MaxPuzzleChoices = 4,
                ClueDatabase = _clueDatabase
            });
        }

        public void SetUpPuzzle(Puzzle puzzle, TemplePuzzleObject puzzleObject)
        {
            var puzzleInfo = new PuzzleInfo()
            {
                Puzzle = puzzle,
                Object = puzzleObject,
            };
            _puzzleQueue.Enqueue(puzzleInfo);

            // Every image is hidden first so slots beyond the puzzle's choice count stay off.
            var signImages = puzzleObject.SolutionImages;
            foreach (var image in signImages)
            {
                image.gameObject.SetActive(false);
            }

            for (var i = 0; i < puzzle.PuzzleChoices.Count; i++)
            {
                if (i >= signImages.Count)
                {
                    // Images before this index were already shown and bound, and the puzzle was
                    // already queued.
                    throw new Exception("More clues than buttons");
                }

                var clue = puzzle.PuzzleChoices[i];
                var signImage = signImages[i];
                signImage.gameObject.SetActive(true);
                signImage.SetClue(clue, HandleAnswer);
            }
        }

        public void StartNextPuzzle()
        {
            _currentPuzzle = _puzzleQueue.Dequeue();
            _puzzleUi.ActivatePuzzle(_currentPuzzle.Puzzle);

            UpdateRemainingLives(true);

            _activityController.MessageManager.SetMessagesPaused(true);

            if (TrackingImprovements != null)
            {
                // Saved only when tracking improvements exist; otherwise the restore at the end is
                // skipped as well.
                _wasBlackBarsEnabled = TrackingImprovements.BlackBarsEnabled;
                TrackingImprovements.BlackBarsEnabled = false;
            }

            OnStarted?.Invoke();
        }

        private void HandleAnswer(ClueSolutionImage clueSolutionImage)
        {
            // Ignores selections that arrive after the current puzzle has been cleared.
            if (_currentPuzzle == null)
            {
                return;
            }

            var result = _currentPuzzle.Puzzle.OnAnswer(clueSolutionImage);

            _puzzleUi.HandleAnswer();

            Debug.Log($"User chose puzzle image: ${clueSolutionImage.Clue.name} - {result}");
            _puzzleAudio.HandleAnswer(result);
            OnAnswer?.Invoke(result.IsCorrect());

            if (result.IsFinished())
            {
                PuzzleFinished();
            }
            else
            {
                UpdateRemainingLives(false);
            }
        }

        private void UpdateRemainingLives(bool hideInactiveTorchCompletely)
        {
            if (_currentPuzzle == null)
            {
                return;
            }

            for (var i = 0; i < _currentPuzzle.Object.PuzzleLives.Count; i++)
            {
                var puzzleLife = _currentPuzzle.Object.PuzzleLives[i];
                // Torch i stays lit while i + 1 <= attempts remaining: with 4 torches and 2
                // attempts, torches 0 and 1 burn.
                if (i + 1 <= _currentPuzzle.Puzzle.AttemptsRemaining)
                {
                    puzzleLife.SetActive(true);
                    puzzleLife.SetFireActive(true);
                }
                else
                {
                    // At puzzle start, torches beyond the attempt count are hidden entirely; a
                    // later lost life keeps its torch visible and only puts out the fire, and only
                    // if the torch is active.
                    if (hideInactiveTorchCompletely)
                    {
                        puzzleLife.SetActive(false);
                    }
                    else if (puzzleLife.gameObject.activeInHierarchy)
                    {
                        puzzleLife.SetFireActive(false);
                    }
                }
            }
        }

        private void PuzzleFinished()
        {
            StartCoroutine(PuzzleFinishedProcess());
        }

        private IEnumerator PuzzleFinishedProcess()
        {
            UpdateRemainingLives(false);
            
            _puzzleUi.SetActive(false);
            var finishedPuzzle = _currentPuzzle;
            // Cleared before the waits so answers arriving during the reward sequence are ignored
            // and PuzzleActive reads false.
            _currentPuzzle = null;
            OnSolved?.Invoke(finishedPuzzle);

            var hasScored = false;
            // LifeActive follows the fire object, so only torches still burning after the final
            // update score, each with one star and 10 points.
            foreach (var life in finishedPuzzle.Object.PuzzleLives.Where(l => l.LifeActive))
            {
                life.ShowScoredStar();
                _activityController.ScoreManager.IncreaseScore(10);
                hasScored = true;
                yield return new WaitForSeconds(0.5f);
            }

            if (hasScored)
            {
                // The extra wait happens only when at least one star was shown.
                yield return new WaitForSeconds(FadeDuration);
            }

            if (TrackingImprovements != null)
            {
                TrackingImprovements.BlackBarsEnabled = _wasBlackBarsEnabled;
            }

            OnFinished?.Invoke(finishedPuzzle);

            _activityController.MessageManager.SetMessagesPaused(false);

            finishedPuzzle.Object.OpenSesame(0.0f);
        }
    }
}
