/*
 * Runs a cycling round on top of the base activity controller. The factory overrides create the
 * cycling level, provider, metric manager and message manager. LoadRoundParameters then reads the
 * level and provider those overrides stored, so it relies on them having run first. It sets the
 * round time, reaction time, star spacing and charge difficulty, starts track generation with a
 * progress callback, and connects pedalling, lane changes and the time goal to metrics and
 * finishing. The game canvases are hidden from Start until the countdown ends, and both end paths
 * stop the cyclist and the motor sound.
 */
using System;
using Activity.Cycling.Controllers;
using Activity.General;
using General.Attributes;
using General.Badges;
using General.Globals;
using GlobalBehaviours;
using GlobalBehaviours.Debugging;
using JetBrains.Annotations;
using UI.Agenda.Loading;
using UnityEngine;

namespace Activity.Cycling.Controllers
{
    public class CyclingActivityController : BaseActivityController
    {
        private Configs.CyclingConfigProvider Configs { get; set; }
        private Configs.CyclingActivityLevel CyclingActivityLevel { get; set; }

        [FindInScene]
        CyclingLevelGenerator _levelGenerator;

        [FindInScene]
        CyclingTrackPopulator _trackPopulator;

        [FindInScene]
        StarGenerator _starGenerator;

        [FindInScene]
        ChargeController _chargeController;

        [FindInScene]
        private PlayerCycleInputController _playerCyclist;

        [FindInScene]
        CollectableCollector _collector;
        
        [FindInScene(Mode = FindInSceneAttributeMode.Optional)]
        [CanBeNull]
        LoadingScreenController _loadingScreenController;

        /// <summary>
        /// The cast matches the type CreateMetricManager returns.
        /// </summary>
        private CyclingMetricManager CyclingMetricManager => (CyclingMetricManager) MetricManager;

        protected override Vector2 DefaultScorePerMin => new Vector2(7f, 25f);
        /// <summary>
        /// The cast matches the type CreateMessageManager returns.
        /// </summary>
        public CyclingMessageManager MessageManager => (CyclingMessageManager)TimerMessageManager;
        public CyclingLevelGenerator LevelGenerator => _levelGenerator;

        private DebugHelper DebugHelper { get; set; }

        [SerializeField] private Canvas _gameGUI;
        [SerializeField] private CyclistController _player;

        /// <summary>
        /// Set by the level generator's callback when preparation reports its state.
        /// </summary>
        public bool Prepared { get; private set; }

        protected override void Start()
        {
            base.Start();
            DebugHelper = Singleton<GlobalBehaviour>.Instance.DebugHelper;
            SetGameUIVisible(false);
            // Each collected star adds its amount to the score.
            _collector.CollectedEvent += StarCollected;
        }

        void TimeGoalReached()
        {
            FinishActivity();
        }

        protected override Configs.ActivityLevel CreateActivityLevel()
        {
            // Kept so LoadRoundParameters can read its overall difficulty.
            CyclingActivityLevel = new Configs.CyclingActivityLevel();
            return CyclingActivityLevel;
        }

        protected override Configs.IConfigProvider CreateConfigProvider(Configs.ActivityLevel activityLevel)
        {
            // Stored so LoadRoundParameters can read ReactionTime.
            Configs = new Configs.CyclingConfigProvider(activityLevel);
            return Configs;
        }
        
        protected override ActivityMetricManager CreateMetricManager()
        {
            return new CyclingMetricManager();
        }

        protected override TimerMessageManager CreateMessageManager()
        {
            return new CyclingMessageManager(this, ActivityTimer);
        }

        protected override void LoadRoundParameters()
        {
            // A second provider is built only to read TimeOfPlay, which comes from the program
            // duration and not from a level.
            var roundParameters = new Configs.CyclingConfigProvider(CyclingActivityLevel);

            // Debug speed mode shortens the round to 10 seconds.
            TimeSpan roundTime = DebugHelper.SpeedMode ? TimeSpan.FromSeconds(10) : roundParameters.TimeOfPlay;
            ActivityTimer.SetTimeGoal(roundTime);
            _trackPopulator.SetReactionTime(Configs.ReactionTime);

            float distance = 50;
            _starGenerator.SetDistancePerStar(distance);

            // The rounded mean of the cycling config levels (here only reaction time), passed
            // along with its 1..10 range.
            int chargeModifier = CyclingActivityLevel.GetDifficultyLevel();
            _chargeController.SetChargeDifficulty(chargeModifier, 1, 10);

            // Progress reports feed UpdateLoadScreenProgress; the second callback records whether
            // the track is prepared.
            _levelGenerator.PrepareStart(UpdateLoadScreenProgress, p => Prepared = p);

            // Pedal amounts feed the knee-raise metric, and each lane-change start counts as one
            // arm extension.
            _playerCyclist.PlayerPedalingEvent += CyclingMetricManager.ReportKneeRaise;
            _playerCyclist.LaneChangeStartEvent += CyclingMetricManager.ReportArmExtension;
            ActivityTimer.TimeGoalReachedEvent += TimeGoalReached;
        }

        private void UpdateLoadScreenProgress(float progress, bool complete)
        {
            // The player and stars are prepared on completion even when no loading screen exists,
            // because the null check comes afterwards.
            if (complete)
            {
                _player.Prepare();
                _starGenerator.Initialize();
            }

            if (_loadingScreenController == null)
                return;
            
            _loadingScreenController.SetAdditionalLoadStatus(progress, complete);
        }

        protected override void UpdateSecondaryCategories()
        {
            // The Arms badge timer advances only on updates where an arm is raised.
            if (_playerCyclist.ArmRaised)
                SecondaryCategoryManager.UpdateTimerForCategory(BadgeCategory.Arms);
        }

        public override void CountdownState_OutHook()
        {
            base.CountdownState_OutHook();

            // The game UI becomes visible once the countdown finishes.
            SetGameUIVisible(true);
        }

        public override void FinishActivity()
        {
            base.FinishActivity();
            // The cyclist is stopped and the motor sound silenced after the base finish logic
            // runs.
            _player.Velocity = 0;
            _chargeController.StopMotorSound();
        }
        
        public override void EndActivityImmediately()
        {
            base.EndActivityImmediately();
            _player.Velocity = 0;
            _chargeController.StopMotorSound();
        }

        public override void ResetGameObjects()
        {
          
        }
        
        private void SetGameUIVisible(bool visible)
        {
            // Includes inactive children and any canvas on the root itself. Toggling the Canvas
            // components hides or shows drawing while the objects stay active.
            foreach (Canvas child in _gameGUI.GetComponentsInChildren<Canvas>(includeInactive: true))
            {
                child.enabled = visible;
            }
        }

        void StarCollected(Collectable collectable)
        {
            ScoreManager.IncreaseScore(collectable.Amount);
        }
    }
}
