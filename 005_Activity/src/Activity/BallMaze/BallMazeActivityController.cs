/*
 * Runs the ball-maze round on top of the shared activity base class: the Create* overrides supply
 * the maze-specific level, config, metric and message objects, and LoadRoundParameters reads that
 * level to set the play time and difficulty. The player sphere is frozen in Start, released when
 * the countdown ends and frozen again in FinishActivity. When the round timer reaches its goal, it
 * only tells the finish-line manager that a finish line may now be placed; the round ends later,
 * through FinishActivity. Input is recalibrated each time the skeleton position helper closes.
 */
using System;
using General;
using General.Attributes;
using Activity.Configs;
using GlobalBehaviours;
using UnityEngine;

namespace Activity.BallMaze
{
    public class BallMazeActivityController : BaseActivityController
    {
        [FindInScene]
        private BallMazeInput _input;

        [FindInScene]
        private BallMazeSphere _playerSphere;

        [FindInScene]
        private BallMazeFinishLineManager _finishLineManager;

        [FindInScene]
        private BallMazeEnvironmentSoundManager _environmentSoundManager;

        private const int MinCheckpointPoints = 1;
        private const int MaxCheckpointPoints = 5;

        /// <summary>
        /// The cast holds because CreateMetricManager returns a BallMazeMetricManager; the same
        /// goes for the message manager below.
        /// </summary>
        public BallMazeMetricManager BallMazeMetricManager => (BallMazeMetricManager)MetricManager;
        public BallMazeMessageManager MessageManager => (BallMazeMessageManager)TimerMessageManager;
        
        /// <summary>
        /// Set only by CreateActivityLevel, so LoadRoundParameters depends on that having run
        /// first.
        /// </summary>
        private BallMazeActivityLevel BallMazeActivityLevel { get; set; }

        /// <summary>
        /// Maps the difficulty ratio onto 1–5 points. A ratio of 0.5 gives Lerp(1, 5, 0.5) = 3, and
        /// 0.9 gives 4.6, which rounds to 5. The default of -1 clamps to 0, which gives 1 point.
        /// </summary>
        public int NumPointsForCheckpoint => Mathf.RoundToInt(Mathf.Lerp(MinCheckpointPoints, MaxCheckpointPoints, Mathf.Clamp01(DifficultyRatio)));

        protected override Vector2 DefaultScorePerMin => new Vector2(4f, 8f);

        protected override void Start()
        {
            base.Start();
            // The event passes whether the helper is visible, and CheckForCalibrate acts only on
            // false, when the helper closes.
            SkeletonOverlayPosHelper.OnPosHelperVisibleChangeTo += CheckForCalibrate;

            // don't start moving until game starts
            _playerSphere.SetCanMove(false);
        }

        private void CheckForCalibrate(bool posHelperOpen)
        {
            if (!posHelperOpen)
            {
                _input.Calibrate();
            }
        }

        #region Abstract Overrides
        
        /// <summary>
        /// Starts at -1 until LoadRoundParameters copies in the configured trunk-flexion
        /// difficulty.
        /// </summary>
        public float DifficultyRatio { get; private set; } = -1;

        protected override ActivityLevel CreateActivityLevel()
        {
            BallMazeActivityLevel = new BallMazeActivityLevel();

            return BallMazeActivityLevel;
        }

        protected override IConfigProvider CreateConfigProvider(ActivityLevel activityLevel)
        {
            return new BallMazeConfigProvider(activityLevel);
        }

        protected override ActivityMetricManager CreateMetricManager()
        {
            return new BallMazeMetricManager();
        }

        protected override TimerMessageManager CreateMessageManager()
        {
            return new BallMazeMessageManager(this, ActivityTimer);
        }

        protected override void LoadRoundParameters()
        {
            // Builds its own provider from the stored level instead of using one from
            // CreateConfigProvider; both are made from the same level object.
            BallMazeConfigProvider configManager = new BallMazeConfigProvider(BallMazeActivityLevel);

            // In the debug speed mode the round lasts 10 seconds, whatever the config says.
            TimeSpan time = GlobalBehaviour.Instance.DebugHelper.SpeedMode
                ? TimeSpan.FromSeconds(10)
                : configManager.TimeOfPlay;

            ActivityTimer.SetTimeGoal(time);
            // Reaching the time goal does not end the round here; the finish-line manager then
            // looks for a place to put a finish line, and that ends the round.
            ActivityTimer.TimeGoalReachedEvent = _finishLineManager.SetCanPlaceFinishLine;

            DifficultyRatio = configManager.TrunkFlexionDifficulty;

            // Reads ChosenPath from every block, so each block must already have run SetUpBlock,
            // or ChosenPath is still null.
            BallMazeBlock[] blocks = FindObjectsByType<BallMazeBlock>(FindObjectsSortMode.None);
            foreach (BallMazeBlock block in blocks)
            {
                block.ChosenPath.SetDifficulty(DifficultyRatio);
            }
        }

        public override void FinishActivity()
        {
            base.FinishActivity();
            _playerSphere.SetCanMove(false);

            // turn off destructible animator components
            WreckingBall[] blocks = FindObjectsByType<WreckingBall>(FindObjectsSortMode.None);
            foreach (WreckingBall block in blocks)
            {
                Animator animator = block.GetComponentInChildren<Animator>();
                if (animator != null)
                {
                    animator.enabled = false;
                }
            }
        }

        public override void ResetGameObjects()
        {
        }
        
        public override void CountdownState_OutHook()
        {
            base.CountdownState_OutHook();

            // The sphere may move, and ambient sound starts, only once the countdown state has
            // exited.
            _playerSphere.SetCanMove(true);
            
            _environmentSoundManager.PlayEnvironmentSounds();
        }
        #endregion
    }
}
