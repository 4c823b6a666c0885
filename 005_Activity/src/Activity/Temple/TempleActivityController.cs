/*
 * Drives one temple round on top of BaseActivityController by wiring puzzle events to metrics and
 * to a shared PuzzleResultTracker, loading time, puzzle and exertion difficulty from the config
 * provider into the scene, and deciding how the round ends. Puzzle results reach the activity
 * level through the tracker. A puzzle that finishes near the time limit switches the scene into a
 * no-puzzle mode, and the fail-safe timer later reads its end time. The activity finishes three
 * seconds after a puzzle ends with the timer stopped, or when the fail-safe wait after the time
 * goal runs out and the activity is not yet finished.
 */
using System;
using System.Collections;
using Activity.Configs;
using General;
using General.Attributes;
using General.Badges;
using UI.Agenda.Loading;
using GlobalBehaviours;
using JetBrains.Annotations;
using UnityEngine;
using Globals = General.Globals;

namespace Activity.Temple
{
	public class TempleActivityController : BaseActivityController
	{
		[SerializeField]
		private TempleSceneController _sceneController;

		private TempleActivityLevel _templeActivityLevel;

		private TempleConfigProvider _templeConfigProvider;

		private PuzzleResultTracker _puzzleResultTracker;

		private const float MinEndDuration = 30f;

		private bool _noPuzzleModeEnabled;
		private float _noPuzzleModeEndTimestamp;

		[FindInScene] private TemplePlayerController _player;
		[FindInScene(Mode = FindInSceneAttributeMode.Optional)] [CanBeNull] private LoadingScreenController _loadingScreenController;

		public TempleMessageManager MessageManager => (TempleMessageManager)TimerMessageManager;
		
		public TempleMetricManager TempleMetricManager => (TempleMetricManager)MetricManager;
		
		protected override Vector2 DefaultScorePerMin => new Vector2(10f, 28f);

		protected override void Start()
		{
			// The tracker is created before base.Start and subscribes itself in its constructor,
			// so its answer handler is registered ahead of HandlePuzzleAnswer.
			CreatePuzzleResultTracker();
			_sceneController.PuzzleController.OnAnswer += HandlePuzzleAnswer;
			_sceneController.PuzzleController.OnFinished += HandlePuzzleFinished;
			base.Start();
		}

		protected override TimerMessageManager CreateMessageManager()
		{
			return new TempleMessageManager(this, ActivityTimer);
		}
		
		public override void CountdownState_OutHook()
		{
			base.CountdownState_OutHook();
			_sceneController.StartStateMachine();
		}

		private void CreatePuzzleResultTracker()
		{
			// Both Start and CreateActivityLevel call this, and the null check makes them share a
			// single tracker whichever runs first.
			if (_puzzleResultTracker == null)
			{
				_puzzleResultTracker = new PuzzleResultTracker(_sceneController.PuzzleController);
			}
		}

		protected override ActivityLevel CreateActivityLevel()
		{
			CreatePuzzleResultTracker();
			_templeActivityLevel = new TempleActivityLevel();
			_templeActivityLevel.SetPuzzleResultTracker(_puzzleResultTracker);
			return _templeActivityLevel;
		}

		protected override IConfigProvider CreateConfigProvider(ActivityLevel activityLevel)
		{
			_templeConfigProvider = new TempleConfigProvider(activityLevel);
			return _templeConfigProvider;
		}

		protected override ActivityMetricManager CreateMetricManager()
		{
			return new TempleMetricManager();
		}

		/// <summary>
		/// Needs _templeConfigProvider and _templeActivityLevel from CreateConfigProvider and
		/// CreateActivityLevel. The same exertion modifier goes to both player and level generator,
		/// and scene preparation runs as a coroutine that reports progress to the optional loading
		/// screen.
		/// </summary>
		protected override void LoadRoundParameters()
		{
			TimeSpan timeOfPlay = Globals.Singleton<GlobalBehaviour>.Instance.DebugHelper.SpeedMode
				? TimeSpan.FromSeconds(20) // Quick fire challenge accelerated with 20 secs
				: _templeConfigProvider.TimeOfPlay;
			
			ActivityTimer.SetTimeGoal(timeOfPlay);
			
			int puzzleDifficulty = _templeConfigProvider.PuzzleDifficulty;
			_sceneController.PuzzleController.SetDifficulty(puzzleDifficulty);
			
			float difficultyMod = _templeActivityLevel.GetConfigLevelMod(ConfigName.ExertionDifficulty);
			_sceneController.Player.SetDifficultyMod(difficultyMod);
			_sceneController.LevelGenerator.SetDifficultyMod(difficultyMod);
			
			StartCoroutine(_sceneController.PrepareScene(UpdateLoadScreenProgress));

			ActivityTimer.TimeGoalReachedEvent += TimeGoalReached;
		}
		
		private void UpdateLoadScreenProgress(float progress, bool complete)
		{
			if (_loadingScreenController == null)
			{
				return;
			}
			
			_loadingScreenController.SetAdditionalLoadStatus(progress, complete);
		}

		public override void ResetGameObjects()
		{
			_puzzleResultTracker.Reset();
		}

		private void HandlePuzzleAnswer(bool correct)
		{
			TempleMetricManager.ReportPuzzleAnswer();
		}
		
		private void HandlePuzzleFinished(PuzzleController.PuzzleInfo puzzleInfo)
		{
			// A puzzle counts as completed only if attempts are left when it finishes.
			bool completed = puzzleInfo.Puzzle.AttemptsRemaining > 0;
			TempleMetricManager.ReportPuzzleFinished(completed);
			
			if (completed)
			{
				MessageManager.ShowPuzzleSolvedMessage();
			}
			
			if (!ActivityTimer.TimerActive)
			{
				StartCoroutine(FinishActivitySoon());
			}
			else if (ActivityTimer.RemainingTime < TimeSpan.FromSeconds(45))
			{
				// If we are about to run out of time, let's start NoPuzzleMode
				
				// Use the remaining time, but at least a minimum duration so the state machine finishes nicely
				double secondsReamining = ActivityTimer.RemainingTime.TotalSeconds;
				// For example, 20 s remaining gives 30 s of no-puzzle mode, while 40 s remaining
				// gives 40 s.
				float durationInSec = Mathf.Max((float)secondsReamining, MinEndDuration);
				_noPuzzleModeEnabled = true;
				_noPuzzleModeEndTimestamp = Time.time + durationInSec;
				
				Debug.Log($"Enabling NoPuzzleMode for {durationInSec} sec, {secondsReamining} sec remaining");
				
				_sceneController.EnableNoPuzzleMode(durationInSec, puzzleInfo.Object);
			}
		}

		private void TimeGoalReached()
		{
			StartCoroutine(TriggerFailsafeTimer());
		}
		/// Finish activity in either {_noPuzzleModeEndTimestamp - curTime + 15} seconds if noPuzzleMode is enabled, or {60} seconds otherwise
		private IEnumerator TriggerFailsafeTimer()
		{
			// With NoPuzzleMode, wait 15 seconds past its end to make sure the state machine doesn't try to transition while we're already finishing the activity.
			
			// Otherwise, start a 60 second timeout to make sure the game finishes at some point
			float duration = _noPuzzleModeEnabled ? _noPuzzleModeEndTimestamp - Time.time + 15f : 60f;
			
			Debug.Log($"Finishing activity in {duration} sec");
			
			// Example: no-puzzle mode ending at Time.time 130 with the goal reached at 110 gives a
			// 35 s wait; the Finished check keeps an already finished activity from finishing
			// twice.
			yield return new WaitForSeconds(duration);
			if (!Finished)
			{
				Debug.Log("Fail-safe timer reached, ending activity");
				FinishActivity();
			}
		}

		public void OnDodgeObstacle(int points, Vector3 obstaclePosition)
		{
			// Dodging both scores and spawns a star popup at the obstacle, whereas collectibles
			// only add score.
			ScoreManager.IncreaseScore(points);
			_sceneController.StarPopupManager.CreateStarPopup(obstaclePosition);
		}
		
		public void OnCollectible(int points)
		{
			ScoreManager.IncreaseScore(points);
		}

		public override void FinishActivity()
		{
			base.FinishActivity();
			
			_player.StopMoving();
			_player.EndGameParticles.SetEndOfGameParticlesActive(true);
		}

		private IEnumerator FinishActivitySoon()
		{
			yield return new WaitForSeconds(3f);
			FinishActivity();
		}

		protected override void UpdateSecondaryCategories()
		{
			var secondaryCategories = new System.Collections.Generic.List<BadgeCategory>();
			Type currentState = _sceneController.CurrentState.GetType();
			
			// Types are compared exactly, so a subclass of either state matches neither branch;
			// any other state sends an empty list, and Core is added only while the player fully
			// squats during movement.
			if (currentState==typeof(State.MovingState))
			{
				secondaryCategories.Add(BadgeCategory.Legs);
				if (_player.Input.IsFullySquatting)
				{
					secondaryCategories.Add(BadgeCategory.Core);
				}
			}
			else if (currentState==typeof(State.PuzzleState))
			{
				secondaryCategories.Add(BadgeCategory.Arms);
			}
			
			SecondaryCategoryManager.UpdateTimersForCategories(secondaryCategories);
		}
	}
}
