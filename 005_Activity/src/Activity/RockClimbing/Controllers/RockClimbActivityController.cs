/*
 * Runs the Rock Climb activity on top of BaseActivityController. Its Create overrides supply the
 * level, config provider, metric manager and message manager, and the controller keeps typed
 * references to them. LoadRoundParameters sets the play-time goal, starts mountain generation as a
 * coroutine that reports to the loading screen when done, and rescales reaction time into a reflex
 * value. Climbing is enabled when the countdown ends. Finishing marks the tutorial as skipped, and
 * time with an arm raised counts toward the Arms badge category.
 */
using System;
using Activity.Configs;
using Activity.General;
using Activity.RockClimb;
using General.Attributes;
using General.Badges;
using General.Debugging;
using General.Globals;
using General.Utilities;
using GlobalBehaviours;
using GlobalBehaviours.Debugging;
using JetBrains.Annotations;
using UI.Agenda;
using UI.Agenda.Loading;
using UnityEngine;

namespace Activity.RockClimbing.Controllers {
    /// <summary>
    /// Primary controller for the Rock Climb activity.
    /// Mostly handles communication of game scoring / finishing, preprocessing.
    /// </summary>
    public class RockClimbActivityController : BaseActivityController {

        /// <summary>
        /// Null until CreateConfigProvider runs; LoadRoundParameters reads it.
        /// </summary>
        private RockClimbConfigProvider Configs { get; set; }
        private RockClimbActivityLevel RockClimbActivityLevel { get; set; }

        #region Rock Climb-specific Components

        [FindInScene]
        private RockClimberController _rockClimber;
        [FindInScene]
        private MountainGenerator _mountainGenerator;
        [FindInScene]
        private Gameplay.ReachClimb _reachDetector;
        [FindInScene(Mode = FindInSceneAttributeMode.Optional)] [CanBeNull]
        private LoadingScreenController _loadingScreenController;

        #endregion
        
        #region Base Members

        // Rock Climb requires subclasses for Metric/Message managers, so
        // alias the base classes' properties to these overridden ones and downcast.
        public RockClimbMetricManager RockClimbMetricManager => (RockClimbMetricManager) MetricManager;
        /// <summary>
        /// This cast, like the one above, throws if the base property holds a manager not made by
        /// the Create overrides below.
        /// </summary>
        public RockClimbMessageManager RockClimbMessageManager => (RockClimbMessageManager) TimerMessageManager;

        private DebugHelper DebugHelper { get; set; }

        protected override Vector2 DefaultScorePerMin => new Vector2(16f, 18f);

        #endregion

        protected override void Awake() {
            base.Awake();
            
            // Cached for the SpeedMode check in LoadRoundParameters.
            DebugHelper = Singleton<GlobalBehaviour>.Instance.DebugHelper;
            
            // Rock Climb is unavailable in sitting mode
            DebugUtils.LogWarningIfFail(
                GlobalBehaviours.Global.UserSettings.Stance == SimpleStance.Standing,
                $"{nameof(RockClimb)} should not be accessible for {nameof(SimpleStance.Sitting)} stance"
            );
        }

        protected override ActivityLevel CreateActivityLevel() {
            // Kept in the typed property as well as returned to the base.
            RockClimbActivityLevel = new RockClimbActivityLevel();
            return RockClimbActivityLevel;
        }

        protected override IConfigProvider CreateConfigProvider(ActivityLevel activityLevel) {
            // Wraps the level passed in, which is the one built by CreateActivityLevel if the base
            // passes that one.
            Configs = new RockClimbConfigProvider(activityLevel);
            return Configs;
        }
        
        protected override ActivityMetricManager CreateMetricManager() {
            return new RockClimbMetricManager();
        }

        protected override TimerMessageManager CreateMessageManager() {
            // The message manager gets this controller and ActivityTimer.
            return new RockClimbMessageManager(this, ActivityTimer);
        }

        protected override void LoadRoundParameters() {
            // Preprocess Mountain
            var minTotalPlayTime = DebugHelper.SpeedMode ? TimeSpan.FromSeconds(20) : Configs.TimeOfPlay;
            // Speed mode cuts the goal to 20 seconds in place of the configured time.
            ActivityTimer.SetTimeGoal(minTotalPlayTime);
            // Initialize runs as a coroutine, and FinishLoadScreen is handed in as its callback.
            StartCoroutine(_mountainGenerator.Initialize(FinishLoadScreen));

            // Set reaction time for reaction speed star two star rating
            var min = Configs.ReactionTimeMin;
            var max = Configs.ReactionTimeMax;
            // Rescales the configured reaction time from the ReactionTimeMin to ReactionTimeMax
            // range into 0 to 1.
            GlobalPlayerParameters.Reflex = GameMath.ScaleRange(Configs.ReactionTime, min, max, 0.0f, 1.0f);
        }

        private void FinishLoadScreen() {
            // The loading screen is an optional scene lookup and can be absent, so there is
            // nothing to report then.
            if (_loadingScreenController == null) {
                return;
            }

            _loadingScreenController.SetAdditionalLoadStatus(1, true);
        }
        
        public override void CountdownState_OutHook() {
            base.CountdownState_OutHook();
            
            // Runs after the base hook, so the climber can only climb once the countdown has
            // ended.
            _rockClimber.SetCanClimbActive();
        }

        public override void FinishActivity() {
            base.FinishActivity();

            // Set after the base finish, so later sessions read SkipTutorial as true.
            GlobalBehaviours.Global.SyncedUserSaveData.Data.RockClimb.SkipTutorial = true;
        }

        /// <summary>
        /// Empty on purpose here: this activity resets no objects.
        /// </summary>
        public override void ResetGameObjects() {
        }

        #region Step Utils

        protected override void UpdateSecondaryCategories() {
            // Each call while either arm is raised advances the Arms category timer.
            if (_reachDetector.EitherArmRaised) {
                SecondaryCategoryManager.UpdateTimerForCategory(BadgeCategory.Arms);
            }
        }

        #endregion
    }
}
