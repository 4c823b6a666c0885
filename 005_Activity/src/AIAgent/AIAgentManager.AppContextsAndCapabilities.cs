using AIAgent;
using General.Globals;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using OBTENEX.Portal.Contract.WCFModels;
using WCF;
using General.Debugging;
using OBTENEX.Portal.Lib;
using UnityEngine.Windows;


namespace AIAgent
{
    public partial class AIAgentManager : Singleton<AIAgentManager>
    {
        // ==================== TTS Concurrent Request Handling ====================

        // The task of the newest prefetch, resolved by the next prefetch that replaces it.
        private TaskCompletionSource<bool> _prefetchTtsTcs;

        /// <summary>
        /// Pre-synthesizes TTS audio for response text and stores it so a later response
        /// request can reuse it instead of making a redundant TTS call.
        /// Does not await LLM generation.
        /// </summary>
        /// <param name="messageWithTags">Clean response text to pre-synthesize TTS audio for.</param>
        public async Task PrefetchTTS(string messageWithTags)
        {
            // Prefetching only happens in voice mode and only for non-empty text. Otherwise the
            // method returns at once without touching the current prefetch.
            if (CurrentAIMode != AIFeaturePreference.TextAndVoice || string.IsNullOrEmpty(messageWithTags))
            {
                return;
            }

            // Strip emotion tags before TTS synthesis (emotion tags are for chat display only)
            string ttsText = AIAgentEmotionTags.StripTags(messageWithTags);
            // For Inworld, keep known emotion tags and strip only unknown tags before synthesis
            string providerSafeText = PromptConfigs.TTSProvider == TTSProvider.Inworld
                ? AIAgentEmotionTags.StripUnknownTags(messageWithTags)
                : ttsText;

            // Destroy any previous ownerless audio that wasn't consumed
            DestroyMessageAudioIfOwned();
            // Recorded before the request starts, so a later response with the same text can find
            // the prefetched audio while synthesis is still running.
            _prefetchedTtsText = providerSafeText;

            // Each request takes a fresh token from the counter. Callbacks compare their captured
            // token with _activeTtsTask, so only the newest request may write shared state.
            // Setting _activeTtsTask to 0 on completion or error makes any later callback from the
            // same request look superseded.
            _ttsTaskCounter++;
            _activeTtsTask = _ttsTaskCounter;
            int localTtsTracker = _activeTtsTask;
            _ttsStartTime = UnityEngine.Time.realtimeSinceStartup;

            // Continuations run asynchronously, so a caller awaiting this task never resumes
            // inside the Cancel call that resolves it below.
            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            // A newer prefetch cancels the streaming request of the one it replaces, whose
            // callbacks then never fire, so the replaced prefetch's task is resolved here.
            _prefetchTtsTcs?.TrySetResult(false);
            _prefetchTtsTcs = tcs;

            if (ShouldUseStreamingTTS())
            {
                RequestStreamingTTS(providerSafeText,
                    onFirstChunkReady: () =>
                    {
                        // A superseded streaming request's task is resolved when its stream is
                        // cancelled or a newer prefetch replaces it.
                        if (localTtsTracker != _activeTtsTask)
                        {
                            return; // Superseded by a subsequent request
                        }

                        tcs.TrySetResult(true);
                    },
                    onError: errorMsg =>
                    {
                        UnityEngine.Debug.LogError($"[AIAgent] Prefetch streaming TTS failed: {errorMsg}");
                        if (localTtsTracker != _activeTtsTask)
                        {
                            // A superseded request still resolves its own task so its awaiter
                            // returns, but it must not clear state that now belongs to the newer
                            // request.
                            tcs.TrySetResult(false);
                            return;
                        }
                        _activeTtsTask = 0;
                        _prefetchedTtsText = null;
                        _isProcessing = false;
                        tcs.TrySetResult(false);
                    });
                // Any later stream, interrupt or stop cancels this stream's token, after which the
                // tracker check drops all its callbacks, so the task is resolved here as well.
                _streamingTtsCts?.Token.Register(() => tcs.TrySetResult(false));
            }
            else
            {
                RequestTTS(providerSafeText,
                    onSuccess: audioClip =>
                    {
                        // Discard if superseded by a subsequent request
                        if (localTtsTracker != _activeTtsTask)
                        {
                            // The clip from a superseded request is never handed to _messageAudio,
                            // so it is destroyed here to keep it from leaking.
                            if (audioClip != null)
                            {
                                UnityEngine.Object.Destroy(audioClip);
                            }

                            tcs.TrySetResult(false);
                            return;
                        }

                        // The duration is measured from the start time of the newest request.
                        // Older callbacks are filtered out above, so they cannot skew it.
                        LastTTSDuration = UnityEngine.Time.realtimeSinceStartup - _ttsStartTime;
                        LastTTSTotalDuration = LastTTSDuration;
                        _activeTtsTask = 0;
                        _messageAudio = audioClip;
                        _isProcessing = false;
                        tcs.TrySetResult(true);
                    },
                    onError: errorMsg =>
                    {
                        UnityEngine.Debug.LogError($"[AIAgent] Prefetch TTS failed: {errorMsg}");
                        if (localTtsTracker != _activeTtsTask)
                        {
                            tcs.TrySetResult(false);
                            return;
                        }
                        _activeTtsTask = 0;
                        _prefetchedTtsText = null;
                        _isProcessing = false;
                        tcs.TrySetResult(false);
                    });
            }

            // Waits until this request resolves, whether with audio, an error or being superseded.
            await tcs.Task;
        }

        // =========================================================================


        // ==================== App Context Management ====================

        /// <summary>
        /// Registers a scope of current screen state that the AI model should know.
        ///
        /// Call this when a panel opens/activates and store the returned AIAgentAppContext.
        /// Always pass the component calling this method as owner — the context is dropped
        /// if that component is destroyed before it calls RemoveAIAppContext.
        ///
        /// coversScreensBeneath: true hides every context registered earlier than this one
        /// from the visible stack for as long as it stays registered.
        /// </summary>
        public AIAgentAppContext AddAIAppContext(Behaviour owner, string contextDescription, bool coversScreensBeneath = false)
        {
            // Rejects a null owner, because an ownerless context would never be swept. Unscoped
            // registration is private and must be removed by hand.
            if (owner == null)
            {
                UnityEngine.Debug.LogError($"[AIAgentManager] AddAIAppContext needs an owner to scope '{contextDescription}' to.");
                return null;
            }

            return AddAIAppContextCore(owner, contextDescription, coversScreensBeneath);
        }

        /// <summary>
        /// Registers context with NO owning component. It never self-removes: the caller must
        /// RemoveAIAppContext it.
        /// </summary>
        private AIAgentAppContext AddUnscopedAIAppContext(string contextDescription)
        {
            return AddAIAppContextCore(null, contextDescription, coversScreensBeneath: false);
        }

        private AIAgentAppContext AddAIAppContextCore(Behaviour owner, string contextDescription, bool coversScreensBeneath)
        {
            if (_currentAppContexts == null)
            {
                _currentAppContexts = new System.Collections.Generic.List<AIAgentAppContext>();
            }

            var context = new AIAgentAppContext
            {
                ContextDescription = contextDescription,
                CoversScreensBeneath = coversScreensBeneath,
                Owner = owner,
                HasOwner = owner != null
            };
            _currentAppContexts.Add(context);
            // The string is rebuilt before the navigation note is staged, and the note reads the
            // same live stack.
            RebuildAIAppContextString();
            StageNavigationNoteIfUserDriven();
            // A popup entering or leaving the stack changes the home/exit button state
            if (IsPopupContext(context))
            {
                GlobalBehaviours.HomeAndExitButton.NotifySceneStateChanged();
            }
            return context;
        }

        private static bool IsPopupContext(AIAgentAppContext context)
        {
            // Popup detection is a substring match on the description. The popup definitions, the
            // directives and the button state all rely on this marker.
            return context.ContextDescription != null && context.ContextDescription.Contains("[Popup:");
        }

        /// <summary>
        /// The contexts that currently count: registered and live.
        /// </summary>
        private List<AIAgentAppContext> LiveAppContexts()
        {
            return LiveAppContexts(_currentAppContexts);
        }

        internal static List<AIAgentAppContext> LiveAppContexts(IEnumerable<AIAgentAppContext> contexts)
        {
            var live = new List<AIAgentAppContext>();
            if (contexts == null)
            {
                return live;
            }

            foreach (var context in contexts)
            {
                if (context.IsLive)
                {
                    live.Add(context);
                }
            }
            return live;
        }

        /// <summary>
        /// The contexts currently shown: the live contexts from the most recent one that
        /// covers the screens beneath it up to the newest.
        /// </summary>
        private IEnumerable<AIAgentAppContext> VisibleAppContexts()
        {
            var live = LiveAppContexts();
            int firstVisible = 0;
            // Scans from the newest context backwards. The newest one that covers the screens
            // beneath it becomes the bottom of the visible range, and anything older is hidden. If
            // none covers, every live context is visible.
            for (int i = live.Count - 1; i >= 0; i--)
            {
                if (live[i].CoversScreensBeneath)
                {
                    firstVisible = i;
                    break;
                }
            }

            for (int i = firstVisible; i < live.Count; i++)
            {
                yield return live[i];
            }
        }

        /// <summary>
        /// Unregisters context. Call when the panel it describes closes, and pass back the
        /// object AddAIAppContext returned. No-op for a null context.
        /// </summary>
        public void RemoveAIAppContext(AIAgentAppContext context)
        {
            if (context == null || _currentAppContexts == null)
            {
                return;
            }

            // A context that was already removed, for example by the owner sweep, is ignored
            // without side effects.
            if (_currentAppContexts.Remove(context))
            {
                RebuildAIAppContextString();
                StageNavigationNoteIfUserDriven();
                if (IsPopupContext(context))
                {
                    GlobalBehaviours.HomeAndExitButton.NotifySceneStateChanged();
                }
            }
        }

        /// <summary>
        /// Replaces context's description in place, for a screen that keeps its registration
        /// but whose description changes. No-op for a null context.
        /// </summary>
        public void UpdateAIAppContext(AIAgentAppContext context, string newDescription)
        {
            if (context == null)
            {
                return;
            }

            // Setting the same description again is skipped, so it neither rebuilds the context
            // string nor stages a navigation note.
            if (context.ContextDescription == newDescription)
            {
                return;
            }

            context.ContextDescription = newDescription;
            // The new description is stored even for a context that is unregistered or not live.
            // It only triggers a rebuild when it can actually be seen.
            if (_currentAppContexts == null || !_currentAppContexts.Contains(context) || !context.IsLive)
            {
                return;
            }

            RebuildAIAppContextString();
            StageNavigationNoteIfUserDriven();
        }

        // Contexts whose owner was destroyed are swept once per frame
        private void LateUpdate()
        {
            SyncAppContextLiveness();
        }

        internal void SyncAppContextLiveness()
        {
            if (!SweepAppContexts(_currentAppContexts, out bool popupChanged))
            {
                return;
            }

            RebuildAIAppContextString();
            StageNavigationNoteIfUserDriven();
            if (popupChanged)
            {
                GlobalBehaviours.HomeAndExitButton.NotifySceneStateChanged();
            }
        }

        /// <summary>
        /// Drops every context whose owner was destroyed and flags any whose liveness changed
        /// since the last rebuild. Returns whether the context string must be rebuilt;
        /// popupChanged is whether a [Popup:] context was among the dropped/changed.
        /// </summary>
        internal static bool SweepAppContexts(List<AIAgentAppContext> contexts, out bool popupChanged)
        {
            popupChanged = false;
            if (contexts == null)
            {
                return false;
            }

            bool contentChanged = false;
            // Iterates backwards so that RemoveAt does not shift the entries still to be visited.
            for (int i = contexts.Count - 1; i >= 0; i--)
            {
                var context = contexts[i];
                if (context.IsOwnerDestroyed)
                {
                    UnityEngine.Debug.LogWarning($"[AIAgentManager] Dropped context '{context.ContextDescription}' — its owner was destroyed without RemoveAIAppContext.");
                    contexts.RemoveAt(i);
                    contentChanged = true;
                    popupChanged |= IsPopupContext(context);
                }
                else if (context.IsLive != context.WasLive)
                {
                    contentChanged = true;
                    popupChanged |= IsPopupContext(context);
                }
            }
            return contentChanged;
        }

        /// <summary>
        /// Stages a note telling the AI that the visible screen changed outside the
        /// conversation, so it answers the next message about the screen actually shown.
        /// </summary>
        private void StageNavigationNoteIfUserDriven()
        {
            // Screen changes made by the agent's own tool calls are already known to the
            // conversation, so no note is staged for them.
            if (_executingToolCallback)
            {
                return; // the agent's own doing, not the user's
            }

            // Before the first message there is no earlier talk to contradict, so no note is
            // needed.
            if (_chatHistory == null || _chatHistory.Count == 0)
            {
                return;
            }

            string visible;
            var live = LiveAppContexts();
            if (live.Count == 0)
            {
                visible = "a screen with no registered description";
            }
            else
            {
                StringBuilder note = new StringBuilder();
                foreach (var context in VisibleAppContexts())
                {
                    if (!string.IsNullOrEmpty(context.ContextDescription))
                    {
                        if (note.Length > 0)
                        {
                            note.Append(' ');
                        }
                        note.Append(context.ContextDescription);
                    }
                }
                visible = note.ToString();
            }
            // Each screen change overwrites the previous staged note, so only the latest state
            // reaches the next turn.
            _pendingNavigationNote = $"[The screen changed outside this conversation (e.g. the user navigated with the mouse). Current screen state: {visible}. Anything said earlier about other screens or activities is now stale. This is a state note only - do not mention or respond to it directly.]";
        }

        /// <summary>
        /// Returns the staged navigation note (or null when the screen didn't change), clearing
        /// the stage and logging it to the chat log and turn diagnostics.
        /// </summary>
        public string ConsumePendingNavigationNote()
        {
            var note = _pendingNavigationNote;
            _pendingNavigationNote = null;
            if (note != null)
            {
                AppendToChatLog("system", "[NavNote] " + note);
                (_pendingTurnDiagnostics ?? (_pendingTurnDiagnostics = new TurnDiagnosticsBlob())).navNote = note;
            }
            return note;
        }

        /// <summary>
        /// A turn failed to deliver: puts its navigation note back for the retry and clears
        /// the pending turn diagnostics if they still belong to this turn's snapshot.
        /// </summary>
        public void HandleTurnDeliveryFailed(string turnContextSnapshot, string navigationNote)
        {
            // The note goes back only if no newer navigation has staged one, so a fresh note is
            // never overwritten by a stale one.
            if (navigationNote != null && _pendingNavigationNote == null)
            {
                _pendingNavigationNote = navigationNote;
            }
            // Reference identity: only a mark that is still THIS turn's snapshot is cleared
            if (turnContextSnapshot != null && ReferenceEquals(_pendingTurnContextOwner, turnContextSnapshot))
            {
                _pendingTurnDiagnostics = null;
                _pendingTurnContextOwner = null;
            }
        }

        /// <summary>
        /// Rebuilds CurrentAppContext from the visible contexts (VisibleAppContexts).
        /// </summary>
        private void RebuildAIAppContextString()
        {
            if (_currentAppContexts != null)
            {
                // WasLive is refreshed for every registered context, not just the visible ones.
                // This is what lets SweepAppContexts detect the next flip.
                foreach (var context in _currentAppContexts)
                {
                    context.WasLive = context.IsLive;
                }
            }

            // The "no description" text is used only when nothing is live. Live contexts that are
            // all hidden by a covering one still go through the normal path.
            if (LiveAppContexts().Count == 0)
            {
                CurrentAppContext = "=== ACTIVE SCREENS ===\n[Screen: no description registered for the current screen]\n";
                return;
            }

            var contextBuilder = new StringBuilder();
            contextBuilder.AppendLine("=== ACTIVE SCREENS ===");
            bool popupActive = false;
            bool popupWithWidenedReach = false;
            bool popupWithLockdown = false;
            bool popupIsPreExercise = false;
            var visibleDescriptions = new List<string>();

            foreach (var context in VisibleAppContexts())
            {
                contextBuilder.AppendLine(context.ContextDescription);
                visibleDescriptions.Add(context.ContextDescription);

                if (context.ContextDescription != null && context.ContextDescription.Contains("[Popup:"))
                {
                    popupActive = true;
                    if (context.ContextDescription.Contains("[Popup: Pre-Activity"))
                    {
                        popupIsPreExercise = true;
                    }
                }
            }

            // Lockdown takes priority over widened reach, and widened reach takes priority over
            // the pre-activity directive. Widened reach needs at least one resolved, non-retaining
            // popup that is not the pre-activity popup.
            if (popupActive)
            {
                var openPopups = ResolveOpenPopups(visibleDescriptions, out bool anyRetainedOrUnknown);
                popupWithLockdown = anyRetainedOrUnknown;
                foreach (var popup in openPopups)
                {
                    if (!popup.RetainsPopupLockdown &&
                        popup.AppContextTag != AIScreenContext.PreActivity.AppContextTag)
                    {
                        popupWithWidenedReach = true;
                    }
                }
            }

            if (popupActive)
            {
                contextBuilder.AppendLine();

                contextBuilder.AppendLine(
                    popupWithLockdown ? DefaultPopupDirective
                    : popupWithWidenedReach ? WidenedPopupDirective
                    : PreActivityPopupDirective);

                // The activity catalog is listed only when the pre-activity popup is the sole kind
                // of popup directing the turn.
                if (popupIsPreExercise && !popupWithLockdown && !popupWithWidenedReach)
                {
                    string catalogNames = BuildActivityCatalogNames();
                    if (!string.IsNullOrEmpty(catalogNames))
                    {
                        contextBuilder.AppendLine($"{ActivityCatalogLead}{catalogNames}.");
                    }
                }
            }

            CurrentAppContext = contextBuilder.ToString();
            // Runs on every rebuild, after CurrentAppContext has been replaced.
            UpdateUserAIAgentData();
        }

        /// <summary>
        /// Catalog-line names of the enabled activity capabilities, each with its goal from
        /// the active master prompt where it has one.
        /// </summary>
        private string BuildActivityCatalogNames()
        {
            if (_aiCapabilities == null)
            {
                return null;
            }

            var goals = ActivityGoals();
            var names = new StringBuilder();
            foreach (var capability in _aiCapabilities)
            {
                if (capability.Enabled &&
                    ActivityOpenActionKeys.Contains(capability.ActionKey) &&
                    !string.IsNullOrEmpty(capability.AIHint))
                {
                    // Assumes every activity-open key starts with "open_". The goal is looked up
                    // by the remainder, for example "open_yoga" becomes "yoga". A missing goal
                    // leaves goal null.
                    goals.TryGetValue(capability.ActionKey.Substring("open_".Length), out string goal);
                    if (names.Length > 0)
                    {
                        names.Append(", ");
                    }
                    names.Append(AIAgentPromptCropper.FormatActivityCatalogEntry(capability.AIHint, goal));
                }
            }

            return names.Length > 0 ? names.ToString() : null;
        }

        private Dictionary<string, string> ActivityGoals()
        {
            string master = GetCachedMasterPrompt();
            // The parsed goals are cached against the prompt instance. A new prompt, or a switch
            // to or from the override, reparses them, while the same string reference reuses the
            // cache.
            if (_activityGoals == null || !ReferenceEquals(master, _activityGoalsSource))
            {
                _activityGoals = AIAgentPromptCropper.ExtractActivityGoals(master);
                _activityGoalsSource = master;
            }
            return _activityGoals;
        }

        // ==================== Master Prompt System ====================

        /// <summary>
        /// The master prompt in use: the override if set, else the cached prompt (or empty).
        /// </summary>
        public string GetCachedMasterPrompt()
        {
            if (!string.IsNullOrEmpty(PromptConfigs.SystemPromptOverride))
            {
                return PromptConfigs.SystemPromptOverride;
            }

            return _cachedMasterPrompt ?? "";
        }

        /// <summary>
        /// Loads the master prompt snapshot saved on disk, if there is one.
        /// </summary>
        private void LoadMasterPromptCache()
        {
            if (!MasterPromptCache.TryRead(MasterPromptCache.DefaultPath, out int cachedId, out string cachedPrompt))
            {
                return;
            }

            _cachedMasterPrompt = cachedPrompt;
            _cachedMasterPromptId = cachedId;
            UnityEngine.Debug.Log($"[AIAgentManager] Master prompt loaded from disk: v{cachedId} ({cachedPrompt.Length} chars)");
        }

        /// <summary>
        /// Starts a master prompt fetch unless an override is set or a fetch already exists.
        /// </summary>
        private void PrefetchMasterPrompt()
        {
            if (!string.IsNullOrEmpty(PromptConfigs.SystemPromptOverride))
            {
                return;
            }

            // One fetch at a time. A completed, successful fetch stays stored, so later calls do
            // not fetch again.
            if (_masterPromptPrefetch != null)
            {
                return;
            }

            // The generation number lets a failed fetch clear _masterPromptPrefetch only if no
            // newer fetch has replaced it since.
            int generation = ++_masterPromptFetchGeneration;
            _masterPromptPrefetch = FetchAndApplyMasterPrompt(generation);
        }

        /// <summary>
        /// Fetches the master prompt, installs it and writes it to the disk cache.
        /// Returns whether the content changed. A failed fetch clears the pending fetch so a
        /// later call can try again.
        /// </summary>
        private async Task<bool> FetchAndApplyMasterPrompt(int generation)
        {
            string fetchedPrompt = await FetchMasterPrompt();

            // On failure the cached prompt is left as it was, so a prompt loaded from disk stays
            // in use.
            if (fetchedPrompt == null)
            {
                if (generation == _masterPromptFetchGeneration)
                {
                    _masterPromptPrefetch = null;
                }
                return false;
            }

            // Only a change in content is restart-worthy
            bool changed = MasterPromptCache.IsRestartWorthy(_cachedMasterPrompt, fetchedPrompt);

            _cachedMasterPrompt = fetchedPrompt;
            // The id was set inside FetchMasterPrompt's success callback before this line runs. It
            // falls back to 0 when no id was ever recorded.
            MasterPromptCache.TryWrite(MasterPromptCache.DefaultPath,
                _cachedMasterPromptId ?? 0, fetchedPrompt);
            if (changed)
            {
                _masterPromptVersion++;
                UnityEngine.Debug.Log($"[AIAgentManager] Master prompt changed (now v{(_cachedMasterPromptId)}); " +
                    "any turn in flight will restart on it");
            }
            return changed;
        }

        /// <summary>
        /// Makes sure a master prompt is available, joining the single pending fetch when there
        /// is none yet, and records how long that wait took.
        /// </summary>
        public async Task EnsureMasterPromptLoaded()
        {
            LastMasterPromptWait = 0f;

            // Skip if override is set
            if (!string.IsNullOrEmpty(PromptConfigs.SystemPromptOverride))
            {
                return;
            }

            // A prompt loaded from the disk cache counts as available, so the first turn does not
            // wait for the backend.
            if (_cachedMasterPrompt != null)
            {
                return;
            }

            float waitStart = UnityEngine.Time.realtimeSinceStartup;
            PrefetchMasterPrompt();
            // Read after PrefetchMasterPrompt, because that call may have just created the task.
            // It can be null if the override was set in between.
            var pending = _masterPromptPrefetch;
            if (pending != null)
            {
                await pending;
            }
            LastMasterPromptWait = UnityEngine.Time.realtimeSinceStartup - waitStart;
        }

        /// <summary>
        /// Reports whether the master prompt fetch pending at the call changed the prompt version
        /// once it completes. A fetch that had already completed reports no change, as the turn is
        /// built on its prompt.
        /// </summary>
        public async Task<bool> RefreshMasterPrompt()
        {
            if (!string.IsNullOrEmpty(PromptConfigs.SystemPromptOverride))
            {
                return false;
            }

            // The version is captured before the await, so a fetch still in flight is observed
            // until it completes. The callers await this only after their own request.
            Task<bool> prefetch = _masterPromptPrefetch;
            int versionAtCall = _masterPromptVersion;
            if (prefetch == null)
            {
                return false;
            }

            await prefetch;
            return _masterPromptVersion != versionAtCall;
        }

        /// <summary>
        /// Calls the backend GetTelmeViaMasterPrompt method. Resolves to null when the agent is
        /// inactive, the service is missing, the call fails or no response arrives in time.
        /// </summary>
        private Task<string> FetchMasterPrompt()
        {
            var tcs = new TaskCompletionSource<string>();

            if (!IsAgentActive)
            {
                tcs.SetResult(null);
                return tcs.Task;
            }

            if (PortalService.Instance == null)
            {
                UnityEngine.Debug.LogWarning("[AIAgentManager] PortalService not available, cannot fetch master prompt");
                tcs.SetResult(null);
                return tcs.Task;
            }

            // Timed and logged to telemetry; a hard timeout treats a silent request as failed
            var measurement = Stopwatch.StartNew();
            UnityEngine.Debug.Log("[AIAgentManager] GetTelmeViaMasterPrompt: start");
            // Whichever resolves first wins between the timeout and the service callback.
            // TrySetResult makes the later one a no-op, so the warning is logged only when the
            // timeout actually decided the outcome.
            Task.Delay(System.TimeSpan.FromSeconds(20))
                .ContinueWith(_ => {
                    if (tcs.TrySetResult(null))
                    {
                        UnityEngine.Debug.LogWarning(
                            $"[AIAgentManager] GetTelmeViaMasterPrompt: no response after {MasterPromptFetchTimeoutSeconds}s — treating as failed");
                    }
                });
            PortalService.Instance.GetTelmeViaMasterPrompt(
                (Status status, WCFTelmeViaMasterPromptResponse response) =>
                {
                    measurement.Stop();
                    // A response that reports success but has an empty prompt still counts as a
                    // failure and resolves to null.
                    if (response != null && response.Success && !string.IsNullOrEmpty(response.Prompt))
                    {
                        TelemetryEvent.Timing("AIAgentManager", "master_prompt_fetch", (float)measurement.Elapsed.TotalSeconds, "ok")
                            .Add("detail", $"v{response.Id} ({response.Prompt.Length} chars)").Log();
                        // The id is stored here, before the prompt is installed, so the disk cache
                        // write in FetchAndApplyMasterPrompt records the id that matches this
                        // prompt.
                        _cachedMasterPromptId = response.Id;
                        tcs.TrySetResult(response.Prompt);
                    }
                    else
                    {
                        TelemetryEvent.Timing("AIAgentManager", "master_prompt_fetch", (float)measurement.Elapsed.TotalSeconds, "failed")
                            .Add("detail", response?.Message ?? status.ToString()).Log(UnityEngine.LogType.Warning);
                        tcs.TrySetResult(null);
                    }
                }, true);

            return tcs.Task;
        }

        /// <summary>True when the master prompt contains {screen:} or {exercise_plan} placeholders.</summary>
        public bool MasterPromptHasPlaceholders { get; private set; }

        /// <summary>
        /// Tool descriptions parsed from the cropped master prompt on every CropMasterPrompt.
        /// </summary>
        public Dictionary<string, string> ToolActionDescriptions { get; private set; }


        /// <summary>
        /// Ensures the prompt-block queue exists before it is used.
        /// </summary>
        private void EnsurePromptBlockQueue()
        {
            if (_promptBlockQueue == null)
            {
                _promptBlockQueue = new Queue<List<string>>();
            }
        }

        /// <summary>
        /// Injects a single prompt block next turn only, without changing the widget state.
        /// Use this for one-off interactions such as visual attention signals.
        /// </summary>
        public void EnqueuePromptBlock(string blockKey)
        {
            EnsurePromptBlockQueue();
            _promptBlockQueue.Enqueue(new List<string> { blockKey });
        }

        /// <summary>
        /// Injects multiple prompt blocks next turn only, in a single prompt.
        /// Use this when one action changes two stateful behaviours at once.
        /// </summary>
        public void EnqueuePromptBlockGroup(params string[] blockKeys)
        {
            EnsurePromptBlockQueue();
            _promptBlockQueue.Enqueue(new List<string>(blockKeys));
        }


        /// <summary>
        /// Random source for the greeting-closer pick, so each turn rolls a fresh closer.
        /// </summary>
        private static System.Random GreetingCloserRandom =>
            _greetingCloserRandom ?? (_greetingCloserRandom = new System.Random());

        /// <summary>
        /// Crops master prompt to only include active screen blocks and actions.
        /// screenChangeRegen adds ScreenChangeRegenBlock and skips the prompt-block queue.
        /// </summary>
        public string CropMasterPrompt(string masterPrompt, bool screenChangeRegen = false)
        {
            if (string.IsNullOrEmpty(masterPrompt)) return masterPrompt;
            // Line endings are normalised first, so the block markers and the blank-line collapse
            // match regardless of how the prompt was saved.
            masterPrompt = masterPrompt.Replace("\r\n", "\n");
            // Bring the registrations up to date before anything below reads them
            SyncAppContextLiveness();

            // Check if master prompt contains placeholders that model should fill directly
            MasterPromptHasPlaceholders = masterPrompt.Contains("{screen:") || masterPrompt.Contains("{exercise_plan}");

            // Collect which block sections to keep
            var activeBlockKeys = AIAgentPromptCropper.GetActiveBlockKeys(LiveAppContexts());

            // A screen-change regeneration leaves the queued blocks in place for the next real
            // turn instead of using them up.
            if (screenChangeRegen)
            {
                activeBlockKeys.Add(ScreenChangeRegenBlock);
            }

            // Stage blocks queued for this turn
            List<string> queuedBlocks = null;
            if (!screenChangeRegen && !_suppressPromptBlockQueue && _promptBlockQueue != null &&
                _promptBlockQueue.Count > 0)
            {
                // Only one queued group is used per turn. Any remaining groups wait for later
                // turns in the order they were queued.
                queuedBlocks = _promptBlockQueue.Dequeue();
                foreach (var key in queuedBlocks)
                {
                    activeBlockKeys.Add(key);
                }
            }

            // 1. Crop blocks
            string result = AIAgentPromptCropper.CropBlocks(masterPrompt, activeBlockKeys);

            // 1b. Crop activities
            result = AIAgentPromptCropper.CropActivities(
                result,
                ActiveActivityKey,
                AIScreenContext.LocalizedActivityTitle);

            // 1c. Inject dynamic templates
            if (result.Contains("{exercise_plan}"))
            {
                result = result.Replace("{exercise_plan}", ExercisePlanContext ?? "");
            }
            if (result.Contains(BadgeActivitiesPlaceholder))
            {
                result = result.Replace(BadgeActivitiesPlaceholder, BuildBadgeActivitiesBlock());
            }
            if (result.Contains("{memory}"))
            {
                result = result.Replace("{memory}", GetMemorySlotsBlock());
            }

            // 2. Inject screen tags (only when prompt uses placeholders — cloud mode)
            if (MasterPromptHasPlaceholders)
            {
                result = AIAgentPromptCropper.InjectScreenTags(result, VisibleAppContexts());
            }

            // Tool descriptions come from the prompt the turn carries, before the action crop
            ToolActionDescriptions = AIAgentPromptCropper.ExtractActionDescriptions(result);
            AIAgentPromptCropper.AddActivityGoalsToOpenToolDescriptions(ToolActionDescriptions, ActivityGoals());

            // 3. Include only enabled actions
            var enabledActionKeys = new HashSet<string>();
            // Assumes capabilities have been registered. Cropping with no capabilities registered
            // would dereference a null list.
            foreach (var cap in _aiCapabilities)
            {
                if (cap.Enabled)
                {
                    enabledActionKeys.Add(cap.ActionKey);
                }
            }
            result = AIAgentPromptCropper.CropActions(result, enabledActionKeys);

            result = AIAgentPromptCropper.StripToolCallingRedundantSections(result);

            // 4. Append the queued blocks as directives for this response
            if (queuedBlocks != null && queuedBlocks.Count > 0)
            {
                var directives = new StringBuilder(result);
                directives.AppendLine();
                directives.AppendLine("=== CURRENT DIRECTIVES (FOR THIS RESPONSE) ===");
                directives.AppendLine("Answer what the user actually said FIRST. If they asked for something specific (to start an activity, to browse, to change a setting), do that — call the tool and respond to their request. Only follow the directives below when they do not conflict with what the user just asked for. Never repeat a question the user has already answered or declined.");
                foreach (var key in queuedBlocks)
                {
                    // The block content is taken from the uncropped master prompt, because the
                    // block crop above has already removed blocks that were not active.
                    string blockContent = AIAgentPromptCropper.ExtractBlockContent(masterPrompt, key);
                    if (!string.IsNullOrEmpty(blockContent))
                    {
                        blockContent = AIAgentPromptCropper.CropActivities(
                            blockContent,
                            ActiveActivityKey,
                            AIScreenContext.LocalizedActivityTitle);
                        directives.AppendLine(blockContent);
                    }
                }
                result = directives.ToString();
            }

            // 5. Active memory footer
            string memoryFooter = MemoryFeaturesEnabled ? Memory.RenderActiveMemoryFooter() : null;
            if (!string.IsNullOrEmpty(memoryFooter))
            {
                result = result + "\n\n" + memoryFooter;
            }

            // 6. Greeting closer
            if (result.Contains("{greeting_closer}"))
            {
                // The closer is drawn from the master prompt's pool, with a new roll on every
                // crop. A null closer means the pool was empty.
                string closer = AIAgentPromptCropper.PickGreetingCloser(masterPrompt, GreetingCloserRandom);
                UnityEngine.Debug.Log("[AIAgent] Greeting closer: " + (closer ?? "(none - pool empty)"));
                result = AIAgentPromptCropper.FillGreetingCloser(result, closer);
            }

            // Runs last, so the blank lines left behind by every crop and substitution above are
            // collapsed together.
            result = AIAgentPromptCropper.CollapseBlankLines(result);
            return result;
        }

        /// <summary>
        /// Custom functionality to add to AI Agent.
        /// </summary>
        public AIAgentCapability AddAIFunctionality(string actionKey, string aiHint, System.Action<string> callback, object owner = null)
        {
            if (_aiCapabilities == null)
            {
                _aiCapabilities = new System.Collections.Generic.List<AIAgentCapability>();
            }
            return RegisterCapability(_aiCapabilities, actionKey, aiHint, callback, owner);
        }

        /// <summary>
        /// Disables a registered capability without forgetting it.
        /// </summary>
        /// <returns>
        /// Whether the capability was enabled before the suppression (false also when there is
        /// none) — the matching RestoreAIFunctionality(actionKey, wasEnabled) argument.
        /// </returns>
        public bool SuppressAIFunctionality(string actionKey)
        {
            // Only the first capability with the key is affected. RegisterCapability keeps keys
            // unique.
            var capability = _aiCapabilities?.Find(c => c.ActionKey == actionKey);
            if (capability == null)
            {
                return false;
            }

            // Returns the prior state, so suppressions nested over one capability restore
            // correctly. The inner one returns false and its restore does nothing.
            bool wasEnabled = capability.Enabled;
            capability.Enabled = false;
            return wasEnabled;
        }

        /// <summary>
        /// Restores a capability suppressed with SuppressAIFunctionality — ONLY if it was
        /// enabled when it was suppressed.
        /// </summary>
        public void RestoreAIFunctionality(string actionKey, bool wasEnabled)
        {
            // A capability that was already disabled when it was suppressed stays disabled.
            if (!wasEnabled)
            {
                return;
            }

            var capability = _aiCapabilities?.Find(c => c.ActionKey == actionKey);
            if (capability != null)
            {
                capability.Enabled = true;
            }
        }

        /// <summary>
        /// Removes a capability outright.
        /// </summary>
        public void RemoveAIFunctionality(AIAgentCapability capability)
        {
            UnregisterCapability(_aiCapabilities, capability);
        }


        /// <summary>
        /// Registers the close_popup capability for a popup while it is shown; hand it back
        /// with ReleaseAIFunctionality on close.
        /// </summary>
        public AIAgentCapability ClaimClosePopup(object owner, System.Action onClose, string aiHint = "Closed popup")
        {
            // There is a single close_popup capability. Each popup that claims it takes over the
            // hint, the callback and the ownership from the previous holder.
            return AddAIFunctionality("close_popup", aiHint, _ => onClose(), owner);
        }

        /// <summary>
        /// Releases a capability handed out by ClaimClosePopup: disables it while the caller
        /// still owns it.
        /// </summary>
        public void ReleaseAIFunctionality(AIAgentCapability capability, object owner)
        {
            // Once a newer popup has claimed close_popup, an older popup releasing it cannot
            // disable the newer popup's close.
            if (capability == null || !capability.IsCurrentOwner(owner))
            {
                return;
            }

            capability.Enabled = false;
        }

        /// <summary>
        /// Registers the capability onto the given list.
        ///
        /// A repeat registration of the same action key REUSES the existing capability rather
        /// than adding a second entry: its AIHint and Callback are refreshed, it is re-enabled
        /// and claimed by the new owner.
        /// </summary>
        public static AIAgentCapability RegisterCapability(
            List<AIAgentCapability> capabilities,
            string actionKey,
            string aiHint,
            System.Action<string> callback,
            object owner = null)
        {
            if (capabilities == null)
            {
                return null;
            }

            // Reusing the existing capability keeps one entry per action key, so a popup reopening
            // or re-registering never produces duplicate tools.
            foreach (var existing in capabilities)
            {
                if (existing.ActionKey == actionKey)
                {
                    // A claimed capability re-registered without an owner is reported
                    if (owner == null && existing.CurrentOwner != null)
                    {
                        UnityEngine.Debug.LogError(
                            $"[AIAgent] '{actionKey}' is claimed by {existing.CurrentOwner.GetType().Name} but was re-registered without an owner — pass owner: this to claim it.");
                    }

                    existing.AIHint = aiHint;
                    existing.Callback = callback;
                    existing.Enabled = true;
                    existing.Claim(owner);
                    return existing;
                }
            }

            var capability = new AIAgentCapability(actionKey)
            {
                AIHint = aiHint,
                Callback = callback
            };
            capability.Claim(owner);
            capabilities.Add(capability);
            return capability;
        }

        /// <summary>
        /// Removes a specific capability instance from the list.
        /// </summary>
        /// <remarks>
        /// A capability still claimed by an owner is never removed — it is disabled and its
        /// callback cleared instead.
        /// </remarks>
        /// <returns>True if the capability was removed; false if it was only disabled or not present.</returns>
        public static bool UnregisterCapability(
            List<AIAgentCapability> capabilities,
            AIAgentCapability capability)
        {
            if (capabilities == null || capability == null)
            {
                return false;
            }

            if (!capabilities.Contains(capability))
            {
                return false;
            }

            // A claimed capability is disabled and its callback cleared rather than removed. The
            // owner's handle therefore stays in the list, and registering that key again revives
            // it.
            if (capability.CurrentOwner != null)
            {
                capability.Enabled = false;
                capability.Callback = null;
                UnityEngine.Debug.Log($"[AIAgent] '{capability.ActionKey}' is claimed by {capability.CurrentOwner.GetType().Name} — disabled it instead of removing it.");
                return false;
            }

            capabilities.Remove(capability);
            return true;
        }


        /// <summary>
        /// Action keys that open an activity.
        /// </summary>
        private static HashSet<string> ActivityOpenActionKeys => _activityOpenActionKeys
            ?? (_activityOpenActionKeys = new HashSet<string>(AIScreenContext.GetActivityOpenActionKeys()));

        /// <summary>
        /// Gets list of currently enabled AI capabilities, minus any the open popup forbids.
        /// </summary>
        public List<AIAgentCapability> GetEnabledCapabilities()
        {
            return FilterCapabilitiesForPopupState(_aiCapabilities, CurrentContextDescriptions());
        }

        /// <summary>
        /// Pure filter core of GetEnabledCapabilities, over plain inputs.
        /// </summary>
        public static List<AIAgentCapability> FilterCapabilitiesForPopupState(
            IEnumerable<AIAgentCapability> capabilities,
            IReadOnlyList<string> contextDescriptions)
        {
            if (capabilities == null)
            {
                return new List<AIAgentCapability>();
            }

            List<AIScreenContext.ScreenDefinition> openPopups =
                ResolveOpenPopups(contextDescriptions, out bool anyRetainedOrUnknown);
            // A popup counts as active even when none resolved, because an unknown popup only
            // shows up through anyRetainedOrUnknown.
            bool popupActive = openPopups.Count > 0 || anyRetainedOrUnknown;

            // Lockdown hides capabilities marked HideWhenPopupOpen
            bool lockdownActive = anyRetainedOrUnknown;

            // Actions an open popup disables or triggers itself are left out
            var blockedByOpenPopups = new HashSet<string>();
            foreach (var popup in openPopups)
            {
                if (popup.DisabledActions != null)
                {
                    blockedByOpenPopups.UnionWith(popup.DisabledActions);
                }

                if (popup.TriggerActions != null)
                {
                    blockedByOpenPopups.UnionWith(popup.TriggerActions);
                }
            }

            // Only enabled capabilities pass. Under lockdown, those marked HideWhenPopupOpen are
            // also dropped. While any popup is open, actions that a resolved popup disables or
            // triggers itself are dropped too. With no popups open, every enabled capability is
            // returned.
            return capabilities.Where(c =>
                c.Enabled &&
                (!lockdownActive || !c.HideWhenPopupOpen) &&
                (!popupActive || !blockedByOpenPopups.Contains(c.ActionKey))).ToList();
        }

        /// <summary>
        /// Maps each popup description to the registered popup definition with the longest matching
        /// tag, its closing bracket trimmed so a tag can match a description that continues past
        /// the name. For example, if "[Popup: Pre-Activity" and a shorter tag both appear in one
        /// description, the longer one wins. A popup that matches no definition still sets
        /// anyRetainedOrUnknown, so an unrecognised popup is treated as lockdown rather than
        /// ignored.
        /// </summary>
        private static List<AIScreenContext.ScreenDefinition> ResolveOpenPopups(
            IReadOnlyList<string> contextDescriptions,
            out bool anyRetainedOrUnknown)
        {
            var result = new List<AIScreenContext.ScreenDefinition>();
            anyRetainedOrUnknown = false;

            if (contextDescriptions == null)
            {
                return result;
            }

            foreach (string description in contextDescriptions)
            {
                if (description == null || !description.Contains("[Popup:"))
                {
                    continue;
                }

                // Most specific match across all registered popup definitions
                AIScreenContext.ScreenDefinition? resolved = null;
                int resolvedSpecificity = 0;
                foreach (var definition in AIScreenContext.AllScreens)
                {
                    if (definition.IsPopup == false || string.IsNullOrEmpty(definition.AppContextTag))
                    {
                        continue;
                    }

                    string tagContent = definition.AppContextTag.TrimEnd(']');
                    // Strict greater-than keeps the first of two equally long matches, so the
                    // order of AllScreens breaks ties.
                    if (tagContent.Length > resolvedSpecificity && description.Contains(tagContent))
                    {
                        resolved = definition;
                        resolvedSpecificity = tagContent.Length;
                    }
                }

                if (resolved.HasValue)
                {
                    result.Add(resolved.Value);
                    anyRetainedOrUnknown = anyRetainedOrUnknown || resolved.Value.RetainsPopupLockdown;
                }
                else
                {
                    // An unresolved popup is not added to the result, so callers must check the
                    // flag as well as the count. A count of zero can still mean a popup is open.
                    anyRetainedOrUnknown = true;
                }
            }

            return result;
        }

        private static bool AnyPopupIn(IReadOnlyList<string> contextDescriptions)
        {
            if (contextDescriptions == null)
            {
                return false;
            }

            foreach (string description in contextDescriptions)
            {
                if (description != null && description.Contains("[Popup:"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>True if any live context is a popup.</summary>
        public bool IsPopupActive()
        {
            // This matches the popup marker on all live contexts, including those hidden beneath a
            // covering screen.
            return AnyPopupIn(CurrentContextDescriptions());
        }

        /// <summary>
        /// True while only known popups without lockdown are open.
        /// </summary>
        public bool IsWidenedPopupOpen()
        {
            var popups = ResolveOpenPopups(CurrentContextDescriptions(), out bool uncertain);
            // A count of zero, or any unresolved or lockdown popup, gives false.
            return popups.Count > 0 && !uncertain;
        }

        /// <summary>
        /// Current context descriptions of the live stack, top last.
        /// </summary>
        private System.Collections.Generic.List<string> CurrentContextDescriptions()
        {
            var descriptions = new System.Collections.Generic.List<string>();
            foreach (var context in LiveAppContexts())
            {
                descriptions.Add(context.ContextDescription);
            }
            return descriptions;
        }

        /// <summary>
        /// Closes the open popup when an action owned outside every open popup arrives from
        /// the AI. Stands down when a retained or unknown popup is open.
        /// </summary>
        private void ClosePopupsForExternalAction(string actionKey)
        {
            IReadOnlyList<string> descriptions = CurrentContextDescriptions();
            var popups = ResolveOpenPopups(descriptions, out bool anyRetainedOrUnknown);
            // Stands down with nothing resolved or any retained or unknown popup open. Closing a
            // popup the code cannot identify could undo a screen the action did not target.
            if (popups.Count == 0 || anyRetainedOrUnknown)
            {
                return;
            }

            foreach (var definition in popups)
            {
                // Every open popup must agree the action is external. If even one popup owns the
                // action, nothing closes.
                if (AIScreenContext.IsPopupExternalAction(definition, actionKey) == false)
                {
                    return;
                }
            }

            if (CloseCurrentPopup())
            {
                return;
            }

            // No enabled close affordance: fall back to the topmost popup's cancel action
            var top = popups[popups.Count - 1];
            if (!string.IsNullOrEmpty(top.CancelAction))
            {
                InvokeCapabilityIfEnabled(top.CancelAction);
            }
        }


        /// <summary>
        /// Closes the topmost popup through the close_popup capability, if it is enabled.
        /// </summary>
        public bool CloseCurrentPopup()
        {
            return InvokeCapabilityIfEnabled("close_popup");
        }
    }
}
