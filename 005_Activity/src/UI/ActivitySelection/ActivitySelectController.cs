using System;
using System.Linq;
using AIAgent;
using Assessment.FirstTimeAssessment;
using General;
using General.Attributes;
using General.Badges;
using General.Configuration;
using General.Debugging;
using General.JaltadorAnalytics;
using General.Save;
using GlobalBehaviours;
using InAppPurchase;
using SceneControllers;
using UI.Admin;
using UI.ActivitySelection.ExerciseOptions;
using UI.ActivitySelection.Leaderboard;
using UI.ActivitySelection.PlayScreen;
using UI.ActivitySelection.UserPanel;
using UI.General;
using UI.PreActivity;
using UI.HomeScreen.Panels;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;
using Globals = General.Globals;

namespace UI.ActivitySelection
{
    public class ActivitySelectController : SceneControllers.MonoBehaviourSceneController
    {
        [SerializeField] private ActivitySelectPanel _selectPanel;

        public static ActivitySelectMenuState StartingMenuState = ActivitySelectMenuState.HomeScreen; // default to home screen
        public static ActivitySelectMenuState CurrentMenuState
        {
            get;
            set;
        }
        
        [SerializeField] private ActivityDataList _dataList;
        [SerializeField] private ConfirmQuitScreen _quitScreen;
        [SerializeField] private AssessmentPrompt _assessmentPrompt;
        [SerializeField] private AssessmentPromptMandatory _assessmentPromptMandatory;

        [SerializeField] private GameObject _homeScreenRoot;
        [SerializeField] private GameObject _playScreenRoot;
        [SerializeField] private GameObject _monthlyRecapRoot;

        [SerializeField] private Button _adminUserSelectButton;
        [SerializeField] private Button _inviteClientButton;
        [SerializeField] private Button _resendClientInviteButton;
        [SerializeField] private Button _playScreenHomeButton;

        [SerializeField] private UsernameButton _usernameButtonPrefab;
        private UsernameButton _usernameButton;
        [SerializeField] private AccountSettings _accountSettings;
        [SerializeField] private PreActivityPopup _preActivityPopup;
        [SerializeField] private EnableIndependentAccess _inviteClientPopup;
        [SerializeField] private RemoteSyncModal _syncingRemoteDataModal;
        [SerializeField] private SubscriptionPanel _subscriptionPanel;
        [SerializeField] private PainRatingPopup _painRatingPopup;

        [FindInScene(Mode = FindInSceneAttributeMode.Optional)]
        private LeaderboardFlowController _leaderboardFlow;

        private AssessmentSaveData _assessmentSaveData;
        private UserAppStateSaveData _userAppStateSaveData;

        // Voice actions for leaving the app, registered with this scene's menus.
        private AIAgentCapability _goToSleepCapability;
        private AIAgentCapability _closeAppCapability;
        // Tells the model what the browse screen is while the play screen is shown.
        private AIAgentAppContext _browseScreenContext;

        // The GlobalButtonSet's Home button does not know a scene's menus exist, so this scene
        // installs its own answers for whether Home is available and what it does.
        private System.Func<bool> _installedHomeAvailableHook;
        private System.Action _installedGoHomeHook;

        // Registered once for the life of the scene.
        private AIAgentCapability _openHomeScreenCapability;
        // What the user asks about their record is answered from the home screen's own counts, so the
        // two always agree.
        private AIAgentCapability _fetchProgressCapability;
        private AIAgentCapability _fetchDayCapability;
        private AIAgentCapability _fetchMovementCapability;
        private AIAgentCapability _fetchMonthCapability;

        private AIAgentCapability _freePlayCapability;
        private AIAgentCapability _exerciseOptionsCapability;

        // Found rather than Inspector-wired - cached so the scene scan runs once per find and not on
        // every call.
        private HomeScreenAIContext _homeAIContext;
        private HomeScreenAIContext HomeAIContext
        {
            get
            {
                // Unity's overloaded null check also treats a destroyed object as null, so a stale
                // reference triggers a fresh scene scan.
                if (_homeAIContext != null)
                {
                    return _homeAIContext;
                }
                // Null is not cached, so every access repeats the scan while no such object
                // exists.
                return _homeAIContext = FindAnyObjectByType<HomeScreenAIContext>(FindObjectsInactive.Include);
            }
        }

        private HomeScreenRootPanel _homeRootPanel;
        private HomeScreenRootPanel HomeRootPanel
        {
            get
            {
                if (_homeRootPanel != null)
                {
                    return _homeRootPanel;
                }
                return _homeRootPanel = FindAnyObjectByType<HomeScreenRootPanel>(FindObjectsInactive.Include);
            }
        }

        // Cached; resolved to the menu variant that matches the current range-of-motion setting.
        private ExerciseOptionsMenu _exerciseOptionsMenu;
        private ExerciseOptionsMenu ExerciseOptions
        {
            get
            {
                if (_exerciseOptionsMenu != null)
                {
                    return _exerciseOptionsMenu;
                }
                return _exerciseOptionsMenu = ResolveExerciseOptionsMenu();
            }
        }

        /// Finds the one menu variant that should be used right now: the one whose range-of-motion
        /// controls match DebugUtils.LowRomEnabled. Inactive instances are included, since the
        /// variant not in use is expected to be inactive.
        private static ExerciseOptionsMenu ResolveExerciseOptionsMenu()
        {
            ExerciseOptionsMenu[] menus = UnityEngine.Object.FindObjectsByType<ExerciseOptionsMenu>(
                FindObjectsInactive.Include, FindObjectsSortMode.None);
            if (menus == null || menus.Length == 0)
            {
                return null;
            }

            foreach (ExerciseOptionsMenu menu in menus)
            {
                // Returns the first match; if both variants agree with the setting, which one is
                // chosen follows the unsorted find order.
                if (menu.HasRangeOfMotionControls == DebugUtils.LowRomEnabled)
                {
                    return menu;
                }
            }

            // No variant matches - the scene is set up wrong, and the fallback may be the dormant
            // prefab.
            Debug.LogError("[ExerciseOptions] No menu variant matches LowRomEnabled=" +
                $"{DebugUtils.LowRomEnabled} among {menus.Length} instance(s) — " +
                "falling back to the first, which may be the dormant prefab.");
            // Returning any instance rather than null keeps the voice action and menu switch
            // working at the cost of possibly opening the wrong variant.
            return menus[0];
        }
        
        protected override void Start()                    
        {
        	base.Start();

            // Cleared on entry so settings overridden for a previous session do not leak into this
            // menu.
            GlobalBehaviours.Global.UserSettings.ClearSessionOverrides();

            _assessmentSaveData = new AssessmentSaveData();
            _userAppStateSaveData = new UserAppStateSaveData();
            
            _usernameButton = Globals.Singleton<GlobalButtonSet>.Instance.InstantiateSceneButton<UsernameButton>(_usernameButtonPrefab);
            _usernameButton.EnableSettingsButton(OnSettingsButtonClick);
            _usernameButton.EnableAssessmentButton(OnAssessmentButtonClick);
            _usernameButton.EnableRecordPainButton(OnRecordPainButtonClick);
            _usernameButton.EnableCameraBasicsButton(OnCameraBasicsButtonClick);

            _playScreenHomeButton.onClick.AddListener(ShowHomeMenu);
            // The leaderboard flow sits where a game is about to be chosen, so it stands in for the
            // game and the game's pre-activity screen comes after.
            if (_leaderboardFlow != null)
            {
                // Leaves the leaderboard flow calling back into GoToPreActivitySetup; its
                // interception check then decides whether to wait.
                _leaderboardFlow.LaunchActivity = GoToPreActivitySetup;
            }

            _installedHomeAvailableHook = IsHomeReachable;
            _installedGoHomeHook = () => EnsureHomeMenu();
            // Static hooks, so the last scene to install its own wins and OnDestroy only clears
            // these exact instances.
            HomeAndExitButton.SceneHomeAvailable = _installedHomeAvailableHook;
            HomeAndExitButton.SceneGoHome = _installedGoHomeHook;
            // The instances already exist by the time Start runs, so the bar has to be told its
            // answers have changed.
            HomeAndExitButton.NotifySceneStateChanged();

            // The null guard means a second Start on the same instance never registers the
            // capability twice; OnDestroy clears each field so a fresh scene registers again.
            if (_openHomeScreenCapability == null)
            {
                _openHomeScreenCapability = Globals.Singleton<AIAgentManager>.Instance.AddAIFunctionality(
                    "open_home_screen",
                    "Opens one place on the home screen. Destinations: " +
                    string.Join(", ", HomeRouteNames.Keys) +
                    ". Works from anywhere in the menus - it returns home first if needed.",
                    OpenHomeScreen);
            }
            // Applied unconditionally rather than only on registration, as the rest of these are.
            if (_openHomeScreenCapability != null)
            {
                _openHomeScreenCapability.HideWhenPopupOpen = true;
                _openHomeScreenCapability.ContextChanging = true;
            }

            if (_fetchProgressCapability == null)
            {
                _fetchProgressCapability = Globals.Singleton<AIAgentManager>.Instance.AddAIFunctionality(
                    "fetch_progress_info",
                    "Looks up the user's own exercise record - the week day by " +
                    "day, their totals and runs, this month's badges and the " +
                    "movements behind them, the climb, and past months. Call it " +
                    "before answering any question about what they have done. Topics: " +
                    string.Join(", ", HomeProgressReport.TopicKeys) + ".",
                    FetchProgressInfo);
            }
            if (_fetchProgressCapability != null)
            {
                _fetchProgressCapability.ContextChanging = true;
            }

            if (_fetchDayCapability == null)
            {
                _fetchDayCapability = Globals.Singleton<AIAgentManager>.Instance.AddAIFunctionality(
                    "fetch_day_info",
                    "Looks up ONE named day in the user's record - what they did " +
                    "on a specific date. Pass the date as YYYY-MM-DD. Use it whenever " +
                    "the user names a day rather than a span - including a movement on " +
                    "that day (\"side steps yesterday\"), since it carries each movement " +
                    "done that day. Shows the day on screen: this " +
                    "week's circles, or the calendar on its month.",
                    FetchDayInfo);
            }
            if (_fetchDayCapability != null)
            {
                _fetchDayCapability.ContextChanging = true;
            }

            if (_fetchMovementCapability == null)
            {
                _fetchMovementCapability = Globals.Singleton<AIAgentManager>.Instance.AddAIFunctionality(
                    "fetch_movement_info",
                    "Looks up ONE movement the user named - squats, knee raises, " +
                    "weight shifts, side steps and so on. Pass their own words for " +
                    "it. Gives today through all time plus this year month by month, " +
                    "and opens that movement's graph. For a movement on one named " +
                    "day, use fetch_day_info.",
                    FetchMovementInfo);
            }
            if (_fetchMovementCapability != null)
            {
                _fetchMovementCapability.ContextChanging = true;
            }

            if (_fetchMonthCapability == null)
            {
                _fetchMonthCapability = Globals.Singleton<AIAgentManager>.Instance.AddAIFunctionality(
                    "fetch_month_info",
                    "Looks up ONE named month in the user's record - days played " +
                    "and minutes. Pass the month as YYYY-MM. Use it whenever the " +
                    "user names a month (\"in September\", \"last month\"). Opens the calendar on that month.",
                    FetchMonthInfo);
            }
            if (_fetchMonthCapability != null)
            {
                _fetchMonthCapability.ContextChanging = true;
            }
            if (_freePlayCapability == null)
            {
                _freePlayCapability = Globals.Singleton<AIAgentManager>.Instance.AddAIFunctionality(
                    "free_play",
                    string.Empty,
                    (_) => HandleAIFreePlay());
            }
            if (_freePlayCapability != null)
            {
                _freePlayCapability.HideWhenPopupOpen = true;
                _freePlayCapability.ContextChanging = true;
            }
            // Availability depends on the menu state and the pre-activity popup, both of which
            // raise SceneStateChanged, so it is re-evaluated each time the bar is notified.
            HomeAndExitButton.SceneStateChanged += UpdateFreePlayAvailability;
            // Run once now since no state change has fired yet for this scene.
            UpdateFreePlayAvailability();

            if (_exerciseOptionsCapability == null)
            {
                _exerciseOptionsCapability = Globals.Singleton<AIAgentManager>.Instance.AddAIFunctionality(
                    "open_exercise_options",
                    "Opens the Exercise Options menu, where the user's default stance and playing side are set. Do not list the menu's contents as you open it — builds differ in which settings they show.",
                    (_) => ExerciseOptions?.OpenMenu());
            }
            if (_exerciseOptionsCapability != null)
            {
                _exerciseOptionsCapability.ContextChanging = true;
                _exerciseOptionsCapability.HideWhenPopupOpen = true;
            }
            
            _accountSettings.OnClose += () =>
            {
                _usernameButton.gameObject.SetActive(true);
                HomeAndExitButton.NotifySceneStateChanged();
            };
            _preActivityPopup.OnStart += GoToActivityAndCheckForAssessmentPrompt;
            _preActivityPopup.OnGoToAssessment += GoToAssessmentFromPopup;
            _assessmentPromptMandatory.OnGoToAssessment += GoToAssessmentFromPopup;
            _assessmentPromptMandatory.OnDeclineMandatory += HandleMandatoryAssessmentDeclined;
            _assessmentPrompt.OnGoToAssessmentRequest += () => GoToAssessment(AssessmentMode.FirstTime, CurrentMenuState);
            _assessmentPrompt.SkipAssessmentClicked += () =>
            {
                OnboardingFunnel.Bypass(OnboardingStep.Personalize, OnboardingStep.Questionnaire);
                Globals.Singleton<SceneFlowManager>.Instance.GoToActivity();
            };

            _assessmentPrompt.Close();
            
            Globals.Singleton<GlobalBehaviour>.Instance.DebugHelper.OnEnableInfoModeChanged += HandleDebugModeChanged;
            Globals.Singleton<GlobalBehaviour>.Instance.IAPManager.OnSubscriptionDetailsChange += HandleSubscriptionDetailsChange;

            Globals.Singleton<GlobalBehaviour>.Instance.IAPManager.Store.Preload();

            // Show the sync modal while a remote-data sync is running, and hide it once it finishes.
            GlobalBehaviours.Global.SyncedUserSaveData.OnRemoteDataSyncing += HandleRemoteDataSyncing;
            GlobalBehaviours.Global.UserSettings.PlayingUserDataChangedEvent += HandleStanceOrArmSideChanged;

            // A sync may already be in flight on arrival; show the modal for it too.
            if (GlobalBehaviours.Global.SyncedUserSaveData.LoadingRemoteSaveData)
            {
                HandleRemoteDataSyncing(SyncStatus.Started);
            }

            RegisterActivityAICapabilities();
            RegisterExitAICapabilities();
            
            if (GlobalBehaviours.Global.UserSettings.LoggedInUserIsAdmin)
            {
                _adminUserSelectButton.onClick.AddListener(AdminChangeUser);
                _inviteClientButton.onClick.AddListener(_inviteClientPopup.Open);
                    
                var playingUser = GlobalBehaviours.Global.UserSettings.PlayingUser;
                
                // The invite button is offered only when the admin is acting for another user
                // whose account has none of the delete, edit or resend permissions; the success
                // handler is subscribed only in that case.
                if (!(playingUser.CanDeleteAccount || playingUser.CanEditCredentials || playingUser.CanResendInvite) && !GlobalBehaviours.Global.UserSettings.PlayingUserIsLoggedInUser)
                {
                    _inviteClientPopup.OnSuccessfulInvitation += InviteClientPopupOnSuccessfulInvitation;
                    _inviteClientButton.gameObject.SetActive(true);
                }
                else
                {
                    _inviteClientButton.gameObject.SetActive(false);
                }

                // Nothing here hides the resend button, so it keeps whatever active state the
                // scene gave it unless this branch turns it on.
                if (playingUser.CanResendInvite && !GlobalBehaviours.Global.UserSettings.PlayingUserIsLoggedInUser)
                {
                    _resendClientInviteButton.gameObject.SetActive(true);
                }
            }
            
            // Last, so every hook, capability and popup listener is in place before the first menu
            // switch raises state changes.
            SetActiveMenu(StartingMenuState);
        }

        private void InviteClientPopupOnSuccessfulInvitation()
        {
            _resendClientInviteButton.gameObject.SetActive(true);
            _inviteClientButton.gameObject.SetActive(false);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Only unhook our own - the bar outlives this scene and another scene may already
            // have installed its own answer by the time this one lets go.
            if (HomeAndExitButton.SceneHomeAvailable == _installedHomeAvailableHook)
            {
                HomeAndExitButton.SceneHomeAvailable = null;
            }
            if (HomeAndExitButton.SceneGoHome == _installedGoHomeHook)
            {
                HomeAndExitButton.SceneGoHome = null;
            }
            // Must be removed here because the event is static and would otherwise keep calling
            // into this destroyed controller.
            HomeAndExitButton.SceneStateChanged -= UpdateFreePlayAvailability;
            // The manager can already be torn down by the time this scene is destroyed.
            if (Globals.Singleton<AIAgentManager>.Instance != null)
            {
                if (_freePlayCapability != null)
                {
                    Globals.Singleton<AIAgentManager>.Instance.RemoveAIFunctionality(_freePlayCapability);
                    _freePlayCapability = null;
                }
                if (_exerciseOptionsCapability != null)
                {
                    Globals.Singleton<AIAgentManager>.Instance.RemoveAIFunctionality(_exerciseOptionsCapability);
                    _exerciseOptionsCapability = null;
                }
                if (_openHomeScreenCapability != null)
                {
                    Globals.Singleton<AIAgentManager>.Instance.RemoveAIFunctionality(_openHomeScreenCapability);
                    _openHomeScreenCapability = null;
                }
                if (_fetchProgressCapability != null)
                {
                    Globals.Singleton<AIAgentManager>.Instance.RemoveAIFunctionality(_fetchProgressCapability);
                    _fetchProgressCapability = null;
                }
                if (_fetchDayCapability != null)
                {
                    Globals.Singleton<AIAgentManager>.Instance.RemoveAIFunctionality(_fetchDayCapability);
                    _fetchDayCapability = null;
                }
                if (_fetchMovementCapability != null)
                {
                    Globals.Singleton<AIAgentManager>.Instance.RemoveAIFunctionality(_fetchMovementCapability);
                    _fetchMovementCapability = null;
                }
                if (_fetchMonthCapability != null)
                {
                    Globals.Singleton<AIAgentManager>.Instance.RemoveAIFunctionality(_fetchMonthCapability);
                    _fetchMonthCapability = null;
                }
            }

            // The registrar is static and called without a manager check, unlike the capabilities
            // above.
            AIActivityCapabilityRegistrar.Unregister();
            UnregisterExitAICapabilities();
            
            if (_browseScreenContext != null && Globals.Singleton<AIAgentManager>.Instance != null)
            {
                Globals.Singleton<AIAgentManager>.Instance.RemoveAIAppContext(_browseScreenContext);
                _browseScreenContext = null;
            }

            if (Global.HasUserSettings)
            {
                GlobalBehaviours.Global.SyncedUserSaveData.OnRemoteDataSyncing -= HandleRemoteDataSyncing;
                GlobalBehaviours.Global.UserSettings.PlayingUserDataChangedEvent -= HandleStanceOrArmSideChanged;
            }

            if (Globals.Singleton<GlobalBehaviour>.Instance != null)
            {
                Globals.Singleton<GlobalBehaviour>.Instance.DebugHelper.OnEnableInfoModeChanged -= HandleDebugModeChanged;
                Globals.Singleton<GlobalBehaviour>.Instance.IAPManager.OnSubscriptionDetailsChange -= HandleSubscriptionDetailsChange;
                Globals.Singleton<GlobalBehaviour>.Instance.IAPManager.Store.Close();
            }
            
            // Log current time spent on the menu. The analytics singleton can already be torn down.
            Globals.Singleton<AnalyticsManager>.Instance?.StopTimer($"{CurrentMenuState.ToString()}");
        }
            
        private void AdminChangeUser()
        {
            GlobalBehaviours.Global.UserSettings.SetPlayingUserToBeSameAsLoggedInUser();
            
            Globals.Singleton<SceneFlowManager>.Instance.GoToAdminScreen(true);
        }
        
        // --- Menu Navigation ---
        private void SetActiveMenu(ActivitySelectMenuState state)
        {
            // Overlays are closed only on an actual switch; re-entering the same menu leaves any
            // open popup where it is.
            if (CurrentMenuState != state)
            {
                // Close any prompt or overlay that is open before switching menus
                if (_preActivityPopup != null && _preActivityPopup.IsOpen)
                {
                    // Closed with no continuation here; the menu roots are toggled immediately
                    // below without waiting for the popup's close to finish.
                    _preActivityPopup.CloseThen(null);
                }

                if (_accountSettings != null && _accountSettings.IsOpen)
                {
                    _accountSettings.Close();
                }

                if (ExerciseOptions != null && ExerciseOptions.IsOpen)
                {
                    ExerciseOptions.CloseWithoutSaving();
                }
            }

            _usernameButton.gameObject.SetActive(state == ActivitySelectMenuState.HomeScreen);
            _homeScreenRoot.SetActive(state == ActivitySelectMenuState.HomeScreen);
            // Reaching the home screen as a non-admin user closes the onboarding funnel's home step.
            if (state == ActivitySelectMenuState.HomeScreen && !GlobalBehaviours.Global.UserSettings.LoggedInUserIsAdmin)
            {
                OnboardingFunnel.Bypass(OnboardingStep.CameraBasics, OnboardingStep.CameraBasics);
                OnboardingFunnel.Passed(OnboardingStep.HomeReached, OnboardingOutcome.Completed);
            }

            _playScreenRoot.SetActive(state == ActivitySelectMenuState.PlayScreen);
            _monthlyRecapRoot.SetActive(state == ActivitySelectMenuState.MonthlyRecap);
            UpdateBrowseScreenAIContext(state);
            
            // Checked before CurrentMenuState is overwritten below, so the timer stopped is the
            // one for the menu being left. On the very first call the state still holds whatever
            // the last scene left in the static, and the timer for the new state is restarted even
            // when the state does not change.
            if(!CurrentMenuState.Equals(state))
                Globals.Singleton<AnalyticsManager>.Instance.StopTimer(CurrentMenuState.ToString());
            
            Globals.Singleton<AnalyticsManager>.Instance.StartTimer(state.ToString());

            // Must come before the panel update below, which only prepares on the play screen.
            CurrentMenuState = state;
            HomeAndExitButton.NotifySceneStateChanged();
            UpdateSelectPanel(FirstTimeAssessmentController.PlayScreenSelectedModule);
        }

        // --- Home and exit, for the GlobalButtonSet's Home button ---
        /// Whether Home has anything to do. Off the home screen it always leads back there; on the
        /// home screen only an overlay or popup open over it gives Home something to close.
        private bool IsHomeReachable()
        {
            if (CurrentMenuState != ActivitySelectMenuState.HomeScreen)
                return true;

            if ((_preActivityPopup != null && _preActivityPopup.IsOpen) ||
                (_accountSettings != null && _accountSettings.IsOpen))
            {
                return true;
            }

            // An AI popup counts only while the manager exists; a missing manager means no popup
            // can be open.
            return Globals.Singleton<AIAgentManager>.Instance != null &&
                   Globals.Singleton<AIAgentManager>.Instance.IsWidenedPopupOpen();
        }

        private void HandleAIFreePlay()
        {
            Globals.Singleton<AnalyticsManager>.Instance.SendButtonClickedEvent("Browse Exercises");
            BrowseAllGamesClosingPopup();
        }

        /// Free play is offered only where it leads somewhere: not while the play screen is already
        /// showing without a popup over it, and not during the monthly recap.
        private void UpdateFreePlayAvailability()
        {
            if (_freePlayCapability == null)
            {
                return;
            }

            // The play screen with the pre-activity popup open still offers free play, because the
            // action closes that popup before showing the browse screen.
            bool playOpen = CurrentMenuState == ActivitySelectMenuState.PlayScreen &&
                (_preActivityPopup == null || !_preActivityPopup.IsOpen);
            var recapOpen = CurrentMenuState == ActivitySelectMenuState.MonthlyRecap;
            _freePlayCapability.Enabled = !playOpen && !recapOpen;
        }

        // --- Your progress, answered from the home screen's own counts ---
        /// Reports the figures and then shows the matching panel, so the answer can describe what
        /// just appeared.
        private void FetchProgressInfo(string topic)
        {
            var home = HomeAIContext;
            if (home == null)
            {
                Debug.LogError("[AIAgent] fetch_progress_info: no home screen in this scene to read the user's record from.");
            }

            Globals.Singleton<AIAgentManager>.Instance.StageProgressReport(
                home == null ? null : home.BuildProgressReport(topic));
            ShowWhatIsBeingAnswered(topic);
        }

        /// Pass what the USER said, not what it was matched to - the report names what was
        /// not recognised. For a recognised movement its statistics panel and graph are opened.
        private void FetchMovementInfo(string movement)
        {
            var home = HomeAIContext;
            if (home == null)
            {
                Debug.LogError("[AIAgent] fetch_movement_info: no home screen in this scene to read the user's record from.");
                // A null report is staged even here, so the agent is never left without a staged
                // result for this call.
                Globals.Singleton<AIAgentManager>.Instance.StageProgressReport(null);
                return;
            }

            HomeScreenAIContext.MovementLookup lookup = home.LookUpMovement(movement);
            Globals.Singleton<AIAgentManager>.Instance.StageProgressReport(lookup.Report);
            // An unrecognised movement gets only its report; no panel or graph is opened for it.
            if (!lookup.Recognised)
            {
                return;
            }

            // The route is built from the category name, so a category with no matching
            // destination simply skips navigation but still shows the movement.
            if (HomeRouteNames.TryParse(StatisticsDestinationFor(lookup.Category), out HomeRoute route))
            {
                HomeRootPanel?.Navigate(route);
            }
            home.ShowMovement(lookup);
        }

        /// The home screen destination that holds a badge category's statistics: the category's
        /// name, lower-cased, followed by "_statistics".
        public static string StatisticsDestinationFor(BadgeCategory category)
        {
            // For example a category named Balance gives "balance_statistics"; culture-invariant
            // lowering keeps this the same on every device locale.
            return category.ToString().ToLowerInvariant() + "_statistics";
        }

        /// Reports one named day and shows it on screen. A date that cannot be read is reported as
        /// such rather than answered for another day.
        private void FetchDayInfo(string date)
        {
            // The parse failure is staged as a message to the model so it asks the user instead of
            // inventing figures for a guessed date.
            if (!HomeProgressReport.TryParseDay(date, out System.DateTime day))
            {
                Debug.LogWarning($"[AIAgent] fetch_day_info: '{date}' is not a date this could read.");
                Globals.Singleton<AIAgentManager>.Instance.StageProgressReport(
                    "The day the user asked about could not be read. Ask them which date they mean. Do not guess at a date or invent figures for one.");
                return;
            }

            var home = HomeAIContext;
            if (home == null)
            {
                Debug.LogError("[AIAgent] fetch_day_info: no home screen in this scene to read the user's record from.");
            }

            // With no home screen, a null report is staged and nothing is shown; the
            // null-conditional on the next line skips ShowDay.
            Globals.Singleton<AIAgentManager>.Instance.StageProgressReport(
                home == null ? null : home.BuildDayReport(day));
            home?.ShowDay(day);
        }

        private void FetchMonthInfo(string value)
        {
            if (!HomeProgressReport.TryParseMonth(value, out System.DateTime month))
            {
                Debug.LogWarning($"[AIAgent] fetch_month_info: '{value}' is not a month this could read.");
                Globals.Singleton<AIAgentManager>.Instance.StageProgressReport(
                    "The month the user asked about could not be read. Ask them which month they mean. Do not guess at a month or invent figures for one.");
                return;
            }

            var home = HomeAIContext;
            if (home == null)
            {
                Debug.LogError("[AIAgent] fetch_month_info: no home screen in this scene to read the user's record from.");
            }

            Globals.Singleton<AIAgentManager>.Instance.StageProgressReport(
                home == null ? null : home.BuildMonthReport(month));
            // Shown after staging for the same reason as the day lookup.
            home?.ShowMonth(month);
        }

        /// Shows the home screen panel that matches the topic just looked up, using the same
        /// topic-to-route translation the report uses.
        private void ShowWhatIsBeingAnswered(string topic)
        {
            // A topic that has no route still gets its report from FetchProgressInfo; only the
            // on-screen change is skipped.
            if (!HomeProgressReport.TryRouteFor(HomeProgressReport.ParseTopic(topic), out var route))
            {
                // No panel of the home screen shows this topic.
                return;
            }

            // Pattern binds the cached panel once so the property is not re-scanned between the
            // check and the call.
            if (!(HomeRootPanel is { } home))
            {
                return;
            }
            home.Navigate(route);
        }

        /// The Home capability's action. Getting anywhere on the home screen means getting back to
        /// the home screen first, then choosing within it.
        private void OpenHomeScreen(string destination)
        {
            // An unknown destination still goes home rather than failing, so the action never
            // leaves the user stuck on an overlay.
            if (!HomeRouteNames.TryParse(destination, out HomeRoute route))
            {
                Debug.LogWarning($"[AIAgent] open_home_screen: '{destination}' is not one of the home screen's destinations " +
                    $"({string.Join(", ", HomeRouteNames.Keys)}). Going home without a route.");
                EnsureHomeMenu();
                return;
            }

            // Navigation waits for the return home, since the home root panel may be inactive
            // until SetActiveMenu turns it on.
            EnsureHomeMenu(() =>
            {
                var home = HomeRootPanel;
                if (home == null)
                {
                    Debug.LogError("[AIAgent] open_home_screen: the home screen has no root panel in this scene, so there is nowhere to navigate to.");
                    return;
                }

                home.Navigate(route);
            });
        }

        public void BrowseAllGamesClosingPopup()
        {
            // Close the choice popup before switching menus; the menu swap then happens in the callback
            if (_preActivityPopup != null && _preActivityPopup.IsOpen)
            {
                // The menu swap is deferred to the callback so the play screen is not shown while
                // the popup is still closing.
                _preActivityPopup.CloseThen(CheckAssessmentGoToPlayScreen);
                return;
            }

            CheckAssessmentGoToPlayScreen();
        }

        /// <summary>Closes the account settings, exercise options and pre-activity popup, returns to
        /// the home screen and only then runs <paramref name="then"/>, so it does not start while the
        /// popup's own close is still running.</summary>
        private void EnsureHomeMenu(System.Action then = null)
        {
            if (_accountSettings != null && _accountSettings.IsOpen)
            {
                _accountSettings.Close();
            }

            // Closed without saving, so an unconfirmed change in the options menu is dropped when
            // Home is reached this way.
            if (ExerciseOptions != null && ExerciseOptions.IsOpen)
            {
                ExerciseOptions.CloseWithoutSaving();
            }

            if (_preActivityPopup != null && _preActivityPopup.IsOpen)
            {
                _preActivityPopup.CloseThen(() =>
                {
                    // Rechecked inside the callback because the menu may have changed while the
                    // popup was closing.
                    if (CurrentMenuState != ActivitySelectMenuState.HomeScreen)
                    {
                        ShowHomeMenu();
                    }
                    then?.Invoke();
                });
                return;
            }

            if (CurrentMenuState != ActivitySelectMenuState.HomeScreen)
            {
                ShowHomeMenu();
            }
            then?.Invoke();
        }

        private void UpdateBrowseScreenAIContext(ActivitySelectMenuState state)
        {
            AIAgentManager agentManager = Globals.Singleton<AIAgentManager>.Instance;
            if (agentManager == null)
            {
                return;
            }

            // Only one browse context is kept at a time; entering the play screen again while one
            // exists does not add a second.
            if (state == ActivitySelectMenuState.PlayScreen)
            {
                if (_browseScreenContext == null)
                {
                    _browseScreenContext = agentManager.AddAIAppContext(
                        this,
                        AIScreenContext.BrowseActivities.AppContextTag);
                }
            }
            else if (_browseScreenContext != null)
            {
                agentManager.RemoveAIAppContext(_browseScreenContext);
                _browseScreenContext = null;
            }
        }

        private void ShowPlayMenu()
        {
            SetActiveMenu(ActivitySelectMenuState.PlayScreen);
        }
        
        public void ShowHomeMenu()
        {
            SetActiveMenu(ActivitySelectMenuState.HomeScreen);
        }

        public void ShowMonthlyRecap()
        {
            SetActiveMenu(ActivitySelectMenuState.MonthlyRecap);
        }

        public void CheckAssessmentGoToPlayScreen()
        {
            ShowPlayMenu();
        }

        private void GoToAssessmentFromPopup()
        {
            // A completed assessment is repeated; otherwise the first-time assessment is run.
            AssessmentMode mode = _assessmentSaveData.GetAssessmentComplete() 
                ? AssessmentMode.Repeat 
                : AssessmentMode.FirstTime;
            GoToAssessment(mode, CurrentMenuState);
        }

        private void GoToAssessment(AssessmentMode mode, ActivitySelectMenuState returnToMenuState)
        {
            FirstTimeAssessmentController.AssessmentMode = mode;

            FirstTimeAssessmentController.ReturnToMenuState = returnToMenuState;

            // Carry the currently selected play screen module so the assessment knows which game
            // the user was looking at.
            if (returnToMenuState == ActivitySelectMenuState.PlayScreen)
            {
                FirstTimeAssessmentController.PlayScreenSelectedModule = _selectPanel.PlayScreenSelectedActivity;
            }
            
            Globals.Singleton<SceneFlowManager>.Instance.GoToAssessment();
        }

        public void GoToActivityAndCheckForAssessmentPrompt()
        {
            // Admins skip the onboarding funnel and every assessment prompt.
            if (GlobalBehaviours.Global.UserSettings.LoggedInUserIsAdmin)
            {
                Globals.Singleton<SceneFlowManager>.Instance.GoToActivity();
                return;
            }

            // Steps handled elsewhere have to be passed through or the counts lose the shape of the
            // funnel.
            OnboardingFunnel.Bypass(OnboardingStep.FirstGreeting, OnboardingStep.VoicePrivacy);
            OnboardingFunnel.Passed(OnboardingStep.ActivityPicked, OnboardingOutcome.Completed);
            
            // A required but unfinished assessment blocks the game behind the mandatory prompt;
            // declining it clears the queued activity.
            if (GlobalBehaviours.Global.UserSettings.PlayingUser.InitialAssessmentRequired && !_assessmentSaveData.GetAssessmentComplete()) 
            {
                _assessmentPromptMandatory.Open();
            }
            else if (_assessmentPrompt.ShowAssessmentPromptOnActivitySelect())
            {
                // The optional prompt opens here; accepting it sends the user to the first-time
                // assessment, declining it goes on to the chosen game.
                _assessmentPrompt.Open();
            }
            else
            {
                // Going straight to a game skips the personalisation steps.
                OnboardingFunnel.Bypass(OnboardingStep.Personalize, OnboardingStep.Questionnaire);
                Globals.Singleton<SceneFlowManager>.Instance.GoToActivity();
            }
        }
        
        /// Declining the mandatory assessment drops the chosen activity and resumes timing the
        /// current menu.
        private void HandleMandatoryAssessmentDeclined()
        {
            Globals.Singleton<SceneFlowManager>.Instance.NextActivityData = null;
            // The menu timer is restarted because it was stopped when the activity was chosen, and
            // declining keeps the user on this menu.
            Globals.Singleton<AnalyticsManager>.Instance.StartTimer(CurrentMenuState.ToString());
        }
        
        /// Every play-screen start goes through the leaderboard flow first when it wants the game,
        /// which opens the pre-activity popup once the user is ready.
        public void GoToPreActivitySetup(ActivityTileData data)
        {
            // Any game with a leaderboard shows the leaderboards screen first; the helper opens the
            // choice popup once the user is ready. Anything else goes straight to that popup.
            if (_leaderboardFlow != null && _leaderboardFlow.TryInterceptLaunch(data, () => ShowPreActivityPopup(data)))
            {
                return;
            }

            ShowPreActivityPopup(data);
        }

        private void ShowPreActivityPopup(ActivityTileData data)
        {
            // The popup offers an assessment when one is due for repeat or has never been
            // completed.
            var shouldRepeatAssessment = _assessmentSaveData.ShouldRepeatAssessment() || !_assessmentSaveData.GetAssessmentComplete();
            _preActivityPopup.ShowPopupForActivity(data, shouldRepeatAssessment);
        }

        private void OnSettingsButtonClick()
        {
            _accountSettings.Open();
            _usernameButton.gameObject.SetActive(false);
            HomeAndExitButton.NotifySceneStateChanged();
        }
        
        public void OnAssessmentButtonClick()
        {
            // A fresh save-data instance is read here rather than the one made in Start.
            AssessmentSaveData assessmentSaveData = new AssessmentSaveData();
            AssessmentMode mode = assessmentSaveData.GetAssessmentComplete()
                ? AssessmentMode.Repeat
                : AssessmentMode.FirstTime;
            GoToAssessment(mode, CurrentMenuState);
        }
        
        private void OnCameraBasicsButtonClick()
        {
            GoToAssessment(AssessmentMode.CameraBasicsOnly, CurrentMenuState);
        }

        private void OnRecordPainButtonClick()
        {
            // Opens at zero with an empty note.
            _painRatingPopup.Show(0, "");
        }

        public void OpenSubscriptionPanel()
        {
            Globals.Singleton<GlobalBehaviour>.Instance.IAPManager.StartPurchaseFlow();
        }
        
        protected override void OnExitButtonPressedEvent()
        {
            OpenQuitConfirmation();
        }
        
        /// Saves the user's data and opens the quit prompt. Shared with the close-app voice action.
        private void OpenQuitConfirmation()
        {
            // Saved before the prompt opens so the data is stored even if the app is then closed
            // from the quit screen.
            GlobalBehaviours.Global.SyncedUserSaveData.SaveUserSaveData();
            _quitScreen.Open();
        }
        
        /// Go to sleep and close the app. Go to sleep runs at once; closing the app goes through the
        /// quit prompt.
        private void RegisterExitAICapabilities()
        {
            var manager = Globals.Singleton<AIAgentManager>.Instance;
            if (manager == null)
            {
                return;
            }

            // Added without a null-field guard, so each call to this method registers again; it is
            // called once from Start.
            _goToSleepCapability = manager.AddAIFunctionality(
                "go_to_sleep",
                string.Empty,
                (_) => manager.GoToSleep());
            if (_goToSleepCapability != null)
            {
                _goToSleepCapability.HideWhenPopupOpen = true;
            }

            // An app that cannot quit must not claim it can.
            if (global::General.Utilities.Platform.SupportsApplicationQuit)
            {
                _closeAppCapability = manager.AddAIFunctionality(
                    "close_app",
                    string.Empty,
                    (_) => OpenQuitConfirmation());
                if (_closeAppCapability != null)
                {
                    _closeAppCapability.HideWhenPopupOpen = true;
                    // Only the quit prompt responds; the agent stays silent for this action.
                    _closeAppCapability.SuppressTextResponse = true;
                }
            }
        }

        private void UnregisterExitAICapabilities()
        {
            var manager = Globals.Singleton<AIAgentManager>.Instance;
            if (manager == null)
            {
                return;
            }

            if (_goToSleepCapability != null)
            {
                manager.RemoveAIFunctionality(_goToSleepCapability);
                _goToSleepCapability = null;
            }
            if (_closeAppCapability != null)
            {
                manager.RemoveAIFunctionality(_closeAppCapability);
                _closeAppCapability = null;
            }
        }

        private void HandleDebugModeChanged(bool debugMode)
        {
            UpdateSelectPanel();
        }
        
        private void HandleSubscriptionDetailsChange()
        {
            UpdateSelectPanel();
            // Premium status may have changed, so the activity actions are rebuilt with the new
            // value.
            RegisterActivityAICapabilities();
        }
        
        /// Public so the popups that pick the user's play stance can refresh the panel and the
        /// voice actions when it changes.
        public void HandleStanceOrArmSideChanged()
        {
            UpdateSelectPanel();
            RegisterActivityAICapabilities();
        }

        /// Registers the voice actions for the activity list, reading the current premium status.
        private void RegisterActivityAICapabilities()
        {
            bool premiumEnabled = Globals.Singleton<GlobalBehaviour>.Instance.IAPManager.IsPremium;
            AIActivityCapabilityRegistrar.Register(_dataList, premiumEnabled, GoToPreActivitySetup);
        }

        /// Maps the remote-sync lifecycle onto the blocking "Syncing data…" modal: open on
        /// Started, close on any other status so the modal is never stranded.
        private void HandleRemoteDataSyncing(SyncStatus status)
        {
            Debug.Log($"[SaveData] HandleRemoteDataSyncing: {status}");
            // Any status other than Started closes the modal, so a failed or cancelled sync never
            // leaves it blocking the screen.
            if (status == SyncStatus.Started)
            {
                _syncingRemoteDataModal.Open();
            }
            if (status != SyncStatus.Started)
            {
                _syncingRemoteDataModal.Close();
            }
        }

        /// Rebuilds the play screen's panel when it is the current menu, then clears the module
        /// carried back from the assessment.
        private void UpdateSelectPanel(ModuleType selectedModule = ModuleType.None)
        {
            // Off the play screen nothing happens, so a carried module survives until the play
            // screen is next prepared.
            if (CurrentMenuState == ActivitySelectMenuState.PlayScreen)
            {
                _selectPanel.Prepare(_dataList, selectedModule);
                _usernameButton.HidePanel();
                // Cleared after use so returning to the play screen later does not reselect the
                // same module.
                FirstTimeAssessmentController.PlayScreenSelectedModule = ModuleType.None;
            }
        }
    }
}
