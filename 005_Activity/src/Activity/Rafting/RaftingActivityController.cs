/*
 * Runs the rafting round on top of BaseActivityController. Its overrides build the rafting level,
 * config provider, metric manager and message manager. LoadRoundParameters applies the level's
 * settings to the timer, the player mover, the collectible manager and the world blocks. Each
 * in-game frame it speeds up the mover, records its spline and lets the object manager update
 * items, and finishing the activity also stops the mover.
 */
using System;
using Activity.Rafting.Interactable;
using Activity.Configs;
using General.Attributes;
using General.Badges;
using General.Debugging;
using General.Globals;
using General.PlayHistory;
using GlobalBehaviours;
using JetBrains.Annotations;
using UI.Agenda.Loading;
using UnityEngine;
using WCF;

#nullable enable
namespace Activity.Rafting
{
    public class RaftingActivityController : BaseActivityController
    {
        [FindInScene]
        private Player _player = null!;

        [FindInScene]
        private PlayerMover _playerMover = null!;
        
        [FindInScene]
        private CollectibleObjectManager _objectManager = null!;

        [FindInScene]
        private WorldBlockManager _worldManager = null!;

        [FindInScene(Mode = FindInSceneAttributeMode.Optional)]
        [CanBeNull]
        private LoadingScreenController _loadingScreenController;

        private const int DebugSpeedModeDuration = 5;

        /// <summary>
        /// Set by CreateActivityLevel and read by LoadRoundParameters, so the level must be created
        /// before round parameters load.
        /// </summary>
        private RaftingActivityLevel RaftingActivityLevel { get; set; } = null!;

        public RaftingMetricManager RaftingMetricManager => (RaftingMetricManager) MetricManager;
        public RaftingMessageManager MessageManager => (RaftingMessageManager) TimerMessageManager;

        protected override Vector2 DefaultScorePerMin =>
            GlobalBehaviours.Global.UserSettings.ActivePlayingSide is Side.Both ? new Vector2(16f, 28f) : new Vector2(9f, 22f);
        public override bool UseRomManager => true;

        protected override ActivityLevel CreateActivityLevel()
        {
            RaftingActivityLevel = new RaftingActivityLevel();
            return RaftingActivityLevel;
        }

        protected override IConfigProvider CreateConfigProvider(ActivityLevel activityLevel)
        {
            return new RaftingConfigProvider(activityLevel);
        }

        protected override ActivityMetricManager CreateMetricManager()
        {
            return new RaftingMetricManager();
        }

        protected override TimerMessageManager CreateMessageManager()
        {
            return new RaftingMessageManager(this, ActivityTimer);
        }

        protected override void LoadRoundParameters()
        {
            var configProvider = new RaftingConfigProvider(RaftingActivityLevel);

            // Debug speed mode shortens the round to 5 seconds.
            var targetTime = Singleton<GlobalBehaviour>.Instance.DebugHelper.SpeedMode
                ? TimeSpan.FromSeconds(DebugSpeedModeDuration)
                : configProvider.TimeOfPlay;

            ActivityTimer.SetTimeGoal(targetTime);
            // Assignment replaces any earlier handler, so reaching the goal calls only
            // FinishActivity.
            ActivityTimer.TimeGoalReachedEvent = FinishActivity;

            _playerMover.SetSpeed(configProvider.ReactionTime);

            // With LowRomEnabled the range is -1, and the method returns before asking blocks to
            // create items. WorldBlock.Start creates them itself in that mode.
            if (DebugUtils.LowRomEnabled)
            {
                _objectManager.SetConfigs(configProvider.ReactionTime, -1f); // -1 to set a dummy value
                return;
            }

            _objectManager.SetConfigs(configProvider.ReactionTime, configProvider.RangeOfMotion);

            // Blocks that already began creating items in Start ignore this call, because
            // CreateItemsAlongSpline starts its work only once per block.
            var worldBlocks = FindObjectsByType<WorldBlock>(FindObjectsSortMode.None);
            foreach (var block in worldBlocks)
            {
                block.CreateItemsAlongSpline();
            }
        }

        public override void ResetGameObjects()
        {
            _worldManager.Prepare();
            // The static flag is shared by all doubles, so it is cleared for each new round.
            DoubleCollectible.HasCompletedOnceThisRound = false;

            if (_loadingScreenController == null)
            {
                return;
            }

            // The loading screen is optional, so its status is reported only when one was found in
            // the scene.
            _loadingScreenController.SetAdditionalLoadStatus(1, true);
        }

        public override void FinishActivity()
        {
            base.FinishActivity();

            _playerMover.Stop();
        }

        public override void InGameState_UpdateHook()
        {
            base.InGameState_UpdateHook();

            // Speed is adjusted before the spline is recorded, and both happen before the object
            // manager checks its items in the same frame.
            _playerMover.AdjustSpeed();
            _playerMover.CheckForSplineChange();
            _objectManager.CheckForUpdateItems();
        }

        protected override void UpdateSecondaryCategories()
        {
            // Core category time accrues only on frames where the player is leaning.
            if (_player.IsLeaning)
            {
                SecondaryCategoryManager.UpdateTimerForCategory(BadgeCategory.Core);
            }
        }
    }
}
