/*
 * Runs one activity scene from setup to saved results, with subclasses supplying the level, config
 * provider, metric manager and round setup. Awake builds the level, its config provider and the
 * state machine, and Start wires the scene's UI components, the voice channel and the AI
 * play-screen context. The state machine then calls the public hook methods, and most of these
 * pass the call on to every ActivityUIComponent collected in Awake. ResetActivity rebuilds the
 * per-round managers in a fixed order. DoFinishActivityActions records the result and reports
 * badge, mountain and RoM progress, and SaveResults then writes the metrics using the badge list
 * gathered at finish, so finishing has to come first.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Activity.BaseActivityControllerStates;
using Activity.Configs;
using Activity.General;
using Activity.General.EndOfGameUI;
using Activity.General.Sound;
using AIAgent;
using General;
using General.Activity;
using General.Attributes;
using General.Badges;
using General.ChallengeLevel;
using General.Configuration;
using General.Globals;
using General.JaltadorAnalytics;
using General.Mountains;
using General.ProgramLoader;
using GlobalBehaviours;
using I2.Loc;
using JetBrains.Annotations;
using Jaltador.Serializable;
using Metrics;
using SceneControllers;
using UI;
using UI.ActivitySelection;
using UI.Activity;
using UI.CustomizeConfig;
using UI.InGameUI;
using UI.Pause;
using UI.SkeletonDisplay;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace Activity
{
    /// <summary>
    /// Derived controllers implement the abstract factories, which Awake and ResetActivity call,
    /// and can override the virtual hooks and flags to change the flow.
    /// </summary>
    public abstract class BaseActivityController : MonoBehaviourSceneController
    {
        /// <summary>
        /// Set in Start only when an AIAgentManager exists; OnDestroy removes it from the manager
        /// and clears it.
        /// </summary>
        private AIAgentAppContext _aiPlayScreenContext;

        /// <summary>
        /// Created lazily by the RomManager property and then reused for the controller's lifetime.
        /// </summary>
        private RomManager _romManager;
        #region Variables

        /// <summary>
        /// Handed to every ScoreManager that ResetActivity creates, and exposed as
        /// InGameMessageSystem.
        /// </summary>
        [FindInScene] private InGameMessageSystem _messageSystem;

        /// <summary>
        /// CreateVoiceChannel routes the voice AudioSource to the first mixer group that matches
        /// this name, if one exists.
        /// </summary>
        private const string VoiceMixerGroupName = "Prompts";

        [FindInScene] private ScoreAndTimeDisplay _scoreAndTimeDisplay;
        [FindInScene] private SkeletonOverlayPosHelperOwner _skeletalOverlayPosHelper;
        [FindInScene] private TutorialVideoUI _tutorialVideoDisplay;
        [FindInScene] private PauseScreenController _pauseOverlay;
        [FindInScene] private OptionsMenuUI _optionsMenu;
        [FindInScene] private TransitionScreenController _transitionOverlay;
        [FindInScene] private MoveNetUI _cameraDisplay;
        /// <summary>
        /// Optional fields can stay null, so ReportMountainProgress and EndActivityImmediately
        /// check them before use.
        /// </summary>
        [FindInScene(Mode = FindInSceneAttributeMode.Optional)]
        private EndOfGameUI _endOfGameScreen;
        [FindInScene(Mode = FindInSceneAttributeMode.Optional)]
        private InitialCamera _initialCamera;
        
        /// <summary>
        /// Created in Awake, so the state queries below are only usable after Awake; each compares
        /// the current state to the machine's state instances by reference.
        /// </summary>
        public BaseActivityStateMachine StateMachine { get; private set; }

        public bool IsInGame => StateMachine.CurrentState == StateMachine.InGameState;
        public bool IsInCountdown => StateMachine.CurrentState == StateMachine.CountdownState;
        /// <summary>
        /// Control input is accepted during both the countdown and the main play state.
        /// </summary>
        public bool CanAcceptControlInput => IsInCountdown || IsInGame;
        public bool IsOnScoreScreen => StateMachine.CurrentState == StateMachine.FinalScoreState;
        
        /// <summary>
        /// Becomes true after the first ResetActivity has loaded round parameters, and nothing here
        /// sets it back to false.
        /// </summary>
        public bool ParametersLoaded { get; private set; }
        /// <summary>
        /// Set by DoFinishActivityActions and cleared by ResetActivity; EndActivityImmediately uses
        /// it to choose between a partial finish and moving to the RPE quiz.
        /// </summary>
        public bool Finished { get; private set; }
        public ResultType ResultType { get; private set; }
        /// <summary>
        /// Filled by ReportBadgeProgress at finish and passed to SaveResultsIfValid; it stays null
        /// if progress was never reported.
        /// </summary>
        private List<BadgeProgress> _badgeProgress;

        [FindInScene] private CountdownManager _countdownManager;
        /// <summary>
        /// Exposed as TransitionScreen, separately from the TransitionOverlay property backed by
        /// _transitionOverlay.
        /// </summary>
        [FindInScene] private TransitionScreenController _transitionScreen;

        #endregion

        /// <summary>
        /// Called once in Awake and may return null; everything downstream treats ActivityLevel as
        /// optional.
        /// </summary>
        protected abstract Configs.ActivityLevel CreateActivityLevel();
        protected abstract IConfigProvider CreateConfigProvider(Configs.ActivityLevel activityLevel);
        /// <summary>
        /// Called on each ResetActivity, so every round or restart gets a fresh metric manager.
        /// </summary>
        protected abstract ActivityMetricManager CreateMetricManager();
        /// <summary>
        /// Called from ResetActivity after ResetGameObjects, on the new timer and managers, and
        /// before the message and score managers are built.
        /// </summary>
        protected abstract void LoadRoundParameters();
        public abstract void ResetGameObjects();

        /// <summary>
        /// Gathered once in Awake in no particular order, so components created later receive no
        /// hooks, resets or updates.
        /// </summary>
        private ActivityUIComponent[] _uiComponentsInScene;

        #region Events
        protected override void Awake()
        {
            base.Awake();
            
            // ModuleType reads the program manager's current module, so that module must be set
            // before this scene's Awake runs.
            UIComponentsUsed = ComponentListHelper.GetComponentListForActivityType(ModuleType);
            _uiComponentsInScene = FindObjectsByType<ActivityUIComponent>(FindObjectsSortMode.None);

            // Must run before CreateConfigProvider, because the provider is built from the
            // ActivityLevel set here.
            PrepareActivityLevel();
            ConfigProvider = CreateConfigProvider(ActivityLevel);
            // Built last so the state machine sees a fully configured controller; it isn't started
            // until Start.
            StateMachine = new BaseActivityStateMachine(this);
        }

        protected override void Start()
        {
            base.Start();
            // Anything StateMachine.Start reaches runs before SetUpComponents, so ConfigButton and
            // RPEQuiz are still unset at that point.
            StateMachine.Start();
            SetUpComponents();

            // Matched by the unsubscribe in OnDestroy so a destroyed controller is not called on
            // resume.
            Singleton<GameTimeHelper>.Instance.OnResume += OnResume;

            var audioController = FindAnyObjectByType<AudioController>();
            // A missing AudioController is only logged, and CreateVoiceChannel then leaves the
            // voice source on the default output.
            if (!audioController)
                Debug.LogError("AudioController missing from activity scene. Please add one.");

            VoiceChannel = CreateVoiceChannel(audioController);

            // Cleared in OnDestroy only while it still points at this instance, so an older
            // controller being destroyed can't clear a newer one.
            Current = this;
            
            if (AIAgentManager.Instance != null)
            {
                // Splits camel case and underscores for display, for example SitToStand becomes
                // "Sit To Stand" and Pickleball_Leaderboard becomes "Pickleball Leaderboard".
                string activityName = Regex.Replace(ModuleType.ToString(), @"([a-z])([A-Z])", "$1 $2").Replace('_', ' ');
                _aiPlayScreenContext = AIAgentManager.Instance.AddAIAppContext(this, $"[Play Screen | {activityName}]");
                AIAgentManager.Instance.ActiveActivityKey = AIScreenContext.GetActivityKey(ModuleType);
                AIAgentManager.Instance.DismissAndEnterBackground();
            }
        }

        protected virtual void Update()
        {
            StateMachine.Update();
            VoiceChannel?.Tick();
            
            // Kicked on every frame in which game time isn't paused, whatever the activity state
            // is.
            if (Singleton<GameTimeHelper>.Instance.Paused == false)
            {
                Singleton<GlobalBehaviour>.Instance.IdleTimer.Kick();
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (Current == this)
                Current = null;

            // The GameTimeHelper instance may already be gone during teardown, hence the null
            // check before unsubscribing.
            if (Singleton<GameTimeHelper>.Instance != null)
                Singleton<GameTimeHelper>.Instance.OnResume -= OnResume;

            // Undoes the registration from Start and clears the active activity key so the AI
            // manager no longer points at this activity.
            if (AIAgentManager.Instance != null && _aiPlayScreenContext != null)
            {
                AIAgentManager.Instance.RemoveAIAppContext(_aiPlayScreenContext);
                AIAgentManager.Instance.ActiveActivityKey = null;
                _aiPlayScreenContext = null;
            }
        }
        #endregion

        #region Callbacks
        /// <summary>
        /// The state machine calls these hooks on state entry, update and exit; most fan out to
        /// every collected UI component, and overrides should call base to keep that.
        /// </summary>
        public virtual void FadeInState_InHook()
        {
            foreach (ActivityUIComponent component in _uiComponentsInScene)
            {
                component.FadeInState_InHook();
            }
        }

        public virtual void FadeOutState_OutHook()
        {
            foreach (ActivityUIComponent component in _uiComponentsInScene)
            {
                component.FadeOutState_OutHook();
            }
        }

        public virtual void CountdownState_InHook()
        {
            foreach (ActivityUIComponent component in _uiComponentsInScene)
            {
                component.CountdownState_InHook();
            }
        }

        /// <summary>
        /// Left empty so subclasses can add per-frame countdown logic.
        /// </summary>
        public virtual void CountdownState_UpdateHook()
        {
        }

        public virtual void CountdownState_OutHook()
        {
            foreach (ActivityUIComponent component in _uiComponentsInScene)
            {
                component.CountdownState_OutHook();
            }
        }

        /// <summary>
        /// Runs every in-game frame: UI components are updated first, then secondary categories.
        /// </summary>
        public virtual void InGameState_UpdateHook()
        {
            UpdateComponents();
            UpdateSecondaryCategories();
        }

        public virtual void InGameState_OutHook()
        {
            foreach (ActivityUIComponent component in _uiComponentsInScene)
            {
                component.InGameState_OutHook();
            }
        }

        /// <summary>
        /// Unlike the other hooks, this passes the controller so components can read round results
        /// from it.
        /// </summary>
        public virtual void RoundCompleteState_InHook()
        {
            foreach (ActivityUIComponent component in _uiComponentsInScene)
            {
                component.RoundCompleteState_InHook(this);
            }
        }
        #endregion

        /// <summary>
        /// If true, creates and enables RoM assessment.
        /// Only checked on awake, so should not be used to dynamically decide on whether to enable RoM during execution.
        /// </summary>
        public virtual bool UseRomManager => false;

        /// <summary>
        /// UseRomManager is read on every access; while it is true, the manager is created on the
        /// first access and kept afterwards.
        /// </summary>
        [CanBeNull] public RomManager RomManager => 
            !UseRomManager 
                ? null 
                : _romManager ??= new RomManager();

        /// <summary>
        /// Read through ProgramManager on every use instead of being cached.
        /// </summary>
        private ModuleType ModuleType => ProgramManager.Instance.CurrentModule.Type;

        #region UI Components

        public ActivityMetricManager MetricManager { get; private set; }

        public InGameMessageSystem InGameMessageSystem => _messageSystem;

        public virtual bool CanShowMessages => true;

        /// <summary>
        /// Replaced on each ResetActivity and null until the first one.
        /// </summary>
        public TimerMessageManager TimerMessageManager { get; private set; }
        
        /// <summary>
        /// Replaced on each ResetActivity; its TimeGoal feeds both the ScoreManager and the
        /// partial-assessment padding in ReportProgressData.
        /// </summary>
        public ActivityTimer ActivityTimer { get; private set; }
        public ActivityVoiceChannel VoiceChannel { get; private set; }

        /// <summary>
        /// The most recently started controller, cleared when that controller is destroyed.
        /// </summary>
        public static BaseActivityController Current { get; private set; }

        private ActivityVoiceChannel CreateVoiceChannel(AudioController audioController)
        {
            // Adds a new non-looping, fully 2D AudioSource to the controller object for voice
            // prompts.
            var audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.playOnAwake = false;
            audioSource.loop = false;
            audioSource.spatialBlend = 0f;

            // With no controller or mixer, or no matching group, the source keeps its default
            // output.
            AudioMixer mixer = audioController != null ? audioController.Mixer : null;
            if (mixer != null)
            {
                AudioMixerGroup[] groups = mixer.FindMatchingGroups(VoiceMixerGroupName);
                if (groups.Length > 0)
                {
                    audioSource.outputAudioMixerGroup = groups[0];
                }
            }

            return new ActivityVoiceChannel(audioSource);
        }

        public SecondaryCategoryManager SecondaryCategoryManager { get; private set; }
        public ScoreManager ScoreManager { get; private set; }

        public ScoreAndTimeDisplay ScoreAndTimeDisplay => _scoreAndTimeDisplay;
     
        /// <summary>
        /// x is the points-per-minute target at challenge level 1 and y the target at level 10.
        /// </summary>
        protected virtual Vector2 DefaultScorePerMin => new Vector2(20, 40);
        
        public int GetDefaultScorePerMin(int challengeLevel)
        {
            // Maps level 1 to 10 onto 0 to 1. For example, level 5 gives 4/9 ≈ 0.444, and Lerp(20,
            // 40) gives 28.9, which rounds to 29. Mathf.Lerp clamps the factor, so the -1 used
            // when there is no level gives 20.
            float factor = (challengeLevel - 1f) / 9f; // between 0 and 1
            return Mathf.RoundToInt(Mathf.Lerp(DefaultScorePerMin.x, DefaultScorePerMin.y, factor));
        }

        [CanBeNull] protected IConfigProvider ConfigProvider { get; private set; }
        [CanBeNull] public Configs.ActivityLevel ActivityLevel { get; private set; }

        public SkeletonOverlayPosHelperOwner SkeletonOverlayPosHelper => _skeletalOverlayPosHelper;
        public TutorialVideoUI TutorialVideoDisplay => _tutorialVideoDisplay;
        
        
        public PauseScreenController PauseOverlay => _pauseOverlay;
        public OptionsMenuUI OptionsMenu => _optionsMenu;
        public TransitionScreenController TransitionOverlay => _transitionOverlay;
        

        public MoveNetUI CameraDisplay => _cameraDisplay;

        /// <summary>
        /// Starts the activity level.
        /// When the level is not configurable this just sets the difficulty level
        /// </summary>
        private void PrepareActivityLevel()
        {
            // The selected difficulty is looked up per module and per logged-in user type.
            ActivityLevel = CreateActivityLevel();
            var challengeLevel = SingletonC<ChallengeLevelManager>.Instance
                .GetChallengeLevelForModule(ModuleType)
                .GetSelectedDifficulty(GlobalBehaviours.Global.UserSettings.LoggedInUser.Type);

            // The difficulty comes from the logged-in user's type, so a user must be logged in
            // before Awake. A controller without a level (CreateActivityLevel gives null) has none to set.
            ActivityLevel?.SetDifficultyLevel(challengeLevel);
        }

        /// <summary>
        /// Called in ResetActivity after the new ActivityTimer exists, so the manager gets the
        /// current round's timer.
        /// </summary>
        protected virtual TimerMessageManager CreateMessageManager()
        {
            return new TimerMessageManager(this, ActivityTimer);
        }

        private SecondaryCategoryManager CreateSecondaryCategoryManager()
        {
            return new SecondaryCategoryManager(ModuleType);
        }


        #endregion

        #region Difficulty Settings

        private void OnConfigsChangedViaConfigButton()
        {
            // Reloading the active scene rebuilds this controller, so Awake recreates the level
            // and config provider from the changed settings.
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }

        #endregion
        
        #region Final Results
        
        /// <summary>
        /// Will be null if we're in the scene as a new game
        /// </summary>
        [CanBeNull] public EndOfGameUI EndOfGameScreen => _endOfGameScreen;
        [CanBeNull] public InitialCamera InitialCamera => _initialCamera;
        
        /// <summary>
        /// Write-only; it forwards to MetricManager, so it needs a metric manager, which
        /// SaveResults checks for first.
        /// </summary>
        public RPEValue RPE { set => MetricManager.RPE = value; }

        /// <summary>
        /// Called after finishing. It sets the RPE, computes score and final metrics, and then
        /// saves with the ResultType and badge list recorded by DoFinishActivityActions; non-admin
        /// users also pass the first-activity onboarding step.
        /// </summary>
        public void SaveResults(RPEValue rpe)
        {
            if (MetricManager == null)
            {
                Debug.Log("Null MetricManager, not saving results");
                return;
            }

            if (!ReportsToPatientHistory)
            {
                Debug.Log("Activity does not report to patient history, not saving results");
                return;
            }

            RPE = rpe;
            ReportGameResults();
            MetricManager.SaveResultsIfValid(ResultType, rpe, _badgeProgress);

            if (!Global.UserSettings.LoggedInUserIsAdmin)
            {
                OnboardingFunnel.Passed(OnboardingStep.FirstActivity, OnboardingOutcome.Completed);
            }
        }

        /// <summary>
        /// Report to progress data to the badge manager and the mountain manager
        /// </summary>
        private void ReportProgressData() 
        {
            // Without a metric manager the play time counts as zero.
            var playTime = MetricManager?.TimeElapsed ?? TimeSpan.Zero;
            
            // For assessments, we don't end if the individual restarts, so count the time as if playing is done
            if (ResultType == ResultType.IsPartialAssessment && playTime < ActivityTimer.TimeGoal)
            {
                playTime = ActivityTimer.TimeGoal;
            }

            ReportBadgeProgress(playTime);
            // the mountain requires an adjustment to the playTime for even doubles, so we can't overwrite playTime 
            ReportMountainProgress(playTime);
        }
        
        private void CheckSaveRoM()
        {
            // Does nothing when RoM assessment is off, because RomManager is then null.
            if (RomManager == null) return;
            RomManager.SaveRoM();
        }

        /// <summary>
        /// Report to badges the session results
        /// </summary>
        private void ReportBadgeProgress(TimeSpan playTime)
        {
            // The primary category depends on the patient's stance; secondary categories depend
            // only on the module.
            var patientStance = Global.UserSettings.Stance;
            var primaryCategory = BadgeVariables.GetPrimaryCategoryForModule(ModuleType, patientStance);
            var secondaryCategories = BadgeVariables.GetSecondaryCategoriesForModule(ModuleType);
            // A new list for each report, so reporting again replaces earlier progress.
            _badgeProgress = new List<BadgeProgress>();

            // Add primary category badge progress
            BadgeProgress primaryProgress = new BadgeProgress
            {
                Category = primaryCategory,
                TimeEarned = playTime
            };
            _badgeProgress.Add(primaryProgress);
            BadgeManager.Instance.ReportTimeEarned(primaryProgress);

            // Add secondary category badge progress
            foreach (var category in secondaryCategories)
            {
                // SecondaryCategoryManager is recreated on each reset, so this is only the time
                // tracked since the last reset.
                var categoryTime = SecondaryCategoryManager.GetTimeForCategory(category);
                BadgeProgress secondaryProgress = new BadgeProgress
                {
                    Category = category,
                    TimeEarned = categoryTime
                };
                _badgeProgress.Add(secondaryProgress);
                BadgeManager.Instance.ReportTimeEarned(secondaryProgress);
            }
        }

        /// <summary>
        /// Report to mountain manager the session results. Kick off mountain UI All So Long as we're not at the end of
        /// the last mountain. 
        /// </summary>
        private void ReportMountainProgress(TimeSpan playTime)
        {
            // Loads synchronously so the mountain state is present before it is read.
            MountainManager.Instance.LoadSync(); // give the mountain manager some extra time just to be safe

            // If the current mountain is already complete, no time is counted and no end-of-game
            // mountain content is set.
            var (historyResult, currentMountainState) = MountainManager.Instance.GetCurrentMountain();
            if (historyResult == MountainManager.GetMountainResult.Success && currentMountainState.CurrentState.IsComplete)
            {
                // Don't count time if mountain is complete
                return;
            }
            else
            {
                TimeSpan remainingTime = playTime;
                var endOfGameMountains = new List<EndOfGameMountainInfo>();
                // Each pass climbs and gets the leftover time through remainingTime. When the
                // mountain completes, the leftover becomes playTime and the next mountain is
                // selected. The loop ends when no time is left or no mountain remains.
                while (remainingTime > TimeSpan.Zero)
                {
                    (MountainManager.GetMountainResult result, MountainStateAndData mountainAtClimb) =
                        MountainManager.Instance.ClimbMountain(playTime, true, out remainingTime);
                    
                    if (result == MountainManager.GetMountainResult.Error)
                    {
                        // An error throws out of DoFinishActivityActions, skipping CheckSaveRoM
                        // and the finish hook.
                        throw new Exception("Failed to get mountain result");
                    }
                    // One entry per climb, holding the time offered to the climb and the time left
                    // after it, for the end screen.
                    endOfGameMountains.Add(new EndOfGameMountainInfo(mountainAtClimb, playTime, remainingTime));
                    if (mountainAtClimb.CurrentState.IsComplete)
                    {
                        playTime = remainingTime;
                        var (result2, _) = MountainManager.Instance.ProgressToNextMountain();
                        // With no mountain left, the end screen is marked as showing the final
                        // mountain and the leftover time is dropped.
                        if (result2 == MountainManager.GetMountainResult.NoValidMountainsRemaining)
                        {
                            // _endOfGameScreen is optional in the scene, so it can be null here.
                            if (_endOfGameScreen != null)
                                _endOfGameScreen.MountainUI.SetIsFinalAvailableMountain();
                            break;
                        }
                    }
                }
                
                // The collected climbs are handed to the end screen once, after the loop.
                if (_endOfGameScreen != null)
                    _endOfGameScreen.MountainUI.SetEndOfGameMountainContent(endOfGameMountains);
            }
        }

        private void ReportGameResults()
        {
            // Uses the ScoreManager created by ResetActivity, so a round must have been reset
            // first.
            MetricManager.SetScore(ScoreManager.CurrentScore, ScoreManager.FiveStarScore);
            MetricManager.CalculateFinalMetrics();
        }
        #endregion

        /// <summary>
        /// Called every in-game update. Override to track secondary categories
        /// that are not from the patient journey
        /// </summary>
        protected virtual void UpdateSecondaryCategories()
        {
        }

        #region Round Flow
        /// <summary>
        /// The normal completion path: the result is recorded as finished and the post-activity
        /// poll is flagged to show.
        /// </summary>
        public virtual void FinishActivity()
        {
            DoFinishActivityActions(ResultType.IsFinished);
            
            // Pop up the poll
            PostActivityPopupController.RoundFinishedFlag = true;
            if (AIAgentManager.Instance != null)
            {
                AIAgentManager.Instance.SetLastCompletedActivity(CompletedActivityName(), false);
            }
        }

        private string CompletedActivityName()
        {
            // Prefers the localized title; if it is missing or empty, falls back to the same
            // camel-case split used in Start.
            var activityKey = $"GameInfo/{ModuleType}Title";
            string activityTitle = LocalizationManager.GetTranslation(activityKey);
            if (!string.IsNullOrEmpty(activityTitle))
            {
                return activityTitle;
            }

            return Regex.Replace(ModuleType.ToString(), @"([a-z])([A-Z])", "$1 $2").Replace('_', ' ');
        }
        /// <summary>
        /// Used in methods like rw timeout, where the session should end regardless of state with the data collected so far.
        /// </summary>
        public virtual void EndActivityImmediately()
        {
            // In game and unfinished, it records a partial result. In game but finished, or on the
            // score screen (whose end screen is killed), it moves to the RPE quiz. In the RPE quiz
            // with a quiz present, the quiz is skipped. Any other state, including the RPE quiz
            // without a quiz component, goes to round complete.
            if (IsInGame)
            {
                if (!Finished)
                {
                    DoFinishActivityActions(ResultType.IsPartial);
                    if (AIAgentManager.Instance != null)
                    {
                        AIAgentManager.Instance.SetLastCompletedActivity(CompletedActivityName(), true);
                    }
                }
                else
                {
                    StateMachine.SetState(StateMachine.RPEQuizState);
                }
            }
            else if (IsOnScoreScreen)
            {
                if (EndOfGameScreen != null)
                {
                    EndOfGameScreen.Kill();
                }
                StateMachine.SetState(StateMachine.RPEQuizState);
            }
            else if (StateMachine.CurrentState == StateMachine.RPEQuizState && RPEQuiz != null)
                RPEQuiz.ForceSkipRPE();
                
            else
            {
                StateMachine.SetState(StateMachine.RoundCompleteState);
            }
        }
        
        /// <summary>
        /// A restart keeps sensors and sounds running. ResultType is set before reporting because
        /// ReportProgressData reads it to pad partial assessments.
        /// </summary>
        public void DoFinishActivityActions(ResultType resultType, bool restart = false)
        {
            if (restart == false)
            {
                SensorRelatedSettings.SetSensorStateAndSettings(false);
            }
            
            ResultType = resultType;
            Finished = true;
            if (restart == false)
            {
                SoundPlayer.StopAllSounds();
            }

            // Progress and RoM are reported only for activities that report to patient history;
            // the subclass hook runs either way.
            if (ReportsToPatientHistory)
            {
                ReportProgressData();
                CheckSaveRoM();
            }

            FinishActivityActions_Hook(resultType, restart);
        }


        /// <summary>
        /// Set false to disable progress reporting, valid scores etc.
        /// </summary>
        public virtual bool ReportsToPatientHistory => true;

        /// <summary>
        /// Allows for custom cleanup or result-related actions after finished generic work of data collection and saving is done.
        /// </summary>
        /// <param name="resultType">Indicates whether this is activity is partial, partialAssessment or is finished.</param>
        /// <param name="restart">Indicates whether this is a restart, in which case you should not e.g. kill your own coroutines 
        /// because they are needed again immediately.</param>
        protected virtual void FinishActivityActions_Hook(ResultType resultType, bool restart)
        {
            
        }

        public bool GetFinishedRound()
        {
            return Finished;
        }
        #endregion Round Flow

        #region Reset
        /// <summary>
        /// Rebuilds every per-round object in dependency order: metrics, then timer and secondary
        /// categories, then game objects and parameters, then the message and score managers, which
        /// need the new timer.
        /// </summary>
        public void ResetActivity(bool isStartOfRound)
        {
            // This is a heavy call, so only do it when needed
            // Things like subject 2 and doubles will fail because this command will make the random seed resets to 0 and 
            // alters the randomness of the challenges
            RandomSeedInitializer.InitRandomState();
            
            Finished = false;

            // Both values can be missing: levels is null without a config provider, and difficulty
            // is -1 without an ActivityLevel.
            var levels = ConfigProvider?.GetAllConfigs();
            var difficultyLevel = this.ActivityLevel?.GetDifficultyLevel() ?? -1;

            MetricManager = CreateMetricManager();
            MetricManager.InitializeData(levels, difficultyLevel);
            
            ActivityTimer = new ActivityTimer();
            SecondaryCategoryManager = CreateSecondaryCategoryManager();
            ResetGameObjects();
            
            LoadRoundParameters();
            ParametersLoaded = true;
            
            TimerMessageManager = CreateMessageManager();

            var scorePerMin = GetDefaultScorePerMin(difficultyLevel);
            ScoreManager = new ScoreManager(ModuleType, ActivityTimer.TimeGoal, scorePerMin, _messageSystem);
            // Each ScoreManager is new, so the score display is subscribed once per reset to the
            // current manager.
            ScoreManager.OnScoreIncreased += ScoreAndTimeDisplay.UpdateScoreDisplay;
            // isStartOfRound decides whether the restart overlay may appear.
            ResetComponents(isStartOfRound);
        }
        
        public void ResetAndRestart()
        {
            ResetActivity(false);
            // When already counting down, the countdown state is restarted explicitly before
            // SetState is called.
            if (StateMachine.CurrentState == StateMachine.CountdownState)
            {
                StateMachine.CountdownState.RestartState();
            }
            StateMachine.SetState(StateMachine.CountdownState);
        }

        private void OnResume()
        {
            // On resume the position helper is shown only in the main play state.
            if (StateMachine.CurrentState == StateMachine.InGameState)
            {
                SkeletonOverlayPosHelper.ShowPositionHelperActions();
            }
        }
        #endregion

        #region SetUp
        public CountdownManager CountdownManager => _countdownManager;
        public TransitionScreenController TransitionScreen => _transitionScreen;
        [CanBeNull] public RPEQuiz RPEQuiz { get; private set; }
        
        // UI components that should be show for this activity
        // keeps track of which components can be hidden for an activity
        private ComponentListHelper.UIComponentList UIComponentsUsed { get; set; }

        // Don't hide the config button, it is null when it should not be shown
        [CanBeNull] private CustomizeConfigButton ConfigButton { get; set; }

        /// <summary>
        /// Matches exact runtime types only, so subclasses of these components are ignored; if
        /// several match, the last one in the array wins.
        /// </summary>
        private void SetUpComponents()
        {
            foreach (var component in _uiComponentsInScene)
            {
                var type = component.GetType();
                if (type == typeof(CustomizeConfigButton))
                {
                    ConfigButton = (CustomizeConfigButton)component;
                    // The button gets the level and provider from Awake, and any config change
                    // reloads the scene.
                    ConfigButton.SetConfigProvider(ActivityLevel, ConfigProvider);
                    ConfigButton.OnConfigsChanged += OnConfigsChangedViaConfigButton;
                }
                
                if (type == typeof(RPEQuiz))
                {
                    RPEQuiz = (RPEQuiz)component;
                }
            }
        }

        private void ResetComponents(bool isStartOfRound)
        {
            if (_uiComponentsInScene.Length > 0)
            {
                foreach (var c in _uiComponentsInScene)
                {
                    c.ResetAll();
                }
            }

            // The restart overlay appears only on a mid-round reset, and only when the module's
            // component list allows it.
            if (UIComponentsUsed.ShowRestartMessage && !isStartOfRound)
            {
                Singleton<RestartedOverlayController>.Instance.Show();
            }
        }

        private void UpdateComponents()
        {
            foreach (var component in _uiComponentsInScene)
            {
                component.UpdateComponent(this);
            }
        }
        #endregion
        
        #region Button Press

        /// <summary>
        /// The exit button uses the same path as a forced end, so its effect depends on the current
        /// state.
        /// </summary>
        protected override void OnExitButtonPressedEvent()
        {
            EndActivityImmediately();
        }
        
        #endregion
    }
}
