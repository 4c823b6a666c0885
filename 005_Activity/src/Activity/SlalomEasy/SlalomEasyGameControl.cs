/*
 * Runs the easy slalom activity by linking scene components to the base activity controller. The
 * base class builds the level and config provider through the factory overrides, and this class
 * keeps typed references to them. LoadRoundParameters maps the configs and sends speed, squat
 * depth and time goal to the components, then starts PrepareGame. PrepareGame resets the route,
 * prepares the weather one frame later and runs obstacle preparation, which sets Prepared.
 * SlalomInitialCamera waits for Prepared, and when its establishing shot finishes, FinishPrepare
 * starts the round.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Activity.Configs;
using Activity.General;
using Activity.SlalomNew;
using General.Badges;
using General.Attributes;
using General.Globals;
using JetBrains.Annotations;
using Metrics;
using UI.Agenda.Loading;
using UnityEngine;
using GlobalBehaviour = GlobalBehaviours.GlobalBehaviour;

namespace Activity.SlalomEasy
{
    public class SlalomEasyGameControl : BaseActivityController
    {
        [FindInScene]
        private SplineFollower _splineFollower;

        [FindInScene]
        private PlayerControl _playerControl;

        [FindInScene]
        private SplineKnower _splineKnower;

        [FindInScene]
        private FinishLineManager _finishLineManager;

        [FindInScene]
        private ObstacleController _obstacleController;

        [FindInScene]
        private BarrierManager _barrierManager;

        [FindInScene]
        private SlalomEasyInput _input;

        [FindInScene]
        private RoundController _roundController;

        [FindInScene]
        private WeatherSystem _weatherSystem;

        [FindInScene]
        private SignpostManager _signpostManager;

        [FindInScene]
        private StartPointManager _startPointManager;

        [FindInScene]
        private PrepareUI _prepareUI;

        [FindInScene(Mode = FindInSceneAttributeMode.Optional)]
        [CanBeNull]
        private LoadingScreenController _loadingScreenController;

        private SlalomActivityLevel _activityLevel;

        /// <summary>
        /// The mask is looked up by layer name on every read.
        /// </summary>
        public static LayerMask GroundLayer => LayerMask.GetMask("Scenery");
        public SlalomSaveManager SaveData { get; private set; }

        protected override Vector2 DefaultScorePerMin => new Vector2(12, 40);
        /// <summary>
        /// This cast is valid only while MetricManager holds the SlalomMetricManager made by
        /// CreateMetricManager.
        /// </summary>
        private SlalomMetricManager SlalomMetricManager => (SlalomMetricManager) MetricManager;
        private GlobalBehaviours.Debugging.DebugHelper DebugHelper { get; set; }

        /// <summary>
        /// In debug speed mode a round lasts 5 seconds instead of the configured play time.
        /// </summary>
        private TimeSpan DebugSpeedModeDuration => TimeSpan.FromSeconds(5);

        public SlalomMessageManager MessageManager => (SlalomMessageManager) TimerMessageManager;
        public bool Prepared { get; private set; }

        protected override void Awake()
        {
            base.Awake();

            // The level base.Awake made and set to the selected challenge level.
            _activityLevel = SlalomActivityLevel;
            DebugHelper = Singleton<GlobalBehaviour>.Instance.DebugHelper;
            // FinishPrepare, and so the first round, runs only when the scene's
            // SlalomInitialCamera raises this event. If no such camera exists, this line throws.
            FindAnyObjectByType<SlalomInitialCamera>().OnEstablishingShotComplete += FinishPrepare;
        }

        protected override void Start()
        {
            // SaveData is created before base.Start, so it is already set during base.Start and
            // for the signpost and barrier setup below.
            SaveData = new SlalomSaveManager();
            base.Start();

            // Signpost arrows are coloured from the saved used paths. This list is emptied when
            // the saved path expiry date has passed.
            _signpostManager.PrepareSignposts(SaveData.GetAllUsedPaths());
            _barrierManager.DisableUnusedBarriers(_splineKnower.PossibleSplines);
        }

        private SlalomConfigProvider Configs { get; set; }
        private SlalomActivityLevel SlalomActivityLevel { get; set; }

        /// <summary>
        /// The base class calls this factory; the typed copy lets this class reach slalom-only
        /// members without casting.
        /// </summary>
        protected override ActivityLevel CreateActivityLevel()
        {
            this.SlalomActivityLevel = new SlalomActivityLevel();
            return this.SlalomActivityLevel;
        }

        /// <summary>
        /// Keeps a typed reference to the provider the base class requests for the given level.
        /// </summary>
        protected override IConfigProvider CreateConfigProvider(ActivityLevel activityLevel)
        {
            this.Configs = new SlalomConfigProvider(activityLevel);
            return this.Configs;
        }

        protected override ActivityMetricManager CreateMetricManager() => new SlalomMetricManager();
        protected override TimerMessageManager CreateMessageManager() => new SlalomMessageManager(this, ActivityTimer);

        protected override void LoadRoundParameters()
        {
            // Reads configs from the level that CreateActivityLevel built and Awake keeps.
            var configs = this._activityLevel.Configs;
            var mapper = new SlalomConfigMapper(configs);

            // Speed mode replaces only the time goal. Speed and squat depth still come from the
            // mapper.
            var timeOfPlay = DebugHelper.SpeedMode ? DebugSpeedModeDuration : mapper.TimeOfPlay;

            _input.SetSquatRatio(mapper.SquatDepthRatio);
            // The maximum time between squats comes straight from the configs, not through the
            // mapper.
            _input.SquatInput.CheckSquatGateTimeThreshold(configs.GetMaxTimeBetweenSquats());
            _splineFollower.SetTargetSpeed(mapper.Speed);
            
            _finishLineManager.ResetForNewRoute();

            ActivityTimer.SetTimeGoal(timeOfPlay);
            // Setup continues in a coroutine, so this method returns before obstacles are ready.
            StartCoroutine(PrepareGame(mapper));
        }

        private IEnumerator PrepareGame(SlalomConfigMapper configs)
        {
            // Puts the follower on the start spline chosen by StartPointManager before the spline
            // history is reset.
            _splineFollower.SetTargetSpline(_startPointManager.StartSpline);

            _splineKnower.Reset();

            _prepareUI.EnablePrepareText();

            var level = this._activityLevel.GetDifficultyLevel() ;
            // Waits one frame, so weather setup runs on the frame after the prepare text is shown.
            yield return null;
            _weatherSystem.Prepare(level);
            // Obstacle preparation reports progress to the loading screen and sets Prepared
            // through the callback. SlalomInitialCamera polls this flag before it finishes the
            // intro.
            StartCoroutine(_obstacleController.Prepare(configs, UpdateLoadScreenProgress, p => Prepared = p));
        }
       

        private void UpdateLoadScreenProgress(float progress, bool complete)
        {
            // The loading screen is optional in the scene, so progress is dropped when none was
            // found.
            if (this._loadingScreenController == null) return;
            
            this._loadingScreenController.SetAdditionalLoadStatus(progress, complete);
        }

        private void FinishPrepare()
        {
            _roundController.StartNewRound();
        }

        public override void CountdownState_UpdateHook()
        {
            // The countdown stays paused for as long as the round controller reports no active
            // round.
            CountdownManager.Paused = !_roundController.RoundActive;
        }

        public override void ResetGameObjects()
        {
            _splineFollower.Reset();
            _playerControl.Reset();
            _splineKnower.Reset();
            _obstacleController.Reset();
            _finishLineManager.ResetForNewRoute();
        }

        public override void EndActivityImmediately()
        {
            // Ends the current round with true before the base class ends the activity.
            _roundController.EndRound(true);
            base.EndActivityImmediately();
        }

        protected override void UpdateSecondaryCategories()
        {
            // Core is active when squatting
            if (_input.IsSquatting)
            {
                // While IsSquatting holds (squat amount above 0.95), each call advances the Core
                // badge timer.
                SecondaryCategoryManager.UpdateTimerForCategory(BadgeCategory.Core);
            }
        }
    }
}
