/*
 * Lets the playing user choose a default stance, arms and left and right range of motion in a
 * modal, either by clicking toggle buttons or through AI agent tools that are active only while
 * the modal is open. OpenMenu loads the saved values into the _selected* fields and a _prev*
 * baseline, adds an AI screen context and enables the tools. Clicks and tools both go through
 * SetStance, SetArms or SetRoM. Saving writes the selection locally and, with a valid API token,
 * to the portal, records analytics that compare it with the baseline, then closes. The modal's
 * OnClose handlers release the AI state and record an unsaved close.
 */
using System;
using AIAgent;
using General;
using General.Attributes;
using General.Debugging;
using General.Globals;
using General.Save;
using Unity.Services.Analytics;
using UnityEngine;
using UnityEngine.UI;
using WCF;
using Slider = UnityEngine.UI.Slider;
using Toggle = UnityEngine.UI.Toggle;

namespace UI.ActivitySelection.ExerciseOptions
{
    public class ExerciseOptionsMenu : ValvotixMonoBehaviour
    {
        #region Inspector Fields

        /// <summary>
        /// IsOpen reads this modal's active flag, and its OnClose event drives the analytics and
        /// the AI teardown.
        /// </summary>
        [SerializeField] private UI.General.Modal.Modal _modal;
        [SerializeField] private UI.General.DialogBox _dialogBox;

        [Header("Stance")]
        [SerializeField] private ExerciseOptionsToggleButton _standingButton;
        [SerializeField] private ExerciseOptionsToggleButton _sittingButton;

        [Header("Arms")]
        [SerializeField] private ExerciseOptionsToggleButton _leftOnlyButton;
        [SerializeField] private ExerciseOptionsToggleButton _bothButton;
        [SerializeField] private ExerciseOptionsToggleButton _rightOnlyButton;

        [Header("RoM")]
        [SerializeField] private RangeOfMotionImage _romImage;
        [SerializeField] private ExerciseOptionsToggleButton _fullRomButtonLeft;
        [SerializeField] private ExerciseOptionsToggleButton _limitedRomButtonLeft;
        [SerializeField] private ExerciseOptionsToggleButton _fullRomButtonRight;
        [SerializeField] private ExerciseOptionsToggleButton _limitedRomButtonRight;

        #endregion

        #region Variables

        /// <summary>
        /// The _selected* fields hold the choice being edited. The _prev* fields hold the values
        /// SetUp loaded, the baseline that analytics and AI notifications compare against on save.
        /// </summary>
        private SimpleStance _selectedStance;
        private Side _selectedArms;
        private RangeOfMotionContainer _selectedRoM;

        private SimpleStance _prevStance;
        private Side _prevArms;
        private RangeOfMotionContainer _prevRoM;

        /// <summary>
        /// Time the menu has been open. OpenMenu resets it, Update advances it every frame, and
        /// SecondsOnScreen reads it for analytics.
        /// </summary>
        private TimeSpan _timer;

        #endregion 

        /// <summary>
        /// True only when both full-range buttons are assigned, because the limited buttons are not
        /// checked. It decides whether the range of motion AI tools get registered.
        /// </summary>
        public bool HasRangeOfMotionControls => _fullRomButtonLeft != null && _fullRomButtonRight != null;

        protected override void Start()
        {
            base.Start();

            // The dialog's yes button saves and closes, which is the same path the AI close tool
            // takes.
            _dialogBox.OnYesClick += SaveSettingsAndClose;

            _standingButton.Button.onClick.AddListener(() => { SetStance(SimpleStance.Standing); });
            _sittingButton.Button.onClick.AddListener(() => { SetStance(SimpleStance.Sitting); });

            _leftOnlyButton.Button.onClick.AddListener(() => { SetArms(Side.Left); });
            _bothButton.Button.onClick.AddListener(() => { SetArms(Side.Both); });
            _rightOnlyButton.Button.onClick.AddListener(() => { SetArms(Side.Right); });

            // The range of motion buttons are optional, so a listener is added only when its
            // button is assigned. SetRoMToggleState uses null-conditional calls for the same
            // reason.
            if (_fullRomButtonLeft != null)
                _fullRomButtonLeft.Button.onClick.AddListener(() =>
                    { SetRoM(RangeOfMotion.Full, Side.Left); });

            if (_limitedRomButtonLeft != null)
                _limitedRomButtonLeft.Button.onClick.AddListener(() =>
                    { SetRoM(RangeOfMotion.Limited, Side.Left); });

            if (_fullRomButtonRight != null)
                _fullRomButtonRight.Button.onClick.AddListener(() =>
                    { SetRoM(RangeOfMotion.Full, Side.Right); });

            if (_limitedRomButtonRight != null)
                _limitedRomButtonRight.Button.onClick.AddListener(() =>
                    { SetRoM(RangeOfMotion.Limited, Side.Right); });

            // Resync our setting state if the user changes their playing user
            GlobalBehaviours.Global.UserSettings.SwitchedPlayingUserEvent += SetUp;
            GlobalBehaviours.Global.UserSettings.PlayingUserDataChangedEvent += ResyncIfNotEditing;
        }

        private void ResyncIfNotEditing()
        {
            // If we're open, the user may be editing right now, and we don't want to clobber
            // their changes
            if (IsOpen) return;
            SetUp();
        }

        private void OnDestroy()
        {
            // The global user settings may already be gone at teardown, so unsubscribing is
            // guarded.
            if (GlobalBehaviours.Global.HasUserSettings)
            {
                GlobalBehaviours.Global.UserSettings.SwitchedPlayingUserEvent -= SetUp;
                GlobalBehaviours.Global.UserSettings.PlayingUserDataChangedEvent -= ResyncIfNotEditing;
            }

            // Handles destruction while the menu is still open, when TeardownAIOnClose has not
            // run.
            if (_aiScreenContext != null && Singleton<AIAgentManager>.Instance != null)
            {
                Singleton<AIAgentManager>.Instance.RemoveAIAppContext(_aiScreenContext);
                _aiScreenContext = null;
            }

            // Removes the capabilities outright, whereas ReleaseAITools only disables them. The
            // close tool is released with this menu passed as its owner.
            if (Singleton<AIAgentManager>.Instance != null)
            {
                Singleton<AIAgentManager>.Instance.RemoveAIFunctionality(_aiStanceCapability);
                Singleton<AIAgentManager>.Instance.RemoveAIFunctionality(_aiArmsCapability);
                Singleton<AIAgentManager>.Instance.RemoveAIFunctionality(_aiRomLeftCapability);
                Singleton<AIAgentManager>.Instance.RemoveAIFunctionality(_aiRomRightCapability);
                Singleton<AIAgentManager>.Instance.ReleaseAIFunctionality(_aiCloseCapability, this);
            }

            // These are nulled even without a manager, so nothing keeps referring to the removed
            // capabilities.
            _aiStanceCapability = null;
            _aiArmsCapability = null;
            _aiRomLeftCapability = null;
            _aiRomRightCapability = null;
            _aiCloseCapability = null;
        }

        #region AI Functionality

        /// <summary>
        /// The capabilities are created once and kept across opens. The screen context exists only
        /// while the menu is open.
        /// </summary>
        private AIAgentAppContext _aiScreenContext;
        private AIAgentCapability _aiStanceCapability;
        private AIAgentCapability _aiArmsCapability;
        private AIAgentCapability _aiRomLeftCapability;
        private AIAgentCapability _aiRomRightCapability;
        private AIAgentCapability _aiCloseCapability;

        // Whether the AI changed anything since the menu was opened
        private bool _aiChangedSelection;

        // Stance as the AI tool expresses it: 1 = standing, 2 = sitting
        private static SimpleStance? ParseStance(string value)
        {
            // For example, "2" gives Sitting, while "3" or "sit" give null, and the tool then
            // changes nothing.
            if (!int.TryParse(value, out int stance))
                return null;

            return stance switch
                   {
                       1 => SimpleStance.Standing,
                       2 => SimpleStance.Sitting,
                       _ => null,
                   };
        }

        // Marks the open as one the AI touched, so saving announces the change, and
        // rewrites the hints so each tool reports the current value
        private void NoteAIChange()
        {
            // The flag stays set until the next save announces the changes or the next OpenMenu
            // resets it.
            _aiChangedSelection = true;
            UpdateAIHints();
        }

        // Each tool reports the value this menu currently holds
        private void UpdateAIHints()
        {
            if (_aiStanceCapability != null)
            {
                // Mirrors ParseStance, but any stance other than Standing is reported as 2. For
                // example, sitting gives "Current: 2 (Sitting)".
                int stance = _selectedStance == SimpleStance.Standing ? 1 : 2;
                _aiStanceCapability.AIHint = $"Current: {stance} ({_selectedStance})";
            }

            if (_aiArmsCapability != null)
                _aiArmsCapability.AIHint = $"Current: {_selectedArms}";

            if (_aiRomLeftCapability != null)
                _aiRomLeftCapability.AIHint = $"Current: {_selectedRoM.Left}";

            if (_aiRomRightCapability != null)
                _aiRomRightCapability.AIHint = $"Current: {_selectedRoM.Right}";

            // The screen context also states stance and arms, so it is refreshed whenever the
            // hints change.
            RefreshAIScreenContext();
        }

        // Describes the settings this screen owns and that they save as the user's defaults
        private string BuildAIContextDescription()
        {
            // Rebuilt on every refresh because it embeds the current stance and arms.
            return $"{AIScreenContext.ExerciseOptionsScreen.AppContextTag} " +
                   "Stance and arms as this menu " +
                   $"currently has them - stance: {_selectedStance}, arms: {_selectedArms}. " +
                   "These are the " +
                   "user's defaults for every activity, and they save when the menu closes. " +
                   "Any other setting this menu shows is reported by its own tool's hint.";
        }

        private void RefreshAIScreenContext()
        {
            // Does nothing outside an open menu, because the context is held only between OpenMenu
            // and TeardownAIOnClose.
            if (_aiScreenContext == null || Singleton<AIAgentManager>.Instance == null) return;
            Singleton<AIAgentManager>.Instance.UpdateAIAppContext(_aiScreenContext, BuildAIContextDescription());
        }

        // Tools are registered on open and disabled on close
        private void RegisterAITools()
        {
            AIAgentManager aiAgentManager = Singleton<AIAgentManager>.Instance;
            // Without an AI manager the menu still works by clicks, but no tools are offered.
            if (aiAgentManager == null) return;

            // Each tool is created only on the first open. Later opens re-enable the existing one,
            // so its callback is never added twice.
            if (_aiStanceCapability == null)
            {
                _aiStanceCapability = aiAgentManager.AddAIFunctionality(
                    "change_stance",
                    string.Empty,
                    value =>
                    {
                        SimpleStance? stance = ParseStance(value);
                        // An invalid value leaves the selection untouched and does not mark an AI
                        // change.
                        if (!stance.HasValue) return;
                        SetStance(stance.Value);
                        NoteAIChange();
                    });
            }

            if (_aiArmsCapability == null)
            {
                _aiArmsCapability = aiAgentManager.AddAIFunctionality(
                    "change_arms",
                    string.Empty,
                    value =>
                    {
                        // The parse ignores case, so "left", "Both" and "RIGHT" all parse.
                        if (!Enum.TryParse(value, true, out Side arms)) return;
                        SetArms(arms);
                        NoteAIChange();
                    });
            }

            // Range of motion tools only exist where this menu has range of motion controls
            if (HasRangeOfMotionControls)
            {
                if (_aiRomLeftCapability == null)
                {
                    _aiRomLeftCapability = aiAgentManager.AddAIFunctionality(
                        "change_rom_left",
                        string.Empty,
                        value => SetRoMFromAI(value, Side.Left));
                }

                if (_aiRomRightCapability == null)
                {
                    _aiRomRightCapability = aiAgentManager.AddAIFunctionality(
                        "change_rom_right",
                        string.Empty,
                        value => SetRoMFromAI(value, Side.Right));
                }
            }

            // Closing is needed from the moment the menu is open
            _aiCloseCapability = aiAgentManager.ClaimClosePopup(this, SaveSettingsAndClose, "Closed popup");

            // Enables the tools created or kept above, and also the close capability that was just
            // claimed.
            SetAIToolsEnabled(true);
            // On the first open SetUp ran before any capability existed, so this is where their
            // hints are first written.
            UpdateAIHints();
        }

        private void ReleaseAITools()
        {
            AIAgentManager aiAgentManager = Singleton<AIAgentManager>.Instance;
            if (aiAgentManager == null) return;

            // The tools are only disabled, so the next RegisterAITools reuses them. The close tool
            // is handed back instead.
            SetAIToolsEnabled(false);
            aiAgentManager.ReleaseAIFunctionality(_aiCloseCapability, this);
        }

        private void SetAIToolsEnabled(bool enabled)
        {
            if (_aiStanceCapability != null) _aiStanceCapability.Enabled = enabled;
            if (_aiArmsCapability != null) _aiArmsCapability.Enabled = enabled;
            if (_aiRomLeftCapability != null) _aiRomLeftCapability.Enabled = enabled;
            if (_aiRomRightCapability != null) _aiRomRightCapability.Enabled = enabled;
            // The close tool is only ever switched on here. When the menu closes it is released
            // through ReleaseAIFunctionality rather than disabled.
            if (enabled && _aiCloseCapability != null) _aiCloseCapability.Enabled = true;
        }

        private void SetRoMFromAI(string value, Side side)
        {
            // The parse ignores case: "limited" sets that side to Limited, while an unknown word
            // changes nothing and does not mark an AI change.
            if (!Enum.TryParse(value, true, out RangeOfMotion rom)) return;
            SetRoM(rom, side);
            NoteAIChange();
        }

        #endregion

        /// <summary>
        /// A missing modal counts as closed.
        /// </summary>
        public bool IsOpen => _modal != null && _modal.gameObject.activeSelf;

        /// <summary>
        /// Closing fires the modal's OnClose while ReportClosedWithoutSaving is still attached, so
        /// this records an unsaved result and tears down the AI state.
        /// </summary>
        public void CloseWithoutSaving()
        {
            if (IsOpen)
                _modal.Close();
        }

        public void OpenMenu()
        {
            // Stops the OnClose handlers from being attached twice.
            if (IsOpen) return;

            // Runs before this menu claims the close tool in RegisterAITools.
            Singleton<AIAgentManager>.Instance?.CloseCurrentPopup();

            // Both handlers are attached on each open and each removes itself when it runs, so
            // each fires once per close.
            _modal.OnClose += ReportClosedWithoutSaving;
            _modal.OnClose += TeardownAIOnClose;

            _modal.Open();
            // Reset after the modal opens. Update adds frame time even while the menu is closed,
            // so only time since this reset counts.
            _timer = TimeSpan.Zero;

            _aiChangedSelection = false;

            // Reloads the saved settings on each open, discarding any unsaved choice from the
            // previous open.
            SetUp();

            // Add the screen context first, then register the AI tools
            if (Singleton<AIAgentManager>.Instance != null && _aiScreenContext == null)
            {
                _aiScreenContext = Singleton<AIAgentManager>.Instance.AddAIAppContext(
                    _modal,
                    BuildAIContextDescription(),
                    false);
            }

            RegisterAITools();
        }

        private void TeardownAIOnClose()
        {
            // Detaches itself so the next OpenMenu can attach it again without a second copy.
            _modal.OnClose -= TeardownAIOnClose;

            ReleaseAITools();

            if (_aiScreenContext != null && Singleton<AIAgentManager>.Instance != null)
            {
                Singleton<AIAgentManager>.Instance.RemoveAIAppContext(_aiScreenContext);
                _aiScreenContext = null;
            }
        }

        private void Update()
        {
            // Keeps counting while the menu is closed; OpenMenu resets it.
            _timer += TimeSpan.FromSeconds(Time.deltaTime);
        }

        #region Save / Load

        private void SaveSettingsAndClose()
        {
            // Both the dialog and the AI close tool call this. The guard stops a call after close
            // from saving or recording analytics.
            if (!IsOpen) return;

            // Detached before Close so the OnClose event does not also record an unsaved result.
            _modal.OnClose -= ReportClosedWithoutSaving;
            // For example, loading Standing and saving Sitting adds stanceChanged = "Sitting" to
            // the event.
            ReportSaved(_prevArms, _selectedArms, _prevStance, _selectedStance, _prevRoM, _selectedRoM);

            // Local settings are written first, then the portal update is queued with the same
            // values.
            UpdateLocalSettings(_selectedArms, _selectedStance, _selectedRoM);
            UpdatePortalSettings(_selectedArms, _selectedStance, _selectedRoM);
            NotifyAIChangesSaved();

            // Close fires TeardownAIOnClose, which releases the AI tools and the screen context.
            _modal.Close();
        }

        // Announces what the AI changed, once the settings have been saved
        private void NotifyAIChangesSaved()
        {
            // Only a save in which an AI tool changed something sends notifications, and clearing
            // the flag stops them from repeating. The checks compare the whole selection with the
            // baseline, so a field changed by click in the same open is announced as well.
            if (!_aiChangedSelection) return;
            _aiChangedSelection = false;

            if (_selectedStance != _prevStance)
                UI.General.ProfileChangeNotificationQueue.Enqueue("Notifications/StanceChanged");

            if (_selectedArms != _prevArms)
                UI.General.ProfileChangeNotificationQueue.Enqueue("Notifications/ArmsDefaultChanged");

            if (_selectedRoM.Left != _prevRoM.Left)
                UI.General.ProfileChangeNotificationQueue.Enqueue("Notifications/RangeOfMotionLeftChanged");

            if (_selectedRoM.Right != _prevRoM.Right)
                UI.General.ProfileChangeNotificationQueue.Enqueue("Notifications/RangeOfMotionRightChanged");
        }

        private void SetUp()
        {
            // Reads the playing user, who is not necessarily the logged-in user.
            _selectedStance = GlobalBehaviours.Global.UserSettings.PlayingUser.SavedStance;
            _selectedArms = GlobalBehaviours.Global.UserSettings.PlayingUser.SavedPlayingSide;
            _selectedRoM = new RangeOfMotionContainer(GlobalBehaviours.Global.UserSettings.PlayingUser.SavedRoM);

            Debug.LogFormat("ROM Left: {0} | Right {1}", _selectedRoM.Left, _selectedRoM.Right);

            _prevStance = _selectedStance;
            _prevArms = _selectedArms;
            // _selectedRoM and _prevRoM are each a new container, so SetRoM's writes to
            // _selectedRoM leave the baseline as it was.
            _prevRoM = new RangeOfMotionContainer(_selectedRoM);

            // The toggles are set directly, without SetStance and the other setters, because
            // nothing has changed yet.
            SetStanceToggleState(_selectedStance);
            SetArmsToggleState(_selectedArms);
            SetRoMToggleState(_selectedRoM);

            // Keeps the hints right when a user switch or a data change resyncs the menu.
            UpdateAIHints();
        }

        private void SetStance(SimpleStance stance)
        {
            // Shared by clicks and the AI tool. It stores the value, updates the toggles and
            // refreshes the hints.
            _selectedStance = stance;
            SetStanceToggleState(stance);
            UpdateAIHints();
        }

        private void SetStanceToggleState(SimpleStance stance)
        {
            // Exactly one of the two buttons shows as selected.
            _standingButton.SetState(stance == SimpleStance.Standing);
            _sittingButton.SetState(stance == SimpleStance.Sitting);
        }

        private void SetArms(Side arms)
        {
            _selectedArms = arms;
            SetArmsToggleState(arms);
            UpdateAIHints();
        }

        private void SetArmsToggleState(Side arms)
        {
            _leftOnlyButton.SetState(arms == Side.Left);
            _bothButton.SetState(arms == Side.Both);
            _rightOnlyButton.SetState(arms == Side.Right);
        }

        private void SetRoM(RangeOfMotion rom, Side side)
        {
            switch (side)
            {
                case Side.Left:
                    _selectedRoM.Left = rom;
                    break;
                case Side.Right:
                    _selectedRoM.Right = rom;
                    break;
                default:
                    // Side.Both or any other value throws. The shown callers pass only Left or
                    // Right.
                    throw new Exception("Invalid side specified to set rom");
            }

            // Redraws both sides and the image, not just the side that changed.
            SetRoMToggleState(_selectedRoM);
        }

        private void SetRoMToggleState(RangeOfMotionContainer rom)
        {
            // For example, Left Full and Right Limited select the left full button and the right
            // limited button, and pass (true, false) to the image.
            _fullRomButtonLeft?.SetState(rom.Left == RangeOfMotion.Full);
            _limitedRomButtonLeft?.SetState(rom.Left == RangeOfMotion.Limited);

            _fullRomButtonRight?.SetState(rom.Right == RangeOfMotion.Full);
            _limitedRomButtonRight?.SetState(rom.Right == RangeOfMotion.Limited);

            _romImage?.UpdateAdvancedRomImage(rom.Left == RangeOfMotion.Full, rom.Right == RangeOfMotion.Full);
        }

        private void UpdateLocalSettings(Side playingSide, SimpleStance newStance, RangeOfMotionContainer newRoM)
        {
            var settings = GlobalBehaviours.Global.UserSettings;
            // Writes to PlayingUser. When that is also the logged-in user, the block below checks
            // that the logged-in record now shows the same values.
            settings.PlayingUser.SavedStance = newStance;
            settings.PlayingUser.SavedPlayingSide = playingSide;
            settings.PlayingUser.SavedRoM = newRoM;

            if (settings.PlayingUserIsLoggedInUser)
            {
                var sameStance = settings.LoggedInUser.SavedStance == newStance;
                var samePlayingSide = settings.LoggedInUser.SavedPlayingSide == playingSide;
                var sameRoM = settings.LoggedInUser.SavedRoM == newRoM;
                // Used only in the log message, to show whether the two users are one object.
                var sameObject = ReferenceEquals(settings.LoggedInUser, settings.PlayingUser);
                DebugUtils.LogErrorIfFail(sameStance && samePlayingSide && sameRoM,
                                          $"Unexpected different settings for LoggedInUser vs PlayingUser: stance={sameStance}, side={samePlayingSide}, rom={sameRoM}, sameObject={sameObject}");
            }
        }

        private void UpdatePortalSettings(Side playingSide, SimpleStance newStance, RangeOfMotionContainer newRoM)
        {
            //Only attempt to update settings if the user has registered an api key
            if (Singleton<AppSettings>.Instance.HasValidApiToken)
                Singleton<PortalService>.Instance.QueueSetPlayingSideAndStanceSetting(playingSide, newStance, newRoM);
        }

        #endregion

        #region Analytics

        /// <summary>
        /// Rounded up, so 12.1 seconds open reports 13 and any nonzero time reports at least 1.
        /// </summary>
        private int SecondsOnScreen => Mathf.CeilToInt((float)_timer.TotalSeconds);

        private void ReportClosedWithoutSaving()
        {
            // Removes itself so a later close finds no stale handler; OpenMenu attaches it again.
            _modal.OnClose -= ReportClosedWithoutSaving;
            var e = new CustomEvent(EventName)
                    {
                        { TimeOpenEvent, SecondsOnScreen },
                        { SavedEvent, false },
                    };
            AnalyticsService.Instance.RecordEvent(e);
        }

        private void ReportSaved(Side prevSide, Side newSide, SimpleStance prevStance, SimpleStance newStance, RangeOfMotionContainer prevRoM, RangeOfMotionContainer newRom)
        {
            // Always carries the time open and saved = true. Change keys are added only for fields
            // that differ, so arms going from Left to Both adds playingSideChanged = "Both".
            var e = new CustomEvent(EventName)
                    {
                        { TimeOpenEvent, SecondsOnScreen },
                        { SavedEvent, true },
                    };

            if (newSide != prevSide)
                e.Add(SideChangedEvent, newSide.ToString());

            if (newStance != prevStance)
                e.Add(StanceChangedEvent, newStance.ToString());

            if (newRom.Left != prevRoM.Left)
                e.Add(RoMChangedEventLeft, newRom.Left.ToString());

            if (newRom.Right != prevRoM.Right)
                e.Add(RoMChangedEventRight, newRom.Right.ToString());

            AnalyticsService.Instance.RecordEvent(e);
        }

        #endregion

        #region Analytics Const Fields

        /// <summary>
        /// Event and parameter names sent to Unity Analytics. Renaming them changes the names the
        /// service receives.
        /// </summary>
        private const string EventName = "exerciseOptionsResult";

        private const string TimeOpenEvent = "secondsInScreen";
        private const string SavedEvent = "saved";
        private const string SideChangedEvent = "playingSideChanged";
        private const string StanceChangedEvent = "stanceChanged";
        private const string RoMChangedEventLeft = "rangeOfMotionChangedLeft";
        private const string RoMChangedEventRight = "rangeOfMotionChangedRight";

        #endregion
    }
}
