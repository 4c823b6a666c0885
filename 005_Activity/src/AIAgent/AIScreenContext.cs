using System.Collections.Generic;
using I2.Loc;
using General.Configuration;
using System.Linq;

namespace AIAgent
{
    /// <summary>
    /// Defines what actions are allowed on each screen of the app,
    /// and which instruction blocks are included in the system prompt.
    ///
    /// To add a new screen or popup, just add one entry to AllScreens.
    /// To add a new action to a screen, add its key to that screen's EnabledActions.
    /// </summary>
    public static class AIScreenContext
    {
        // -------------------------------------------------------------------------
        // Screen definition
        // -------------------------------------------------------------------------

        /// <summary>Defines the context and permissions for a single app screen or popup.</summary>
        public struct ScreenDefinition
        {
            /// <summary>Which instruction blocks to include in the system prompt.</summary>
            public string[] ScreenBlocks;

            /// <summary>Actions the AI is allowed to propose on this screen.</summary>
            public string[] EnabledActions;

            /// <summary>Actions explicitly removed from the effective set while this screen is shown.</summary>
            public string[] DisabledActions;

            /// <summary>Context tag injected into the AI message so it knows where the user currently is.</summary>
            public string AppContextTag;

            /// <summary>True when this entry represents a modal popup.</summary>
            public bool IsPopup;

            /// <summary>Action that cancels/dismisses this popup. Empty if not applicable.</summary>
            public string CancelAction;

            /// <summary>When true, this popup keeps the lockdown of the screen beneath it:
            /// the base screen's trigger actions are not re-enabled and the
            /// HiddenInPopups actions are removed while it is open.</summary>
            public bool RetainsPopupLockdown;

            /// <summary>Action keys that open THIS screen or popup. Looked up by
            /// FindScreenByTrigger, and removed from the effective set while the
            /// popup is open.</summary>
            public string[] TriggerActions;

            /// <summary>Action keys that close or leave THIS screen.</summary>
            public string[] CloseActions;

            /// <summary>When true, the synthesized open_* activity actions are part of
            /// this screen's actions.</summary>
            public bool IncludesActivityOpenActions;
        }

        // -------------------------------------------------------------------------
        // Screen definitions
        // -------------------------------------------------------------------------

        /// <summary>Main home screen.</summary>
        public static readonly ScreenDefinition HomeScreen = new ScreenDefinition
        {
            ScreenBlocks = new[]
            {
                "screen_home",
                "activities",
                "exercise_plan"
            },
            EnabledActions = new[]
            {
                "start_program",
                "free_play",
                "go_to_sleep",
                "close_app",
                "open_home_screen",
                "fetch_progress_info",
                "fetch_day_info",
                "fetch_month_info",
                "fetch_movement_info",
                "open_exercise_options"
            },
            DisabledActions = new string[0],
            AppContextTag = "[Home Screen]",
            IsPopup = false,
            TriggerActions = new[] { "go_home", "open_home_screen" },
            CloseActions = new string[0],
            IncludesActivityOpenActions = true
        };

        /// <summary>Pre-activity popup where the user sets up an activity before starting it.</summary>
        public static readonly ScreenDefinition PreActivity = new ScreenDefinition
        {
            ScreenBlocks = new[]
            {
                "screen_preactivity",
                "rules_preactivity",
                "activities",
                "exercise_plan"
            },
            EnabledActions = new[] {
                "start_activity",
                "close_popup",
                "set_stance_standing",
                "set_stance_sitting",
                "set_both_arms",
                "set_left_arm",
                "set_right_arm",
                "change_duration",
                "change_difficulty",
            },
            DisabledActions = new[] { "start_program", "open_exercise_options" },
            AppContextTag = "[Popup: Pre-Activity]",
            IsPopup = true,
            RetainsPopupLockdown = false,
            TriggerActions = new[] { "start_program" },
            CloseActions = new[] { "close_popup", "start_activity", "free_play", "go_home", "open_home_screen" },
            IncludesActivityOpenActions = true
        };

        // -------------------------------------------------------------------------
        // Synthesized activity open_* keys — single source of formatting
        // -------------------------------------------------------------------------

        /// <summary>Maps each ModuleType to its activity key. The open_* action keys
        /// are built from these values.</summary>
        public static readonly Dictionary<ModuleType, string> ActivityKeys =
            new Dictionary<ModuleType, string>
            {
                { ModuleType.Slalom,             "ski_the_alps" },
                { ModuleType.Cycling,            "tour_de_france" },
                { ModuleType.BallMaze,           "new_zealand_zorbing" },
                { ModuleType.Rafting,            "rafting_in_chile" },
                { ModuleType.RockClimb,          "thai_rock_climb" },
                { ModuleType.Temple,             "explore_the_temple" },
                { ModuleType.Pickleball,         "pickleball_in_america" },
                { ModuleType.Pickleball_Volley,  "pickleball_in_america" },
                { ModuleType.Pickleball_Leaderboard, "pickleball_in_america" },
            };

        /// <summary>Converts a ModuleType into its activity key (e.g. Slalom → "ski_the_alps"),
        /// or null if not mapped.</summary>
        public static string GetActivityKey(ModuleType moduleType)
        {
            // ModuleTypes missing from ActivityKeys return null rather than throwing, so callers
            // must handle null before building an open_* key.
            return ActivityKeys.TryGetValue(moduleType, out string key) ? key : null;
        }

        /// <summary>
        /// Returns the localized activity title for the given ModuleType (e.g. "Ski the Alps"),
        /// or null if the localization key is missing in the current language.
        /// </summary>
        public static string LocalizedActivityTitle(ModuleType moduleType)
        {
            // The lookup term is built from the enum name, so renaming a ModuleType member
            // silently breaks its title unless the GameInfo/<Name>Title term is renamed too.
            string title = LocalizationManager.GetTranslation($"GameInfo/{moduleType}Title");
            // An empty translation is treated the same as a missing one, so callers only ever see
            // a real title or null.
            return string.IsNullOrEmpty(title) ? null : title;
        }

        /// <summary>
        /// Localized activity title resolved from an activity key (inverse of ActivityKeys).
        /// Null for unknown keys or missing translation.
        /// </summary>
        public static string LocalizedActivityTitle(string activityKey)
        {
            // A linear scan is used because several ModuleTypes share one key; the first match in
            // dictionary enumeration order supplies the title, so the Pickleball variants resolve
            // through whichever of them is enumerated first.
            foreach (var kvp in ActivityKeys)
                if (kvp.Value == activityKey)
                    return LocalizedActivityTitle(kvp.Key);
            // Unknown keys, including null or an activity key without the open_ prefix stripped,
            // fall through to null.
            return null;
        }

        /// <summary>
        /// Distinct synthesized open_* keys derived from <see cref="ActivityKeys"/>.
        /// Several ModuleTypes (the Pickleball variants) map to the same activity key;
        /// output is deduplicated.
        /// </summary>
        public static IEnumerable<string> GetActivityOpenActionKeys()
        {
            // Without this set, "open_pickleball_in_america" would be yielded three times, once
            // per Pickleball ModuleType.
            var seen = new HashSet<string>();
            foreach (string activityKey in ActivityKeys.Values)
            {
                // The open_ prefix is added only here; FindScreenByTrigger and GetOwnActions
                // depend on this same format, so a change here must match there.
                string actionKey = "open_" + activityKey;
                // HashSet.Add returns false for a key already seen, which skips the duplicate
                // while keeping first-seen order.
                if (seen.Add(actionKey)) yield return actionKey;
            }
        }

        // -------------------------------------------------------------------------
        // Screen registry — every available screen is defined here
        // -------------------------------------------------------------------------

        public static readonly ScreenDefinition PlayScreen = new ScreenDefinition
        {
            ScreenBlocks = new[]
            {
                "screen_play",
                "activities",
                "exercise_plan"
            },
            EnabledActions = new[]
            {
                "open_exercise_options",
                "go_home"
            },
            DisabledActions = new[]
            {
                "start_activity",
                "start_program",
                "free_play"
            },
            AppContextTag = "[Play Screen]",
            IsPopup = false,
            TriggerActions = new[] { "start_activity" },
            CloseActions = new[] { "go_home" }
        };

        /// <summary>
        /// PainPopup disables its own trigger and record_pain, both of which AlwaysAvailableActions
        /// would otherwise re-add, because removals in GetEffectiveActions run after the
        /// always-available union.
        /// </summary>
        public static readonly ScreenDefinition PainPopup = new ScreenDefinition
        {
            ScreenBlocks = new[]
            {
                "screen_pain_popup"
            },
            EnabledActions = new[]
            {
                "set_pain_level",
                "set_pain_area",
                "confirm_pain",
                "close_popup"
            },
            DisabledActions = new[] { "open_pain_popup", "record_pain" },
            AppContextTag = "[Popup: Pain Rating]",
            IsPopup = true,
            RetainsPopupLockdown = false,
            TriggerActions = new[] { "open_pain_popup" },
            CloseActions = new[] { "confirm_pain", "close_popup" }
        };

        /// <summary>
        /// Because this popup retains lockdown, HiddenInPopups actions are removed and the base
        /// screen's triggers are not re-added while it is open.
        /// </summary>
        public static readonly ScreenDefinition PauseMenu = new ScreenDefinition
        {
            ScreenBlocks = new[]
            {
                "screen_pause_menu",
                "activities"
            },
            EnabledActions = new[]
            {
                "pause_menu_resume",
                "pause_menu_finish",
                "pause_menu_tutorial",
                "pause_menu_volume",
                "go_home"
            },
            DisabledActions = new[]
            {
                "open_exercise_options"
            },
            AppContextTag = "[Popup: Pause Menu]",
            IsPopup = true,
            RetainsPopupLockdown = true,
            TriggerActions = new[] { "open_exercise_options" },
            CloseActions = new[] { "pause_menu_resume", "pause_menu_finish", "go_home" }
        };

        /// <summary>
        /// Its trigger pause_menu_volume is also listed in DisabledActions, so it stays out of the
        /// effective set even when this popup is evaluated on its own.
        /// </summary>
        public static readonly ScreenDefinition PauseMenuAudio = new ScreenDefinition
        {
            ScreenBlocks = new[]
            {
                "screen_pause_menu_audio"
            },
            EnabledActions = new[]
            {
                "pause_menu_game_volume",
                "pause_menu_system_volume",
                "pause_menu_back",
                "pause_menu_resume",
                "go_home"
            },
            DisabledActions = new[]
            {
                "pause_menu_volume"
            },
            AppContextTag = "[Popup: Pause Menu Audio]",
            IsPopup = true,
            RetainsPopupLockdown = true,
            TriggerActions = new[] { "pause_menu_volume" },
            CloseActions = new[] { "pause_menu_back", "pause_menu_resume", "go_home" }
        };

        /// <summary>
        /// Screens with empty TriggerActions are never returned by FindScreenByTrigger; they must
        /// be selected by the caller directly.
        /// </summary>
        public static readonly ScreenDefinition RPEScreen = new ScreenDefinition
        {
            ScreenBlocks = new[]
            {
                "screen_rpe"
            },
            EnabledActions = new[]
            {
                "set_rpe_rating",
                "skip_rpe_rating"
            },
            DisabledActions = new string[0],
            AppContextTag = "[Screen: RPE Rating]",
            IsPopup = false,
            TriggerActions = new string[0],
            CloseActions = new[] { "set_rpe_rating", "skip_rpe_rating" }
        };

        /// <summary>
        /// Shares its action keys with ChallengeDecrease, so the screen cannot be told apart from
        /// the action alone, only from AppContextTag and ScreenBlocks.
        /// </summary>
        public static readonly ScreenDefinition ChallengeIncrease = new ScreenDefinition
        {
            ScreenBlocks = new[]
            {
                "screen_challenge_increase"
            },
            EnabledActions = new[]
            {
                "accept_challenge_change",
                "decline_challenge_change"
            },
            DisabledActions = new string[0],
            AppContextTag = "[Screen: Challenge Increase]",
            IsPopup = false,
            TriggerActions = new string[0],
            CloseActions = new[] { "accept_challenge_change", "decline_challenge_change" }
        };

        /// <summary>
        /// Mirror of ChallengeIncrease with a different tag and block.
        /// </summary>
        public static readonly ScreenDefinition ChallengeDecrease = new ScreenDefinition
        {
            ScreenBlocks = new[]
            {
                "screen_challenge_decrease"
            },
            EnabledActions = new[]
            {
                "accept_challenge_change",
                "decline_challenge_change"
            },
            DisabledActions = new string[0],
            AppContextTag = "[Screen: Challenge Decrease]",
            IsPopup = false,
            TriggerActions = new string[0],
            CloseActions = new[] { "accept_challenge_change", "decline_challenge_change" }
        };

        /// <summary>
        /// Its only action is also its only close action, so proposing it always leaves the screen.
        /// </summary>
        public static readonly ScreenDefinition MountainSummit = new ScreenDefinition
        {
            ScreenBlocks = new[]
            {
                "screen_mountain_summit"
            },
            EnabledActions = new[]
            {
                "next_mountain"
            },
            DisabledActions = new string[0],
            AppContextTag = "[Screen: Mountain Summit]",
            IsPopup = false,
            TriggerActions = new string[0],
            CloseActions = new[] { "next_mountain" }
        };

        /// <summary>
        /// Reached only by direct selection, since it has no trigger actions.
        /// </summary>
        public static readonly ScreenDefinition MonthlyBadgeSummary = new ScreenDefinition
        {
            ScreenBlocks = new[]
            {
                "screen_monthly_badge_summary"
            },
            EnabledActions = new[]
            {
                "close_monthly_badge_summary"
            },
            DisabledActions = new string[0],
            AppContextTag = "[Screen: Monthly Badge Summary]",
            IsPopup = false,
            TriggerActions = new string[0],
            CloseActions = new[] { "close_monthly_badge_summary" }
        };

        // New Onboardign Calibration Process: Intro → Calibration (optional) → STS TEST fist , Then the rest of the questionnaire.
        public static readonly ScreenDefinition CalibrationPrompt = new ScreenDefinition
        {
            ScreenBlocks = new[]
            {
                "screen_calibration_prompt"
            },
            EnabledActions = new[]
            {
                "accept_calibration",
                "decline_calibration"
            },
            DisabledActions = new string[0],
            AppContextTag = "[Popup: Calibration]",
            IsPopup = true,
            RetainsPopupLockdown = true,
            TriggerActions = new string[0],
            CloseActions = new[] { "accept_calibration", "decline_calibration" }
        };

        /// <summary>
        /// skip_to_activity is enabled but not a close action: it opens SkipSitToStandConfirm on
        /// top of this screen instead of leaving it.
        /// </summary>
        public static readonly ScreenDefinition PersonalizeIntro = new ScreenDefinition
        {
            ScreenBlocks = new[]
            {
                "screen_personalize_intro"
            },
            EnabledActions = new[]
            {
                "continue_to_calibration",
                "skip_to_activity"
            },
            DisabledActions = new string[0],
            AppContextTag = "[Screen: Personalize]",
            IsPopup = false,
            TriggerActions = new string[0],
            CloseActions = new[] { "continue_to_calibration" }
        };

        /// <summary>
        /// Triggered by skip_to_activity from PersonalizeIntro; as a retaining popup it keeps
        /// PersonalizeIntro's triggers out and hides the HiddenInPopups settings actions.
        /// </summary>
        public static readonly ScreenDefinition SkipSitToStandConfirm = new ScreenDefinition
        {
            ScreenBlocks = new[]
            {
                "screen_skip_sts_confirm"
            },
            EnabledActions = new[]
            {
                "confirm_skip",
                "cancel_skip"
            },
            DisabledActions = new string[0],
            AppContextTag = "[Popup: Skip Assessment]",
            IsPopup = true,
            RetainsPopupLockdown = true,
            TriggerActions = new[] { "skip_to_activity" },
            CloseActions = new[] { "confirm_skip", "cancel_skip" }
        };

        /// <summary>
        /// With no close actions, IsCloseAction is never true for this screen; turn_on_camera does
        /// not count as leaving it.
        /// </summary>
        public static readonly ScreenDefinition CameraTutorial = new ScreenDefinition
        {
            ScreenBlocks = new[]
            {
                "screen_camera_tutorial"
            },
            EnabledActions = new[]
            {
                "turn_on_camera"
            },
            DisabledActions = new string[0],
            AppContextTag = "[Screen: Camera Tutorial]",
            IsPopup = false,
            TriggerActions = new string[0],
            CloseActions = new string[0]
        };

        /// <summary>
        /// turn_on_camera is enabled here as on CameraTutorial, but only continue_to_next_step
        /// counts as closing.
        /// </summary>
        public static readonly ScreenDefinition SitToStandTutorial = new ScreenDefinition
        {
            ScreenBlocks = new[]
            {
                "screen_sit_to_stand_tutorial"
            },
            EnabledActions = new[]
            {
                "continue_to_next_step",
                "turn_on_camera"
            },
            DisabledActions = new string[0],
            AppContextTag = "[Screen: Sit-To-Stand Tutorial]",
            IsPopup = false,
            TriggerActions = new string[0],
            CloseActions = new[] { "continue_to_next_step" }
        };

        /// <summary>
        /// Both actions close the screen, since either one leaves the recap.
        /// </summary>
        public static readonly ScreenDefinition SitToStandRecap = new ScreenDefinition
        {
            ScreenBlocks = new[]
            {
                "screen_sit_to_stand_recap"
            },
            EnabledActions = new[]
            {
                "begin_test",
                "watch_tutorial"
            },
            DisabledActions = new string[0],
            AppContextTag = "[Screen: Sit-To-Stand Recap]",
            IsPopup = false,
            TriggerActions = new string[0],
            CloseActions = new[] { "begin_test", "watch_tutorial" }
        };

        /// <summary>
        /// continue_to_next_step is enabled but is not a close action here, unlike on Results and
        /// other steps.
        /// </summary>
        public static readonly ScreenDefinition Questionnaire = new ScreenDefinition
        {
            ScreenBlocks = new[]
            {
                "screen_questionnaire"
            },
            EnabledActions = new[]
            {
                "continue_to_next_step",
                "select_questionnaire_answer",
            },
            DisabledActions = new string[0],
            AppContextTag = "[Screen: Questionnaire]",
            IsPopup = false,
            TriggerActions = new string[0],
            CloseActions = new string[0]
        };

        /// <summary>
        /// Results is left only through continue_to_next_step.
        /// </summary>
        public static readonly ScreenDefinition Results = new ScreenDefinition
        {
            ScreenBlocks = new[]
            {
                "screen_results"
            },
            EnabledActions = new[]
            {
                "continue_to_next_step"
            },
            DisabledActions = new string[0],
            AppContextTag = "[Screen: Results]",
            IsPopup = false,
            TriggerActions = new string[0],
            CloseActions = new[] { "continue_to_next_step" }
        };

        /// <summary>
        /// close_popup is disabled so the only ways out are the explicit confirm or cancel, with
        /// cancel_exit also named as CancelAction.
        /// </summary>
        public static readonly ScreenDefinition ConfirmExitPopup = new ScreenDefinition
        {
            ScreenBlocks = new[]
            {
                "screen_confirm_exit"
            },
            EnabledActions = new[]
            {
                "confirm_exit",
                "cancel_exit"
            },
            DisabledActions = new[] { "close_popup" },
            CancelAction = "cancel_exit",
            AppContextTag = "[Popup: Confirm Exit]",
            IsPopup = true,
            RetainsPopupLockdown = false,
            TriggerActions = new[] { "close_app" },
            CloseActions = new[] { "confirm_exit", "cancel_exit" }
        };

        /// <summary>
        /// Entered through free_play and disables free_play and start_program, so the AI cannot
        /// re-enter it or start a program from here.
        /// </summary>
        public static readonly ScreenDefinition BrowseActivities = new ScreenDefinition
        {
            ScreenBlocks = new[]
            {
                "activities",
                "exercise_plan"
            },
            EnabledActions = new[]
            {
                "open_exercise_options",
                "go_to_sleep",
                "close_app",
                "go_home",
                "open_home_screen",
                "fetch_progress_info",
                "fetch_day_info",
                "fetch_month_info",
                "fetch_movement_info"
            },
            DisabledActions = new[]
            {
                "start_program",
                "free_play"
            },
            AppContextTag = "[Screen: Browse Activities]",
            IsPopup = false,
            TriggerActions = new[] { "free_play" },
            CloseActions = new string[0],
            IncludesActivityOpenActions = true
        };

        /// <summary>
        /// TriggerActions is empty, so open_exercise_options resolves to PauseMenu through
        /// FindScreenByTrigger, never to this popup.
        /// </summary>
        public static readonly ScreenDefinition ExerciseOptionsScreen = new ScreenDefinition
        {
            ScreenBlocks = new[]
            {
                "screen_exercise_options"
            },
            EnabledActions = new[]
            {
                "change_stance",
                "change_arms",
                "close_popup"
            },
            DisabledActions = new[]
            {
                "open_exercise_options",
            },
            AppContextTag = "[Popup: Exercise Options]",
            IsPopup = true,
            RetainsPopupLockdown = false,
            TriggerActions = new string[0],
            CloseActions = new[] { "close_popup" }
        };

        /// <summary>
        /// ScreenBlocks is empty, so this screen adds no screen-specific instruction blocks.
        /// </summary>
        public static readonly ScreenDefinition AccountSettingsScreen = new ScreenDefinition
        {
            ScreenBlocks = new string[0],
            EnabledActions = new[]
            {
                "go_home",
                "open_home_screen",
                "fetch_progress_info",
                "fetch_day_info",
                "fetch_month_info",
                "fetch_movement_info",
                "free_play",
                "start_program",
                "go_to_sleep",
                "close_app",
                "open_exercise_options",
            },
            DisabledActions = new string[0],
            AppContextTag = "[Screen: Account Settings]",
            IsPopup = false,
            TriggerActions = new string[0],
            CloseActions = new[] { "go_home" },
            IncludesActivityOpenActions = true
        };

        /// <summary>
        /// set_ai_features_enabled is also always available; listing it here keeps it even if
        /// always-available handling changes.
        /// </summary>
        public static readonly ScreenDefinition SignUpPreferences = new ScreenDefinition
        {
            ScreenBlocks = new[]
            {
                "screen_signup_preferences"
            },
            EnabledActions = new[]
            {
                "change_stance",
                "change_arms",
                "continue_to_next_step",
                "accept_preferences",
                "set_ai_features_enabled"
            },
            DisabledActions = new string[0],
            AppContextTag = "[Screen: Sign-Up Exercise Preference]",
            IsPopup = false,
            TriggerActions = new string[0],
            CloseActions = new[] { "continue_to_next_step" }
        };

        /// <summary>
        /// Terms are left only through continue_to_next_step; scrolling and reading sections stay
        /// on the screen.
        /// </summary>
        public static readonly ScreenDefinition SignUpTerms = new ScreenDefinition
        {
            ScreenBlocks = new[]
            {
                "screen_signup_terms"
            },
            EnabledActions = new[]
            {
                "scroll_terms",
                "read_terms_section",
                "continue_to_next_step"
            },
            DisabledActions = new string[0],
            AppContextTag = "[Screen: Sign-Up Terms Of Service]",
            IsPopup = false,
            TriggerActions = new string[0],
            CloseActions = new[] { "continue_to_next_step" }
        };

        // -------------------------------------------------------------------------
        // All screens
        // -------------------------------------------------------------------------

        /// <summary>
        /// All known screen definitions, searched by FindScreenByTrigger.
        /// </summary>
        public static readonly ScreenDefinition[] AllScreens =
        {
            HomeScreen,
            PreActivity,
            PlayScreen,
            PainPopup,
            PauseMenu,
            PauseMenuAudio,
            RPEScreen,
            ChallengeIncrease,
            ChallengeDecrease,
            MountainSummit,
            MonthlyBadgeSummary,
            CalibrationPrompt,
            PersonalizeIntro,
            SkipSitToStandConfirm,
            CameraTutorial,
            SitToStandTutorial,
            SitToStandRecap,
            Questionnaire,
            Results,
            ConfirmExitPopup,
            BrowseActivities,
            ExerciseOptionsScreen,
            AccountSettingsScreen,
            SignUpPreferences,
            SignUpTerms
        };

        // -------------------------------------------------------------------------
        // Action lists
        // -------------------------------------------------------------------------

        /// <summary>Actions the AI may perform on ANY screen regardless of what is currently open.</summary>
        public static readonly string[] AlwaysAvailableActions =
        {
            "open_pain_popup",
            "clear_pain",
            "record_pain",
            "change_voice",
            "set_ai_features_enabled",
            "change_language",
            "change_name",
            "go_sleep_for_time",
            "set_short_term_memory",
            "set_long_term_memory",
            "fetch_activity_info",
            "stop_listening_not_user"
        };

        /// <summary>Actions that navigate between screens without being any screen's
        /// trigger action; IsScreenTransitionAction counts them as transitions.</summary>
        public static readonly string[] NavigationExtraActions =
        {
            "go_to_sleep",
            "go_sleep_for_time"
        };

        /// <summary>Actions that are removed from the effective set while a popup
        /// that retains lockdown is open.</summary>
        public static readonly string[] HiddenInPopups =
        {
            "change_voice",
            "set_ai_features_enabled",
            "change_language",
            "change_name",
            "go_sleep_for_time"
        };

        // -------------------------------------------------------------------------
        // Action lookups
        // -------------------------------------------------------------------------

        /// <summary>Returns the screen whose TriggerActions contain the action, or
        /// PreActivity for a synthesized open_* activity action; null if none.</summary>
        public static ScreenDefinition? FindScreenByTrigger(string actionKey)
        {
            // The first matching screen wins, so AllScreens order decides which screen owns a
            // trigger key that is listed by more than one screen.
            foreach (var screen in AllScreens)
                if (screen.TriggerActions != null && screen.TriggerActions.Contains(actionKey))
                    return screen;
            // Checked only after the explicit triggers; a null actionKey throws here if no screen
            // matched first.
            if (actionKey.StartsWith("open_") && GetActivityOpenActionKeys().Contains(actionKey))
                return PreActivity;
            return null;
        }

        /// <summary>True when the action closes or leaves the given screen.</summary>
        public static bool IsCloseAction(ScreenDefinition screen, string actionKey)
        {
            // A missing CloseActions array means nothing closes the screen.
            return screen.CloseActions != null && screen.CloseActions.Contains(actionKey);
        }

        /// <summary>True when the action opens a screen or is a navigation extra.</summary>
        public static bool IsScreenTransitionAction(string actionKey)
        {
            // go_to_sleep and go_sleep_for_time trigger no screen but must still count as
            // transitions.
            return FindScreenByTrigger(actionKey).HasValue || NavigationExtraActions.Contains(actionKey);
        }

        /// <summary>The popup's own actions: enabled, close and (if included) open_* activity actions.</summary>
        public static HashSet<string> GetOwnActions(ScreenDefinition popup)
        {
            // DisabledActions are ignored here; an action listed both as own and disabled still
            // counts as the popup's own.
            var actions = new HashSet<string>();
            if (popup.EnabledActions != null) foreach (var a in popup.EnabledActions) actions.Add(a);
            if (popup.CloseActions != null) foreach (var a in popup.CloseActions) actions.Add(a);
            // Adds the same keys as the IncludesActivityOpenActions branch of GetEffectiveActions,
            // so open_* actions count as own actions for popups like PreActivity.
            if (popup.IncludesActivityOpenActions) foreach (var a in GetActivityOpenActionKeys()) actions.Add(a);
            return actions;
        }

        /// <summary>True when a non-retaining popup receives a screen transition
        /// action that is not one of its own actions.</summary>
        public static bool IsPopupExternalAction(ScreenDefinition popup, string actionKey)
        {
            // Retaining popups and non-popups never report external actions.
            if (!popup.IsPopup || popup.RetainsPopupLockdown) return false;
            // An action handled by the popup itself, such as PreActivity's free_play or go_home
            // close actions, is not treated as external even though it is also a screen
            // transition.
            if (GetOwnActions(popup).Contains(actionKey)) return false;
            return IsScreenTransitionAction(actionKey);
        }

        /// <summary>
        /// Returns the actions the AI may propose on a single screen. A popup is
        /// evaluated as an open popup with no base screen.
        /// </summary>
        public static HashSet<string> GetEffectiveActions(ScreenDefinition screen)
        {
            // A popup alone is passed as the only open popup with no base screen, so no base
            // triggers get re-added and its own TriggerActions are removed.
            IReadOnlyList<ScreenDefinition> singlePopup = screen.IsPopup
                ? new[] { screen }
                : null;
            return GetEffectiveActions(screen.IsPopup ? null : screen, singlePopup);
        }

        /// <summary>Returns the actions the AI may propose with a base screen and
        /// any open popups: the union of their actions and AlwaysAvailableActions,
        /// with the base screen's triggers re-added when only non-retaining popups
        /// are open, HiddenInPopups removed when a retaining popup is open, then
        /// every DisabledActions entry and every open popup's TriggerActions removed.</summary>
        public static HashSet<string> GetEffectiveActions(ScreenDefinition? baseScreen, IReadOnlyList<ScreenDefinition> openPopups)
        {
            // A set, so actions listed by several sources appear once and removals delete every
            // copy.
            var actions = new HashSet<string>();

            // Adds enabled and synthesized open_* actions only; close actions are not added, so a
            // close action must also be enabled to be proposable.
            void AddScreenActions(ScreenDefinition s)
            {
                if (s.EnabledActions != null) foreach (var a in s.EnabledActions) actions.Add(a);
                if (s.IncludesActivityOpenActions) foreach (var a in GetActivityOpenActionKeys()) actions.Add(a);
            }

            if (baseScreen.HasValue) AddScreenActions(baseScreen.Value);

            // One retaining popup anywhere in the stack is enough to lock down the whole set.
            bool anyRetaining = false;
            bool anyPopupOpen = false;
            if (openPopups != null)
            {
                foreach (var popup in openPopups)
                {
                    AddScreenActions(popup);
                    anyRetaining |= popup.RetainsPopupLockdown;
                    // An empty list behaves like null: no popup counts as open.
                    anyPopupOpen = true;
                }
            }

            // While only non-retaining popups are open, the base screen's
            // triggers stay pickable.
            if (anyPopupOpen && !anyRetaining && baseScreen.HasValue && baseScreen.Value.TriggerActions != null)
                foreach (var trigger in baseScreen.Value.TriggerActions) actions.Add(trigger);

            // Cross-cutting features — framework-level, never opted out per screen.
            foreach (var a in AlwaysAvailableActions) actions.Add(a);

            // A popup that retains lockdown hides these actions.
            if (anyRetaining)
                foreach (var action in HiddenInPopups) actions.Remove(action);

            // 1. Explicit DisabledActions of the base screen.
            if (baseScreen.HasValue && baseScreen.Value.DisabledActions != null)
                foreach (var a in baseScreen.Value.DisabledActions) actions.Remove(a);

            // 2a. Explicit DisabledActions of every open popup.
            if (openPopups != null)
                foreach (var popup in openPopups)
                    if (popup.DisabledActions != null)
                        foreach (var a in popup.DisabledActions) actions.Remove(a);

            // 2b. An open popup cannot be opened again: its TriggerActions are removed.
            if (openPopups != null)
                foreach (var popup in openPopups)
                    if (popup.TriggerActions != null)
                        foreach (var a in popup.TriggerActions) actions.Remove(a);

            // Removals always run after all additions, so a disabled or trigger key stays out even
            // if the base screen, a popup or AlwaysAvailableActions lists it. For example, with
            // HomeScreen under PreActivity, start_program is added by HomeScreen and by the
            // trigger re-add, then removed by PreActivity's DisabledActions.
            return actions;
        }

        /// <summary>
        /// Returns the instruction blocks a screen includes in the system prompt.</summary>
        public static HashSet<string> GetEffectiveBlocks(ScreenDefinition screen)
        {
            // Only the screen's own blocks are returned; popups' blocks are not merged with a base
            // screen here.
            var blocks = new HashSet<string>();
            if (screen.ScreenBlocks != null) foreach (var b in screen.ScreenBlocks) blocks.Add(b);
            return blocks;
        }
    }
}
