/*
 * Shows today's remaining daily-program activities on the home screen and wires the Start Program
 * and Free Play buttons, plus an AI agent capability that acts like Start Program. Start
 * subscribes to user-data changes, successful remote syncs and new play history, and each of these
 * leads to a full rebuild; OnDestroy removes those subscriptions. A rebuild destroys every object
 * the previous build instantiated and creates a fresh DailyProgramManager for the playing user's
 * saved stance. SetProgram then sets the button labels and either places the completion prefab or
 * lays out an up-next bar and the items. The first item in _programItems is the activity that
 * Start Program launches and the capability's hint names.
 */
using System.Collections.Generic;
using AIAgent;
using General;
using General.Attributes;
using General.Badges;
using General.Configuration;
using General.Globals;
using General.JaltadorAnalytics;
using General.PlayHistory;
using General.Save;
using I2.Loc;
using UI.ActivitySelection;
using UI.ActivitySelection.ActivityProgram;
using UnityEngine;
using UnityEngine.UI;
using Globals = General.Globals;

namespace UI.HomeScreen
{
    public class ProgramPanel : ValvotixMonoBehaviour
    {
        [FindInScene] private ActivitySelectController _controller;
        [SerializeField] private ActivityDataList _activityData;
        [SerializeField] private BadgeDataList _badgeData;
        [SerializeField] private Transform _programItemsRoot;
        [SerializeField] private ProgramItem _programItemPrefab;
        [SerializeField] private GameObject _upNextBarPrefab;
        [SerializeField] private GameObject _seperatorBarPrefab;
        [SerializeField] private GameObject _programCompletePrefab;
        /// <summary>
        /// These lists and the completion object record everything SetProgram instantiates, so the
        /// next rebuild can destroy it before building again.
        /// </summary>
        private List<ProgramItem> _programItems = new List<ProgramItem>();
        private List<GameObject> _additionalItems = new List<GameObject>();
        private GameObject _programCompleteObject;
        [SerializeField] private Button _startProgramButton;
        [SerializeField] private Button _freePlayButton;

        private const string StartProgramKey = "HomeScreen/Program/StartProgram";
        private const string ContinueProgramKey = "HomeScreen/Program/ContinueProgram";
        private const string BrowseExercisesKey = "HomeScreen/Program/BrowseExercises";

        /// <summary>Nominal duration of one daily program.</summary>
        public static readonly System.TimeSpan DefaultProgramDuration = System.TimeSpan.FromMinutes(5);

        /// <summary>
        /// The stance the current list was built with; CheckForStanceChange compares against it to
        /// skip rebuilds when other user data changes.
        /// </summary>
        private SimpleStance _currentStance;
        private AIAgentCapability _startProgramCapability;

        protected override void Start()
        {
            base.Start();
            _startProgramButton.onClick.AddListener(OnStartProgramButtonClicked);
            _freePlayButton.onClick.AddListener(OnFreePlayButtonClicked);
            GlobalBehaviours.Global.UserSettings.PlayingUserDataChangedEvent += CheckForStanceChange;
            GlobalBehaviours.Global.SyncedUserSaveData.OnRemoteDataSyncing += HandleRemoteDataSyncing;
            // The capability is added only when none is held yet; OnDestroy releases it.
            if (_startProgramCapability == null)
            {
                _startProgramCapability = Globals.Singleton<AIAgentManager>.Instance
                    .AddAIFunctionality("start_program", string.Empty, _ => OnStartProgramButtonClicked());
            }
            _startProgramCapability.HideWhenPopupOpen = true;
            _startProgramCapability.ContextChanging = true;
            // Builds once immediately, then again on every OnNewData from the play history.
            RegenerateProgramItems();
            Globals.Singleton<PlayHistoryManager>.Instance.OnNewData += RegenerateProgramItems;
        }

        private void OnDestroy()
        {
            // Each unsubscribe is guarded by a check that its source is still present, so teardown
            // does not touch a missing instance here.
            if (Globals.Singleton<AIAgentManager>.Instance != null && _startProgramCapability != null)
            {
                Globals.Singleton<AIAgentManager>.Instance.RemoveAIFunctionality(_startProgramCapability);
                _startProgramCapability = null;
            }
            // One HasUserSettings check guards both the user-settings and the synced-save
            // unsubscribes.
            if (GlobalBehaviours.Global.HasUserSettings)
            {
                GlobalBehaviours.Global.UserSettings.PlayingUserDataChangedEvent -= CheckForStanceChange;
                GlobalBehaviours.Global.SyncedUserSaveData.OnRemoteDataSyncing -= HandleRemoteDataSyncing;
            }
            if (Globals.Singleton<PlayHistoryManager>.Instance)
            {
                Globals.Singleton<PlayHistoryManager>.Instance.OnNewData -= RegenerateProgramItems;
            }
        }

        /// <summary>
        /// On first activation, OnEnable runs before Start, while the capability is still null, so
        /// its initial Enabled state is whatever AddAIFunctionality gave it. After that it follows
        /// the panel's active state.
        /// </summary>
        private void OnEnable()
        {
            if (_startProgramCapability != null)
            {
                _startProgramCapability.Enabled = true;
            }
        }

        private void OnDisable()
        {
            if (_startProgramCapability != null)
            {
                _startProgramCapability.Enabled = false;
            }
        }

        /// <summary>
        /// The lists are replaced rather than cleared, and every old object is queued for
        /// destruction before SetProgram instantiates the new ones under the same root.
        /// </summary>
        private void RegenerateProgramItems()
        {
            foreach (var item in _programItems)
            {
                Destroy(item.gameObject);
            }
            foreach (var item in _additionalItems)
            {
                Destroy(item);
            }
            _programItems = new List<ProgramItem>();
            _additionalItems = new List<GameObject>();
            if (_programCompleteObject != null)
            {
                Destroy(_programCompleteObject);
            }

            // The stance is read fresh on each rebuild and stored, which keeps
            // CheckForStanceChange in step with what is displayed.
            _currentStance = GlobalBehaviours.Global.UserSettings.PlayingUser.SavedStance;
            var programManager = new DailyProgramManager(_activityData, _currentStance);
            SetProgram(programManager);
        }

        private void HandleRemoteDataSyncing(SyncStatus status)
        {
            // Only a succeeded sync rebuilds; other statuses leave the current list untouched.
            if (status == SyncStatus.Succeeded)
            {
                RegenerateProgramItems();
            }
        }

        private void CheckForStanceChange()
        {
            if (GlobalBehaviours.Global.UserSettings.PlayingUser.SavedStance != _currentStance)
            {
                RegenerateProgramItems();
            }
        }

        private void SetProgram(DailyProgramManager programManager)
        {
            // The full program is used only for its count, which decides between the Start and
            // Continue labels.
            var fullProgram = programManager.GetAllActivitiesForToday();
            var remainingActivities = programManager.GetRemainingActivitiesForToday();
            SetButtonState(remainingActivities, fullProgram.Count);
            Globals.Singleton<AIAgentManager>.Instance.RegisterExercisePlanSource(_activityData);
            // With nothing remaining, no items are created. The hint therefore reports the program
            // complete, and Start Program falls through to Free Play.
            if (remainingActivities.Count == 0)
            {
                _programCompleteObject = Instantiate(_programCompletePrefab, _programItemsRoot);
                UpdateStartProgramCapabilityHint();
                return;
            }

            //Create Up Next bar
            _additionalItems.Add(Instantiate(_upNextBarPrefab, _programItemsRoot));

            // Three remaining activities produce, in this order under the root: the up-next bar,
            // the first item marked as next, a separator, then the other two items. A single
            // remaining activity gets no separator.
            for (int i = 0; i < remainingActivities.Count; i++)
            {
                var programItem = Instantiate(_programItemPrefab, _programItemsRoot);
                _programItems.Add(programItem);
                var data = _activityData.GetDataForModule(remainingActivities[i]);
                // The badge category depends on both the module and the stance the manager was
                // built with.
                var badgeCategory = BadgeVariables.GetPrimaryCategoryForModule(remainingActivities[i], programManager.Stance);

                programItem.SetContent(data, _badgeData.GetDataForCategory(badgeCategory), i == 0);

                //Create separator
                if (i == 0 && remainingActivities.Count > 1)
                {
                    _additionalItems.Add(Instantiate(_seperatorBarPrefab, _programItemsRoot));
                }
            }
            UpdateStartProgramCapabilityHint();
        }

        /// <summary>
        /// For example, with a full program of 4 and 4 remaining, the label is Start Program; with
        /// 2 remaining it is Continue Program. With 0 remaining, Free Play is hidden and the start
        /// button reads Browse Exercises.
        /// </summary>
        private void SetButtonState(List<ModuleType> program, int fullProgramCount)
        {
            //We show the "Free Play" button only when there are exercises left. Otherwise, display the "Start Program" button (it has an "Exploring exercises"
            //mode for the purpose of the completed program). This is for the convenience of the user. They have an in-between state of
            //FreePlay with a "Start Program" button.
            bool hasExercises = program.Count > 0;
            _freePlayButton.gameObject.SetActive(hasExercises);
            var startProgramLocTerm = program.Count == fullProgramCount ? StartProgramKey : ContinueProgramKey;
            // The label is set through the first Localize component found under the button, so a
            // language change re-words it.
            _startProgramButton.GetComponentInChildren<Localize>().Term = hasExercises ? startProgramLocTerm : BrowseExercisesKey;
        }

        private void UpdateStartProgramCapabilityHint()
        {
            if (_startProgramCapability == null)
            {
                return;
            }
            // The hint reads the same first item that OnStartProgramButtonClicked launches, so the
            // agent's description matches what the button does.
            if (_programItems.Count > 0)
            {
                var nextData = _programItems[0].Data;
                var nextName = nextData.DisplayName;
                var movement = nextData.MovementDescriptor;
                _startProgramCapability.AIHint = $"Next: {nextName}. Movement: {movement}.";
            }
            else
            {
                _startProgramCapability.AIHint = "Program complete for today.";
            }
        }

        /// <summary>
        /// With no items left, the start button acts as Free Play, which matches its Browse
        /// Exercises label.
        /// </summary>
        private void OnStartProgramButtonClicked()
        {
            if (_programItems.Count > 0)
            {
                Globals.Singleton<AnalyticsManager>.Instance.SendButtonClickedEvent("Start Program");
                _controller.GoToPreActivitySetup(_programItems[0].Data);
            }
            else
            {
                OnFreePlayButtonClicked();
            }
        }

        private void OnFreePlayButtonClicked()
        {
            Globals.Singleton<AnalyticsManager>.Instance.SendButtonClickedEvent("Browse Exercises");
            _controller.CheckAssessmentGoToPlayScreen();
        }
    }
}
