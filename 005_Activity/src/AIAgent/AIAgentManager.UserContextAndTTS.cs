using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;

using static GlobalBehaviours.Global;
using General.Configuration;
using General.Globals;
using UI.General;
using System.IO;
using System.Threading.Tasks;
using System.Globalization;
using General;
using System.Threading;
using General.Attributes;
using OBTENEX.Portal.Lib;
using General.Badges;
using System.Text;
using System.Globalization;
using SimpleStance = General.Globals.SimpleStance;
using BadgeCategory = General.Badges.BadgeCategory;
using TimeProvider = General.TimeProvider;

namespace AIAgent
{
    public partial class AIAgentManager : Singleton<AIAgentManager>
    {
        private void HandleUserContextChanged()
        {
            Debug.Log($"[AIAgent] HandleUserContextChanged called. PlayingUser={UserSettings.PlayingUser?.ID.ToString() ?? "null"}, LastConfiguredUserId={_lastConfiguredUserId}");
            var user = UserSettings.PlayingUser;
            // A user without a valid ID maps to -1, the same value stored when no user is playing,
            // so a repeated signed-out call compares equal and skips the reset block.
            int currentUserId = user != null && user.HasValidID ? user.ID : -1;

            // Everything in this block is per-user state; it runs before the profile is rebuilt so
            // the new user's context is never mixed with the previous user's chat, threads, queued
            // profile notices or memories.
            if (_lastConfiguredUserId != currentUserId)
            {
                _widgetActivated = false;
                _pendingPreferenceOverride = null; // Fresh user - stale override invalid
                if (_masterPromptPrefetch != null && _masterPromptPrefetch.IsCompleted)
                    _masterPromptPrefetch = null; // Completed old-user prefetch; never cancel an in-flight one
                StopAIFlow(releaseForeground: true); // Reset conversation/API state only if an AI flow is running
                _widget?.ForceHide();
                ClearChatHistory();
                // All three provider threads are cleared, not just the active one, so switching
                // provider later cannot resume the old user's conversation.
                AIAgentAzureOpenAI.ClearThread();
                AIAgentOpenAI.ClearThread();
                AIAgentGemini.ClearThread();
                ProfileChangeNotificationQueue.Clear();

                // Memory is switched before the server pull is requested, so the pulled memories
                // are filed under the new user ID, including -1 when nobody is signed in.
                Memory.HandleUserChanged(currentUserId);
                RequestServerMemories(currentUserId);
            }
            else
            {
                // Same user: a login that happened before IsAppLoggedIn armed the 401 recovery gets its memory pull here (B#,CX)
                if (_memoryPullAwaitingSignIn && AppSettings.Instance.HasValidApiToken)
                    RequestServerMemories(currentUserId);
            }

            if (user != null && user.HasValidID)
            {
                // A locally chosen AI preference wins over the incoming user data until the server
                // reports the same value; only then is the override dropped.
                if (_pendingPreferenceOverride.HasValue)
                {
                    if (user.AIFeaturePreference == _pendingPreferenceOverride.Value)
                        _pendingPreferenceOverride = null; // Server confirmed
                    else
                    {
                        Debug.Log($"[AIAgent] Restoring AI preference override {_pendingPreferenceOverride.Value} " +
                                  $"over incoming {user.AIFeaturePreference}");
                        user.AIFeaturePreference = _pendingPreferenceOverride.Value;
                    }
                }

                // Raised after any override is restored, so listeners read the final preference
                // rather than the server's stale one.
                CurrentAIModeChanged?.Invoke(); // Refresh UI state (greyed out sliders, etc.)
                // Builds the profile context before the master prompt prefetch and greeting below,
                // which read it.
                UpdateUserAIAgentData(); // Populate user's therapy data from server
                if (IsAgentActive)
                    PrefetchMasterPrompt();
                // The two branches are exclusive: a disabled backend hides an active widget, an
                // enabled backend with an inactive widget arms the greeting, and otherwise nothing
                // changes.
                if (!IsBackendAIEnabled && _widgetActivated)
                {
                    Debug.Log("[AIAgent] AI features disabled (backend config or admin context), hiding widget");
                    _widgetActivated = false;
                    _widget?.ForceHide();
                }
                else if (IsBackendAIEnabled && !_widgetActivated)
                {
                    MarkGreetingPending();
                }

                // For a new user this is still true here because _lastConfiguredUserId is only
                // updated inside this branch, after the reset block has already run.
                if (_lastConfiguredUserId != user.ID) // New user or first configuration
                {
                    Debug.Log($"[AIAgent] User changed from {_lastConfiguredUserId} to {user.ID}, waiting for pain data before greeting");
                    _lastConfiguredUserId = user.ID;
                    // The previous user's home story highlight must not reach the new user's
                    // context; clearing it also rebuilds AIAgentUserData.
                    ClearHomeStoryHighlight();
                    MarkGreetingPending();

                    // Usually returns early, because _widgetActivated was cleared above; the
                    // greeting stays pending and a later call to TryStartGreeting sends it once
                    // the gates open.
                    TryStartGreeting();
                }
                else
                {
                    Debug.Log($"[AIAgent] User ID unchanged ({user.ID}), skipping post-login message");
                }
            }
            else
            {
                Debug.Log("[AIAgent] No PlayingUser, resetting lastConfiguredUserId");
                // Resetting to -1 makes the next valid user count as new and receive the full
                // reset and greeting.
                _lastConfiguredUserId = -1;
                StopAIFlow(releaseForeground: true); // Reset any pending state and abort in-flight HTTP requests
                _widgetActivated = false;
                _setupCompleteGreetingOwed = false; // Stale debt would auto-open the widget on the next login screen (CX)
                _widget?.ForceHide();
            }
        }

        /// <summary>
        /// Sends the pending greeting only when every gate is open; each early return leaves
        /// _pendingGreeting set so a later call can retry.
        /// </summary>
        private void TryStartGreeting()
        {
            if (!HasUserSettings)
                return;

            // Both the pending flag and an activated widget are required; a greeting is never
            // generated into a hidden widget.
            if (!_pendingGreeting || !_widgetActivated)
                return;

            // The home story highlight is about to be sent: hold the greeting until the AI's highlight is parsed in UpdateHomePageInfo,
            // otherwise the greeting renders while the Home tab is still off-screen behind the Welcome tab (CI)
            if (_holdingGreetingForHomeStory)
                return;

            // AI turned off keeps the greeting pending instead of dropping it, so re-enabling AI
            // still greets.
            if (CurrentAIMode == OBTENEX.Portal.Lib.AIFeaturePreference.Off)
                return; // Stay pending; do not clear - re-generatei when AI is re-enabled

            // Cleared before generation so a re-entrant call cannot start a second greeting.
            _pendingGreeting = false;
            // Time spent waiting behind the gates, e.g. marked at 12.0 s and started at 14.5 s
            // gives 2.50 s.
            LastGreetingGateWait = Time.realtimeSinceStartup - _greetingPendingStart;
            Debug.Log($"[AIAgent] Backend data ready, generating greeting " +
                      $"({LastGreetingGateWait:F2}s behind the gates)");
            _currentAIContext = AIAgentContext.Welcome;
            MarkConversationStart("AutoGreeting");
            GenerateAgentGreeting();
        }

        /// <summary>
        /// Marks that a greeting is awaited, recording for the "Activated when" service row the
        /// moment the wait began (a re-mark while already pending keeps the original start).
        /// </summary>
        private void MarkGreetingPending()
        {
            // Only the first mark sets the start time, so a repeated mark does not shorten the
            // measured wait.
            if (!_pendingGreeting)
                _greetingPendingStart = Time.realtimeSinceStartup;
            _pendingGreeting = true;
        }

        /// <summary>
        /// Updates the AI hint labels on sensitive AI settings capabilities.
        /// </summary>
        private void UpdateAISettingsHints()
        {
            if (_aiVoiceCapability != null)
                _aiVoiceCapability.AIHint = $"Current: {CurrentAIVoice}";
            if (_aiFeaturesEnabledCapability != null)
                _aiFeaturesEnabledCapability.AIHint = "Current: AI features " +
                    (CurrentAIMode == OBTENEX.Portal.Lib.AIFeaturePreference.Off ? "disabled" : "enabled");
        }

        /// <summary>
        /// Parses a boolean value from a string. Accepts: "true"/"TRUE"/"0"/"false"/"FALSE"/"1"/"yes"/"on".
        /// </summary>
        private static bool ParseBoolArg(string value)
        {
            // Null and empty both count as false.
            if (string.IsNullOrEmpty(value)) return false;

            // Handle explicit boolean strings
            string trimmed = value.Trim().Trim('"');

            // bool.TryParse is case-insensitive, so "true", "TRUE" and "False" are handled here;
            // "0" falls through and returns false.
            if (bool.TryParse(trimmed, out bool result))
                return result;

            // "1", "yes" and "on" count as true, anything else as false
            return trimmed == "1" || trimmed.Equals("yes", StringComparison.OrdinalIgnoreCase) || trimmed.Equals("on", StringComparison.OrdinalIgnoreCase);
        }

        // Call this method whenever user data changes
        public void RefreshUserData()
        {
            UpdateUserAIAgentData();
        }

        /// <summary>
        /// Lists the session's exercise activities per body-part category by their localized activity titles (e.g. "Lateral extensions"), deduplicated,
        /// for the optional second line of the body-parts badge claim. Driven by each activity's primary badge category with a stance-aware lookup.
        /// </summary>
        public string BuildBadgeActivitiesBlock()
        {
            // Without user settings the Arms stance is assumed for the activity lookup.
            SimpleStance stance = HasUserSettings ? UserSettings.Stance : SimpleStance.Arms;
            StringBuilder builder = new StringBuilder();

            // This fixed array sets the line order of the block.
            foreach (BadgeCategory category in new[] { BadgeCategory.Legs, BadgeCategory.Arms, BadgeCategory.Core, BadgeCategory.Cognitive })
            {
                List<string> titles = new List<string>();
                foreach (ModuleType activity in BadgeVariables.GetActivitiesForPrimaryCategory(category, stance))
                {
                    // Looks up the key "GameInfo/<activity>Title"; the title is skipped when the
                    // result is null or empty.
                    string title = I2.Loc.LocalizationManager.GetTranslation($"GameInfo/{activity}Title", true, 0, true, false, null, null, true, false);
                    // Different activities can share one localized title, so titles rather than
                    // activities are deduplicated.
                    if (!string.IsNullOrEmpty(title) && !titles.Contains(title))
                        titles.Add(title); // Deduped, short
                }
                // Categories with no titled activities produce no line at all.
                if (titles.Count == 0) continue;
                // Each line looks like "  Legs: Squats, Lunges." and ends with a newline.
                builder.Append("  ").Append(category).Append(": ").Append(string.Join(", ", titles)).Append(".\n");
            }

            // Removes only the last newline; when no category has titles the result is an empty
            // string.
            return builder.ToString().TrimEnd('\n');
        }

        /// <summary>
        /// Keeps the single greeting (the only intervention) from a session's first launch (sign-in or sign-up alike) out of the chat
        /// until its home story highlight has been captured, so the greeting types in while the Home tab is on screen instead of
        /// behind the Welcome tab (CI).
        /// </summary>
        public void HoldGreetingForHomeStory()
        {
            // Stays set until SetHomeStoryHighlight clears it; while it is set, TryStartGreeting
            // returns early.
            _holdingGreetingForHomeStory = true;
        }

        /// <summary>
        /// Stores the home story highlight (built by HomeStoryMessage's populate-loop) and releases a pending greeting. Null or
        /// empty clears the holder (CI).
        /// </summary>
        public void SetHomeStoryHighlight(string block)
        {
            // Null is stored as empty, so the checks that follow only need string.IsNullOrEmpty.
            _homeStoryHighlight = block ?? string.Empty;
            // Cleared before TryStartGreeting below, which would otherwise still be blocked.
            _holdingGreetingForHomeStory = false;
            // The login-time UpdateUserAIAgentData ran before the story's first pain sentence arrived:
            // re-assemble the context so the story awaiting its reply still reaches the AI alongside the greeting (CI)
            UpdateUserAIAgentData();
            TryStartGreeting();
        }

        public void ClearHomeStoryHighlight()
        {
            // Skipped when nothing is stored, which avoids rebuilding the profile on every user
            // switch.
            if (string.IsNullOrEmpty(_homeStoryHighlight)) return;
            _homeStoryHighlight = string.Empty;
            // Rebuilt at once so the removed highlight also leaves AIAgentUserData.
            UpdateUserAIAgentData();
        }

        /// <summary>
        /// Saved per-user exercise defaults the AI must adopt as setup defaults, one JSON member per line, each included only
        /// while its setup action is an enabled capability.
        /// </summary>
        private string SavedExerciseDefaultsForAI()
        {
            // Returns an empty string with no user, so the profile JSON loses these lines instead
            // of failing.
            User user = GlobalBehaviours.Global.UserSettings.PlayingUser;
            if (user == null) return string.Empty;

            // Each entry pairs a JSON key with the capability action key that must be enabled for
            // it to be sent.
            List<AIAgentCapability> enabled = GetEnabledCapabilities();
            (string Key, string Gate, string Value)[] defaults =
            {
                ("stance", "change_stance", user.SavedStance.ToString()),
                ("arms", "change_arms", user.SavedPlayingSide.ToString()),
                ("range_of_motion_left", "change_rom_left", user.SavedRoM.Left.ToString()),
                ("range_of_motion_right", "change_rom_right", user.SavedRoM.Right.ToString()),
            };
            StringBuilder block = null;
            // The StringBuilder is created only when a first line passes the gate, so with no
            // enabled gates the method returns an empty string.
            foreach ((string key, string gate, string value) in defaults)
            {
                // A default is sent only while the AI can act on it through the matching setup
                // action.
                if (!enabled.Exists(c => c.ActionKey == gate)) continue;
                (block ?? (block = new StringBuilder())).Append(ProfileLineIndent).Append("\"" + key + "\": \"" + value + "\",");
            }
            return block?.ToString() ?? string.Empty;
        }

        private void UpdateUserAIAgentData()
        {
            // Without user settings AIAgentUserData keeps its previous value; it is not cleared.
            if (!HasUserSettings)
                return;

            var user = UserSettings.PlayingUser;
            if (user == null)
            {
                AIAgentUserData = string.Empty;
            }
            else
            {
                // Every line before todays_program_status ends with a comma, so the saved defaults
                // can be inserted after pain_area and the object stays valid JSON: the final
                // member has no comma.
                AIAgentUserData =
                    "### CONTEXT: USER_PROFILE\r\n" +
                    "                    {\r\n" +
                    $"                      \"first_name\": \"{user.FirstName}\",\r\n" +
                    $"                      \"today\": \"{TodayForPrompt()}\",\r\n" +
                    $"                      \"language\": \"{user.Language}\",\r\n" +
                    $"                      \"pain_severity\": \"{Pain?.CurrentPainLevel ?? 0}\",\r\n" +
                    $"                      \"pain_area\": \"{Pain?.CurrentPainArea ?? string.Empty}\",{SavedExerciseDefaultsForAI()}\r\n" +
                    $"                      \"todays_program_status\": \"{GetTodaysProgramStatus()}\"\r\n" +
                    "                    }\r\n" +
                    "                    ### END CONTEXT";
            }

            // Home story highlight rides in the same role-user carrier, appended last (CI).
            if (string.IsNullOrEmpty(_homeStoryHighlight))
                return;
            // The highlight is added after the profile; if there is no profile it becomes the
            // whole context on its own.
            AIAgentUserData = string.IsNullOrEmpty(AIAgentUserData)
                ? _homeStoryHighlight
                : AIAgentUserData + Environment.NewLine + _homeStoryHighlight;
        }

        /// <summary>
        /// Today's full local date (e.g. "Wednesday 15 July 2026") for the prompts,
        /// carrying both weekday and date so the AI can match them against the plan's weekday pattern.
        /// </summary>
        public static string TodayForPrompt()
        {
            // Invariant culture keeps English weekday and month names whatever the device locale,
            // e.g. "Wednesday 15 July 2026".
            return TimeProvider.LocalNow.ToString("dddd d MMMM yyyy", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Derives the status from the text of ExercisePlanContext: one non-blank line per
        /// activity, and a line containing ✓ counts as completed.
        /// </summary>
        private string GetTodaysProgramStatus()
        {
            if (string.IsNullOrEmpty(ExercisePlanContext))
                return "no program set";

            var lines = ExercisePlanContext.Split('\n');
            int total = 0;
            int completed = 0;
            foreach (var line in lines)
            {
                var trimmed = line.Trim();
                if (string.IsNullOrEmpty(trimmed))
                    continue;
                total++;
                if (trimmed.Contains("✓"))
                    completed++;
            }

            // Whitespace-only plan text gives no lines and is reported the same way as no plan.
            if (total == 0)
                return "no program set";
            // ">=" treats any completed count at or above the total as all done.
            if (completed >= total)
                return "all activities completed for today";
            if (completed == 0)
                return $"0 of {total} activities completed";
            // For example, 2 checked lines out of 5 gives "2 of 5 activities completed".
            return $"{completed} of {total} activities completed";
        }

        /// <summary>
        /// Stores a reference to the app's ActivityDataList so it can be parsed on demand
        /// to build the AI's context. Should be called once after the asset is loaded.
        /// Also subscribes to playHistory.OnNewData to keep the context current.
        /// </summary>
        public void RegisterExercisePlanSource(UI.ActivitySelection.ActivityDataList data)
        {
            // A null source is ignored and any earlier registration is kept.
            if (data == null)
                return;

            _activityPlanDataRef = data;

            // The guard flags stop repeated registrations from adding the same handler more than
            // once.
            if (!_playHistorySubscribed && Singleton<General.PlayHistory.PlayHistoryManager>.Instance != null)
            {
                Singleton<General.PlayHistory.PlayHistoryManager>.Instance.OnNewData += RefreshExercisePlanContext;
                _playHistorySubscribed = true;
            }

            // When user settings are not ready yet this subscription is skipped, and a later
            // registration call can add it.
            if (!_planUserDataSubscribed && HasUserSettings)
            {
                UserSettings.PlayingUserDataChangedEvent += RefreshExercisePlanContextIfStanceChanged;
                UserSettings.SwitchedPlayingUserEvent += RefreshExercisePlanContext;
                _planUserDataSubscribed = true;
            }

            // Builds the context immediately so it does not wait for the first event.
            RefreshExercisePlanContext();
        }

        /// <summary>
        /// PlayingUserDataChangedEvent also fires for setups, exercises and location — only
        /// rebuild the plan context when the stance itself changed.
        /// </summary>
        private void RefreshExercisePlanContextIfStanceChanged()
        {
            if (_activityPlanDataRef == null) return; // no plan context will be built anyway
            if (!HasUserSettings) return;
            // Comparing against the stance used for the last build skips the rebuild for changes
            // to other user data.
            if (_planStance == UserSettings.PlayingUser.SavedStance) return;
            RefreshExercisePlanContext();
        }

        /// <summary>
        /// Rebuilds the ExercisePlanContext string from the registered ActivityDataList
        /// and the currently playing user's stance. Called once at startup and whenever
        /// play history changes.
        /// </summary>
        public void RefreshExercisePlanContext()
        {
            if (_activityPlanDataRef == null)
                return;

            // Without a playing user there is no stance to build the plan from.
            if (!HasUserSettings || UserSettings.PlayingUser == null)
                return;
            SimpleStance stance = UserSettings.PlayingUser.SavedStance;
            // Records the stance used for this build so RefreshExercisePlanContextIfStanceChanged
            // can detect a change.
            _planStance = stance;
            var manager = new UI.ActivitySelection.ActivityProgram.DailyProgramManager(_activityPlanDataRef, stance);
            var allActivities = manager.GetAllActivitiesForToday();
            var remainingSet = new HashSet<General.Configuration.ModuleType>(manager.GetRemainingActivitiesForToday());

            var sb = new StringBuilder();
            bool foundNext = false;
            for (int i = 0; i < allActivities.Count; i++)
            {
                var mod = allActivities[i];
                var tileData = _activityPlanDataRef.GetDataForModule(mod);
                string displayName = tileData != null ? tileData.DisplayName : mod.ToString();
                // An activity counts as completed when it is not in today's remaining set.
                bool completed = !remainingSet.Contains(mod);

                sb.Append($"{i + 1}. {displayName}");
                if (completed)
                    sb.Append(" ✓");
                else if (!foundNext)
                {
                    sb.Append(" — up next");
                    foundNext = true;
                }
                sb.AppendLine();
            }

            // Produces lines such as "1. Squats ✓" and "2. Lunges — up next";
            // GetTodaysProgramStatus counts the ✓ marks in this text.
            ExercisePlanContext = sb.ToString().TrimEnd();

            // Routine data must travel in the role "user" CONTEXT message, never the system
            // prompt: no-training-data models (o-series/GPT-5.x) resist system-channel context
            // injection ("instructions take precedence"), while the same numbers in a user
            // message are accepted - verified by A/B on live tool traces (C#).
            RefreshUserData();
        }

        /// <summary>
        /// The activity playing at the moment a game is launched (from START_MODULE).
        /// Lets a failed launch's AI follow-up target the game that actually failed.
        /// </summary>
        public string ActiveActivityKey { get; set; }

    #region Escarpe Testing

        public void TestVoiceWithProvider(string message, TTSProvider provider, AIAgentVoices voice)
        {
            if (string.IsNullOrEmpty(message))
            {
                Debug.LogWarning("[AIAgent] Test voice message is empty");
                return;
            }

            // Stop any running AI flow before the test voice takes over the widget
            StopAIFlow(releaseForeground: true);

            _messageToShow = message;
            BeginMessageDelivery();
            DestroyMessageAudioIfOwned();

            // Each TTS request takes a new counter value; callbacks compare their captured value
            // with _activeTtsTask and ignore results from a request that has since been replaced.
            _ttsTaskCounter++;
            _activeTtsTask = _ttsTaskCounter;
            int localTtsTracker = _activeTtsTask;

            RequestTTS(message, provider, voice,
                (AudioClip audioClip) =>
                {
                    // Stale/superseded: free the clip this call allocated (leak fix)
                    if (localTtsTracker != _activeTtsTask)
                    {
                        // A clip that arrives after being superseded is not used, so it is
                        // destroyed here.
                        if (audioClip != null) Destroy(audioClip);
                        return;
                    }
                    _activeTtsTask = 0;
                    _messageAudio = audioClip;
                },
                (string errorMsg) =>
                {
                    Debug.LogError($"[AIAgent] Test voice TTS failed: {errorMsg}");
                    // The error is logged even when stale, but state is only reset for the current
                    // request.
                    if (localTtsTracker != _activeTtsTask)
                        return;
                    _activeTtsTask = 0;
                    // Clearing the message and the displaying flag ends the message, so the widget
                    // does not stay on a message that has no audio.
                    _messageToShow = string.Empty;
                    FlushPendingAgentLog();
                    _isDisplayingMessage = false;
                }
            );
        }

        #endregion

        #region TTS Provider Routing

        /// <summary>
        /// Requests TTS audio using the specified provider and voice.
        /// Does not touch _messageAudio -- caller manages state.
        /// </summary>
        private void RequestTTS(string text, TTSProvider provider, AIAgentVoices voice,
            Action<AudioClip> onSuccess, Action<string> onError)
        {
            // An unknown provider reports through onError rather than throwing, so callers handle
            // it like any other TTS failure.
            switch (provider)
            {
                case TTSProvider.ElevenLabs:
                    var elConfig = PromptConfigs.GetElevenLabsVoiceConfig(voice);
                    AIAgentElevenLabs.GetTextToSpeech(text, elConfig, onSuccess, onError);
                    break;
                case TTSProvider.Inworld:
                    var iwConfig = PromptConfigs.GetInworldVoiceConfig(voice, CurrentLanguageCode);
                    AIAgentInworld.GetTextToSpeech(text, iwConfig, onSuccess, onError);
                    break;
                default:
                    onError?.Invoke($"Unknown TTS provider: {provider}");
                    break;
            }
        }

        /// <summary>
        /// Requests TTS audio using the current runtime-selected provider and voice.
        /// </summary>
        private void RequestTTS(string text, Action<AudioClip> onSuccess, Action<string> onError)
        {
            RequestTTS(text, PromptConfigs.TTSProvider, CurrentAIVoice, onSuccess, onError);
        }

        /// <summary>
        /// Returns true if the current provider supports streaming TTS.
        /// </summary>
        private bool ShouldUseStreamingTTS()
        {
            // Only Inworld supports streaming; every other provider uses the one-shot request
            // path.
            return PromptConfigs.TTSProvider == TTSProvider.Inworld;
        }

        /// <summary>
        /// Starts TTS for a message that is displaying but has no audio.
        /// Used when the user switches to TextAndVoice mode while a message is mid-display.
        /// Provider-aware: uses streaming (Inworld) or non-streaming (ElevenLabs) as appropriate.
        /// </summary>
        private void StartTTSForPendingMessage()
        {
            // Nothing to do unless a message is on screen without audio and still has raw text.
            if (!_isDisplayingMessage || _messageAudio != null || string.IsNullOrEmpty(_rawMessageText))
                return;

            Debug.Log("[AIAgent] Mode switched to TextAndVoice with pending message — starting TTS retroactively");

            // The Inworld path keeps the tags Inworld recognizes and removes only unknown ones;
            // other providers receive plain text with all tags removed.
            string ttsMessageSource = PromptConfigs.TTSProvider == TTSProvider.Inworld
                ? AIAgentEmotionTags.StripUnknownTags(_rawMessageText)
                : AIAgentEmotionTags.StripTags(_rawMessageText);

            DestroyMessageAudioIfOwned();

            _ttsTaskCounter++;
            _activeTtsTask = _ttsTaskCounter;
            int localTtsTracker = _activeTtsTask;
            _ttsStartTime = Time.realtimeSinceStartup;

            if (ShouldUseStreamingTTS())
            {
                // The empty first-chunk callback is intentional because the typewriter is already
                // running in this path.
                RequestStreamingTTS(ttsMessageSource,
                    onFirstChunkReady: () => { /* Mode switch path doesn't trigger typewriter */ },
                    onError: (string errorMsg) =>
                    {
                        // A failure is not retried here; the message simply stays text-only.
                        if (localTtsTracker != _activeTtsTask) return;
                        _activeTtsTask = 0;
                    }
                );
            }
            else
            {
                RequestTTS(ttsMessageSource,
                    (AudioClip audioClip) =>
                    {
                        // Stale/superseded: free the clip this call allocated (leak fix)
                        if (localTtsTracker != _activeTtsTask)
                        {
                            if (audioClip != null) Destroy(audioClip);
                            return;
                        }
                        LastTTSDuration = Time.realtimeSinceStartup - _ttsStartTime;
                        // Non-streaming returns the whole clip at once, so time to first audio and
                        // total time are the same.
                        LastTTSTotalDuration = LastTTSDuration; // Non-streaming: full clip arrives at once
                        _activeTtsTask = 0;
                        _messageAudio = audioClip;
                    },
                    (string errorMsg) =>
                    {
                        if (localTtsTracker != _activeTtsTask) return;
                        _activeTtsTask = 0;
                    }
                );
            }
        }

        /// <summary>
        /// Sets up real-time progressive TTS streaming via WebSocket.
        /// The typewriter begins when the first PCM chunk arrives (~800ms) rather than waiting
        /// for the complete non-streaming chunk (~7s).
        /// </summary>
        private void RequestStreamingTTS(string text, Action onFirstChunkReady, Action<string> onError)
        {
            // Cancel any existing streaming
            _streamingTtsCts?.Cancel();
            // Any previous stream is cancelled before its token source is replaced, so at most one
            // stream feeds _messageAudio.
            _streamingTtsCts?.Dispose();
            _streamingTtsCts = new CancellationTokenSource();

            _isStreamingTTS = true;
            _streamingTTSComplete = false;
            _streamedAudioDuration = 0f;

            // Takes whatever tracker the caller set; the caller must bump _activeTtsTask before
            // calling this method.
            int localTtsTracker = _activeTtsTask;

            var voiceConfig = PromptConfigs.GetInworldVoiceConfig(CurrentAIVoice, CurrentLanguageCode);

            AIAgentInworld.GetTextToSpeechStreaming(
                text, voiceConfig,
                onFirstChunk: (AudioClip clip) =>
                {
                    if (localTtsTracker != _activeTtsTask) return;
                    LastTTSDuration = Time.realtimeSinceStartup - _ttsStartTime;
                    _messageAudio = clip;
                    // First audio ends the loading state.
                    _isProcessing = false;
                    onFirstChunkReady?.Invoke();
                },
                onProgress: (float duration) =>
                {
                    if (localTtsTracker != _activeTtsTask) return;
                    _streamedAudioDuration = duration;
                },
                onComplete: (float finalDuration) =>
                {
                    if (localTtsTracker != _activeTtsTask) return;
                    _streamedAudioDuration = finalDuration;
                    _isStreamingTTS = false;
                    _streamingTTSComplete = true;
                    // _activeTtsTask is cleared only on completion; until then, chunks for this
                    // request still pass the tracker check.
                    _activeTtsTask = 0;
                    LastTTSTotalDuration = Time.realtimeSinceStartup - _ttsStartTime;
                },
                onError: (string errorMsg) =>
                {
                    if (localTtsTracker != _activeTtsTask) return;
                    Debug.LogError($"[AIAgent] Streaming TTS error: {errorMsg}");

                    // Over half a second already streamed is kept as a truncated reply and marked
                    // as a delivery failure; less than that falls back to a full non-streaming
                    // request.
                    if (_streamedAudioDuration > 0.5f)
                    {
                        // Some audio already streamed -- treat as complete (audio may be truncated)
                        _isStreamingTTS = false;
                        _streamingTTSComplete = true;
                        _ttsDeliveryFailed = true;
                        _activeTtsTask = 0;
                    }
                    else
                    {
                        // No audio streamed -- fall back to non-streaming TTS
                        _isStreamingTTS = false;
                        _streamingTTSComplete = false;
                        _streamedAudioDuration = 0f;
                        // Drops the partial streamed clip before the non-streaming request
                        // replaces it.
                        DestroyMessageAudioIfOwned();

                        // The fallback keeps the same tracker, so an interrupt during the fallback
                        // still invalidates it.
                        RequestTTS(text,
                            (AudioClip audioClip) =>
                            {
                                if (localTtsTracker != _activeTtsTask)
                                {
                                    // Superseded: free this call's clip (leak fix)
                                    if (audioClip != null) Destroy(audioClip);
                                    return;
                                }
                                _activeTtsTask = 0;
                                _messageAudio = audioClip;
                                _isProcessing = false;
                                // Do NOT invoke onFirstChunkReady here — typewriter was already started (or will start) with the text-only
                            },
                            (string fallbackError) =>
                            {
                                if (localTtsTracker != _activeTtsTask) return;
                                _ttsDeliveryFailed = true;
                                _activeTtsTask = 0;
                                _isProcessing = false;
                                // TTS failed definitively — call onError so the pending message
                                // gets shown.
                                onError?.Invoke(fallbackError);
                            }
                        );
                    }
                },
                cancellationToken: _streamingTtsCts.Token
            );
        }

        /// <summary>
        /// Interrupts any ongoing TTS playback and processing.
        /// Can be called when user wants to stop current TTS and hear a new message.
        /// </summary>
        public void InterruptTTS()
        {
            // Setting the tracker to 0 means every pending TTS callback fails its tracker check
            // and does nothing.
            _activeTtsTask = 0;
            _prefetchedTtsText = null; // Discard cache - new TTS source will come from streaming pipeline
            CleanupStreamingTTS();

            // A muting action force-completes the acknowledgement too: keeping its held audio would be an acknowledgement the user cut short (CV)
            if (_ackActive) { DropAcknowledgementHeldAudio(); return; }

            StopMessageAudio();
            DestroyMessageAudioIfOwned();
            _widget?.ResetTTSPlaybackState();
        }

        /// <summary>
        /// Holds incoming streamed text and audio back while announced tool calls resolve.
        /// </summary>
        public void HoldForToolResolution()
        {
            // Clears clips held for earlier tools without destroying them; DiscardToolHold is the
            // path that destroys a held clip.
            _heldForTools = true;
            _heldTtsClip = null;
            _heldStreamingText = null;
        }

        /// <summary>
        /// Ends the tool hold and hands the held text and audio to the widget.
        /// </summary>
        public void ReleaseFromToolHold()
        {
            if (!_heldForTools)
                return;

            _heldForTools = false;
            if (_heldStreamingText != null)
            {
                // Held text is applied before the held audio so the widget shows the final text
                // when playback starts.
                UpdateStreamingDisplayText(_heldStreamingText);
                _heldStreamingText = null;
            }
            if (_heldTtsClip != null)
            {
                _messageAudio = _heldTtsClip;
                _heldTtsClip = null;
                _isProcessing = false;
            }
        }

        /// <summary>
        /// Ends the tool hold and drops the held text and audio.
        /// </summary>
        private void DiscardToolHold()
        {
            _heldForTools = false;
            _heldStreamingText = null;
            if (_heldTtsClip != null)
            {
                // A held clip never reached _messageAudio, so it is destroyed here.
                Destroy(_heldTtsClip);
                _heldTtsClip = null;
            }
        }

        /// <summary>
        /// Clean up all streaming TTS resources. Releases any tool-held incoming audio.
        /// </summary>
        private void CleanupStreamingTTS()
        {
            // Runs first so held audio from a stream being torn down is destroyed and never
            // released.
            DiscardToolHold();

            _streamingTtsCts?.Cancel();
            _streamingTtsCts?.Dispose();
            _streamingTtsCts = null;

            _isStreamingTTS = false;
            _streamingTTSComplete = false;
            _streamedAudioDuration = 0f;
        }

        #endregion

        #region Sentence-Level Pipeline TTS

        /// <summary>
        /// Sets up the sentence-level streaming TTS pipeline.
        /// Called by ChatResponseOpenAIStreaming when text streaming begins and TTS is needed.
        ///
        /// The pipeline:
        ///   1. Caller accumulates text deltas and finds sentence boundaries.
        ///   2. Caller enqueues complete tagged sentence strings into the returned queue.
        ///   3. Pipeline drains the queue and feeds each sentence to Inworld WebSocket one at a time.
        ///   4. Each sentence produces PCM audio that concatenates into one contiguous AudioClip.
        ///   5. When textGenComplete is signalled and the queue is empty, the final context is flushed.
        ///
        /// Returns null if TTS should not run (provider is not Inworld).
        /// Caller checks the return: if null, fall back to post-stream background TTS.
        /// </summary>
        public SentencePipeline? SetupSentenceTTSPipeline()
        {
            // Only activates when TextAndVoice is enabled AND the provider supports streaming
            if (CurrentAIMode != OBTENEX.Portal.Lib.AIFeaturePreference.TextAndVoice)
                return null;
            // Only Inworld streams; returning null tells the caller to use the background TTS
            // after the stream ends.
            if (!ShouldUseStreamingTTS())
                return null;

            // The live voiced turn handles its own TTS: no separate sentence pipeline
            if (IsLiveVoicedTurn)
                return null;

            // Invalidate the post-stream background TTS. Do NOT call StopMessageAudio() here —
            // audio may already be playing from a previous message, and we add to it.
            DestroyMessageAudioIfOwned();

            // A new tracker value makes callbacks from any earlier TTS request stale.
            _ttsTaskCounter++;
            _activeTtsTask = _ttsTaskCounter;
            _ttsStartTime = Time.realtimeSinceStartup;

            var sentenceQueue = new System.Collections.Concurrent.ConcurrentQueue<string>();
            // Captured by the lambdas below, so SignalComplete flips the value that
            // isTextGenComplete reads.
            bool textGenComplete = false;

            // TaskCompletionSource: Typewriter awaits this; pipeline resolves it with true on success, false on failure.
            // Failure (false) means no audio data arrived and the fallback TTS path will handle delivery.
            var firstChunkTcs = new TaskCompletionSource<bool>();

            RequestStreamingTTSSentencePipeline(sentenceQueue, () => textGenComplete, firstChunkTcs);

            // The queue and complete signal are handed back even though the connection has already
            // started; it waits on the queue until sentences arrive.
            return new SentencePipeline
            {
                SentenceQueue = sentenceQueue,
                SignalComplete = () => { textGenComplete = true; },
                FirstChunkReady = firstChunkTcs.Task  // true = TTS started, false = TTS failed
            };
        }

        /// <summary>
        /// Internal: starts the sentence-level WebSocket TTS connection.
        /// Similar to RequestStreamingTTS but uses the sentence queue approach and provides
        /// a per-sentence completion callback so the caller can track when all audio is ready.
        /// </summary>
        private void RequestStreamingTTSSentencePipeline(
            System.Collections.Concurrent.ConcurrentQueue<string> sentenceQueue,
            Func<bool> isTextGenComplete,
            TaskCompletionSource<bool> firstChunkTcs)
        {
            // Cancel any existing streaming TTS — this pipeline replaces it
            _streamingTtsCts?.Cancel();
            _streamingTtsCts?.Dispose();
            _streamingTtsCts = new CancellationTokenSource();

            _isStreamingTTS = true;
            _streamingTTSComplete = false;
            _streamedAudioDuration = 0f;

            int localTtsTracker = _activeTtsTask;
            // The token is captured so a later pipeline, which disposes and replaces
            // _streamingTtsCts, still cancels this one's callbacks.
            var pipelineToken = _streamingTtsCts.Token;

            var voiceConfig = PromptConfigs.GetInworldVoiceConfig(CurrentAIVoice, CurrentLanguageCode);

            AIAgentInworld.GetTextToSpeechStreamingSentences(
                sentenceQueue, isTextGenComplete, voiceConfig,

                // onFirstChunk: first sentence's PCM audio — start playback.
                onFirstChunk: (AudioClip clip) =>
                {
                    if (pipelineToken.IsCancellationRequested)
                    {
                        Debug.LogWarning($"[AIAgent] Sentence pipeline onFirstChunk discarded: pipeline cancelled (local={localTtsTracker}, active={_activeTtsTask})");
                        return;
                    }
                    // A tracker mismatch alone does not discard the clip; it is dropped only when
                    // newer audio already exists.
                    if (localTtsTracker != _activeTtsTask)
                    {
                        // A newer message already has audio: ignore this stale clip.
                        if (_messageAudio != null)
                        {
                            Debug.LogWarning($"[AIAgent] Sentence pipeline onFirstChunk discarded: tracker mismatch " +
                                $"(local={localTtsTracker}, active={_activeTtsTask}), newer audio exists");
                            return;
                        }
                        // No audio at all (local teardown): start it as a fallback rather than letting the reply sit silent.
                        Debug.LogWarning($"[AIAgent] Sentence pipeline onFirstChunk: tracker mismatch " +
                            $"(local={localTtsTracker}, active={_activeTtsTask}), using as fallback to avoid silence");
                    }

                    LastTTSDuration = Time.realtimeSinceStartup - _ttsStartTime;
                    // The clip is held while tool calls are announced, but the task still reports
                    // true so the caller does not start the fallback TTS.
                    if (_heldForTools)
                    {
                        // Tool calls announced: don't play over the user's tool confirmation.
                        // Discarded if a tool actually fires, released (or superseded) when nothing did.
                        _heldTtsClip = clip;
                        firstChunkTcs.TrySetResult(true);
                        return;
                    }

                    _messageAudio = clip;
                    _isProcessing = false;
                    // TrySetResult is used because onError may also try to complete the same task;
                    // only the first result counts.
                    firstChunkTcs.TrySetResult(true);
                },

                // onTicked: streamed audio duration so far; ignored once cancelled or superseded with nothing playing
                onProgress: (float duration) =>
                {
                    if (pipelineToken.IsCancellationRequested)
                        return;
                    // After a later message replaces this one, duration updates still apply while
                    // audio is playing, because this stream may be what is playing.
                    if (localTtsTracker != _activeTtsTask && _messageAudio == null)
                        return; // Superseded with nothing playing; an active pass keeps playing
                    _streamedAudioDuration = duration;
                },

                // onComplete: connection closed cleanly
                onComplete: (float finalDuration) =>
                {
                    if (pipelineToken.IsCancellationRequested ||
                        (localTtsTracker != _activeTtsTask && _messageAudio == null))
                    {
                        Debug.LogWarning($"[AIAgent] Sentence pipeline onComplete discarded: tracker mismatch " +
                            $"(local={localTtsTracker}, active={_activeTtsTask})");
                        return;
                    }
                    _streamedAudioDuration = finalDuration;
                    _isStreamingTTS = false;
                    _streamingTTSComplete = true;
                    // The tracker is cleared only when it still belongs to this pipeline, so a
                    // newer request keeps its own tracker.
                    if (localTtsTracker == _activeTtsTask)
                        _activeTtsTask = 0;
                    LastTTSTotalDuration = Time.realtimeSinceStartup - _ttsStartTime;
                },

                // onError: connection failed — fall back to post-stream TTS when no audio streamed
                onError: (string errorMsg) =>
                {
                    // Unlike the other callbacks, errors are discarded on any tracker mismatch,
                    // even when nothing is playing.
                    if (localTtsTracker != _activeTtsTask)
                    {
                        Debug.LogWarning($"[AIAgent] Sentence pipeline onError discarded: tracker mismatch " +
                            $"(local={localTtsTracker}, active={_activeTtsTask}), error was: {errorMsg}");
                        return;
                    }
                    Debug.LogError($"[AIAgent] Sentence pipeline TTS error: {errorMsg}");

                    // The same half-second rule as the single-stream path: partial audio counts as
                    // delivered, and below that the caller falls back.
                    if (_streamedAudioDuration > 0.5f)
                    {
                        // Some audio streamed — treat as complete (may be slightly truncated)
                        _isStreamingTTS = false;
                        _streamingTTSComplete = true;
                        _activeTtsTask = 0;
                        firstChunkTcs.TrySetResult(true);
                    }
                    else
                    {
                        _isStreamingTTS = false;
                        _streamingTTSComplete = false;
                        _streamedAudioDuration = 0f;
                        DestroyMessageAudioIfOwned();
                        _activeTtsTask = 0;
                        _isProcessing = false;
                        // No audio: signal false so typewriter falls through to RequestTTS() post-stream path
                        firstChunkTcs.TrySetResult(false);
                    }
                },

                cancellationToken: _streamingTtsCts.Token
            );
        }

        /// <summary>
        /// Caches the post-processed TTS text (tags stripped) of a message for the fallback TTS path.
        /// </summary>
        public void SetPrefetchedTtsText(string messageWithTags)
        {
            // Null or empty input leaves the previous cached text in place.
            if (string.IsNullOrEmpty(messageWithTags))
                return;
            // Strip tags using the same provider-aware logic as the normal TTS path
            _prefetchedTtsText = PromptConfigs.TTSProvider == TTSProvider.Inworld
                ? AIAgentEmotionTags.StripUnknownTags(messageWithTags)
                : AIAgentEmotionTags.StripTags(messageWithTags);
        }
        #endregion
        #region Utilities
        /// <summary>
        /// Updates the display text during streaming (incremental text display).
        /// Handles the _isDisplayingMessage transition: when text arrives for an idle agent,
        /// sets _messageToShow and initializes display mode so DisplayUpdate triggers HandleTextTTS.
        /// </summary>
        public void UpdateStreamingDisplayText(string accumulatedText)
        {
            if (string.IsNullOrEmpty(accumulatedText))
                return;

            // Stream-open-to-first-delta window (TTFT) - captured even for contexts that return early (E#)
            float textGenTime = Time.realtimeSinceStartup - _textGenStartTime;
            if (!_textGenFirstDeltaCaptured)
            {
                LastTextGenFirstDeltaDuration = textGenTime;
                _textGenFirstDeltaCaptured = true;
            }
            // Max keeps the longest elapsed time, so a late small delta never shortens the
            // recorded duration.
            LastTextGenDuration = Mathf.Max(LastTextGenDuration, textGenTime);

            // Internal action context: display message exists but there's no user to show it to
            if (_currentAIContext == AIAgentContext.None)
                return;

            // Ignore deltas once the agent is (being) disabled. CRITICAL: reject BEFORE the
            // _isDisplayingMessage block so a muted context can never un-mute its already-cancelled
            // typewriter (A#)
            if (IsStaleForDisabledAgent())
                return;

            // The live voiced reply writes to TTS/FIFO itself; deltas must not replay it through the widget typewriter (C#,bv)
            if (IsLiveVoicedTurn)
                return;

            // Tool calls announced: edit the held text invisibly; the widget gets the clean version on release (C#,bv)
            if (_heldForTools)
            {
                // Each delta carries the full text so far, so only the latest one needs to be
                // kept.
                _heldStreamingText = accumulatedText;
                return;
            }

            // During the held acknowledgement the deltas stay hidden and the typewriter stays idle (ack wins, C#,CV)
            if (_ackActive)
            {
                _ackHeldText = AIAgentEmotionTags.StripTags(accumulatedText);
                return;
            }

            // Tags are removed for display; the acknowledgement prefix, when present, stays in
            // front of the streamed text.
            _messageToShow = WithAckPrefix(AIAgentEmotionTags.StripTags(accumulatedText));

            // Streaming's first delta revealed the typewriter while processing stayed true: clear it so a later stream failure releases the delivered prefix the normal way (C#,AU)
            if (_ackPrefixText != null)
                _isProcessing = false;

            // Typewriter begins only when text arrives — prevents empty-typewriter artifact
            if (!_isDisplayingMessage)
            {
                BeginMessageDelivery();
                _isProcessing = false; // Turn the loading icon off — AI has something to say now
                // A fresh task per message; WaitForTypewriterStart waits on it until
                // SignalTypewriterStarted completes it.
                _typewriterStartedTcs = new System.Threading.Tasks.TaskCompletionSource<bool>();
                LastRequestToWidgetDuration = Time.realtimeSinceStartup - _requestStartTime;
            }
        }

        /// <summary>
        /// Called by the typewriter coroutine after the first batch of text has revealed.
        /// </summary>
        public void SignalTypewriterStarted()
        {
            // Recorded only on the first reveal; later batches keep the first value.
            if (!_perceivedCaptured)
            {
                // First reveal: the wait the user actually perceives (E#)
                _perceivedCaptured = true;
                LastRequestToPerceivedDuration = Time.realtimeSinceStartup - _requestStartTime;
            }
            _typewriterStartedTcs?.TrySetResult(true);
        }

        /// <summary>
        /// Waits until the typewriter has revealed its first text batch (SignalTypewriterStarted from ProcessTypewriter's first batch).
        /// Used by the TTS pipeline to time audio and text arrival before typewriter advances. (ChatResponseOpenAIStreaming)
        /// </summary>
        public async Task WaitForTypewriterStart(int timeoutMs = 2000)
        {
            // With no typewriter started yet this returns at once instead of waiting.
            if (_typewriterStartedTcs == null) return;
            // A missed start signal delays the caller by at most the timeout, 2000 ms by default;
            // the wait returns normally and does not throw.
            await Task.WhenAny(_typewriterStartedTcs.Task, Task.Delay(timeoutMs));
        }

        #endregion

        #region Progressive TTS Pipeline Types

        /// <summary>
        /// Holds the push side of the sentence pipeline.
        /// Callers enqueue tagged sentence strings and signal when text generation is complete.
        /// </summary>
        public struct SentencePipeline
        {
            /// <summary>Enqueue tagged sentence text as it becomes available during LLM streaming.</summary>
            public System.Collections.Concurrent.ConcurrentQueue<string> SentenceQueue;

            /// <summary>Call once when the text stream ends — tells the pipeline to flush and finish.</summary>
            public Action SignalComplete;

            /// <summary>
            /// Completes when Inworld has delivered the pipeline's first audio response, returning true.
            /// Returns false when that first synthesis has not produced response data: first-request timeout, connection
            /// close, or synthesis error.
            /// The caller uses this to defer the backup TTS fallback:
            /// the fallback fires only if the pipeline itself returned false.
            /// </summary>
            public System.Threading.Tasks.Task<bool> FirstChunkReady;
        }

        #endregion
    }
}
