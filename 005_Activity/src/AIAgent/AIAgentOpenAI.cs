/*
 * Sends conversational turns to the OpenAI Responses API, mostly as server-sent event streams, and
 * turns the streamed text and function calls into speech, on-screen text, executed actions and
 * chat history. One static thread state links the turns: _lastResponseId is the chain point, and
 * function outputs move from pending (staged after actions run) to in-flight (written into a
 * request), where they stay until a response id confirms the request. GetChatResult and
 * GetChatResponseToUser are the entry points. Both build instructions from the cached master
 * prompt, send through SendStreamingResponsesRequest, and restore the thread and resend if the
 * prompt refresh reports a change mid-request. A streaming filter catches tool calls the model
 * writes as plain text, and either runs them or retries the request.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using General.Extensions;
using General.Globals;
using UnityEngine;

namespace AIAgent
{
    /// <summary>
    /// All members are static, so every caller shares one conversation chain, one set of owed
    /// function outputs and one set of usage and instruction counters.
    /// </summary>
    public static class AIAgentOpenAI
    {
        /// <summary>
        /// Model used by every request built in this class. SetDefaultModel changes it for later
        /// requests, and BuildRequestJson passes it to the per-model temperature and
        /// reasoning-effort helpers.
        /// </summary>
        private static string DefaultModel = "gpt-4o-mini";
        /// <summary>
        /// Combined with the current model by ReasoningEffortFor before it is written into a
        /// request body.
        /// </summary>
        private static OpenAIReasoningEffort DefaultReasoningEffort = OpenAIReasoningEffort.Low;
        /// <summary>
        /// Read on every access, so a key configured later is picked up. Both public turn entry
        /// points stop with an error callback while it is empty.
        /// </summary>
        private static string API_Key => AISecrets.OpenAI_ApiKey;
        /// <summary>
        /// Read from the manager singleton on every request. Trailing slashes are trimmed, so
        /// appending "/responses" yields exactly one separator even when the configured URL ends in
        /// '/'.
        /// </summary>
        private static string BASE_URL => Singleton<AIAgentManager>.Instance.PromptConfigs.OpenAI_Uri.Trim().TrimEnd('/');
        /// <summary>
        /// Output cap for the failure-path flush request. That request exists only to deliver owed
        /// function outputs, and its text is ignored.
        /// </summary>
        private const int MinOutputTokens = 16;

        /// <summary>
        /// Fallback scaffold for activity references. BuildKnowledgeRegenInstructions uses it when
        /// the master prompt has no block under the reference's scaffold name, or that block is
        /// blank.
        /// </summary>
        private const string DefaultKnowledgeRegenScaffold = "You are the TelmeVia Assistant, a warm, calm movement coach. The user asked about a specific activity and you just looked up the detailed reference shown below. Answer their question using only that reference plus the general TelmeVia knowledge you already have.\n- Voice: warm, encouraging, plain language, written for speech. No em dashes.\n- Brevity: 1 to 3 sentences, under 40 words, unless a saved memory sets a different style. If you end with a question, make it one you can act on now: offer to start the activity, or simply invite another question. Do NOT make a yes/no offer to provide more detail or setup tips (e.g. \"want tips on setting up your camera?\") - you will not have this reference loaded next turn, so that offer dead-ends.\n- Ground every specific claim in the reference. Do not invent numbers, studies, contraindications, or medical advice.\n- Refer to the activity by the proper name shown at the top of the reference, not a casual paraphrase of what the user called it.\n- Clinical safety: you do not diagnose or replace a clinician; never name medications; for urgent symptoms (chest pain, trouble breathing, sudden weakness, severe dizziness, signs of stroke, falls with injury) tell them to seek urgent care.\n- Answer the question directly. Do not open or start the activity.";

        /// <summary>
        /// Fallback scaffold for references whose scaffold block is named progress_report_regen. It
        /// is used the same way when the master prompt lacks that block.
        /// </summary>
        private const string DefaultProgressRegenScaffold = "You are the TelmeVia Assistant, a warm, calm movement coach. The user asked about their own exercise record and you just looked it up. Answer using only the record shown below.\n- Voice: warm, encouraging, plain language, written for speech. No em dashes.\n- Brevity: 1 to 3 sentences, under 40 words, unless a saved memory sets a different style.\n- Quote their figures as they are. Never estimate, round further, or add up numbers that are not there. If the record does not carry something, say you do not have it.\n- These are not targets and there is no goal to fall short of. Where the record gives their own average, it is context, not a standard - never call a figure below it a shortfall.\n- TelmeVia does not set goals for the user. If they ask what their goal is, say exactly that, not that the record does not list one, then tell them what they have done, which they can use to set a personal goal if they want one.\n- Say what they did, warmly and without judgement. Do not tell them to do more.\n- Clinical safety: you do not diagnose or replace a clinician; never name medications; for urgent symptoms (chest pain, trouble breathing, sudden weakness, severe dizziness, signs of stroke, falls with injury) tell them to seek urgent care.";


        /// <summary>
        /// Input tokens accumulated since the last ResetUsage(), summed from the
        /// usage of every Responses API call that reported usage.
        /// </summary>
        public static int InputTokensSinceReset { get; private set; }

        /// <summary>Of InputTokensSinceReset, the part served from the
        /// cached prompt prefix.</summary>
        public static int CachedInputTokensSinceReset { get; private set; }

        /// <summary>Number of usage reports accumulated since the last ResetUsage().</summary>
        public static int UsageReportsSinceReset { get; private set; }

        /// <summary>Length of the instructions block from the last build.</summary>
        public static int LastInstructionsChars { get; private set; }

        /// <summary>Length of the tool-schema JSON from the last build.</summary>
        public static int LastToolsChars { get; private set; }

        /// <summary>Fingerprints of the last instructions block and tool-schema
        /// JSON. "none" until one has been recorded.</summary>
        public static string LastInstructionsHash { get; private set; } = "none";
        /// <summary>
        /// Same sentinel for the tool schema. BuildToolDefinitionsJson updates it on every call,
        /// including the empty case.
        /// </summary>
        public static string LastToolsHash { get; private set; } = "none";

        /// <summary>Records the length and fingerprint of the tool-schema JSON
        /// the outgoing request carries.</summary>
        private static void RecordToolsSent(string toolsJson)
        {
            // A null schema counts as zero characters, so a build without tools shows 0 instead of
            // keeping the previous length.
            LastToolsChars = toolsJson?.Length ?? 0;
            LastToolsHash = AIAgentRequestHelper.Fingerprint(toolsJson);
        }

        /// <summary>
        /// Zeroes only the three usage counters. The last instruction and tool sizes and hashes are
        /// left unchanged.
        /// </summary>
        public static void ResetUsage()
        {
            InputTokensSinceReset = 0;
            CachedInputTokensSinceReset = 0;
            UsageReportsSinceReset = 0;
        }

        /// <summary>
        /// Called once for each response whose JSON carried usage. Dividing the input total by the
        /// report count gives the average per request: for example, 9000 tokens over 3 reports is
        /// 3000.
        /// </summary>
        private static void AccumulateUsage(AIAgentRequestHelper.TokenUsage usage)
        {
            InputTokensSinceReset += usage.InputTokens;
            CachedInputTokensSinceReset += usage.CachedInputTokens;
            UsageReportsSinceReset++;
        }

        public static void SetDefaultModel(string model)
        {
            DefaultModel = model;
        }

        public static void SetReasoningEffort(OpenAIReasoningEffort effort)
        {
            DefaultReasoningEffort = effort;
        }

        /// <summary>
        /// Drops the chain point, every owed output and the staged calls. The next request starts a
        /// fresh thread, and anything owed to the old thread is discarded rather than sent.
        /// </summary>
        public static void ClearThread()
        {
            _lastResponseId = null;
            _pendingFunctionOutputs = null;
            _pendingFunctionCalls = null;
            _inFlightFunctionOutputs = null;
        }

        /// <summary>
        /// Every request body goes through here, so the per-model temperature and reasoning-effort
        /// helpers apply in one place. store defaults to true, and only the memory compaction call
        /// turns it off.
        /// </summary>
        private static string BuildRequestJson(string model, string instructions, string input, string previousResponseId, float temperature, int maxTokens, string toolsJson = null, bool stream = false, bool inputIsRawJson = false, bool store = true)
            => AIAgentRequestHelper.BuildRequestJson(model, instructions, input, previousResponseId, AIAgentRequestHelper.TemperatureFor(model, temperature), maxTokens, toolsJson, stream, inputIsRawJson, store, AIAgentRequestHelper.ReasoningEffortFor(model, DefaultReasoningEffort));

        private static void AppendJsonString(StringBuilder sb, string key, string value)
            => AIAgentRequestHelper.AppendJsonString(sb, key, value);

        private static string EscapeJson(string s) => AIAgentRequestHelper.EscapeJson(s);

        /// <summary>
        /// Builds the raw JSON input for a Responses API call, including any pending function_call_output items,
        /// a preceding assistant line and a navigation note.
        /// Returns null if there is none of these (caller should use the plain string path).
        /// </summary>
        private static string BuildInputWithFunctionOutputs(string userMessage, string precedingAssistantLine = null, string navigationNote = null)
        {
            // Promotion happens only when nothing is already in flight. Outputs from an earlier
            // request that got no confirming id are resent first, and newly staged outputs wait in
            // the pending list until that batch clears.
            if (_inFlightFunctionOutputs == null && _pendingFunctionOutputs != null && _pendingFunctionOutputs.Count > 0)
            {
                // The list is moved rather than copied, so if the request later fails the batch is
                // still in _inFlightFunctionOutputs, where the next request picks it up again.
                _inFlightFunctionOutputs = _pendingFunctionOutputs;
                _pendingFunctionOutputs = null;
            }

            // With no outputs, no preceding line and no note, null tells the caller to send the
            // user message as a plain string instead of an input array. For example, a first turn
            // carrying only "hello" returns null here.
            if ((_inFlightFunctionOutputs == null || _inFlightFunctionOutputs.Count == 0) &&
                string.IsNullOrEmpty(precedingAssistantLine) && string.IsNullOrEmpty(navigationNote))
                return null;

            // The in-flight list may be null here when only the preceding line or the navigation
            // note made the input raw JSON.
            return AIAgentRequestHelper.BuildFunctionOutputsInput(
                _inFlightFunctionOutputs, userMessage, precedingAssistantLine, navigationNote);
        }

        /// <summary>
        /// Whether a send has something to follow up on: owed function outputs
        /// or an established thread to carry a plain floor message. Pure so the
        /// send paths stay aligned and testable.
        /// </summary>
        public static bool HasFollowUpTarget(bool functionOutputsOwed, string lastResponseId)
            => functionOutputsOwed || !string.IsNullOrEmpty(lastResponseId);

        /// <summary>
        /// Builds the tool array JSON for the OpenAI Responses API.
        /// Returns null if no capabilities are provided (caller should omit tools entirely).
        /// Delegates to AIAgentRequestHelper.BuildToolDefinitionsJson; promptDescriptions are the
        /// operator's live overrides for the callers that have them.
        /// </summary>
        public static string BuildToolDefinitionsJson(List<AIAgentCapability> capabilities, Dictionary<string, string> promptDescriptions = null)
        {
            // A null or empty capability list records a null schema and returns null, so the
            // request omits the tools field instead of sending an empty array.
            if (capabilities == null || capabilities.Count == 0)
            {
                RecordToolsSent(null);
                return null;
            }
            // Operator descriptions from promptDescriptions replace the capabilities' own text
            // where given. The resolved list is what gets serialized and fingerprinted.
            var resolved = AIAgentRequestHelper.ResolveToolDescriptions(capabilities, promptDescriptions);
            string json = AIAgentRequestHelper.BuildToolDefinitionsJson(resolved, AIAgentRequestHelper.ToolJsonFormat.OpenAI);
            RecordToolsSent(json);
            return json;
        }

        /// <summary>
        /// Non-streaming request without tools, chained onto _lastResponseId. In this class it
        /// serves the failure-path flush of owed function outputs. It returns the new response id
        /// together with the first output_text found.
        /// </summary>
        private static async Task<(string responseId, string text)> SendResponsesRequest(string input, string instructions, float temperature, int maxTokens)
        {
            // Owed outputs are written in ahead of the input, which switches the body to a raw
            // JSON input array. With none, the plain string is sent.
            string functionOutputsInput = BuildInputWithFunctionOutputs(input);
            bool inputIsRawJson = functionOutputsInput != null;
            if (inputIsRawJson) input = functionOutputsInput;

            string url = $"{BASE_URL}/responses";
            string jsonPayload = BuildRequestJson(DefaultModel, instructions, input, _lastResponseId, temperature, maxTokens, null, stream: false, inputIsRawJson: inputIsRawJson);
            byte[] bodyBytes = Encoding.UTF8.GetBytes(jsonPayload);

            string responseString;
            try
            {
                var request = new AIHttp.Request {
                    Url = url,
                    Body = bodyBytes,
                    AuthHeader = $"Bearer {API_Key}",
                    Provider = "OpenAI"
                };
                responseString = await AIHttp.SendAsync(request);
            }
            catch (AIHttpException e)
            {
                // Logged and rethrown so the caller's own handling still runs. The in-flight
                // outputs stay set, so they are owed again on the next request.
                Debug.LogError($"[AIAgentOpenAI] POST {url} failed: Code: {e.StatusCode}, Response: {e.ResponseBody}");
                throw;
            }

            // Usage is counted before the id check, so a response that then fails the check still
            // adds to the totals.
            if (AIAgentRequestHelper.TryExtractUsage(responseString, out AIAgentRequestHelper.TokenUsage sendUsage))
                AccumulateUsage(sendUsage);

            // JsonUtility fills only the public fields of the serializable classes at the end of
            // the class. Every other key in the body is ignored.
            var apiResponse = JsonUtility.FromJson<ResponsesApiResponse>(responseString);
            if (string.IsNullOrEmpty(apiResponse?.id))
                throw new Exception("Response did not contain an ID.");

            // Cleared only after a response id shows the request was accepted. Any earlier throw
            // leaves the outputs in flight to be resent.
            _inFlightFunctionOutputs = null;

            string text = ExtractTextFromResponse(apiResponse);
            return (apiResponse.id, text);
        }

        /// <summary>
        /// Returns the first non-empty output_text of the first message item that has one; items of
        /// any other type are skipped. It returns an empty string, never null, when nothing
        /// qualifies.
        /// </summary>
        private static string ExtractTextFromResponse(ResponsesApiResponse response)
        {
            if (response.output == null) return string.Empty;
            foreach (var outputItem in response.output)
            {
                if (outputItem.type != "message") continue;
                if (outputItem.content == null) continue;
                foreach (var content in outputItem.content)
                {
                    if (content.type == "output_text" && !string.IsNullOrEmpty(content.text))
                        return content.text;
                }
            }
            return string.Empty;
        }

        /// <summary>Tool-call-only request for external NPU semantic memory compaction.</summary>
        public static async Task<List<AIAgentRequestHelper.ToolCall>> GetMemoryCompactionToolCalls(string instructions, string rawInputJson, string toolsJson, int maxTokens)
        {
            // Standalone call: no previous response id, store false, a fixed 0.3 temperature and
            // raw input JSON from the caller. It neither reads nor writes the thread fields or the
            // usage counters, and HTTP errors propagate to the caller.
            string url = $"{BASE_URL}/responses";
            string jsonPayload = BuildRequestJson(DefaultModel, instructions, rawInputJson, null, 0.3f, maxTokens, toolsJson, stream: false, inputIsRawJson: true, store: false);
            byte[] bodyBytes = Encoding.UTF8.GetBytes(jsonPayload);

            var request = new AIHttp.Request {
                Url = url,
                Body = bodyBytes,
                AuthHeader = $"Bearer {API_Key}",
                Provider = "OpenAI"
            };
            string responseString = await AIHttp.SendAsync(request);
            var parsed = AIAgentRequestHelper.ParseResponse(responseString);
            // A parsed response with no tool calls yields an empty list rather than null.
            return parsed.ToolCalls ?? new List<AIAgentRequestHelper.ToolCall>();
        }

        /// <summary>
        /// Wraps SendStreamingAttempt in a loop of at most two attempts, for tool calls the model
        /// wrote as text instead of as function_call items. A leaked attempt returns a null
        /// ResponseId and leaves the in-flight outputs in place, so the retry resends the same owed
        /// outputs on the same chain point.
        /// </summary>
        private static async Task<StreamedResponse> SendStreamingResponsesRequest(string input, string instructions, float temperature, int maxTokens, string toolsJson, CancellationToken cancellationToken = default, Action<string> onTextDelta = null, bool inputIsRawJson = false, string precedingAssistantLine = null, string navigationNote = null, bool standalone = false, bool useLeakFallbackLine = false)
        {
            // Only the salvageable tools this request actually offers.
            var salvageableTools = LeakSalvageableTools
                .Where(tool => toolsJson != null && toolsJson.Contains($"\"{tool}\""))
                .ToArray();
            // Every path leaves by return: a salvaged call, a clean reply, a leak after speech
            // went out, or a second leaked attempt.
            for (var attempt = 1; ; attempt++)
            {
                // A fresh filter per attempt means nothing held or detected during the first
                // attempt carries into the retry.
                var leakFilter = new LeakedToolCallFilter(salvageableTools);
                var response = await SendStreamingAttempt(input, instructions, temperature, maxTokens,
                    toolsJson, leakFilter, cancellationToken, onTextDelta, inputIsRawJson,
                    precedingAssistantLine, navigationNote, standalone);

                // A call written as tool-call text surfaces in one of two shapes:
                //  - salvageable: the text names an offered salvageable tool, so it
                //    is run as the real call.
                //  - unsalvageable: the reply is dropped and the request retried
                //    once, unless speech was already forwarded.
                if (leakFilter.SalvagedToolName != null)
                {
                    // The salvaged call gets no CallId and empty arguments. Its Salvaged flag
                    // keeps StagePendingFunctionOutputs from owing an output for it. Salvage takes
                    // effect even if speech was already forwarded.
                    Debug.LogWarning($"[AIAgentOpenAI] Running {leakFilter.SalvagedToolName}, which the model wrote as text");
                    response.ToolCalls.Add(new ToolCallResult
                    {
                        Name = leakFilter.SalvagedToolName,
                        Arguments = "{}",
                        Salvaged = true
                    });
                    return response;
                }

                // Clean replies return here, and so do leaked ones whose earlier text already went
                // through onTextDelta, because a retry would push a second reply through the same
                // callback. Emotion tags alone do not count as speech.
                if (!response.LeakedToolCall || leakFilter.ForwardedSpeech)
                    return response;

                // Attempt 1 logs and loops again. Attempt 2 reaches the else branch and returns
                // the leaked result.
                if (attempt < 2)
                {
                    Debug.LogWarning("[AIAgentOpenAI] Retrying the request after a reply that wrote its tool call as text");
                }
                else
                {
                    // The caller opts in to speaking the localized fallback line.
                    if (useLeakFallbackLine)
                    {
                        // The fallback line replaces whatever text the leaked reply produced. It
                        // is pushed through onTextDelta so the speech pipeline receives it like
                        // streamed text, while ResponseId stays null.
                        response.Text = LeakedToolCallFallbackLocalizationKey.GetLocalizedText();
                        onTextDelta?.Invoke(response.Text);
                    }
                    return response;
                }
            }
        }

        // Tools that may be run when the model writes them as text
        // ("to=functions.stop_listening_not_user").
        private static readonly string[] LeakSalvageableTools =
        {
            "stop_listening_not_user"
        };

        /// <summary>Localization key of the line spoken when the whole reply was
        /// the leaked call.</summary>
        private const string LeakedToolCallFallbackLocalizationKey = "AIAgent/LeakedToolCallFallback";

        /// <summary>
        /// One streamed POST: it builds the body, parses each SSE data line by event type, and
        /// assembles text, tool calls, response id and leak status into a StreamedResponse. A
        /// call's name, arguments and id arrive in separate events, so each is kept in a dictionary
        /// keyed by output_index and joined after the stream ends.
        /// </summary>
        private static async Task<StreamedResponse> SendStreamingAttempt(string input, string instructions, float temperature, int maxTokens,
            string toolsJson, LeakedToolCallFilter leakFilter, CancellationToken cancellationToken, Action<string> onTextDelta,
            bool inputIsRawJson, string precedingAssistantLine, string navigationNote, bool standalone)
        {
            // Callers that pass raw JSON have already built their input, so owed outputs are not
            // pulled in for them; only plain-string input is converted.
            if (!inputIsRawJson)
            {
                string functionOutputsInput = BuildInputWithFunctionOutputs(input, precedingAssistantLine, navigationNote);
                if (functionOutputsInput != null)
                {
                    input = functionOutputsInput;
                    inputIsRawJson = true;
                }
            }

            string url = $"{BASE_URL}/responses";
            // Standalone turns send no chain point; otherwise the request chains
            // onto the last response.
            string jsonPayload = BuildRequestJson(DefaultModel, instructions, input, standalone ? null : _lastResponseId, temperature, maxTokens, toolsJson, stream: true, inputIsRawJson: inputIsRawJson);
            byte[] bodyBytes = Encoding.UTF8.GetBytes(jsonPayload);

            var result = new StreamedResponse();
            var textBuilder = new StringBuilder();
            // Keyed by output_index, which ties a function call's added, argument-delta and done
            // events together. An index of -1 means the field was missing, and that event is
            // ignored.
            var toolCallNames = new Dictionary<int, string>();
            var toolCallArgs = new Dictionary<int, StringBuilder>();
            var toolCallIds = new Dictionary<int, string>();
            // Set inside the callback instead of throwing there, so the failure is raised after
            // StreamLinesAsync returns and follows the normal AIHttpException path.
            string streamFailure = null;

            try
            {
                await AIHttp.StreamLinesAsync(
                    new AIHttp.Request {
                        Url = url,
                        Body = bodyBytes,
                        AuthHeader = $"Bearer {API_Key}",
                        Provider = "OpenAI"
                    },
                    onLine: line =>
                    {
                        // Only "data: " lines carry a payload, and any other line lets the stream
                        // continue. Substring(6) removes exactly that six-character prefix.
                        if (!line.StartsWith("data: ")) return true;
                        string jsonData = line.Substring(6);
                        // Returning false from onLine stops reading; returning true asks for the
                        // next line.
                        if (jsonData == "[DONE]") return false;

                        // The event type is the first "type" string value found in the line. A
                        // line without one is skipped.
                        string eventType = ExtractJsonStringValue(jsonData, "type");
                        if (eventType == null) return true;

                        switch (eventType)
                        {
                            case "response.output_text.delta":
                                string delta = ExtractJsonStringValue(jsonData, "delta");
                                if (delta != null)
                                {
                                    // Text passes through the leak filter first, and only what it
                                    // releases is added to the reply and forwarded. A tail that
                                    // could start a marker is therefore delayed rather than
                                    // spoken.
                                    string spoken = leakFilter.Add(delta);
                                    if (spoken.Length > 0)
                                    {
                                        textBuilder.Append(spoken);
                                        onTextDelta?.Invoke(spoken);
                                    }
                                    // Once a leak is detected the reply is flagged as leaked.
                                    // Reading continues only while the partial tool name could
                                    // still become a salvageable one.
                                    if (leakFilter.Detected)
                                    {
                                        result.LeakedToolCall = true;
                                        // Keep reading while the leaked name could still
                                        // spell a salvageable tool; otherwise abandon the stream.
                                        if (!leakFilter.AwaitingToolName) return false;
                                    }
                                }
                                break;

                            case "response.output_item.added":
                                // Records the call id and name when an item is announced. A name
                                // already recorded for the same index is kept, while a later
                                // arguments.done event overwrites both.
                                int addedIndex = ExtractJsonIntValue(jsonData, "output_index");
                                if (addedIndex >= 0)
                                {
                                    string addedCallId = ExtractJsonStringValue(jsonData, "call_id");
                                    string addedName = ExtractJsonStringValue(jsonData, "name");
                                    if (addedCallId != null)
                                        toolCallIds[addedIndex] = addedCallId;
                                    if (addedName != null && !toolCallNames.ContainsKey(addedIndex))
                                        toolCallNames[addedIndex] = addedName;
                                }
                                break;

                            // Argument fragments for one call are joined in arrival order. For
                            // example, fragments {"a" and :1} give {"a":1}.
                            case "response.function_call_arguments.delta":
                                string argsDelta = ExtractJsonStringValue(jsonData, "delta");
                                int index = ExtractJsonIntValue(jsonData, "output_index");
                                if (argsDelta != null && index >= 0)
                                {
                                    if (!toolCallArgs.ContainsKey(index))
                                        toolCallArgs[index] = new StringBuilder();
                                    toolCallArgs[index].Append(argsDelta);
                                }
                                break;

                            // The final name and call id for an index. They replace whatever
                            // output_item.added recorded.
                            case "response.function_call_arguments.done":
                                string funcName = ExtractJsonStringValue(jsonData, "name");
                                string callId = ExtractJsonStringValue(jsonData, "call_id");
                                int funcIndex = ExtractJsonIntValue(jsonData, "output_index");
                                if (funcIndex >= 0)
                                {
                                    if (funcName != null) toolCallNames[funcIndex] = funcName;
                                    if (callId != null) toolCallIds[funcIndex] = callId;
                                }
                                break;

                            case "response.completed":
                            case "response.incomplete":
                                // An incomplete reply is still chained so the next
                                // request continues past it.
                                if (eventType == "response.incomplete")
                                    Debug.LogWarning("[AIAgentOpenAI] Response incomplete (reason=" + (ExtractJsonStringValue(jsonData, "reason") ?? "unknown") + ") — chaining past the partial reply");
                                // The id is read from the nested response object. Without one,
                                // ResponseId stays null and the caller keeps its previous chain
                                // point.
                                string id = ExtractNestedResponseId(jsonData);
                                if (id != null)
                                    result.ResponseId = id;
                                // Usage is counted only from the terminal event, once per streamed
                                // response.
                                if (AIAgentRequestHelper.TryExtractUsage(jsonData, out AIAgentRequestHelper.TokenUsage completionUsage))
                                    AccumulateUsage(completionUsage);
                                break;

                            case "response.failed":
                            case "error":
                                // A missing code or message becomes a placeholder, so the failure
                                // text is always formed.
                                string errCode = ExtractJsonStringValue(jsonData, "code") ?? "unknown";
                                string errMsg = ExtractJsonStringValue(jsonData, "message") ?? "no message";
                                streamFailure = $"{eventType} (code={errCode}): {errMsg}";
                                return false;
                        }
                        return true;
                    },
                    cancellationToken
                );

                // Raised with status 500 and the service's code and message. The catch below logs
                // it and rethrows it to the caller.
                if (streamFailure != null)
                    throw new AIHttpException(500, streamFailure, "OpenAI", url, "OpenAI stream failed: " + streamFailure);

                // A leak takes priority over the normal finish. Held text is not flushed, no tool
                // calls are assembled, and the in-flight outputs stay owed for the retry.
                if (result.LeakedToolCall)
                {
                    // The rest of the reply is dropped and the abandoned response is not chained.
                    Debug.LogWarning($"[AIAgentOpenAI] Model wrote a tool call as text — reply dropped: {ConversationText.ForLog(leakFilter.LeakedText)}");
                    result.Text = textBuilder.ToString();
                    result.ResponseId = null; // don't chain past the abandoned response
                    return result;
                }

                // End of a clean stream: any tail held back as a possible marker start is
                // released, since no marker followed it.
                string flushed = leakFilter.Flush();
                if (flushed.Length > 0)
                {
                    textBuilder.Append(flushed);
                    onTextDelta?.Invoke(flushed);
                }

                // The in-flight function outputs are dropped only once a
                // response id confirms the chain carried them.
                if (!string.IsNullOrEmpty(result.ResponseId))
                    _inFlightFunctionOutputs = null;

                result.Text = textBuilder.ToString();

                // One ToolCallResult is made for each index that got a name. An index with
                // arguments but no name is dropped, a missing call id stays null, and missing
                // arguments default to "{}".
                foreach (var kvp in toolCallNames)
                {
                    var toolCall = new ToolCallResult
                    {
                        CallId = toolCallIds.ContainsKey(kvp.Key) ? toolCallIds[kvp.Key] : null,
                        Name = kvp.Value,
                        Arguments = toolCallArgs.ContainsKey(kvp.Key) ? toolCallArgs[kvp.Key].ToString() : "{}"
                    };
                    result.ToolCalls.Add(toolCall);
                }
                return result;
            }
            catch (AIHttpException e)
            {
                Debug.LogError($"[AIAgentOpenAI] Streaming request failed ({e.StatusCode}): {e.ResponseBody}");
                throw;
            }
            catch (OperationCanceledException)
            {
                // Collect what arrived before the abort, then rethrow.
                result.Text = textBuilder.ToString();
                foreach (var kvp in toolCallNames)
                {
                    if (toolCallArgs.ContainsKey(kvp.Key))
                    {
                        result.ToolCalls.Add(new ToolCallResult
                        {
                            CallId = toolCallIds.ContainsKey(kvp.Key) ? toolCallIds[kvp.Key] : null,
                            Name = kvp.Value,
                            Arguments = toolCallArgs[kvp.Key].ToString()
                        });
                    }
                }
                throw;
            }
        }

        /// <summary>
        /// Finds the first "key":" in the text, with no space allowed after the colon, and reads
        /// the value up to the next unescaped quote. The search is not limited to one object level,
        /// so the first match anywhere in the line wins. Escapes for quote, backslash, n, r and t
        /// are decoded; any other backslash is kept, and the character after it is read as normal.
        /// Returns null when no such pair exists or the closing quote never arrives.
        /// </summary>
        private static string ExtractJsonStringValue(string json, string key)
        {
            string keyPattern = "\"" + key + "\":\"";
            int keyIndex = json.IndexOf(keyPattern, StringComparison.Ordinal);
            if (keyIndex < 0) return null;

            int valueStart = keyIndex + keyPattern.Length;
            var sb = new StringBuilder();
            for (int i = valueStart; i < json.Length; i++)
            {
                char c = json[i];
                if (c == '\\' && i + 1 < json.Length)
                {
                    char next = json[i + 1];
                    switch (next)
                    {
                        case '"': sb.Append('"'); i++; break;
                        case '\\': sb.Append('\\'); i++; break;
                        case 'n': sb.Append('\n'); i++; break;
                        case 'r': sb.Append('\r'); i++; break;
                        case 't': sb.Append('\t'); i++; break;
                        default: sb.Append(c); break;
                    }
                    continue;
                }
                if (c == '"')
                    return sb.ToString();
                sb.Append(c);
            }
            return null;
        }

        /// <summary>
        /// Reads the digits after "key":, skipping spaces, as an int. Returns -1 when the key is
        /// absent, when the first character is not a digit (so negatives and null also give -1), or
        /// when the digits overflow int. For example, "output_index": 2, yields 2.
        /// </summary>
        private static int ExtractJsonIntValue(string json, string key)
        {
            string keyPattern = "\"" + key + "\":";
            int keyIndex = json.IndexOf(keyPattern, StringComparison.Ordinal);
            if (keyIndex < 0) return -1;

            int valueStart = keyIndex + keyPattern.Length;
            while (valueStart < json.Length && json[valueStart] == ' ') valueStart++;

            var sb = new StringBuilder();
            for (int i = valueStart; i < json.Length; i++)
            {
                char c = json[i];
                if (c < '0' || c > '9') break;
                sb.Append(c);
            }
            if (sb.Length > 0 && int.TryParse(sb.ToString(), out int result))
                return result;
            return -1;
        }

        /// <summary>
        /// Limits the id search to the text from the nested response object's opening brace onward,
        /// so only an id after that point can match. Subtracting 1 from the pattern length keeps
        /// the brace in the substring.
        /// </summary>
        private static string ExtractNestedResponseId(string json)
        {
            string responsePattern = "\"response\":{";
            int responseIndex = json.IndexOf(responsePattern, StringComparison.Ordinal);
            if (responseIndex < 0) return null;

            string afterResponse = json.Substring(responseIndex + responsePattern.Length - 1);
            return ExtractJsonStringValue(afterResponse, "id");
        }

        private static string ExtractToolCallValue(string argumentsJson)
            => AIAgentRequestHelper.ExtractToolParameter(argumentsJson);

        /// <summary>
        /// Builds the master prompt, cropped by the manager according to screenChangeRegen, then a
        /// blank line, then the additional instructions. With no cached prompt, only the additional
        /// part is used. Every build records its length and fingerprint, whether or not a request
        /// follows.
        /// </summary>
        private static string BuildInstructions(string additionalInstructions, bool screenChangeRegen = false)
        {
            var sb = new StringBuilder();

            string systemPrompt = Singleton<AIAgentManager>.Instance.GetCachedMasterPrompt();
            if (!string.IsNullOrEmpty(systemPrompt))
            {
                systemPrompt = Singleton<AIAgentManager>.Instance.CropMasterPrompt(systemPrompt, screenChangeRegen);
                sb.AppendLine(systemPrompt);
                sb.AppendLine();
            }

            sb.Append(additionalInstructions);

            string result = sb.ToString();
            LastInstructionsChars = result.Length;
            LastInstructionsHash = AIAgentRequestHelper.Fingerprint(result);
            return result;
        }

        /// <summary>
        /// Lean regen instructions: the staged reference's scaffold block from the
        /// master prompt (or a built-in default) followed by the reference text.
        /// </summary>
        private static string BuildKnowledgeRegenInstructions(AIAgentManager.StagedReference reference)
        {
            var am = Singleton<AIAgentManager>.Instance;
            // The scaffold block named by the reference is cut from the master prompt. A missing
            // or blank block falls back to one of the built-in scaffolds.
            string scaffold = AIAgentPromptCropper.ExtractBlockContent(am.GetCachedMasterPrompt(), reference.ScaffoldBlock);
            if (string.IsNullOrWhiteSpace(scaffold))
                scaffold = reference.ScaffoldBlock == "progress_report_regen"
                    ? DefaultProgressRegenScaffold
                    : DefaultKnowledgeRegenScaffold;

            var sb = new StringBuilder();
            sb.AppendLine(scaffold.Trim());
            sb.AppendLine();
            // After the scaffold and a blank line come a header, the reference text, the language
            // line and the emotion-tag flag. For example, a title of Arm Raises gives the header
            // "=== Arm Raises ===".
            sb.AppendLine("=== " + reference.SectionTitle + " ===");
            sb.AppendLine(reference.Text);
            AppendLanguageInstruction(sb, am);
            AppendEmotionTagFlag(sb, am.PromptConfigs);
            return sb.ToString();
        }

        /// <summary>
        /// Appends whether inline emotion tags are enabled: the override when
        /// given, otherwise enabled when the TTS provider is Inworld.
        /// </summary>
        private static void AppendEmotionTagFlag(StringBuilder sb, SOAIAgentPromptConfigurations configs, bool? enabledOverride = default)
        {
            // A null override defers to the configured TTS provider. An explicit false, as the
            // live-backend and screen-change builds pass, prints DISABLED whatever the provider
            // is.
            bool enabled = enabledOverride ?? (configs.TTSProvider == TTSProvider.Inworld);
            sb.AppendLine();
            sb.AppendLine("EMOTION_TAGS: " + (enabled ? "ENABLED" : "DISABLED"));
        }

        private static void AppendLanguageInstruction(StringBuilder sb, AIAgentManager aiAgentManager)
        {
            // An empty language instruction adds nothing, not even a blank line.
            string languageInstruction = aiAgentManager.LanguageInstruction;
            if (!string.IsNullOrEmpty(languageInstruction))
                sb.AppendLine(languageInstruction);
        }

        /// <summary>
        /// Instructions for the tool-less GetChatResult turn: user data, the language line and the
        /// emotion flag. It leaves out the tool guidance and the screen context that the
        /// conversational builder adds.
        /// </summary>
        private static string BuildAdditionalInstructionsForChatResult()
        {
            var sb = new StringBuilder();

            var manager = Singleton<AIAgentManager>.Instance;
            if (!string.IsNullOrEmpty(manager.AIAgentUserData))
                sb.AppendLine(manager.AIAgentUserData);

            AppendLanguageInstruction(sb, manager);
            AppendEmotionTagFlag(sb, manager.PromptConfigs);

            return sb.ToString();
        }

        /// Returns the system instructions the next conversational turn will use,
        /// WITHOUT making any API request.
        public static string BuildLiveBackendInstructions()
        {
            // Emotion tags are forced off here. The build still updates LastInstructionsChars and
            // LastInstructionsHash, so calling it replaces the figures recorded from the last sent
            // request.
            return BuildInstructions(BuildAdditionalInstructionsForConversation(emotionTags: false), screenChangeRegen: false);
        }

        /// <summary>
        /// Lean text regeneration after a context-changing tool call: scaffold from
        /// master prompt + the matched reference. Falls back to the full instructions
        /// when the staged reference has no text.
        /// </summary>
        public static async Task<string> GenerateScreenChangeLine(string userMessage, string callId, string toolName, string arguments, string toolOutput, AIAgentManager.StagedReference reference, CancellationToken cancellationToken = default)
        {
            // A reference with text gets the lean scaffold build. Otherwise the full
            // conversational instructions are built with the screen-change crop.
            string instructions;
            if (reference.HasText)
                instructions = BuildKnowledgeRegenInstructions(reference);
            else
                instructions = BuildInstructions(BuildAdditionalInstructionsForConversation(emotionTags: false), screenChangeRegen: true);

            string input = userMessage;

            // The single tool call and its output are written into the input, paired by the call
            // id, so the model sees what ran.
            var toolCalls = new List<(string, string, string)> { (callId, toolName, arguments) };
            var toolOutputs = new List<(string, string)> { (callId, toolOutput) };

            string followUpInput = AIAgentRequestHelper.BuildRegenInput(input, toolCalls, toolOutputs, "A screen transition just occurred and the UI context has changed. Your previous spoken message was discarded because it was generated before the transition. Generate a fresh spoken response appropriate for the current screen. Do not call any tools.");

            // Standalone, with no tools and no delta callback, so nothing streams to speech. The
            // thread's chain point is neither sent nor updated by this method, and only the final
            // text is returned.
            var result = await SendStreamingResponsesRequest(followUpInput, instructions, 0.7f, 256, null, cancellationToken, null, inputIsRawJson: true, standalone: true);
            return result.Text;
        }

        /// <summary>
        /// Conversational instructions: user data, the language line, the fixed speech-and-tools
        /// guidance, the current screen snapshot when it is set, and the emotion flag. A null
        /// emotionTags defers that flag to the TTS provider.
        /// </summary>
        private static string BuildAdditionalInstructionsForConversation(bool? emotionTags = null)
        {
            var sb = new StringBuilder();

            var manager = Singleton<AIAgentManager>.Instance;
            if (!string.IsNullOrEmpty(manager.AIAgentUserData))
                sb.AppendLine(manager.AIAgentUserData);

            AppendLanguageInstruction(sb, manager);

            sb.AppendLine();
            sb.AppendLine("Your text response is spoken directly to the user via text-to-speech. ALWAYS include a spoken response to the user alongside any tool calls — never return only tool calls with no text. Use the available tools to perform actions when appropriate, but do not describe the action mechanics in your speech. IMPORTANT: When you call a tool, the action WILL be performed on the user's behalf. Your text response must reflect that you ARE doing it — never say you \"can't\" do something while simultaneously calling the tool to do it.");

            // Inject the current-screen context snapshot so the model sees the
            // screen the user is actually on.
            if (!string.IsNullOrEmpty(manager.CurrentAppContext))
            {
                sb.AppendLine();
                sb.AppendLine(manager.CurrentAppContext);
            }

            AppendEmotionTagFlag(sb, manager.PromptConfigs, emotionTags);

            return sb.ToString();
        }

        /// <summary>
        /// Turn without tools: streams speech and chains the reply onto the thread.
        /// </summary>
        public static async Task GetChatResult(string messagePrompt, Action<string> onSuccess = null, Action<string> onError = null, CancellationToken cancellationToken = default)
        {
            // Fails fast through onError, without touching the thread, while no key is set.
            if (string.IsNullOrEmpty(API_Key))
            {
                onError?.Invoke("OpenAI API key not configured");
                return;
            }
            try
            {
                var aiAgentManager = Singleton<AIAgentManager>.Instance;
                // The master prompt must be loaded before the instructions are built. The refresh
                // runs alongside the request and is awaited first only when the cache is still
                // empty; in that case it is nulled, so no restart check happens later.
                await aiAgentManager.EnsureMasterPromptLoaded();
                var backgroundRefresh = aiAgentManager.RefreshMasterPrompt();
                if (string.IsNullOrEmpty(aiAgentManager.GetCachedMasterPrompt()))
                { await backgroundRefresh; backgroundRefresh = null; }
                string additionalInstructions = BuildAdditionalInstructionsForChatResult();
                string instructions = BuildInstructions(additionalInstructions);

                // A blank prompt opens the conversation with a fixed starter message.
                string input = string.IsNullOrWhiteSpace(messagePrompt) ? "Start the conversation." : messagePrompt;
                // Thread state is saved before sending, so a mid-request prompt change can roll
                // back the chain and the owed outputs and resend the same input.
                string savedResponseId = _lastResponseId;
                var savedInFlightOutputs = _inFlightFunctionOutputs;
                var savedPendingOutputs = _pendingFunctionOutputs;

                var streamContext = BeginStreamContext(aiAgentManager);
                StreamedResponse streamed;
                try
                {
                    // No tools and no leak fallback line, so a reply that leaks twice returns
                    // whatever text its second attempt forwarded, possibly none.
                    streamed = await SendStreamingResponsesRequest(input, instructions, 0.7f, 256, null, cancellationToken, streamContext.OnTextDelta);
                }
                catch (OperationCanceledException)
                {
                    // Cancellation skips the TTS interrupt, and the outer catch swallows it
                    // silently.
                    throw;
                }
                catch (Exception ex)
                {
                    streamContext.InterruptOnError(aiAgentManager);
                    Debug.LogError($"[AIAgentOpenAI] GetChatResult streaming failed: {ex.Message}");
                    throw;
                }
                // A reply without an id, such as a leaked one, keeps the previous chain point.
                if (!string.IsNullOrEmpty(streamed.ResponseId))
                    _lastResponseId = streamed.ResponseId;

                // The refresh resolves to true when the prompt changed. The first reply is then
                // abandoned: the chain and outputs are restored, speech is interrupted, a new
                // stream context is opened, and the request is resent with instructions rebuilt
                // from the new prompt.
                if (backgroundRefresh != null && await backgroundRefresh)
                {
                    Debug.LogWarning("[AIAgentOpenAI] System prompt CHANGED mid-request (GetChatResult) — restarting with new prompt");
                    _lastResponseId = savedResponseId;
                    _inFlightFunctionOutputs = savedInFlightOutputs;
                    _pendingFunctionOutputs = savedPendingOutputs;
                    instructions = BuildInstructions(additionalInstructions);
                    streamContext.InterruptOnError(aiAgentManager);
                    streamContext = BeginStreamContext(aiAgentManager);
                    try
                    {
                        streamed = await SendStreamingResponsesRequest(input, instructions, 0.7f, 256, null, cancellationToken, streamContext.OnTextDelta);
                    }
                    catch (OperationCanceledException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        streamContext.InterruptOnError(aiAgentManager);
                        Debug.LogError($"[AIAgentOpenAI] GetChatResult retry streaming failed: {ex.Message}");
                        throw;
                    }
                    if (!string.IsNullOrEmpty(streamed.ResponseId))
                        _lastResponseId = streamed.ResponseId;
                }

                // Finish queues the last partial sentence for TTS and marks the pipeline complete.
                // Without a pipeline it does nothing.
                string responseText = streamed.Text ?? string.Empty;
                streamContext.Finish(aiAgentManager, responseText);

                onSuccess?.Invoke(responseText);
            }
            catch (AIHttpException aiEx)
            {
                // HTTP failures that reach here also trigger the manager's terminal-failure
                // handling before onError runs.
                Debug.LogError($"[AIAgentOpenAI] GetChatResult terminal failure after retries: {aiEx.Message}");
                Singleton<AIAgentManager>.Instance.HandleTerminalFailure();
                onError?.Invoke(aiEx.Message);
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                Debug.LogError($"[AIAgentOpenAI] GetChatResult failed: {ex.Message}");
                onError?.Invoke(ex.Message);
            }
        }

        /// <summary>
        /// Creates the speech hookup for one request. Each delta refreshes the on-screen text with
        /// the whole reply so far, and each sentence the buffer completes is queued for TTS after
        /// unknown emotion tags are stripped. Without a pipeline it returns default, whose
        /// OnTextDelta is null and whose Finish and InterruptOnError do nothing.
        /// </summary>
        private static StreamContext BeginStreamContext(AIAgentManager aiAgentManager)
        {
            var pipelineOpt = aiAgentManager.SetupSentenceTTSPipeline();
            if (!pipelineOpt.HasValue)
                return default;

            var sentenceBuffer = new SentenceBuffer();
            var pipeline = pipelineOpt.Value;
            ConcurrentQueue<string> queue = pipeline.SentenceQueue;
            var displayAccumulator = new StringBuilder();
            Action<string> onTextDelta = delta =>
            {
                displayAccumulator.Append(delta);
                aiAgentManager.UpdateStreamingDisplayText(displayAccumulator.ToString());
                // AddDelta returns null until a full sentence is buffered. A sentence that is
                // blank after tag stripping is not queued.
                string sentence = sentenceBuffer.AddDelta(delta);
                if (sentence != null)
                {
                    string cleaned = AIAgentEmotionTags.StripUnknownTags(sentence);
                    if (!string.IsNullOrWhiteSpace(cleaned))
                        queue.Enqueue(cleaned);
                }
            };

            return new StreamContext
            {
                Pipeline = pipelineOpt,
                SentenceBuffer = sentenceBuffer,
                OnTextDelta = onTextDelta,
            };
        }

        /// <summary>
        /// Public entry point for a user turn. The key check and error routing happen here, and
        /// GetChatResponseWithTools does the work. Cancellation ends silently, and HTTP failures
        /// also call HandleTerminalFailure.
        /// </summary>
        public static async Task GetChatResponseToUser(string userMessage, Action<string> onSuccess = null, Action<string> onError = null, Action onTextGenComplete = null, CancellationToken cancellationToken = default, string precedingAssistantLine = null, bool withTools = true)
        {
            if (string.IsNullOrEmpty(API_Key))
            {
                onError?.Invoke("OpenAI API key not configured");
                return;
            }

            try
            {
                await GetChatResponseWithTools(userMessage, onSuccess, onError, onTextGenComplete, cancellationToken, precedingAssistantLine, withTools);
            }
            catch (AIHttpException aiEx)
            {
                Debug.LogError($"[AIAgentOpenAI] GetChatResponseToUser terminal failure after retries: {aiEx.Message}");
                Singleton<AIAgentManager>.Instance.HandleTerminalFailure();
                onError?.Invoke(aiEx.Message);
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                Debug.LogError($"[AIAgentOpenAI] GetChatResponseToUser failed: {ex}");
                onError?.Invoke(ex.Message);
            }
        }

        /// <summary>
        /// Runs one tool-enabled turn: it streams the reply, restarts if the prompt changed, then
        /// branches on the returned tool calls. With no real actions the text is simply spoken and
        /// recorded. Otherwise the actions run after the typewriter starts, their outputs are
        /// staged for the next request, and the spoken text is kept, regenerated for a new screen,
        /// produced by a follow-up request, or replaced by a fixed failure line. Every normal exit
        /// calls onSuccess, and every exit except the thread-reset one adds a history entry.
        /// </summary>
        private static async Task GetChatResponseWithTools(
            string userMessage,
            Action<string> onSuccess,
            Action<string> onError,
            Action onTextGenComplete,
            CancellationToken cancellationToken = default,
            string precedingAssistantLine = null,
            bool withTools = true)
        {
            var manager = Singleton<AIAgentManager>.Instance;
            // Same load-then-refresh pattern as GetChatResult.
            await manager.EnsureMasterPromptLoaded();
            var backgroundRefresh = manager.RefreshMasterPrompt();
            if (string.IsNullOrEmpty(manager.GetCachedMasterPrompt()))
            { await backgroundRefresh; backgroundRefresh = null; }
            string additionalInstructions = BuildAdditionalInstructionsForConversation();
            string instructions = BuildInstructions(additionalInstructions);

            // Saved for two rollbacks: the prompt-change restart, and the context-change
            // regeneration, which chains again from the point before this turn.
            string savedResponseId = _lastResponseId;
            var savedInFlightOutputs = _inFlightFunctionOutputs;
            var savedPendingOutputs = _pendingFunctionOutputs;

            var capabilities = manager.GetEnabledCapabilities();
            // With withTools false no schema is sent, so the model cannot call tools this turn,
            // and the tool hold below is skipped.
            var toolsJson = withTools ? BuildToolDefinitionsJson(capabilities, manager.ToolActionDescriptions) : null;

            // The snapshot and the consumed navigation note are handed back to
            // HandleTurnDeliveryFailed if the request fails or is cancelled.
            string turnContextSnapshot = manager.LogTurnContextToChatLog();
            // A pending navigation note travels with this turn's input.
            string navigationNote = manager.ConsumePendingNavigationNote();

            // Hold the turn until the model's actions resolve, so the reply is
            // not rendered under the old UI.
            if (withTools)
                manager.HoldForToolResolution();

            // The inline delta handler below builds the same hookup as BeginStreamContext, but
            // keeps the pipeline and sentence buffer in locals that later branches read directly.
            var pipelineOpt = manager.SetupSentenceTTSPipeline();

            SentenceBuffer sentenceBuffer = null;
            Action<string> onTextDelta = null;
            if (pipelineOpt.HasValue)
            {
                sentenceBuffer = new SentenceBuffer();
                var pipeline = pipelineOpt.Value;
                ConcurrentQueue<string> queue = pipeline.SentenceQueue;
                var displayAccumulator = new StringBuilder();
                onTextDelta = delta =>
                {
                    displayAccumulator.Append(delta);
                    manager.UpdateStreamingDisplayText(displayAccumulator.ToString());
                    string sentence = sentenceBuffer.AddDelta(delta);
                    if (sentence != null)
                    {
                        string cleaned = AIAgentEmotionTags.StripUnknownTags(sentence);
                        if (!string.IsNullOrWhiteSpace(cleaned))
                            queue.Enqueue(cleaned);
                    }
                };
            }

            StreamedResponse streamedResponse;
            try
            {
                // useLeakFallbackLine lets a reply that leaks twice speak the localized fallback
                // line instead of nothing.
                streamedResponse = await SendStreamingResponsesRequest(userMessage, instructions, temperature: 0.7f, maxTokens: 256, toolsJson: toolsJson, cancellationToken: cancellationToken, onTextDelta: onTextDelta, precedingAssistantLine: precedingAssistantLine, navigationNote: navigationNote, useLeakFallbackLine: true);
            }
            catch (OperationCanceledException)
            {
                // Release any context hold and re-surface the buffered turn.
                manager.HandleTurnDeliveryFailed(turnContextSnapshot, navigationNote);
                throw;
            }
            catch (Exception ex)
            {
                // Speech is cut only when a pipeline exists; cancellation does not interrupt TTS
                // here.
                if (pipelineOpt.HasValue)
                    manager.InterruptTTS();
                Debug.LogError($"[AIAgentOpenAI] Streaming failed: {ex.Message}");
                manager.HandleTurnDeliveryFailed(turnContextSnapshot, navigationNote);
                throw;
            }

            // A reply without an id leaves the chain where it was.
            if (!string.IsNullOrEmpty(streamedResponse.ResponseId))
                _lastResponseId = streamedResponse.ResponseId;

            // The system prompt changed mid-request: the sentence TTS pipeline is
            // interrupted and set up again for the full retry response.
            if (backgroundRefresh != null && await backgroundRefresh)
            {
                Debug.LogWarning("[AIAgentOpenAI] System prompt CHANGED mid-request (tool calling) — restarting");
                // The chain and owed outputs go back to their pre-turn values, so the resend
                // carries exactly what the first request carried.
                _lastResponseId = savedResponseId;
                _inFlightFunctionOutputs = savedInFlightOutputs;
                _pendingFunctionOutputs = savedPendingOutputs;
                instructions = BuildInstructions(additionalInstructions);
                // Tools are rebuilt from the capability list captured before the first request,
                // with the current action descriptions.
                if (withTools)
                    toolsJson = BuildToolDefinitionsJson(capabilities, manager.ToolActionDescriptions);

                if (pipelineOpt.HasValue)
                {
                    manager.InterruptTTS();
                    // The interrupt is followed by a fresh hold, so the resent request's actions
                    // are held like the first request's.
                    if (withTools)
                        manager.HoldForToolResolution();
                    // The new pipeline and handler replace the old ones, so the resent text goes
                    // only to the new pipeline. If no pipeline comes back, the resend streams
                    // nothing.
                    pipelineOpt = manager.SetupSentenceTTSPipeline();
                    sentenceBuffer = null;
                    onTextDelta = null;
                    if (pipelineOpt.HasValue)
                    {
                        sentenceBuffer = new SentenceBuffer();
                        var pipeline = pipelineOpt.Value;
                        ConcurrentQueue<string> queue = pipeline.SentenceQueue;
                        var displayAccumulator = new StringBuilder();
                        onTextDelta = delta =>
                        {
                            displayAccumulator.Append(delta);
                            manager.UpdateStreamingDisplayText(displayAccumulator.ToString());
                            string sentence = sentenceBuffer.AddDelta(delta);
                            if (sentence != null)
                            {
                                string cleaned = AIAgentEmotionTags.StripUnknownTags(sentence);
                                if (!string.IsNullOrWhiteSpace(cleaned))
                                    queue.Enqueue(cleaned);
                            }
                        };
                    }
                }

                try
                {
                    streamedResponse = await SendStreamingResponsesRequest(
                        userMessage, instructions, 0.7f, 256, toolsJson,
                        cancellationToken,
                        onTextDelta,
                        precedingAssistantLine: precedingAssistantLine, navigationNote: navigationNote, useLeakFallbackLine: true);
                }
                catch (OperationCanceledException)
                {
                    // Release the contexts and re-surface the buffered turn.
                    manager.HandleTurnDeliveryFailed(turnContextSnapshot, navigationNote);
                    throw;
                }
                catch (Exception ex)
                {
                    if (pipelineOpt.HasValue)
                        manager.InterruptTTS();
                    Debug.LogError($"[AIAgentOpenAI] Retry streaming failed: {ex.Message}");
                    manager.HandleTurnDeliveryFailed(turnContextSnapshot, navigationNote);
                    throw;
                }

                if (!string.IsNullOrEmpty(streamedResponse.ResponseId))
                    _lastResponseId = streamedResponse.ResponseId;
            }

            // Text generation has ended: the last partial sentence is queued and the pipeline
            // marked complete before any action handling starts.
            if (pipelineOpt.HasValue && sentenceBuffer != null)
            {
                string remaining = sentenceBuffer.Flush();
                if (!string.IsNullOrWhiteSpace(remaining))
                {
                    string cleaned = AIAgentEmotionTags.StripUnknownTags(remaining);
                    if (!string.IsNullOrWhiteSpace(cleaned))
                        pipelineOpt.Value.SentenceQueue.Enqueue(cleaned);
                }
                pipelineOpt.Value.SignalComplete();
            }

            string messageWithTags = streamedResponse.Text ?? "";
            // Fires after streaming ends and before any action runs, whichever branch follows.
            onTextGenComplete?.Invoke();

            // Each call becomes a (name, argument) pair. A salvaged call's "{}" arguments go
            // through the same extraction.
            var actions = new List<(string, string)>();
            foreach (var tc in streamedResponse.ToolCalls)
            {
                string actionArg = ExtractToolCallValue(tc.Arguments);
                actions.Add((tc.Name, actionArg));
            }

            // Only the no-action branch below reads these captures.
            string displayedMessage = messageWithTags;
            string ttsMessage = messageWithTags;

            // A turn with no calls, or only calls named none, is a plain reply: no action runs and
            // the hold is released at once.
            if (actions.Count == 0 || actions.All(a => a.Item1 == "none"))
            {
                manager.ReleaseFromToolHold();

                // A "none" call is still a function call the next request must
                // answer, so stage its output.
                if (streamedResponse.ToolCalls.Count > 0)
                    StagePendingFunctionOutputs(streamedResponse.ToolCalls);

                // With a pipeline, the full text is passed to SetPrefetchedTtsText. Without one,
                // this branch starts no TTS.
                if (pipelineOpt.HasValue)
                    manager.SetPrefetchedTtsText(ttsMessage);

                // History keeps the tag-free text, while onSuccess receives the text with its
                // tags.
                string displayed = AIAgentEmotionTags.StripTags(displayedMessage);
                manager.AddUserMessageToHistory(userMessage);
                manager.AddAssistantMessageToHistory(displayed);

                onSuccess?.Invoke(messageWithTags);
                return;
            }

            // Without a sentence pipeline, TTS for the whole text is prefetched while the actions
            // are handled. The success branch that keeps the text awaits it later.
            Task ttsPrefetchTask = null;
            if (!pipelineOpt.HasValue)
                ttsPrefetchTask = manager.PrefetchTTS(messageWithTags);

            // Skipped while a message is already displaying, so the streamed display is not
            // overwritten.
            if (!string.IsNullOrWhiteSpace(messageWithTags) && !manager.IsDisplayingMessage)
                manager.UpdateStreamingDisplayText(messageWithTags);

            // Waits for the typewriter to begin, bounded by the 2000 argument, before any output
            // is staged or any action runs.
            await manager.WaitForTypewriterStart(2000);

            // Staged only after the typewriter has started.
            StagePendingFunctionOutputs(streamedResponse.ToolCalls);

            manager.AddUserMessageToHistory(userMessage);

            // HandleActions returns one overall success flag, whether the screen context changed,
            // whether the text should be suppressed, and descriptions that the steps below read by
            // index.
            bool actionSucceeded = manager.HandleActions(actions, out bool contextChanged, out bool suppressText, out List<string> actionDescriptions);
            Debug.Log($"[AIAgentOpenAI] Actions: succeeded={actionSucceeded}, contextChanged={contextChanged}, suppressText={suppressText}, actions={string.Join(", ", actions.Select(a => a.Item1))}");

            if (_pendingFunctionOutputs != null)
            {
                // Output i is rewritten to "Executed: " or "Failed: " plus description i, using
                // the single success flag for all of them. Outputs beyond the description count
                // keep the placeholder. Example: with two outputs, one description and success,
                // the first becomes "Executed: " plus that description and the second stays
                // "Action executed successfully.".
                for (int pi = 0; pi < _pendingFunctionOutputs.Count && pi < actionDescriptions.Count; pi++)
                {
                    string desc = actionDescriptions[pi];
                    string rich = actionSucceeded ? ("Executed: " + desc) : ("Failed: " + desc);
                    _pendingFunctionOutputs[pi] = (_pendingFunctionOutputs[pi].callId, rich);
                }
            }

            // Consumed before the suppress check, so a reference staged by this turn's actions is
            // cleared even when no text follows.
            var pendingRef = manager.ConsumePendingReference();
            if (actionSucceeded && suppressText)
            {
                Debug.Log("[AIAgentOpenAI] SuppressTextResponse — skipping text display and TTS");
                string suppressedHistory = BuildHistoryMessage("[action completed]", actions, true, actionDescriptions);
                manager.AddAssistantMessageToHistory(suppressedHistory);
                onSuccess?.Invoke(string.Empty);
                return;
            }

            if (actionSucceeded)
            {
                // The reply was written for the old screen, so it is discarded and a new one
                // generated. When no text came at all, the branch after this one handles the turn
                // instead.
                if (contextChanged && !string.IsNullOrWhiteSpace(messageWithTags))
                {
                    Debug.Log("[AIAgentOpenAI] Context-changing action detected — regenerating text with new screen context");
                    if (pipelineOpt.HasValue)
                        manager.InterruptTTS();

                    // A staged reference gives the lean instructions; otherwise the full
                    // instructions are built with the screen-change crop.
                    string instructions2 = pendingRef.HasText
                        ? BuildKnowledgeRegenInstructions(pendingRef)
                        : BuildInstructions(additionalInstructions, screenChangeRegen: true);
                    capabilities = manager.GetEnabledCapabilities();
                    toolsJson = BuildToolDefinitionsJson(capabilities, manager.ToolActionDescriptions);

                    // A navigation note from this turn must reach the regen's input too.
                    string regenInput = navigationNote?.Length > 0
                        ? navigationNote + "\n\nA screen transition just occurred and the UI context has changed. Your previous spoken message was discarded because it was generated before the transition. Generate a fresh spoken response appropriate for the current screen. Do not call any tools."
                        : "A screen transition just occurred and the UI context has changed. Your previous spoken message was discarded because it was generated before the transition. Generate a fresh spoken response appropriate for the current screen. Do not call any tools.";
                    // The calls and outputs are written into the input, and the chain is rolled
                    // back to before this turn. The regeneration then replaces the discarded reply
                    // in the thread. Outputs this turn's request handed to the earlier response are
                    // owed again at that point, so they lead the input as they led the request.
                    string followUpInput = AIAgentRequestHelper.BuildRegenInput(userMessage, _pendingFunctionCalls, _pendingFunctionOutputs, regenInput);
                    // Outputs owed before this turn, from whichever list held them, are spliced in
                    // front. The helper's array loses its closing bracket and the regeneration
                    // array its opening one. Example: [A,B] and [C,D] join as [A,B,C,D].
                    var owedOutputs = savedInFlightOutputs ?? savedPendingOutputs;
                    if (owedOutputs?.Count > 0)
                        followUpInput = AIAgentRequestHelper.BuildFunctionOutputsInput(owedOutputs).TrimEnd(']') + "," + followUpInput.Substring(1);

                    // The staged calls and outputs are cleared because the regeneration input now
                    // carries them.
                    _lastResponseId = savedResponseId;
                    _pendingFunctionOutputs = null;
                    _pendingFunctionCalls = null;

                    var regenStreamContext = BeginStreamContext(manager);
                    try
                    {
                        // Its id becomes the new chain point. Without one, the chain stays rolled
                        // back to before this turn.
                        var regenResult = await SendStreamingResponsesRequest(followUpInput, instructions2, 0.7f, 256, null, cancellationToken, regenStreamContext.OnTextDelta, inputIsRawJson: true);
                        if (!string.IsNullOrEmpty(regenResult.ResponseId))
                            _lastResponseId = regenResult.ResponseId;
                        string regenText = regenResult.Text;
                        // A blank regeneration keeps the first reply's text, which is then
                        // finished, spoken and recorded.
                        if (!string.IsNullOrWhiteSpace(regenText))
                        {
                            messageWithTags = regenText;
                            Debug.Log($"[AIAgentOpenAI] Regenerated text: {ConversationText.ForLog(regenText)}");
                        }
                        regenStreamContext.Finish(manager, messageWithTags);
                    }
                    catch (OperationCanceledException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // A failed regeneration is logged, not rethrown. The first reply's text is
                        // still recorded, and it is prefetched below when no pipeline was set up.
                        regenStreamContext.InterruptOnError(manager);
                        Debug.LogWarning($"[AIAgentOpenAI] Context-change text regeneration failed: {ex.Message}");
                    }

                    // Without a pipeline the final text goes to PrefetchTTS, which is not awaited
                    // here.
                    if (!regenStreamContext.Pipeline.HasValue)
                        manager.PrefetchTTS(messageWithTags);
                }
                else if (string.IsNullOrWhiteSpace(messageWithTags))
                {
                    // Outputs count as owed whether they are staged or still in flight.
                    bool pendingOutputsOwed = (_inFlightFunctionOutputs?.Count ?? 0) > 0
                        || (_pendingFunctionOutputs?.Count ?? 0) > 0;
                    // There is nothing to chain a text-only follow-up onto. The turn ends with
                    // empty text, the hold released and no history entry.
                    if (!HasFollowUpTarget(pendingOutputsOwed, _lastResponseId))
                    {
                        Debug.Log("[AIAgentOpenAI] Thread reset by tool action — skipping follow-up text generation");
                        manager.ReleaseFromToolHold();
                        onSuccess?.Invoke(string.Empty);
                        return;
                    }
                    // The conversational instructions are reused unless a reference or a context
                    // change applies.
                    string followUpInstructions = instructions;
                    if (pendingRef.HasText)
                    {
                        Debug.Log($"[AIAgentOpenAI] fetch reference ({pendingRef.ScaffoldBlock}) — building lean regen instructions for follow-up");
                        followUpInstructions = BuildKnowledgeRegenInstructions(pendingRef);
                    }
                    else if (contextChanged)
                    {
                        Debug.Log("[AIAgentOpenAI] Context-changing action (no text) — rebuilding instructions for follow-up");
                        // Rebuilt with the normal crop; additionalInstructions still holds the
                        // text captured at the start of the turn.
                        followUpInstructions = BuildInstructions(additionalInstructions, screenChangeRegen: false);
                        capabilities = manager.GetEnabledCapabilities();
                        toolsJson = BuildToolDefinitionsJson(capabilities, manager.ToolActionDescriptions);
                    }
                    else
                    {
                        Debug.Log("[AIAgentOpenAI] No text in tool call response — making follow-up call for text");
                    }

                    manager.ReleaseFromToolHold();

                    var followUpStreamContext = BeginStreamContext(manager);
                    try
                    {
                        // Empty input: BuildInputWithFunctionOutputs turns the owed outputs into
                        // the input array, or else the empty string is sent on the existing chain.
                        // No tools are offered.
                        var textResult = await SendStreamingResponsesRequest("", followUpInstructions, 0.7f, 256, null, cancellationToken, followUpStreamContext.OnTextDelta);
                        if (!string.IsNullOrEmpty(textResult.ResponseId))
                            _lastResponseId = textResult.ResponseId;
                        messageWithTags = textResult.Text;
                        followUpStreamContext.Finish(manager, messageWithTags);
                    }
                    catch (OperationCanceledException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        followUpStreamContext.InterruptOnError(manager);
                        Debug.LogWarning($"[AIAgentOpenAI] Follow-up text generation failed: {ex.Message}");
                        // A failed follow-up falls back to the fixed text "Done!". That text is
                        // then recorded and, when there is no pipeline, prefetched.
                        messageWithTags = "Done!";
                    }

                    if (!followUpStreamContext.Pipeline.HasValue)
                        manager.PrefetchTTS(messageWithTags);
                }
                else
                {
                    // Text arrived WITH the successful tool calls: release the
                    // reply into the floor only now that its action resolved.
                    manager.ReleaseFromToolHold();
                    if (pipelineOpt.HasValue)
                    {
                        manager.SetPrefetchedTtsText(messageWithTags);
                    }
                    else
                    {
                        // The TTS prefetch started before the actions is awaited, so onSuccess
                        // runs only after it completes.
                        await ttsPrefetchTask;
                    }
                }

                // History stores the tag-free text followed by the bracketed list of executed
                // actions.
                string historyMessage = BuildHistoryMessage(AIAgentEmotionTags.StripTags(messageWithTags), actions, true, actionDescriptions);
                manager.AddAssistantMessageToHistory(historyMessage);
                onSuccess?.Invoke(messageWithTags);
                return;
            }

            // Actions failed: the streamed speech is cut and a fixed apology replaces the reply.
            Debug.LogWarning("[AIAgentOpenAI] Actions failed in tool calling mode — using static failure message");
            manager.InterruptTTS();

            // Only French gets a translated failure line. Any other language, or no playing user,
            // gets English.
            bool isFrench = GlobalBehaviours.Global.UserSettings.PlayingUser?.Language == General.Localization.Language.French;
            messageWithTags = isFrench ? "Je suis désolé, quelque chose s'est mal passé en essayant de faire ça pour vous." : "I'm sorry, something went wrong when trying to do that for you.";

            // Owed outputs are flushed now with a small non-streaming request, so the thread is
            // not left with unanswered calls. If that request fails, they stay in flight and go
            // out with the next request.
            if (_pendingFunctionOutputs != null && _pendingFunctionOutputs.Count > 0)
            {
                try
                {
                    var flushResult = await SendResponsesRequest("", instructions, 0.7f, MinOutputTokens);
                    if (!string.IsNullOrEmpty(flushResult.responseId))
                        _lastResponseId = flushResult.responseId;
                }
                catch (Exception ex)
                {
                    Debug.LogWarning($"[AIAgentOpenAI] Failed to flush function outputs (still owed; will retry next turn): {ex.Message}");
                }
            }

            // On this path PrefetchTTS is awaited before the history entry is added and onSuccess
            // runs.
            await manager.PrefetchTTS(messageWithTags);
            string failureHistory = BuildHistoryMessage(AIAgentEmotionTags.StripTags(messageWithTags), actions, false, actionDescriptions);
            manager.AddAssistantMessageToHistory(failureHistory);
            onSuccess?.Invoke(messageWithTags);
        }

        /// <summary>
        /// Replaces both staged lists outright, dropping anything staged earlier. Each call with an
        /// id gets the placeholder output "Action executed successfully.", which the description
        /// loop may later rewrite. Calls without an id get no output, and only unsalvaged ones are
        /// logged.
        /// </summary>
        private static void StagePendingFunctionOutputs(List<ToolCallResult> toolCalls)
        {
            _pendingFunctionOutputs = new List<(string, string)>();
            _pendingFunctionCalls = new List<(string, string, string)>();
            foreach (var tc in toolCalls)
            {
                if (!string.IsNullOrEmpty(tc.CallId))
                {
                    _pendingFunctionOutputs.Add((tc.CallId, "Action executed successfully."));
                    _pendingFunctionCalls.Add((tc.CallId, tc.Name, tc.Arguments));
                }
                else if (!tc.Salvaged)
                {
                    // Salvaged calls carry no id on purpose:
                    // inventing one would owe a function_call_output the
                    // API never issued.
                    Debug.LogWarning($"[AIAgentOpenAI] Tool call '{tc.Name}' has no CallId — function_call_output will be missing");
                }
            }
        }

        private static string BuildHistoryMessage(string displayedMessage, List<(string, string)> actions, bool succeeded, List<string> preCapturedDescriptions)
        {
            var descriptions = new List<string>();
            for (int i = 0; i < actions.Count; i++)
            {
                if (actions[i].Item1 == "none") continue;
                string desc = i < preCapturedDescriptions.Count
                    ? preCapturedDescriptions[i]
                    : Singleton<AIAgentManager>.Instance.GetActionDescription(actions[i].Item1, actions[i].Item2);
                if (desc != null)
                    descriptions.Add(desc);
            }

            if (descriptions.Count == 0)
                return displayedMessage;

            string actionsStr = string.Join("; ", descriptions);
            string status = succeeded ? "I executed" : "I attempted but failed";
            return $"{displayedMessage} [{status}: {actionsStr}]";
        }

        /// <summary>
        /// One function call from a streamed reply. Arguments holds the raw argument JSON text, or
        /// "{}" when none arrived.
        /// </summary>
        public class ToolCallResult
        {
            public string CallId;
            public string Name;
            public string Arguments;

            /// <summary>
            /// Executed from a tool call the model wrote as text: the model
            /// never issued a real function_call, so the turn must not
            /// owe a function_call_output the API never asked for.
            /// </summary>
            public bool Salvaged;
        }

        /// <summary>
        /// Result of one streamed attempt. A null ResponseId means the caller must not move the
        /// chain point, and LeakedToolCall marks a reply cut at a tool call written out as text.
        /// </summary>
        public class StreamedResponse
        {
            public string ResponseId;
            public string Text;
            public List<ToolCallResult> ToolCalls = new List<ToolCallResult>();
            public bool LeakedToolCall;
        }

        /// <summary>
        /// The model sometimes writes a tool call into the reply TEXT instead of
        /// a function_call item (e.g. "assistant to=functions.some_tool {}"),
        /// arriving token-split across deltas. This filter holds output back only
        /// while a held suffix could still grow into the marker; a reply that
        /// stops matching flushes on the next delta, and once the full marker is
        /// seen everything after is suppressed.
        /// </summary>
        public sealed class LeakedToolCallFilter
        {
            /// <summary>
            /// Name extraction anchors on this shortest marker, which every longer marker contains.
            /// </summary>
            private const string NameMarker = "to=functions.";
            /// <summary>
            /// FindMarker takes the earliest start among all three, so when a longer form is
            /// present its leading text is suppressed along with the bare marker.
            /// </summary>
            private static readonly string[] Markers =
            {
                "[assistant to=functions.",
                "assistant to=functions.",
                "to=functions."
            };

            /// <summary>
            /// _held is the lookahead tail not yet released, _forwarded is everything released so
            /// far, and _leaked is the suppressed text from the marker onward.
            /// </summary>
            private readonly StringBuilder _held = new StringBuilder();
            private readonly StringBuilder _forwarded = new StringBuilder();
            private readonly StringBuilder _leaked = new StringBuilder();
            private readonly string[] _salvageableTools;

            public LeakedToolCallFilter(params string[] salvageableTools)
            {
                // A null list becomes an empty one, in which case no leak can be salvaged and
                // AwaitingToolName stays false.
                _salvageableTools = salvageableTools ?? Array.Empty<string>();
            }

            public bool Detected { get; private set; }

            /// <summary>Everything suppressed from the marker onward; null while
            /// no leak was detected.</summary>
            public string LeakedText => Detected ? _leaked.ToString() : null;

            /// <summary>The salvageable tool the leaked call named; null until
            /// the name is spelled out or when it matches no salvageable tool.</summary>
            public string SalvagedToolName { get; private set; }

            /// <summary>True while a detected leak's name is still streaming in
            /// and could yet spell a salvageable tool.</summary>
            public bool AwaitingToolName
            {
                get
                {
                    // Right after the marker the name is empty, and every tool name starts with
                    // the empty string, so reading continues. A partial name such as "stop_x"
                    // matches no tool and ends the wait.
                    if (!Detected || SalvagedToolName != null)
                        return false;
                    var name = LeakedName();
                    return _salvageableTools.Any(tool => tool.StartsWith(name, StringComparison.Ordinal));
                }
            }

            /// <summary>True once any reply text other than tags has been forwarded.</summary>
            public bool ForwardedSpeech =>
                !string.IsNullOrWhiteSpace(AIAgentEmotionTags.StripTags(_forwarded.ToString()));

            /// <summary>Feed one streamed text delta; returns the text safe to emit now.</summary>
            public string Add(string delta)
            {
                if (string.IsNullOrEmpty(delta))
                    return string.Empty;

                if (Detected)
                {
                    CollectLeak(delta);
                    return string.Empty;
                }

                // The new delta is joined to the held tail and the whole string is searched, so a
                // marker split across deltas is still found. Example: "Sure, assi" forwards "Sure,
                // " and holds "assi". A next delta of "stant to=functions.stop" then completes
                // "assistant to=functions." at position 0, so nothing more is forwarded and "stop"
                // becomes the partial name.
                _held.Append(delta);
                string held = _held.ToString();
                _held.Clear();

                int markerAt = FindMarker(held);
                if (markerAt >= 0)
                {
                    // Text before the marker is still released. Everything from the marker on, and
                    // every later delta, goes to the leak buffer.
                    Detected = true;
                    CollectLeak(held.Substring(markerAt));
                    return Forward(held.Substring(0, markerAt));
                }

                // Hold back only a tail that could still grow into a marker; keep
                // the rest of the lookahead held for the next delta.
                int holdBack = MarkerPrefixAtEnd(held);
                _held.Append(held, held.Length - holdBack, holdBack);
                return Forward(held.Substring(0, held.Length - holdBack));
            }

            /// <summary>End of stream: release held text that never became a leak.</summary>
            public string Flush()
            {
                // After a leak, nothing held is ever released.
                if (Detected)
                    return string.Empty;
                string held = _held.ToString();
                _held.Clear();
                return Forward(held);
            }

            private string Forward(string text)
            {
                _forwarded.Append(text);
                return text;
            }

            /// <summary>While the leak is collected, track which tool it names;
            /// the first match among the salvageable tools decides.</summary>
            private void CollectLeak(string text)
            {
                // The leaked name only has to begin with a tool's name, so trailing text such as "
                // {}" still matches. Once a name is set it is not evaluated again.
                _leaked.Append(text);
                if (SalvagedToolName != null)
                    return;
                var name = LeakedName();
                SalvagedToolName = _salvageableTools.FirstOrDefault(tool =>
                    name.StartsWith(tool, StringComparison.Ordinal));
            }

            private string LeakedName()
            {
                var leaked = _leaked.ToString();
                int nameAt = leaked.IndexOf(NameMarker, StringComparison.Ordinal);
                // With no name marker yet, the leaked name is the empty string.
                return nameAt >= 0 ? leaked.Substring(nameAt + NameMarker.Length) : string.Empty;
            }

            /// <summary>
            /// Returns the earliest start among all markers, or -1 when none occurs.
            /// </summary>
            private static int FindMarker(string text)
            {
                int earliest = -1;
                foreach (string marker in Markers)
                {
                    int at = text.IndexOf(marker, StringComparison.Ordinal);
                    if (at >= 0 && (earliest < 0 || at < earliest))
                        earliest = at;
                }
                return earliest;
            }

            /// <summary>
            /// Returns the length of the longest tail of the text that equals a proper prefix of
            /// some marker, or 0 when there is none; full markers are left to FindMarker. Example:
            /// text ending in "assistant to" returns 12, so only that tail is held.
            /// </summary>
            private static int MarkerPrefixAtEnd(string text)
            {
                int longest = 0;
                foreach (string marker in Markers)
                {
                    for (int i = Math.Min(marker.Length - 1, text.Length); i > longest; i--)
                    {
                        if (string.CompareOrdinal(text, text.Length - i, marker, 0, i) == 0)
                        {
                            longest = i;
                            break;
                        }
                    }
                }
                return longest;
            }
        }

        /// <summary>
        /// Speech hookup for one request, as built by BeginStreamContext. Its default value, used
        /// when no pipeline exists, makes every member a no-op.
        /// </summary>
        private struct StreamContext
        {
            public AIAgentManager.SentencePipeline? Pipeline;
            public SentenceBuffer SentenceBuffer;
            public Action<string> OnTextDelta;

            /// <summary>
            /// Flushes the last partial sentence into the queue, marks the pipeline complete and
            /// passes the full text to SetPrefetchedTtsText. Nothing happens without both a
            /// pipeline and a buffer.
            /// </summary>
            public void Finish(AIAgentManager aiAgentManager, string responseText)
            {
                if (Pipeline.HasValue && SentenceBuffer != null)
                {
                    string remaining = SentenceBuffer.Flush();
                    if (!string.IsNullOrWhiteSpace(remaining))
                    {
                        string cleaned = AIAgentEmotionTags.StripUnknownTags(remaining);
                        if (!string.IsNullOrWhiteSpace(cleaned))
                            Pipeline.Value.SentenceQueue.Enqueue(cleaned);
                    }
                    Pipeline.Value.SignalComplete();
                    if (!string.IsNullOrEmpty(responseText))
                        aiAgentManager.SetPrefetchedTtsText(responseText);
                }
            }

            /// <summary>
            /// Only interrupts TTS when this request actually set up a pipeline.
            /// </summary>
            public void InterruptOnError(AIAgentManager aiAgentManager)
            {
                if (Pipeline.HasValue)
                    aiAgentManager.InterruptTTS();
            }
        }

        /// <summary>
        /// Shapes read by JsonUtility in SendResponsesRequest. Field names must match the JSON
        /// keys, and id becomes the next chain point.
        /// </summary>
        [Serializable]
        private class ResponsesApiResponse
        {
            public string id;
            public ResponseOutput[] output;
        }

        [Serializable]
        private class ResponseOutput
        {
            public string type;
            public ResponseContent[] content;
        }

        [Serializable]
        private class ResponseContent
        {
            public string type;
            public string text;
        }

        /// <summary>
        /// Chain point: the id of the last accepted response, sent as the previous response so each
        /// turn continues the thread. Null starts a new thread.
        /// </summary>
        private static string _lastResponseId = null;
        /// <summary>
        /// Outputs staged after actions ran and not yet written into a request. The description
        /// loop may still rewrite their text.
        /// </summary>
        private static List<(string callId, string toolResult)> _pendingFunctionOutputs = null;
        /// <summary>
        /// The calls matching the staged outputs, kept so the context-change regeneration can write
        /// call and output pairs into its input.
        /// </summary>
        private static List<(string callId, string functionName, string arguments)> _pendingFunctionCalls = null;
        /// <summary>
        /// Outputs already written into a request and owed until a response id confirms it. A
        /// failed or leaked request leaves them here to be resent.
        /// </summary>
        private static List<(string callId, string toolResult)> _inFlightFunctionOutputs = null;
    }
}
