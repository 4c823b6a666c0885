/*
 * Runs a pickleball round on top of the shared activity controller. It builds the pickleball
 * level, config and metric objects through the base class factory hooks and wires the scene's
 * ball, player, opponent and sound objects. It also drives a PickleballStateMachine on each
 * in-game frame. Ball target changes feed CheckForPlayerHit, and when the user is seated they also
 * drive the player's automatic movement. In volley mode the code adds to the shared score. In
 * leaderboard mode it feeds a LeaderboardScorer, which LoadRoundParameters creates and
 * FinishActivityActions_Hook hands to LeaderboardRun when the round ends.
 */
using System;
using General;
using General.Attributes;
using General.Badges;
using General.Globals;
using General.PlayHistory;
using General.ProgramLoader;
using WCF;
using Activity.Configs;
using General.Configuration;
using GlobalBehaviours;
using GlobalBehaviours.Debugging;
using Metrics;
using Activity.Pickleball.Leaderboard;
using UI.ActivitySelection;
using UnityEngine;


namespace Activity.Pickleball
{
    public class PickleballController : BaseActivityController
    {
        private PickleballActivityLevel PickleballActivityLevel { get; set; }
        private PickleballConfigProvider Configs { get; set; }

        public PickleballMetricManager PickleballMetricManager => (PickleballMetricManager)MetricManager;

        public PickleballStateMachine PickleballStateMachine { get; private set; }

        [FindInScene]
        private OpponentController _opponent;
        public OpponentController Opponent => _opponent;

        [FindInScene]
        private PickleballPlayerController _player;
        public PickleballPlayerController Player => _player;

        [FindInScene]
        private Ball _ball;
        public Ball Ball => _ball;

        [FindInScene]
        private PickleballSoundController _soundController;
        public PickleballSoundController SoundController => _soundController;

        protected override Vector2 DefaultScorePerMin => new Vector2(6, 12);

        private DebugHelper DebugHelper { get; set; }
        private TimeSpan DebugSpeedModeDuration => TimeSpan.FromSeconds(5);
        
        /// <summary>
        /// Both mode checks read the current module on every call, so they follow whatever module
        /// ProgramManager holds at that moment.
        /// </summary>
        public bool IsVolleyMode => ProgramManager.Instance.CurrentModule.Type == ModuleType.Pickleball_Volley;

        public bool IsLeaderboardMode => ProgramManager.Instance.CurrentModule.Type == ModuleType.Pickleball_Leaderboard;

        public LeaderboardScorer LeaderboardScorer { get; private set; }

        /// <summary>
        /// Stays at default(DateTime) until the first serve; OnServe treats that default value as
        /// "not started yet".
        /// </summary>
        private DateTime _leaderboardPlayStartUtc;
        
        private SimpleStance _stance;
        public bool IsSitting => _stance == SimpleStance.Sitting;

        /// <summary>
        /// Set by LoadRoundParameters; true only outside leaderboard mode, and only when play
        /// history holds no result for either pickleball module.
        /// </summary>
        public bool ShowSwingTutorial;
        
        public override bool CanShowMessages => false;

        /// <summary>
        /// Only possible to read after round params are loaded.
        /// </summary>
        public int DifficultyLevel { get; private set; }

        protected override ActivityLevel CreateActivityLevel()
        {
            PickleballActivityLevel = new PickleballActivityLevel();
            return PickleballActivityLevel;
        }

        protected override IConfigProvider CreateConfigProvider(ActivityLevel activityLevel)
        {
            Configs = new PickleballConfigProvider(activityLevel);
            return Configs;
        }

        protected override ActivityMetricManager CreateMetricManager()
        {
            // Any module other than volley, leaderboard included, is recorded under the
            // leaderboard module type.
            return new PickleballMetricManager(
                IsVolleyMode ? ModuleType.Pickleball_Volley : ModuleType.Pickleball_Leaderboard);
        }

        protected override void Awake()
        {
            base.Awake();

            DebugHelper = Singleton<GlobalBehaviour>.Instance.DebugHelper;
            // Subscribed for every stance, so hits are counted whether the user stands or sits.
            _ball.OnTargetChanged += CheckForPlayerHit;
        }

        protected override void Start()
        {
            base.Start();
            PickleballStateMachine = new PickleballStateMachine(this);

            _stance = Global.UserSettings.Stance;
            // Seated users can't sidestep, so each ball target change makes the player controller
            // run toward the ball or back to a neutral spot instead.
            if (IsSitting)
            {
                _ball.OnTargetChanged += _player.ReactToBall;
            }
        }

        protected override void LoadRoundParameters()
        {
            var data = new PlayHistoryData(Singleton<PlayHistoryManager>.Instance);
            var modeTries = data.GetLatestResultForModule(ModuleType.Pickleball_Volley);
            var modeBestTries = data.GetLatestResultForModule(ModuleType.Pickleball_Leaderboard);
            // Both modules are checked, so a result in either one hides the swing tutorial.
            ShowSwingTutorial = !IsLeaderboardMode && modeTries == null && modeBestTries == null;

            // Speed mode overrides everything and shortens the round to five seconds. In
            // leaderboard mode the competition's own duration is used only when it is above zero;
            // a null competition makes the lifted comparison false, so the default applies. Other
            // modes use the configured time of play.
            TimeSpan duration = DebugHelper.SpeedMode ? DebugSpeedModeDuration :
                IsLeaderboardMode ? 
                    LeaderboardRun.Competition?.PlayDurationSeconds > 0 ? LeaderboardRun.Competition.PlayDuration : LeaderboardRun.DefaultPlayDuration :
                Configs.TimeOfPlay;

            DifficultyLevel = Configs.ExertionDifficulty;
            float difficulty = Configs.DifficultyFactor;
            
            // Ball and opponent get the same factor so their behaviour scales together.
            _ball.DifficultyFactor = difficulty;
            _opponent.DifficultyFactor = difficulty;
            ActivityTimer.SetTimeGoal(duration);
            
            // A fresh scorer for each round; FinishActivityActions_Hook submits it and then clears
            // it.
            if (IsLeaderboardMode)
                LeaderboardScorer = new LeaderboardScorer(null);
        }

        public override bool ReportsToPatientHistory => !IsLeaderboardMode;

        public void OnServe()
        {
            // Only the first call stores a time, because later calls find a non-default value, so
            // the start time marks the first serve and not the latest one.
            if (_leaderboardPlayStartUtc == default(DateTime))
            {
                _leaderboardPlayStartUtc = DateTime.UtcNow;
            }
        }

        protected override void FinishActivityActions_Hook(ResultType resultType, bool restart)
        {
            // Restarts and non-leaderboard rounds submit nothing; a null scorer also means this
            // round's result was already submitted.
            if (!IsLeaderboardMode || LeaderboardScorer == null || restart) 
                return;
            
            // The final argument is true for any round that ended other than with IsFinished.
            LeaderboardRun.EndPlay(LeaderboardScorer, _leaderboardPlayStartUtc, DifficultyLevel, IsSitting,
                resultType != ResultType.IsFinished);
            // Clearing the scorer blocks a second submission and turns the ?. calls in the hit and
            // miss handlers into no-ops.
            LeaderboardScorer = null;
        }

        public override void ResetGameObjects()
        {
        }

        public override void InGameState_UpdateHook()
        {
            base.InGameState_UpdateHook();
            PickleballStateMachine.Update();
        }

        public void OnPointScored()
        {
            PickleballMetricManager.ReportPointScored();
            // Volley mode gives 5 per point against 1 per hit in CheckForPlayerHit; in leaderboard
            // mode a point only reaches the metrics.
            if (IsVolleyMode)
                ScoreManager.IncreaseScore(5);

            FindAnyObjectByType<ScoreStarShooter>().ShootStars();
        }

        private void CheckForPlayerHit(BallTargeting target)
        {
            // Every target change except one toward the player counts as a player hit, because the
            // ball leaving the player's side means the user returned it.
            if (target == BallTargeting.Player)
                return;
            
            PickleballMetricManager.ReportHit();
            if (IsVolleyMode)
                ScoreManager.IncreaseScore(1);
            else if (IsLeaderboardMode)
                LeaderboardScorer?.OnSuccessfulVolley(_ball.LastPlayerHitDifficulty);
        }

        public void OnPlayerMissed()
        {
            if (IsLeaderboardMode)
                LeaderboardScorer?.OnMiss();
        }

        public override void FinishActivity()
        {
            // Leg badge time is credited with the full time goal, and only to standing users in
            // volley mode.
            if (IsVolleyMode && !IsSitting)
                SecondaryCategoryManager.SetTimeForCategory(BadgeCategory.Legs, ActivityTimer.TimeGoal);

            // The ball is taken out of play before the base class finishes the activity.
            _ball.SetBallInPlay(false);
            base.FinishActivity();
            if (IsLeaderboardMode)
                PostActivityPopupController.RoundFinishedFlag = false;
        }
    }
}
