using Cysharp.Threading.Tasks;
using DG.Tweening;
using General.Debugging;
using General.Pain;
using GlobalBehaviours;
using General.Globals;
using UI.General;
using I2.Loc;
using Microsoft.CognitiveServices.Speech;
using Microsoft.CognitiveServices.Speech.Audio;
using Newtonsoft.Json;
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UI;
using UnityEngine;
using UnityEngine.Networking;

namespace AIAgent
{
    public partial class AIAgentManager : Singleton<AIAgentManager>
    {
        #region Capability Dispatch

        /// <summary>
        /// Invokes a capability's callback if it exists, is enabled, and has a callback assigned.
        /// </summary>
        private bool InvokeCapabilityIfEnabled(string actionKey)
        {
            // Delegates to the shared static dispatcher so instance and external callers match
            // capabilities by the same rule.
            return InvokeCapability(_aiCapabilities, actionKey);
        }

        /// <summary>
        /// Invokes a capability callback from the provided list. Returns true if the callback was invoked.
        /// </summary>
        public static bool InvokeCapability(List<AIAgentCapability> capabilities, string actionKey)
        {
            // A null list or an empty key matches nothing, so the caller gets false instead of an
            // exception.
            if (capabilities == null || string.IsNullOrEmpty(actionKey)) return false;

            foreach (var capability in capabilities)
            {
                // Only the first capability with this key counts; a disabled or callback-less
                // match is passed over and a later duplicate with the same key can still fire.
                if (capability.ActionKey == actionKey && capability.Enabled && capability.Callback != null)
                {
                    // Capabilities started this way take no argument, so an empty string is passed
                    // as the parameter.
                    capability.Callback.Invoke("");
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region Action Execution

        /// <summary>
        /// Returns true for "none" without touching history, and false for an unknown key or a
        /// capability that is disabled or has no callback.
        /// </summary>
        public bool HandleAction(string actionKey, string parameter = "")
        {
            if (actionKey == "none") return true;

            foreach (var c in _aiCapabilities)
            {
                if (c.ActionKey == actionKey)
                {
                    // The first capability with a matching key decides the result; later
                    // duplicates are never tried, unlike InvokeCapability.
                    if (!c.Enabled || c.Callback == null) return false;

                    // Get description BEFORE executing, so the callback cannot change the state it reads
                    string description = GetActionDescription(actionKey, parameter);
                        
                    try
                    {
                        // The flag is set before popups are closed, so anything the closing
                        // triggers already sees that a tool callback is running.
                        _executingToolCallback = true;
                        
                        // Close every popup a callback may restructure BEFORE invoking it.
                        ClosePopupsForExternalAction(actionKey);

                        // A popup close can cascade and disable the capability. Bail if that happened
                        // so we never invoke a stale callback or record an action that never executed.
                        if (!c.Enabled || c.Callback == null) return false;
                        
                        // Reached only when the capability is still enabled after the popups
                        // closed, so history records only actions that really ran.
                        c.Callback.Invoke(parameter);
                        
                        // Add system message to history AFTER execution, using pre-computed description
                        AddSystemMessageToHistory($"[Tool: {actionKey}] {description}");
                        
                        return true;
                    }
                    catch (Exception ex)
                    {
                        Debug.LogException(ex);
                        // The failure goes into history so the model does not assume the tool
                        // succeeded.
                        AddSystemMessageToHistory($"[Tool: {actionKey}] FAILED: {ex.Message}");
                        return false;
                    }
                    finally
                    {
                        // Cleared in finally so an early return or an exception never leaves the
                        // flag stuck on.
                        _executingToolCallback = false;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Handles multiple actions. Returns true if all actions succeeded.
        /// Also returns whether any action is context-changing.
        /// </summary>
        public bool HandleActions(List<(string actionKey, string parameter)> actions, out bool contextChanged)
        {
            return HandleActions(actions, out contextChanged, out _);
        }

        /// <summary>
        /// Handles multiple actions. Returns true if all actions succeeded.
        /// Also returns whether any action is context-changing and whether text response should be suppressed.
        /// </summary>
        public bool HandleActions(List<(string actionKey, string parameter)> actions, out bool contextChanged, out bool suppressText)
        {
            return HandleActions(actions, out contextChanged, out suppressText, out _);
        }

        /// <summary>
        /// Handles multiple actions and captures their natural descriptions.
        /// </summary>
        public bool HandleActions(List<(string actionKey, string parameter)> actions, out bool contextChanged, out bool suppressText, out List<string> actionDescriptions)
        {
            // The out values are set before the empty-list return, so callers always read defined
            // values.
            contextChanged = false;
            suppressText = false;
            actionDescriptions = new List<string>();
            
            // Handle empty list - return true (success, nothing to do)
            // This should not happen with new prompts but defensive handling for legacy/malformed responses
            if (actions == null || actions.Count == 0)
            {
                Debug.LogWarning($"[{nameof(AIAgentManager)}.{nameof(HandleActions)}] " +
                    $"Called with empty actions list, returning success (nothing to execute)");
                // An empty or null list counts as success with no context change and no
                // suppression.
                return true;
            }
            
            // Handle NotTheUser specially: if present, execute ONLY NotTheUser and ignore other actions
            if (actions.Count > 1 && actions.Exists(a => a.actionKey == NotTheUserAction))
            {
                // Every NotTheUser entry is kept in its original order and every other action is
                // dropped, so no tools run on speech that was not the user's.
                var notTheUserAction = actions.FindAll(a => a.actionKey == NotTheUserAction);
                actions = notTheUserAction;
            }
            
            // FIRST: Snapshot ALL natural descriptions BEFORE any execution
            // This prevents stale getter state if one action changes screen state before another snapshots
            foreach (var (actionKey, parameter) in actions)
            {
                // Descriptions keep the order of the actions, so index i describes action i.
                actionDescriptions.Add(GetActionDescription(actionKey, parameter));
            }
            
            bool allSuccess = true;
            foreach (var (actionKey, parameter) in actions)
            {
                // Check BEFORE executing so the behavior applies to the call that was
                // actually made, not the one (if any) planned at the end of the utterance.
                var capability = _aiCapabilities?.Find(c => c.ActionKey == actionKey);
                // Capability is looked up separately from HandleAction, so a key with no
                // capability gives no suppression and no context change, yet still counts as a
                // failure.
                bool actionSuppressText = capability?.SuppressTextResponse == true;

                // An action that suppresses the text response interrupts any speech still playing,
                // so the next spoken thing after the action is this handler's own response.
                if (actionSuppressText)
                {
                    // The interrupt happens before the action runs, not after the batch ends.
                    InterruptTTS();
                }

                // One failure does not stop the batch; later actions still run and allSuccess ends
                // up false.
                if (!HandleAction(actionKey, parameter))
                {
                    allSuccess = false;
                }

                // Set even when the action failed, since only the capability's flag is checked.
                if (capability?.ContextChanging == true)
                {
                    contextChanged = true;
                }

                if (actionSuppressText)
                {
                    suppressText = true;
                }
            }

            // contextChanged and suppressText are ORed across all actions, so any single flagged
            // action sets them.
            return allSuccess;
        }

        /// <summary>
        /// Handles multiple actions. Returns true if all actions succeeded.
        /// </summary>
        public bool HandleActions(List<(string actionKey, string parameter)> actions)
        {
            // Context and suppression flags are thrown away; use an overload with out values when
            // they matter.
            return HandleActions(actions, out _, out _);
        }

        /// <summary>
        /// Gets a human-readable description of an action for the LLM.
        /// Returns null for "none" action since it's a control signal, not a task.
        /// </summary>
        public string GetActionDescription(string actionKey, string parameter)
        {
            // Null rather than text, so callers have to handle a null entry for "none".
            if (actionKey == "none") return null;
            
            foreach (var c in _aiCapabilities)
            {
                if (c.ActionKey == actionKey)
                {
                    // Clean up the AIHint for injection into the conversation:
                    // take the first meaningful sentence (before first period/newline)
                    string hint = c.AIHint ?? "";
                    // A break at index 0 fails the > 0 test, so the whole hint is trimmed and used
                    // instead of an empty piece.
                    int firstBreak = hint.IndexOfAny(new[] { '.', '\n', '\r' });
                    string cleanHint = firstBreak > 0
                        ? hint.Substring(0, firstBreak).Trim()
                        : hint.Trim();
                    // 77 characters plus "..." keep the result at exactly 80; an 81-character hint
                    // becomes 77 characters and "...".
                    if (cleanHint.Length > 80)
                        cleanHint = cleanHint.Substring(0, 77) + "...";
                    
                    // For open actions, just report what was opened
                    if (actionKey.StartsWith("open_") && !string.IsNullOrEmpty(cleanHint))
                    {
                        // Avoids "Opened Opened ..." when the hint is already in past tense.
                        bool alreadyPastTense = cleanHint.StartsWith("Opened ");
                        return alreadyPastTense ? cleanHint : $"Opened {cleanHint}";
                    }
                    
                    if (!string.IsNullOrEmpty(parameter))
                        return $"{cleanHint}: {parameter}";
                    // With neither a hint nor a parameter, the key itself is the text, e.g.
                    // "open_profile" becomes "open profile".
                    return string.IsNullOrEmpty(cleanHint) ? FormatActionKey(actionKey) : cleanHint;
                }
            }
            
            // A key with no capability still gets text, so the description list keeps one entry
            // per action.
            return $"unknown action {actionKey}";
        }

        /// <summary>
        /// Converts an action key to a readable format for the LLM.
        /// e.g., "open_profile" → "open profile"
        /// </summary>
        private static string FormatActionKey(string actionKey)
        {
            // Replace underscores with spaces
            return actionKey.Replace('_', ' ');
        }

        /// <summary>
        /// Gets recent conversation context for pain logging (last 5 messages).
        /// Used to help LLM assess whether a reported pain level is consistent with the conversation.
        /// </summary>
        /// <returns>List of recent conversation messages as "Role: Content" strings</returns>
        private List<string> GetRecentChatMessages(int maxMessages = 5)
        {
            // Returns the live list, so messages are copied into strings here and do not follow
            // later changes.
            var history = GetChatHistory();
            
            // Take last N messages
            int startIndex = history.Count > maxMessages ? history.Count - maxMessages : 0;
            // With 3 entries and maxMessages 5 the start is 0 and all 3 come back; with 12 the
            // start is 7 and the last 5 come back.
            var recentMessages = new List<string>();
            
            for (int i = startIndex; i < history.Count; i++)
            {
                var entry = history[i];
                recentMessages.Add($"{entry.Role}: {entry.Content}");
            }
            
            return recentMessages;
        }

        #region Tool Callbacks

        /// <summary>
        /// Stages the `fetch_activity_info` retrieval reference as a one-shot pending reference for the
        /// next turn, rather than showing anything to the player. The activity name is pulled out of the
        /// tool's parameter (see ExtractActivityQuery); when no reference is found, a note is staged telling
        /// the model to answer from the summary it already has.
        /// </summary>
        private void StageActivityKnowledge(string value)
        {
            // A blank parameter gives an empty query, which still goes to the lookup and into the
            // fallback note.
            string query = ExtractActivityQuery(value);

            string reference = ActivityKnowledge != null ? ActivityKnowledge.GetKnowledgeText(query) : null;
            // With no knowledge source or no match, a note is staged anyway so the next turn is
            // still grounded.
            if (string.IsNullOrEmpty(reference))
            {
                Debug.LogWarning($"[AIAgent] fetch_activity_info: no reference found for '{query}'");
                reference = "No detailed reference is available for \"" + query + "\". Answer from the brief "
                          + "activity summary you already have, keep it general, and do not invent specifics.";
            }
            else
            {
                Debug.Log($"[AIAgent] fetch_activity_info: staged reference for '{query}'");
            }

            // Assigning replaces any reference already pending, so only the last one staged before
            // the turn is used.
            PendingReference = new StagedReference(reference, ActivityKnowledgeScaffoldBlock,
                                                   "ACTIVITY REFERENCE (ground your answer in this)");
        }

        /// <summary>
        /// Stages an exercise report as a one-shot pending reference. An unreadable record stages a note
        /// that says so rather than nothing, so the model does not invent figures.
        /// </summary>
        public void StageProgressReport(string report)
        {
            // Whitespace-only counts as unreadable, same as null.
            if (string.IsNullOrWhiteSpace(report))
            {
                Debug.LogWarning("[AIAgent] fetch_progress_info: nothing could be read for this user - staging a note saying so.");
                report = "The user's exercise record could not be read on this device just now. Say you cannot "
                       + "see their figures at the moment. Do not estimate them.";
            }

            // Same single slot as the activity reference, so staging one overwrites the other.
            PendingReference = new StagedReference(report, ProgressScaffoldBlock, ProgressReferenceTitle);
        }

        /// <summary>
        /// Pulls the activity name out of a tool parameter. The structured `activity` tool hands over a JSON
        /// object (e.g. {"activity":"Cycling"}); the legacy single-parameter form passes a bare string.
        /// Anything that does not read as the JSON shape is taken verbatim as the query.
        /// </summary>
        private static string ExtractActivityQuery(string value)
        {
            // Null or blank input gives an empty query rather than null.
            if (string.IsNullOrWhiteSpace(value))
            {
                return "";
            }

            string trimmed = value.Trim();

            // Accept the structured {"activity": "..."} shape from the `activity` tool.
            if (trimmed.StartsWith("{"))
            {
                // Matches only the compact form with no space after the colon; {"activity": "x"}
                // falls through and the whole trimmed text becomes the query.
                const string key = "\"activity\":\"";
                int keyIdx = trimmed.IndexOf(key, StringComparison.Ordinal);
                if (keyIdx >= 0)
                {
                    int start = keyIdx + key.Length;
                    // The value ends at the next quote, so an escaped quote inside the name cuts
                    // it short.
                    int end = trimmed.IndexOf('"', start);
                    if (end >= 0)
                    {
                        return trimmed.Substring(start, end - start);
                    }
                }
            }

            // Also used for JSON that lacks the key or has no closing quote.
            return trimmed;
        }

        /// <summary>
        /// Applies a memory tool call: writes the named slot and queues the memory-updated notification.
        /// Argument shape is {"slot":"...","text":"..."}.
        /// </summary>
        private void SetMemoryFromAI(string value, bool persistent)
        {
            // Used only for the success log; the warnings build their own names from persistent.
            string scope = persistent ? "long-term" : "short-term";
            MemoryToolArgs args = null;
            if (!string.IsNullOrEmpty(value) && value.TrimStart().StartsWith("{"))
            {
                // Only text starting with a brace is parsed, so a bare string lands in the no-slot
                // branch.
                try { args = UnityEngine.JsonUtility.FromJson<MemoryToolArgs>(value); }
                catch (Exception ex) { UnityEngine.Debug.LogWarning($"[AIAgent] set_{(persistent ? "long" : "short")}_term_memory failed to parse args '{ConversationText.ForLog(value)}': {ex.Message}"); } // tolerated: handled by the `args == null` branch below
            }
            // A missing or empty slot means nothing is written and no notification is queued.
            if (args == null || string.IsNullOrEmpty(args.slot))
            {
                UnityEngine.Debug.LogWarning($"[AIAgent] set_{(persistent ? "long" : "short")}_term_memory called with no slot: {ConversationText.ForLog(value)}");
                return;
            }
            bool applied = persistent ? Memory.SetPersistent(args.slot, args.text) : Memory.SetSession(args.slot, args.text);
            // A write the memory store refuses queues no notification.
            if (!applied)
            {
                return;
            }
            UnityEngine.Debug.Log($"[AIAgent] Memory updated ({scope}) slot={args.slot}, text=\"{ConversationText.ForLog(args.text)}\"");
            UI.General.ProfileChangeNotificationQueue.Enqueue("Notifications/MemoryUpdated");
        }

        /// <summary>
        /// Folds the conversation into memory at the moment the conversation ends, just before the
        /// history is cleared. Only runs when memory features are enabled and OpenAI is the text provider.
        /// The compaction request is fire and forget.
        /// </summary>
        private void CompactConversationMemory()
        {
            // Each guard returns quietly, so the conversation can end with no compaction and
            // nothing logged.
            if (!MemoryFeaturesEnabled)
            {
                return;
            }

            if (PromptConfigs == null || PromptConfigs.TextGenProvider != TextGenerationProvider.OpenAI)
            {
                return;
            }

            // A snapshot: the history is cleared right after, so the request must not read the live list.
            var history = _chatHistory != null ? new List<ChatHistoryEntry>(_chatHistory) : null;
            // Fewer than two entries is too short to be worth a request.
            if (history == null || history.Count < 2)
            {
                return;
            }

            string memoryToolsJson = BuildMemoryToolsJson();
            // With neither memory tool in the capabilities, there is nothing the model could call,
            // so no request is sent.
            if (string.IsNullOrEmpty(memoryToolsJson))
            {
                return;
            }

            string instructions = BuildCompactionInstructions();
            string rawInput = BuildCompactionInput(history);

            // Not awaited, so the caller goes on to clear history right away; failures are caught
            // inside.
            RunMemoryCompaction(instructions, rawInput, memoryToolsJson);
        }

        /// <summary>
        /// Any exception from the request or from applying calls is logged as a warning and never
        /// reaches the caller.
        /// </summary>
        private async Task RunMemoryCompaction(string instructions, string rawInput, string toolsJson)
        {
            // One dedicated request for the whole conversation, on its own token budget.
            try
            {
                var calls = await AIAgentOpenAI.GetMemoryCompactionToolCalls(instructions, rawInput, toolsJson, CompactionMaxTokens);
                int applied = 0;
                foreach (var call in calls)
                {
                    // Only the two memory tools are applied; other tool names are ignored and not
                    // counted.
                    if (call.Name == "set_long_term_memory")
                    {
                        SetMemoryFromAI(call.Arguments, persistent: true);
                        // Counts calls tried, not writes stored; a call rejected inside
                        // SetMemoryFromAI still adds one.
                        applied++;
                    }
                    else if (call.Name == "set_short_term_memory")
                    {
                        SetMemoryFromAI(call.Arguments, persistent: false);
                        applied++;
                    }
                }
                UnityEngine.Debug.Log($"[AIAgent] Conversation-end compaction applied {applied} memory write(s).");
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogWarning($"[AIAgent] Conversation-end compaction failed: {ex.Message}");
            }
        }

        /// <summary>
        /// Serializes just the two memory tool definitions as a JSON array, reusing the shared
        /// tool-definition builder so the compaction uses the same schemas and descriptions
        /// as the live request.
        /// </summary>
        private string BuildMemoryToolsJson()
        {
            // Null tells CompactConversationMemory to skip the request.
            if (_aiCapabilities == null)
            {
                return null;
            }

            var memoryCaps = new List<AIAgentCapability>();
            foreach (var c in _aiCapabilities)
            {
                if (c.ActionKey == "set_short_term_memory" ||
                    c.ActionKey == "set_long_term_memory")
                {
                    memoryCaps.Add(c);
                }
            }

            // Null rather than an empty array when neither memory tool is present.
            return memoryCaps.Count > 0 ? AIAgentOpenAI.BuildToolDefinitionsJson(memoryCaps, ToolActionDescriptions) : null;
        }

        /// <summary>
        /// Instructions for the compaction request: the master prompt's MEMORY block wrapped in an
        /// end-of-conversation framing, with the current state of each slot rendered for it.
        /// </summary>
        private string BuildCompactionInstructions()
        {
            string memoryBlock = "";
            var master = GetCachedMasterPrompt();
            if (!string.IsNullOrEmpty(master))
            {
                // An empty block is used when the master prompt is empty or has no memory block.
                memoryBlock = AIAgentPromptCropper.ExtractBlockContent(master, "memory") ?? "";
                // The {memory} placeholder is removed because the current slots are added below
                // under their own heading.
                memoryBlock = memoryBlock.Replace("{memory}", "").Trim();
            }

            string rendered = Memory.RenderSlots();

            return "You are maintaining the TelmeVia movement-coaching assistant's memory at the END of a "
                 + "conversation, just before it is cleared. Review the conversation and decide what, if "
                 + "anything, is worth remembering for future sessions.\n\n"
                 + memoryBlock + "\n\n"
                 + "CURRENT MEMORY STATE:\n" + rendered + "\n\n"
                 + "Using ONLY the memory tools, save any durable preference, constraint, or fact the user "
                 + "revealed that is not already captured — use set_long_term_memory for durable behavioral "
                 + "or preference facts and set_short_term_memory for today-only constraints. Keep each note "
                 + "to the SINGLE durable fact, self-contained and specific (resolve vague references like "
                 + "\"the cycling one\" to the concrete activity the conversation names), and phrased as an "
                 + "ACTIONABLE instruction (e.g. \"Do not suggest <activity>; the user finds it boring\" rather "
                 + "than \"user finds <activity> boring\"). Do NOT include incidental context (mood, the day, "
                 + "work, weather, small talk), and never save anything that breaks a safety, clinical, or role "
                 + "boundary. If nothing durable was revealed, make no tool calls. Produce no spoken reply.";
        }

        /// <summary>
        /// The transcript to consolidate, serialized as a JSON array of message input items.
        /// Only user and assistant entries are included, followed by a closing marker telling the
        /// model the conversation has ended.
        /// </summary>
        private static string BuildCompactionInput(List<ChatHistoryEntry> history)
        {
            // JSON is built by hand; only Content is escaped, and Role is safe to write raw
            // because only "user" and "assistant" get through.
            var sb = new System.Text.StringBuilder();
            sb.Append('[');
            foreach (var entry in history)
            {
                // System and tool entries are left out, so the model sees only the spoken
                // exchange.
                if (entry.Role != "user" && entry.Role != "assistant")
                {
                    continue;
                }

                sb.Append("{\"type\":\"message\",\"role\":\"");
                sb.Append(entry.Role);
                sb.Append("\",\"content\":\"");
                sb.Append(AIAgentRequestHelper.EscapeJson(entry.Content ?? ""));
                // Each item ends with a comma; the closing marker is always appended, so the array
                // never ends in a trailing comma.
                sb.Append("\"},");
            }
            // Always appended, so even a history with no user or assistant entries sends a
            // one-item array.
            sb.Append("{\"type\":\"message\",\"role\":\"user\",\"content\":\"");
            sb.Append(AIAgentRequestHelper.EscapeJson("[CONVERSATION ENDED] Update memory now using the tools, then stop."));
            sb.Append("\"}]");
            return sb.ToString();
        }
        #endregion

        #region Pain Recording

        /// <summary>
        /// Records a pain reading reported by the agent, along with full conversation context.
        /// This method gets transcript and conversation from AIAgentManager internally,
        /// so callers don't need to pass them.
        /// </summary>
        public void RecordPainFromAI(int painLevel, string painArea)
        {
            // Get transcript from most recent user message in chat history
            string transcript = "";
            // Searches from newest to oldest; with no user message the transcript stays empty.
            var history = GetChatHistory();
            for (int i = history.Count - 1; i >= 0; i--)
            {
                if (history[i].Role == "user")
                {
                    transcript = history[i].Content;
                    break;
                }
            }

            // Use the manager's tracked conversation (single source of truth)
            GlobalBehaviours.Global.Pain?.RecordPain(painLevel, painArea, transcript, GetRecentChatMessages(maxMessages: 5));
            
            // Also update local UserAIData view
            UpdateUserAIAgentData();

            // Queued even when there is no pain store and nothing was recorded.
            UI.General.ProfileChangeNotificationQueue.Enqueue("Notifications/PainRecorded");
        }

        /// <summary>
        /// Parses a pain log value from AI response.
        /// Supports JSON format {"pain_level": 0-10, "area": "..."} or plain integer.
        /// </summary>
        private PainLogEntry ParsePainLogValue(string value)
        {
            // Timestamp and statement are set first, so even an empty or unparseable value gives a
            // dated entry.
            var entry = new PainLogEntry
            {
                TimestampUtc = DateTime.UtcNow,
                UserStatement = UserRecordingText ?? ""
            };
            
            // PainLevel keeps its default when the value is empty.
            if (string.IsNullOrEmpty(value))
                return entry;
            
            // Try JSON format first
            if (value.Contains("{"))
            {
                // Extract pain_level
                var painMatch = ExtractJsonField(value, "pain_level");
                // An unparseable level keeps the default, while the area is still read.
                if (int.TryParse(painMatch, out int level))
                {
                    // Out-of-range values are clamped, not rejected, so 12 becomes 10 and -3
                    // becomes 0.
                    entry.PainLevel = Mathf.Clamp(level, 0, 10);
                }
                
                // Extract area (optional field)
                entry.PainArea = ExtractJsonField(value, "area") ?? "";
            }
            else
            {
                // Plain integer fallback
                if (int.TryParse(value, out int level))
                {
                    // Plain text is used only when there is no brace; "7" gives 7 and "seven"
                    // keeps the default.
                    entry.PainLevel = Mathf.Clamp(level, 0, 10);
                }
            }
            
            return entry;
        }

        /// <summary>
        /// Extracts a field value from JSON string.
        /// Handles both quoted string values and unquoted numeric values.
        /// </summary>
        private static string ExtractJsonField(string json, string key)
        {
            // Try quoted string value first: "key":"value"
            string searchKey = "\"" + key + "\":\"";
            // Quoted form first, so "pain_level":"7" reads as 7 just like the number form.
            int startIndex = json.IndexOf(searchKey, StringComparison.Ordinal);
            
            if (startIndex >= 0)
            {
                startIndex += searchKey.Length;
                var sb = new System.Text.StringBuilder();
                
                for (int i = startIndex; i < json.Length; i++)
                {
                    char c = json[i];
                    // Only \" and \\ are unescaped; other escapes are kept as written, backslash
                    // included.
                    if (c == '\\' && i + 1 < json.Length)
                    {
                        char next = json[i + 1];
                        if (next == '"') { sb.Append('"'); i++; }
                        else if (next == '\\') { sb.Append('\\'); i++; }
                        else sb.Append(c);
                    }
                    else if (c == '"')
                    {
                        // With no closing quote the loop runs out and falls through to the number
                        // search, which then finds no digits and returns null.
                        return sb.ToString();
                    }
                    else
                    {
                        sb.Append(c);
                    }
                }
            }
            
            // Try unquoted numeric value: "key":123 or "key": 123
            searchKey = "\"" + key + "\":";
            // The number search needs no space before the colon; only spaces after it are skipped.
            startIndex = json.IndexOf(searchKey, StringComparison.Ordinal);
            
            if (startIndex >= 0)
            {
                startIndex += searchKey.Length;
                // Skip whitespace
                while (startIndex < json.Length && json[startIndex] == ' ')
                    startIndex++;
                
                // Read digits
                var sb = new System.Text.StringBuilder();
                for (int i = startIndex; i < json.Length; i++)
                {
                    char c = json[i];
                    // Digits only, so "-3" and "7.5" give null and "7" respectively.
                    if (c >= '0' && c <= '9')
                        sb.Append(c);
                    else
                        break;
                }
                
                if (sb.Length > 0)
                    return sb.ToString();
            }
            
            return null;
        }

        #endregion
        #endregion
    }
}
