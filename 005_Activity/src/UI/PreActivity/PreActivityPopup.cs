/*
 * Runs a modal where the user picks stance, play side, duration and difficulty (or a strength
 * test) for one activity before it is launched, and mirrors those choices to the AI agent manager
 * as context text and callable capabilities. ShowPopupForActivity rebuilds the whole popup on each
 * call. It clears earlier AI registrations, regenerates the toggles, chooses which selector panels
 * show from the clinician flag and single-arm availability, then registers fresh AI data. Selector
 * and toggle change handlers refresh the AI context and hints. Start either goes to assessment or
 * starts the activity, writing choices into global settings and the scene flow manager before
 * closing.
 */
using AIAgent;
using General;
using General.ChallengeLevel;
using General.Configuration;
using General.Extensions;
using General.Globals;
using General.PlayHistory;
using GlobalBehaviours;
using I2.Loc;
using JetBrains.Annotations;
using Jaltador.Serializable;
using System;
using System.Collections.Generic;
using System.Linq;
using UI.ActivitySelection;
using UI.General.Modal;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UI.PreActivity
{
    /// <summary>
    /// Callers subscribe to OnStart and OnGoToAssessment to continue the flow after the popup has
    /// applied its settings.
    /// </summary>
    public class PreActivityPopup : ValvotixMonoBehaviour
    {
        [SerializeField] private Modal _modal;
        [SerializeField] private Localize _descriptorLocalizer;
        /// <summary>
        /// Which of the two stance selectors is in use is chosen by StanceSelector from
        /// PlaySideSelectorIsLeft.
        /// </summary>
        [SerializeField] private PreActivityPopupStanceSelector _stanceOnlySelector;
        [SerializeField] private PreActivityPopupStanceSelector _playSideStanceSelector;
        /// <summary>
        /// Left play-side selector is used for clinicians when the activity offers a play side; the
        /// right one is used for everyone else.
        /// </summary>
        [SerializeField] private PreActivityPopupPlayingSideSelector _playSideSelectorLeft;
        /// <summary>
        /// Placeholder shown when the right column would otherwise hold nothing.
        /// </summary>
        [SerializeField] private GameObject _emptyRightSide;
        [SerializeField] private GameObject _latestResultLayout;
        [SerializeField] private PreActivityPopupLatestResult _latestResult;
        [SerializeField] private PreActivityPopupPlayingSideSelector _playSideSelectorRight;
        [SerializeField] private ToggleGroup _durationToggleGroup;
        [SerializeField] private ToggleGroup _difficultyToggleGroup;
        [SerializeField] private PreActivityPopupToggleButton _toggleButtonPrefab;
        [SerializeField] private TMPro.TextMeshProUGUI _playToUnlockText;
        [SerializeField] private GameObject _strengthTestArea;
        [SerializeField] private PreActivityPopupStrengthTest _strengthTestToggle;
        [SerializeField] private Button _startButton;

        /// <summary>
        /// Not readonly because RegenerateDurationButtons replaces the list, while the difficulty
        /// list is cleared in place.
        /// </summary>
        private List<PreActivityPopupToggleButton> _durationToggles = new List<PreActivityPopupToggleButton>();
        private readonly List<PreActivityPopupToggleButton> _difficultyToggles = new List<PreActivityPopupToggleButton>();

        private ActivityTileData _selectedActivity;
        private AIAgentAppContext _aiPopupContext;
        private AIAgentCapability _aiDurationCapability;
        private AIAgentCapability _aiDifficultyCapability;
        private AIAgentCapability _aiClosePopupCapability;
        private AIAgentCapability _aiStartActivityCapability;

        /// <summary>
        /// True only for the Available single-arm state; every other state hides play-side
        /// selection and leaves the active playing side untouched on start.
        /// </summary>
        private bool UsePlaySide => _selectedActivity.AvailableInSingleArm == ActivityTileData
            .ActivitySingleArmState.Available;

        private bool IsClinician => Global.UserSettings.LoggedInUserIsAdmin;
        /// <summary>
        /// Clinicians get stance and play side together on the left; non-clinicians get play side
        /// on the right.
        /// </summary>
        private bool PlaySideSelectorIsLeft => IsClinician && UsePlaySide;

        private PreActivityPopupStanceSelector StanceSelector =>
            PlaySideSelectorIsLeft ? _playSideStanceSelector : _stanceOnlySelector;

        private PreActivityPopupPlayingSideSelector PlaySideSelector =>
            PlaySideSelectorIsLeft ? _playSideSelectorLeft : _playSideSelectorRight;

        /// <summary>
        /// Both casts assume a toggle in the group is on; with none on, GetFirstActiveToggle
        /// returns null and reading Value throws.
        /// </summary>
        private int SelectedDuration => ((PreActivityPopupToggleButton)_durationToggleGroup.GetFirstActiveToggle()).Value;
        private int SelectedDifficulty => ((PreActivityPopupToggleButton)_difficultyToggleGroup.GetFirstActiveToggle()).Value;

        /// <summary>
        /// These variants read the lists directly and yield 0 when nothing is on, so the AI text
        /// can be built at any point.
        /// </summary>
        private int SelectedDurationOrZero => _durationToggles.FirstOrDefault(t => t.isOn)?.Value ?? 0;

        private int SelectedDifficultyOrZero => _difficultyToggles.FirstOrDefault(t => t.isOn)?.Value ?? 0;

        /// <summary>
        /// Clinicians see the stance-specific movement descriptor, others the display name;
        /// SetTitleText makes the same choice for the visible title.
        /// </summary>
        private string AIActivityName => IsClinician
            ? _selectedActivity.GetMovementDescriptorKey(StanceSelector.GetSelectedStance()).GetLocalizedText()
            : _selectedActivity.DisplayNameKey.GetLocalizedText();

        public event Action OnStart;
        public event Action OnGoToAssessment;

        protected override void Awake()
        {
            base.Awake();

            _startButton.onClick.AddListener(HandleStart);
            _playSideStanceSelector.OnChange += HandleStanceChange;
            _stanceOnlySelector.OnChange += HandleStanceChange;
            _playSideSelectorLeft.OnChange += HandlePlaySideChange;
            _playSideSelectorRight.OnChange += HandlePlaySideChange;
            // The difficulty hint reports strength-test status, so flipping that toggle must
            // rebuild it.
            _strengthTestToggle.onValueChanged.AddListener(_ => UpdateDifficultyAICapabilities());
        }

        public bool IsOpen => _modal.gameObject.activeSelf;

        public void CloseThen(Action then)
        {
            _modal.CloseAndThen(then);
        }

        /// <summary>
        /// On first enable every capability field is still null, so only capabilities that already
        /// exist are switched on.
        /// </summary>
        private void OnEnable()
        {
            SetAICapabilitiesEnabled(true);
            HomeAndExitButton.NotifySceneStateChanged();
        }

        /// <summary>
        /// Disabling also removes every AI registration, so the next ShowPopupForActivity must
        /// recreate them.
        /// </summary>
        private void OnDisable()
        {
            SetAICapabilitiesEnabled(false);
            CleanupAIConfiguration();
            HomeAndExitButton.NotifySceneStateChanged();
        }

        /// <summary>
        /// On disable the close capability is released back to the manager instead of being
        /// disabled like the others.
        /// </summary>
        private void SetAICapabilitiesEnabled(bool enabled)
        {
            if (_aiDurationCapability != null)
            {
                _aiDurationCapability.Enabled = enabled;
            }

            if (_aiDifficultyCapability != null)
            {
                _aiDifficultyCapability.Enabled = enabled;
            }

            if (enabled)
            {
                if (_aiClosePopupCapability != null)
                {
                    _aiClosePopupCapability.Enabled = true;
                }
            }
            else
            {
                var aiAgentMgr = AIAgentManager.Instance;
                aiAgentMgr?.ReleaseAIFunctionality(_aiClosePopupCapability, this);
            }

            if (_aiStartActivityCapability != null)
            {
                _aiStartActivityCapability.Enabled = enabled;
            }
        }

        public void ShowPopupForActivity(ActivityTileData activityData, bool showStrengthTest)
        {
            // If already open, close first and re-enter from the close callback so setup always
            // runs on a closed modal.
            if (_modal.gameObject.activeSelf)
            {
                _modal.CloseAndThen(() => ShowPopupForActivity(activityData, showStrengthTest));
                return;
            }

            var aiAgentMgr = AIAgentManager.Instance;
            aiAgentMgr?.CloseCurrentPopup();

            _modal.Open();

            _selectedActivity = activityData;

            // Old registrations must go before the toggles are built, because building them
            // creates new duration and difficulty capabilities.
            CleanupAIConfiguration();
            CreateDifficultyButtons(activityData.Type);
            SetPreselectedDifficulty(activityData.Type);

            var playHistory = new PlayHistoryData(PlayHistoryManager.Instance);
            // A last session counts only with at least one minute of total time in the activity
            // and a stored result.
            var lastSession = GetLastSessionIfValid(playHistory, activityData.Type);
            SetRightSideContent(lastSession);
            // Strength test is offered only when the caller asks for it and there is no valid last
            // session.
            SetupStrengthTestButton(showStrengthTest && lastSession == null);
            
            // Example: a clinician on a play-side activity gets the left play-side selector and
            // neither of the other two; a non-clinician on the same activity gets the stance-only
            // selector plus the right play-side selector.
            _stanceOnlySelector.gameObject.SetActive(!PlaySideSelectorIsLeft);
            _playSideSelectorLeft.gameObject.SetActive(PlaySideSelectorIsLeft);
            _playSideSelectorRight.gameObject.SetActive(!IsClinician && UsePlaySide);
            _playToUnlockText.gameObject.SetActive(!IsClinician);

            StanceSelector.PrepareStanceSelectors(activityData);

            if (UsePlaySide)
            {
                PlaySideSelector.PrepareSideSelectors();
            }

            // While these toggles are built, RefreshAISettingsContext returns early because the
            // context was just removed, so the first context text is sent by SetupAIData.
            RegenerateDurationButtons(activityData.MaxDuration);

            SetTitleText();

            // Runs last so the context description reflects every selection made above.
            SetupAIData();
        }

        /// <summary>
        /// Stance changes retitle the popup because the clinician title depends on the selected
        /// stance.
        /// </summary>
        private void HandleStanceChange(SimpleStance a)
        {
            SetTitleText();
            RefreshAISettingsContext();
        }

        private void HandlePlaySideChange(Side a)
        {
            RefreshAISettingsContext();
        }

        private string BuildAIContextDescription()
        {
            var activityName = AIActivityName;
            var stance = StanceSelector.GetSelectedStance();
            var seatedAvailable = _selectedActivity.AvailableInSitting;
            // Null when the activity has no play side, which selects the "none" wording below.
            Side? arms = UsePlaySide ? PlaySideSelector.GetSelectedPlaySide() : null;
            return BuildSettingsForAI(activityName, stance, seatedAvailable, arms,
                SelectedDurationOrZero, SelectedDifficultyOrZero);
        }

        /// <summary>
        /// Example: stance Standing, no seated option, arms null, duration 5, difficulty 3 ends
        /// with "stance: Standing (this activity is standing only - it has no seated option), arms:
        /// none - this activity has no arm option, duration: 5 minutes, difficulty: 3."
        /// </summary>
        public static string BuildSettingsForAI(string activityName, SimpleStance stance, bool seatedAvailable,
            Side? arms, int duration, int difficulty)
        {
            var seated = seatedAvailable
                ? "a seated option is available for this activity"
                : "this activity is standing only - it has no seated option";
            var armsText = arms.HasValue
                ? $"{arms.Value} (Both, Left only and Right only are the options)"
                : "none - this activity has no arm option";

            return $"[Popup: Pre-Activity | {activityName}] Settings on this popup right now, which is what its own " +
                $"tools change and what the user sees (these are for THIS activity only, not the user's saved defaults) - " +
                $"stance: {stance} ({seated}), arms: {armsText}, duration: {duration} minutes, difficulty: {difficulty}.";
        }

        private void RefreshAISettingsContext()
        {
            // Skips until a context exists, a manager exists (Unity object truth test) and an
            // activity has been chosen.
            if (_aiPopupContext == null || !AIAgentManager.Instance || _selectedActivity == null)
            {
                return;
            }

            AIAgentManager.Instance.UpdateAIAppContext(_aiPopupContext, BuildAIContextDescription());
        }

        private void SetTitleText()
        {
            _descriptorLocalizer.Term = IsClinician
                ? _selectedActivity.GetMovementDescriptorKey(StanceSelector.GetSelectedStance())
                : _selectedActivity.DisplayNameKey;
        }

        private void CreateDifficultyButtons(ModuleType moduleType)
        {
            _difficultyToggles.Clear();

            // Destroy is deferred to the end of the frame, so walking the transform while
            // destroying does not alter it mid-loop.
            foreach (Transform child in _difficultyToggleGroup.transform)
            {
                Destroy(child.gameObject);
            }
            var maxUnlockedDifficulty = GetMaxUnlockedDifficulty(moduleType);
            var isFirstLocked = false;

            // Always ten levels. isFirstLocked holds whether the previous level was locked, so
            // only the first locked level gets the last Setup flag. Example: max unlocked 4 makes
            // 1–4 unlocked, 5 locked and flagged, and 6–10 locked and unflagged.
            for (var i = 1; i <= 10; i++)
            {
                var newToggle = Instantiate(_toggleButtonPrefab, _difficultyToggleGroup.transform);
                var isLocked = i > maxUnlockedDifficulty;

                newToggle.Setup(i, _difficultyToggleGroup, isLocked, isLocked && !isFirstLocked);
                newToggle.onValueChanged.AddListener(_ => UpdateDifficultyAICapabilities());
                isFirstLocked = isLocked;

                _difficultyToggles.Add(newToggle);
            }

            SetUpEdges(_difficultyToggles);

            UpdateDifficultyAICapabilities();
        }

        /// <summary>
        /// Clinicians have all ten levels unlocked; other users get the per-module limit.
        /// </summary>
        private int GetMaxUnlockedDifficulty(ModuleType moduleType)
        {
            if (IsClinician)
            {
                return 10;
            }

            var manager = SingletonC<ChallengeLevelManager>.Instance;
            var playerContainer = manager.GetChallengeLevelForModule(moduleType);

            return playerContainer.MaxUnlockedDifficulty;
        }

        /// <summary>
        /// Expects at least one button; an empty list would throw on the index.
        /// </summary>
        private void SetUpEdges(List<PreActivityPopupToggleButton> buttons)
        {
            if (buttons[0] != null)
            {
                buttons[0].SetRoundedEdge(OnlyOneEdgeModifier.ProceduralImageEdge.Left);
            }
            
            if (buttons[^1] != null)
            {
                buttons[^1].SetRoundedEdge(OnlyOneEdgeModifier.ProceduralImageEdge.Right);
            }
        }

        private void SetPreselectedDifficulty(ModuleType moduleType)
        {
            var manager = SingletonC<ChallengeLevelManager>.Instance;
            var userContainer = manager.GetChallengeLevelForModule(moduleType);
            var loggedInUserType = Global.UserSettings.LoggedInUser.Type;

            // First throws if the stored difficulty for this user type matches none of levels
            // 1–10.
            _difficultyToggles.First(t => t.Value == userContainer.GetSelectedDifficulty(loggedInUserType)).isOn = true;
        }

        [CanBeNull]
        private HomeResult GetLastSessionIfValid(PlayHistoryData playHistory, ModuleType moduleType)
        {
            var activityTime = playHistory.GetTotalTimeSpentInActivity(moduleType);
            var latestResult = playHistory.GetLatestResultForModule(moduleType);
            return (activityTime.TotalMinutes >= 1 && latestResult != null) ? latestResult : null;
        }

        /// <summary>
        /// Non-clinicians never see the latest result; their placeholder shows only when no right
        /// play-side selector takes the space.
        /// </summary>
        private void SetRightSideContent(HomeResult lastSession)
        {
            if (!IsClinician)
            {
                _latestResultLayout.gameObject.SetActive(false);
                _emptyRightSide.gameObject.SetActive(!UsePlaySide);
                return;
            }

            var hasSession = lastSession != null;
            _latestResultLayout.gameObject.SetActive(hasSession);

            if (hasSession)
            {
                _emptyRightSide.gameObject.SetActive(false);
                var rpeValue = lastSession.RPE;
                _latestResult.SetContent(
                    lastSession.TimeToSuccess,
                    lastSession.Difficulty,
                    rpeValue);
            }
            else
            {
                _emptyRightSide.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// The strength test is reset to off on every open and is given the difficulty toggle
        /// group.
        /// </summary>
        private void SetupStrengthTestButton(bool visible)
        {
            _strengthTestArea.SetActive(visible);

            if (visible)
            {
                _strengthTestToggle.isOn = false;
                _strengthTestToggle.Setup(_difficultyToggleGroup);
            }
        }

        private void RegenerateDurationButtons(int maxDuration)
        {
            foreach (var child in _durationToggles)
            {
                Destroy(child.gameObject);
            }

            _durationToggles = new List<PreActivityPopupToggleButton>();

            for (var i = 1; i <= maxDuration; i++)
            {
                var newToggle = Instantiate(_toggleButtonPrefab, _durationToggleGroup.transform);

                newToggle.Setup(i, _durationToggleGroup, false, false);
                // Five minutes is the default; if maxDuration is below 5, no duration toggle
                // starts on.
                newToggle.isOn = (i == 5);
                newToggle.onValueChanged.AddListener(_ => UpdateDurationAICapabilities());

                _durationToggles.Add(newToggle);
            }

            UpdateDurationAICapabilities();
            SetUpEdges(_durationToggles);
        }

        /// <summary>
        /// The capability is created once per open, and its hint is rewritten on every change. A
        /// non-integer argument throws, and an integer without a matching toggle is ignored.
        /// Example: maxDuration 6 with 5 selected gives "Current: 5. Valid values: [1, 2, 3, 4, 5,
        /// 6]".
        /// </summary>
        private void UpdateDurationAICapabilities()
        {
            RefreshAISettingsContext();
            if (_aiDurationCapability == null)
            {
                _aiDurationCapability = AIAgentManager.Instance.AddAIFunctionality(
                    "change_duration",
                    string.Empty,
                    value =>
                    {
                        if (!int.TryParse(value, out var duration))
                        {
                            throw new ArgumentException($"change_duration expects an integer, got '{value}'");
                        }

                        foreach (var toggle in _durationToggles)
                        {
                            if (toggle.Value == duration)
                            {
                                toggle.isOn = true;
                                break;
                            }
                        }
                    },
                    null
                );
            }

            var durationValues = string.Join(", ", _durationToggles.Select(t => t.Value));
            var selectedDuration = _durationToggles.FirstOrDefault(t => t.isOn)?.Value ?? 0;
            _aiDurationCapability.AIHint =
                $"Set duration in minutes. Current: {selectedDuration}. Valid values: [{durationValues}]";
        }

        /// <summary>
        /// Non-interactable toggles count as locked; the capability never selects them and the hint
        /// lists them apart. Example: levels 1–3 unlocked with 2 on gives "Current: 2. Valid
        /// values: [1, 2, 3] Locked: [4, 5, 6, 7, 8, 9, 10]".
        /// </summary>
        private void UpdateDifficultyAICapabilities()
        {
            RefreshAISettingsContext();
            if (_aiDifficultyCapability == null)
            {
                _aiDifficultyCapability = AIAgentManager.Instance.AddAIFunctionality(
                    "change_difficulty",
                    string.Empty,
                    value =>
                    {
                        if (!int.TryParse(value, out var difficulty))
                        {
                            throw new ArgumentException($"change_difficulty expects an integer, got '{value}'");
                        }

                        foreach (var toggle in _difficultyToggles)
                        {
                            if (toggle.Value == difficulty && toggle.interactable)
                            {
                                toggle.isOn = true;
                                break;
                            }
                        }
                    },
                    null
                );
            }

            var unlockedValues = string.Join(", ",
                _difficultyToggles.Where(t => t.interactable).Select(t => t.Value));
            var lockedValues = string.Join(", ",
                _difficultyToggles.Where(t => !t.interactable).Select(t => t.Value));
            var selectedValue = _difficultyToggles.FirstOrDefault(t => t.isOn)?.Value ?? 0;
            var strengthTestVisible = _strengthTestArea.activeSelf;
            // The toggle's state counts only while its area is visible, matching the check in
            // HandleStart.
            var strengthTestSelected = strengthTestVisible && _strengthTestToggle.isOn;

            var hint =
                $"Set difficulty level. Current: {selectedValue}. Valid values: [{unlockedValues}]";

            if (!string.IsNullOrEmpty(lockedValues))
            {
                hint += $" Locked: [{lockedValues}]";
            }

            if (strengthTestVisible)
            {
                hint += strengthTestSelected
                    ? " Strength test selected."
                    : " Strength test available.";
            }

            _aiDifficultyCapability.AIHint = hint;
        }

        /// <summary>
        /// Both the button and the AI start_activity capability route here.
        /// </summary>
        private void HandleStart()
        {
            if (_strengthTestArea.activeSelf && _strengthTestToggle.isOn)
            {
                SetActivityAndGoToAssessment();
            }
            else
            {
                StartActivityWithSelectedConfigs();
            }
        }

        /// <summary>
        /// Only this path saves the chosen difficulty as the user's selected level; the assessment
        /// path leaves it unchanged.
        /// </summary>
        private void StartActivityWithSelectedConfigs()
        {
            ApplyTemporaryOverrides();
            var userType = Global.UserSettings.LoggedInUser.Type;
            var activityType = _selectedActivity.Type;
            var challengeLevelManager = SingletonC<ChallengeLevelManager>.Instance;
            challengeLevelManager.SetSelectedLevel(activityType, SelectedDifficulty, userType);

            var sceneFlowManager = Singleton<SceneControllers.SceneFlowManager>.Instance;
            sceneFlowManager.SetNextActivityParameters(_selectedActivity, TimeSpan.FromMinutes(SelectedDuration));

            OnStart?.Invoke();
            // Subscribers run before the modal closes.
            _modal.Close();
        }

        private void SetActivityAndGoToAssessment()
        {
            ApplyTemporaryOverrides();

            var sceneFlowManager = Singleton<SceneControllers.SceneFlowManager>.Instance;
            sceneFlowManager.SetNextActivityParameters(_selectedActivity, TimeSpan.FromMinutes(SelectedDuration));

            OnGoToAssessment?.Invoke();
            _modal.Close();
        }

        /// <summary>
        /// Writes the popup's stance, and its play side when one is used, into global user
        /// settings; otherwise the earlier active playing side stays.
        /// </summary>
        private void ApplyTemporaryOverrides()
        {
            var stance = StanceSelector.GetSelectedStance();
            Global.UserSettings.ActiveStance = stance;

            if (UsePlaySide)
            {
                var playSide = PlaySideSelector.GetSelectedPlaySide();
                Global.UserSettings.ActivePlayingSide = playSide;
            }
        }

        /// <summary>
        /// Every AI registration is removed and its field nulled, so later setup calls create fresh
        /// ones; nothing happens without a manager.
        /// </summary>
        private void CleanupAIConfiguration()
        {
            var aiAgentMgr = AIAgentManager.Instance;
            if (aiAgentMgr)
            {
                aiAgentMgr.ActiveActivityKey = null;

                if (_aiPopupContext != null)
                {
                    aiAgentMgr.RemoveAIAppContext(_aiPopupContext);
                    _aiPopupContext = null;
                }

                if (_aiDurationCapability != null)
                {
                    aiAgentMgr.RemoveAIFunctionality(_aiDurationCapability);
                    _aiDurationCapability = null;
                }

                if (_aiDifficultyCapability != null)
                {
                    aiAgentMgr.RemoveAIFunctionality(_aiDifficultyCapability);
                    _aiDifficultyCapability = null;
                }

                aiAgentMgr.ReleaseAIFunctionality(_aiClosePopupCapability, this);
                _aiClosePopupCapability = null;

                if (_aiStartActivityCapability != null)
                {
                    aiAgentMgr.RemoveAIFunctionality(_aiStartActivityCapability);
                    _aiStartActivityCapability = null;
                }
            }
        }

        /// <summary>
        /// The context is created if missing and otherwise updated. The close action is claimed
        /// again on every open and released on cleanup or disable.
        /// </summary>
        private void SetupAIData()
        {
            var aiAgentMgr = AIAgentManager.Instance;
            if (aiAgentMgr)
            {
                aiAgentMgr.ActiveActivityKey = AIScreenContext.GetActivityKey(_selectedActivity.Type);
            }

            var contextDescription = BuildAIContextDescription();
            if (_aiPopupContext == null)
            {
                _aiPopupContext = AIAgentManager.Instance.AddAIAppContext(this, contextDescription, false);
            }
            else
            {
                AIAgentManager.Instance.UpdateAIAppContext(_aiPopupContext, contextDescription);
            }

            _aiClosePopupCapability = AIAgentManager.Instance.ClaimClosePopup(this, () => _modal.Close(), "Closed popup");

            if (_aiStartActivityCapability == null)
            {
                _aiStartActivityCapability = AIAgentManager.Instance.AddAIFunctionality(
                    "start_activity",
                    string.Empty,
                    _ => HandleStart(),
                    null
                );
            }
            _aiStartActivityCapability.ContextChanging = true;
        }
    }
}
