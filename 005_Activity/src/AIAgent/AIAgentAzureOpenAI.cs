/*
 * Gets spoken agent replies from the Azure AI Foundry assistants REST API through UnityWebRequest,
 * keeping one conversation thread and one OAuth bearer token in static fields shared by every
 * caller. Every API call except the token request goes through SendRequest, which fetches the
 * cached or a fresh client-credentials token, sends JSON and throws on any non-success result. A
 * turn runs in a fixed order: reuse or lazily create the thread, post the user message(s), create
 * a run with per-turn instructions and optional tool definitions, poll it, submit tool outputs if
 * it asks for action, then read the newest message. Both public methods catch exceptions from the
 * turn and report them through onError, and GetChatResponseToUser also records history and action
 * outcomes on the AIAgentManager singleton. JsonUtility maps most bodies onto the nested
 * Serializable classes, but run and tool-output bodies are built by hand.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using General.Extensions;
using General.Globals;
using I2.Loc;
using DG.Tweening;
using Newtonsoft.Json;

namespace AIAgent
{
    /// <summary>
    /// All state is static, so every caller in the app shares one thread and one token; the methods
    /// must be awaited from a context where Unity web requests are allowed.
    /// </summary>
    public static class AIAgentAzureOpenAI
    {
        /// <summary>
        /// Null means no thread yet; EnsureThreadExists fills it on the next request and
        /// ClearThread sets it back to null.
        /// </summary>
        private static string _currentThreadId = null;

        /// <summary>
        /// Reused by every SendRequest until it is within 60 seconds of _tokenExpiresAt; MinValue
        /// for the expiry means the first call always requests a token.
        /// </summary>
        private static string _cachedAccessToken = null;
        /// <summary>
        /// Set from the time the token response arrives plus expires_in. For example, expires_in
        /// 3600 means the cached token is reused for about 3540 seconds and then refreshed.
        /// </summary>
        private static DateTime _tokenExpiresAt = DateTime.MinValue;
        /// <summary>
        /// PollRun waits this long between status checks that report a still-running run.
        /// </summary>
        private const int POLL_INTERVAL_MS = 250;
        /// <summary>
        /// Budget for PollRun, counted as a sum of poll intervals: 60000 / 250 allows at most 240
        /// status checks, and time spent inside each request is not counted.
        /// </summary>
        private const int POLL_TIMEOUT_MS = 60000;

        // -------------------- OAuth 2.0 Auth --------------------

        /// <summary>
        /// Uses OAuth 2.0 client_credentials to obtain a short-lived bearer token.
        /// </summary>
        private static async Task<string> GetAccessToken(SOAIAgentPromptConfigurations configs)
        {
            // Return cached token if still valid (60s buffer before expiry)
            if (_cachedAccessToken != null && DateTime.UtcNow < _tokenExpiresAt.AddSeconds(-60))
            {
                return _cachedAccessToken;
            }

            // Trailing slashes are removed from the configured base so exactly one slash separates
            // it from the tenant segment, whatever the config holds.
            string tokenUrl = $"{configs.Azure_Token_Uri.Trim().TrimEnd('/')}/{AISecrets.Azure_TenantId.Trim()}/oauth2/v2.0/token";
            var formFields = new Dictionary<string, string>
            {
                { "grant_type", "client_credentials" },
                { "client_id", AISecrets.Azure_ClientId.Trim() },
                { "client_secret", AISecrets.Azure_ClientSecret.Trim() },
                { "scope", "https://ai.azure.com/.default" }
            };

            // Each key and value is percent-escaped separately and joined with '&' into an
            // application/x-www-form-urlencoded body, so a secret containing '&' or '=' cannot
            // split a field.
            var formParts = new List<string>();
            foreach (var kvp in formFields)
            {
                formParts.Add($"{UnityWebRequest.EscapeURL(kvp.Key)}={UnityWebRequest.EscapeURL(kvp.Value)}");
            }
            string formData = string.Join("&", formParts);

            // 'using var' disposes the request when the method returns, after the response text
            // has been read.
            using var req = new UnityWebRequest(tokenUrl, "POST");
            byte[] bodyRaw = Encoding.UTF8.GetBytes(formData);
            req.uploadHandler = new UploadHandlerRaw(bodyRaw);
            req.downloadHandler = new DownloadHandlerBuffer();
            req.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");

            // The request runs asynchronously; the loop yields to the caller's context and checks
            // isDone again instead of blocking the thread.
            var op = req.SendWebRequest();
            while (!op.isDone)
            {
                await Task.Yield();
            }

            // Any transport, protocol or HTTP error fails the whole turn; the public methods catch
            // this exception and pass its message to onError.
            if (req.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError($"[AIAgent] OAuth token request failed: {req.result}, Code: {req.responseCode}, Response: {req.downloadHandler.text}");
                throw new Exception($"Failed to obtain access token: {req.responseCode}");
            }

            // JsonUtility fills fields whose names match the JSON keys exactly, so
            // OAuthTokenResponse's snake_case field names are required; a missing access_token
            // leaves the field null and is rejected just below.
            var tokenResponse = JsonUtility.FromJson<OAuthTokenResponse>(req.downloadHandler.text);
            if (string.IsNullOrEmpty(tokenResponse?.access_token))
            {
                throw new Exception("OAuth response did not contain an access token.");
            }

            // Nothing is cached when the request or parse fails, so the next call retries from
            // scratch.
            _cachedAccessToken = tokenResponse.access_token;
            _tokenExpiresAt = DateTime.UtcNow.AddSeconds(tokenResponse.expires_in);
            Debug.Log($"[AIAgent] OAuth token acquired, expires in {tokenResponse.expires_in}s");
            return _cachedAccessToken;
        }

        /// <summary>
        /// Call to reset the thread so a fresh conversation begins on the next request.
        /// </summary>
        public static void ClearThread()
        {
            // The old server-side thread is only forgotten, not deleted; the next turn creates a
            // new one, so the model loses all earlier messages.
            _currentThreadId = null;
        }

        /// <summary>
        /// Ensures a thread exists. Creates one lazily if needed.
        /// </summary>
        private static async Task EnsureThreadExists(SOAIAgentPromptConfigurations configs)
        {
            // Reuses the existing thread so each turn appends to the same server-side
            // conversation.
            if (_currentThreadId != null) return;
            _currentThreadId = await CreateThread(configs);
        }

        /// <summary>
        /// Builds the full Assistants API URL: {endpoint}{path}?api-version={version}
        /// </summary>
        private static string BuildUrl(SOAIAgentPromptConfigurations configs, string path)
        {
            // For example, an endpoint ending in '/' with path "/threads" and version "v1" becomes
            // endpoint + "/threads?api-version=v1"; callers that add more query parameters must
            // start them with '&'.
            string endpoint = configs.Azure_AgentsEndpoint.Trim().TrimEnd('/');
            string apiVersion = configs.Azure_ApiVersion.Trim();
            return $"{endpoint}{path}?api-version={apiVersion}";
        }

        /// <summary>
        /// Sends an HTTP request to the Azure Assistants API and returns the response text.
        /// </summary>
        private static async Task<string> SendRequest(string url, string method, SOAIAgentPromptConfigurations configs, string jsonBody = null)
        {
            // Runs before every request; it returns the cached token without a network call while
            // the token is still valid.
            string token = await GetAccessToken(configs);

            using var req = new UnityWebRequest(url, method);

            // GET calls pass no body and get no upload handler; POST calls always pass a JSON
            // string, even "{}".
            if (jsonBody != null)
            {
                byte[] bodyRaw = Encoding.UTF8.GetBytes(jsonBody);
                req.uploadHandler = new UploadHandlerRaw(bodyRaw);
            }

            req.downloadHandler = new DownloadHandlerBuffer();
            req.SetRequestHeader("Content-Type", "application/json");
            req.SetRequestHeader("Authorization", $"Bearer {token}");

            var op = req.SendWebRequest();
            while (!op.isDone)
            {
                await Task.Yield();
            }

            // The exception text includes the status code and response body, and that text reaches
            // the public callers' onError.
            if (req.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError($"[AIAgent] {method} {url} failed: {req.result}, Code: {req.responseCode}, Response: {req.downloadHandler.text}");
                throw new Exception($"Azure AI Foundry error: {req.responseCode} - {req.downloadHandler.text}");
            }

            // Raw JSON text; each caller parses it into its own response class.
            return req.downloadHandler.text;
        }

        /// <summary>
        /// Creates a new thread on the Assistant.
        /// POST /threads (empty body)
        /// </summary>
        private static async Task<string> CreateThread(SOAIAgentPromptConfigurations configs)
        {
            var url = BuildUrl(configs, "/threads");
            // Creating a thread needs no options, but a JSON object body is still sent because the
            // request declares application/json.
            const string bodyJson = "{}";

            string responseText = await SendRequest(url, "POST", configs, bodyJson);
            var thread = JsonUtility.FromJson<ThreadResponse>(responseText);

            // An error payload that parsed without an id would otherwise leave _currentThreadId
            // null and trigger another thread creation on every call.
            if (string.IsNullOrEmpty(thread?.id))
            {
                throw new Exception("Failed to create thread — no ID returned.");
            }

            Debug.Log($"[AIAgent] Created thread: {thread.id}");
            return thread.id;
        }

        /// <summary>
        /// Adds a message to a thread.
        /// POST /threads/{id}/messages
        /// </summary>
        private static async Task AddMessageToThread(string threadId, string role, string content, SOAIAgentPromptConfigurations configs)
        {
            string url = BuildUrl(configs, $"/threads/{threadId}/messages");

            var messageBody = new CreateMessageRequest
            {
                role = role,
                content = content
            };
            // JsonUtility.ToJson escapes the user's text, so unlike the run body this one needs no
            // manual EscapeJson.
            string bodyJson = JsonUtility.ToJson(messageBody);

            await SendRequest(url, "POST", configs, bodyJson);
        }

        /// <summary>
        /// Creates a run (equivalent to a completion request) on the Assistant.
        /// POST /threads/{id}/runs
        /// </summary>
        private static async Task<string> CreateRun(string threadId, string additionalInstructions, float temperature, int maxTokens, SOAIAgentPromptConfigurations configs, string toolsJson = null)
        {
            string url = BuildUrl(configs, $"/threads/{threadId}/runs");

            // Build JSON manually — additional_instructions may contain special chars
            var runBody = new StringBuilder(256);
            runBody.Append('{');
            // assistant_id and additional_instructions are user or config text placed inside JSON
            // string literals, so both go through EscapeJson.
            runBody.Append($"\"assistant_id\":\"{EscapeJson(configs.Azure_AssistantId.Trim())}\"");
            runBody.Append($",\"additional_instructions\":\"{EscapeJson(additionalInstructions)}\"");
            // F1 formatting rounds to one decimal, so 0.65 would be sent as 0.7. It uses the
            // invariant culture so the decimal separator is always a dot.
            runBody.Append($",\"temperature\":{temperature.ToString("F1", System.Globalization.CultureInfo.InvariantCulture)}");
            // max_completion_tokens is an int, so it needs no culture-specific formatting.
            runBody.Append($",\"max_completion_tokens\":{maxTokens}");
            // toolsJson is inserted raw, so it must already be a valid JSON array; null or empty
            // leaves the key out and the run has no tools.
            if (!string.IsNullOrEmpty(toolsJson))
            {
                runBody.Append($",\"tools\":{toolsJson}");
            }
            runBody.Append('}');
            string bodyJson = runBody.ToString();

            string responseText = await SendRequest(url, "POST", configs, bodyJson);
            // Only the id is needed here; the run's status is read later by PollRun.
            var run = JsonUtility.FromJson<RunResponse>(responseText);

            if (string.IsNullOrEmpty(run?.id))
            {
                throw new Exception("Failed to create run — no ID returned.");
            }

            return run.id;
        }

        /// <summary>
        /// Polls a run until it completes, requires action, or reaches a failed/cancelled/expired state.
        /// </summary>
        private static async Task<RunResponse> PollRun(string threadId, string runId, SOAIAgentPromptConfigurations configs)
        {
            string url = BuildUrl(configs, $"/threads/{threadId}/runs/{runId}");

            // Returns on "completed" or "requires_action", throws on "failed", "cancelled" or
            // "expired", and sleeps then checks again for any other status such as queued or in
            // progress.
            for (int elapsed = 0; elapsed < POLL_TIMEOUT_MS; elapsed += POLL_INTERVAL_MS)
            {
                string responseText = await SendRequest(url, "GET", configs);
                var run = JsonUtility.FromJson<RunResponse>(responseText);

                switch (run.status)
                {
                    case "completed":
                        return run;

                    case "requires_action":
                        // The returned run carries required_action.submit_tool_outputs.tool_calls,
                        // which GetChatResponseToUser turns into actions.
                        return run; // Caller will handle tool calls

                    case "failed":
                        // last_error is null when the payload has no error object, which gives the
                        // "unknown error" text.
                        string errorMsg = run.last_error != null
                            ? $"{run.last_error.code}: {run.last_error.message}"
                            : "unknown error";
                        throw new Exception($"Run failed: {errorMsg}");

                    case "cancelled":
                    case "expired":
                        throw new Exception($"Run {run.status}.");

                    default:
                        // Any other status — keep polling
                        await Task.Delay(POLL_INTERVAL_MS);
                        break;
                }
            }

            // Reached only after 240 non-final statuses; the run itself is not cancelled on the
            // server.
            throw new Exception($"Run timed out after {POLL_TIMEOUT_MS}ms.");
        }

        /// <summary>
        /// Submits tool outputs and polls the run until completion.
        /// POST /threads/{id}/runs/{runId}/submit_tool_outputs
        /// </summary>
        private static async Task<RunResponse> SubmitToolOutputsAndPoll(
            string threadId, string runId,
            List<(string toolCallId, string output)> toolOutputs,
            SOAIAgentPromptConfigurations configs)
        {
            string submitUrl = BuildUrl(configs, $"/threads/{threadId}/runs/{runId}/submit_tool_outputs");

            var sb = new StringBuilder(128);
            sb.Append("{\"tool_outputs\":[");
            for (int i = 0; i < toolOutputs.Count; i++)
            {
                if (i > 0) sb.Append(',');
                // Doubled braces are literal braces in the interpolated string. For one output
                // ("call_1", "ok") the body is
                // {"tool_outputs":[{"tool_call_id":"call_1","output":"ok"}]}.
                sb.Append($"{{\"tool_call_id\":\"{EscapeJson(toolOutputs[i].toolCallId)}\",\"output\":\"{EscapeJson(toolOutputs[i].output)}\"}}");
            }
            sb.Append("]}");
            string body = sb.ToString();

            string responseText = await SendRequest(submitUrl, "POST", configs, body);
            var run = JsonUtility.FromJson<RunResponse>(responseText);

            // The submit response already holds the run's status; if it is already final or needs
            // more action, polling is skipped.
            if (run.status == "completed" || run.status == "requires_action")
            {
                return run;
            }

            // Not finished yet — poll until done
            return await PollRun(threadId, runId, configs);
        }

        /// <summary>
        /// Gets the latest assistant message from a thread.
        /// GET /threads/{id}/messages?limit=1
        /// </summary>
        private static async Task<string> GetLatestAssistantMessage(string threadId, SOAIAgentPromptConfigurations configs)
        {
            // BuildUrl already appended "?api-version=...", so the extra parameter starts with
            // '&'.
            string url = BuildUrl(configs, $"/threads/{threadId}/messages") + "&limit=1";

            string responseText = await SendRequest(url, "GET", configs);
            var messageList = JsonUtility.FromJson<MessageListResponse>(responseText);

            if (messageList?.data == null || messageList.data.Length == 0)
            {
                throw new Exception("No messages found in thread.");
            }

            // The first entry of the one-item list is taken as the newest message; a user message
            // there means the run added no reply, which throws.
            var message = messageList.data[0];
            if (message.role != "assistant" || message.content == null || message.content.Length == 0)
            {
                throw new Exception("Latest message is not an assistant text response.");
            }

            // Only the first content part is read, and a part with no text, such as a non-text
            // item, yields an empty string.
            return message.content[0].text?.value ?? string.Empty;
        }

        // -------------------- Shared helpers (used by both methods) --------------------

        private static string BuildToolDefinitionsJson(List<AIAgentCapability> capabilities, Dictionary<string, string> promptDescriptions = null)
        {
            // Returning null makes CreateRun leave out the tools key, so a run with no enabled
            // capabilities cannot make tool calls.
            if (capabilities == null || capabilities.Count == 0)
            {
                return null;
            }

            // Descriptions are resolved from the capabilities plus any override texts in
            // promptDescriptions, then rendered in the shape this API expects for tools.
            return AIAgentRequestHelper.BuildToolDefinitionsJson(
                AIAgentRequestHelper.ResolveToolDescriptions(capabilities, promptDescriptions),
                AIAgentRequestHelper.ToolJsonFormat.AzureAssistants);
        }

        private static string EscapeJson(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            // Backslashes are doubled first so the backslashes added by later replacements are not
            // doubled again. For example, a"b followed by a newline becomes a\"b\n as escaped
            // characters.
            return s.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t");
        }

        private static string ExtractToolCallValue(string argumentsJson)
        {
            return AIAgentRequestHelper.ExtractToolParameter(argumentsJson);
        }

        /// <summary>
        /// Emotion tags are enabled only for one TTSProvider value; the flag line is appended after
        /// a blank line at the end of the instructions.
        /// </summary>
        private static void AppendEmotionTagFlag(StringBuilder sb, SOAIAgentPromptConfigurations configs)
        {
            bool emotionsEnabled = configs.TTSProvider == TTSProvider.Inworld;
            sb.AppendLine();
            sb.AppendLine($"EMOTION_TAGS: {(emotionsEnabled ? "ENABLED" : "DISABLED")}");
        }

        /// <summary>
        /// Appends the per-turn language instruction provided by AIAgentManager, if any.
        /// </summary>
        private static void AppendLanguageInstruction(StringBuilder sb, AIAgentManager aiAgentManager)
        {
            // Added only when AIAgentManager supplies a non-empty instruction for this turn.
            string languageInstruction = aiAgentManager.LanguageInstruction;
            if (!string.IsNullOrEmpty(languageInstruction))
            {
                sb.AppendLine(languageInstruction);
            }
        }

        /// <summary>
        /// Builds additional_instructions for GetChatResult (single-shot, no tools).
        /// </summary>
        private static string BuildAdditionalInstructionsForChatResult()
        {
            // Order is user data, then language instruction, then the emotion flag; no app context
            // or tool guidance is included, because GetChatResult sends no tools.
            var instructions = new StringBuilder();

            var aiAgentManager = Singleton<AIAgentManager>.Instance;

            if (!string.IsNullOrEmpty(aiAgentManager.AIAgentUserData))
            {
                instructions.AppendLine(aiAgentManager.AIAgentUserData);
            }

            AppendLanguageInstruction(instructions, aiAgentManager);
            AppendEmotionTagFlag(instructions, aiAgentManager.PromptConfigs);

            return instructions.ToString();
        }

        /// <summary>
        /// Builds additional_instructions for GetChatResponseToUser (conversation with tools + context).
        /// </summary>
        private static string BuildAdditionalInstructionsForConversation()
        {
            // Order is user data, language instruction, the fixed speech and tool guidance,
            // optional current app context, then the emotion flag last.
            var instructions = new StringBuilder();

            var aiAgentManager = Singleton<AIAgentManager>.Instance;

            if (!string.IsNullOrEmpty(aiAgentManager.AIAgentUserData))
            {
                instructions.AppendLine(aiAgentManager.AIAgentUserData);
            }

            AppendLanguageInstruction(instructions, aiAgentManager);

            instructions.AppendLine();
            instructions.AppendLine("Your text response is spoken directly to the user via text-to-speech. ALWAYS include a spoken response to the user alongside any tool calls — never return only tool calls with no text. Use the available tools to perform actions when appropriate, but do not describe the action mechanics in your speech. IMPORTANT: When you call a tool, the action WILL be performed on the user's behalf. Your text response must reflect that you ARE doing it — never say you \"can't\" do something while simultaneously calling the tool to do it.");

            if (!string.IsNullOrEmpty(aiAgentManager.CurrentAppContext))
            {
                instructions.AppendLine();
                instructions.AppendLine(aiAgentManager.CurrentAppContext);
            }

            AppendEmotionTagFlag(instructions, aiAgentManager.PromptConfigs);

            return instructions.ToString();
        }

        /// <summary>
        /// Builds a history message that includes what actions were executed with their action descriptions.
        /// </summary>
        private static string BuildHistoryMessage(string displayedMessage, List<(string action, string value)> actions, bool succeeded, List<string> preCapturedDescriptions = null)
        {
            // Index i is shared between actions and preCapturedDescriptions, so the captured list
            // must follow the same order as actions; "none" actions and null descriptions are
            // skipped.
            var actionTexts = new List<string>();
            for (int i = 0; i < actions.Count; i++)
            {
                if (actions[i].action == "none") continue;
                // Descriptions captured by HandleActions are preferred, and the manager is asked
                // only when that list is missing or too short.
                var description = preCapturedDescriptions != null && i < preCapturedDescriptions.Count
                    ? preCapturedDescriptions[i]
                    : Singleton<AIAgentManager>.Instance.GetActionDescription(actions[i].action, actions[i].value);
                if (description != null)
                    actionTexts.Add(description);
            }

            if (actionTexts.Count == 0) return displayedMessage;

            var combined = string.Join("; ", actionTexts);
            var prefix = succeeded ? "I executed" : "I attempted but failed";
            var toolCallText = $" [{prefix}: {combined}]";
            return $"{displayedMessage}{toolCallText}";
        }

        // -------------------- Public API --------------------

        /// <summary>
        /// Single-shot chat result. No actions, no conversation history.
        /// </summary>
        public static async Task GetChatResult(
            string messagePrompt,
            Action<string> onSuccess = null,
            Action<string> onError = null)
        {
            try
            {
                // Uses the same shared thread as GetChatResponseToUser, so this prompt and its
                // reply become part of that conversation.
                var configs = Singleton<AIAgentManager>.Instance.PromptConfigs;

                await EnsureThreadExists(configs);

                string additionalInstructions = BuildAdditionalInstructionsForChatResult();

                // A blank or whitespace prompt is replaced by a fixed opener so the thread never
                // gets an empty user message.
                string userMessage = string.IsNullOrWhiteSpace(messagePrompt)
                    ? "Start the conversation."
                    : messagePrompt;

                // Add the user message to the thread
                await AddMessageToThread(_currentThreadId, "user", userMessage, configs);

                // Create a run and poll until complete (no tools)
                string runId = await CreateRun(_currentThreadId, additionalInstructions, 0.7f, 256, configs);
                // PollRun throws on failed, cancelled, expired or timed-out runs, so reaching the
                // next line means it returned "completed" or "requires_action".
                await PollRun(_currentThreadId, runId, configs);

                string result = await GetLatestAssistantMessage(_currentThreadId, configs);
                // Runs only on success; any exception above skips it and goes to onError instead.
                onSuccess?.Invoke(result);
            }
            catch (Exception ex)
            {
                Debug.LogError($"[AIAgent] GetChatResult failed: {ex.Message}");
                onError?.Invoke(ex.Message);
            }
        }

        /// <summary>
        /// Main conversation method — supports function calling, conversation history, and dynamic app context.
        /// </summary>
        public static async Task GetChatResponseToUser(
            string userMessage,
            Action<string> onSuccess = null,
            Action<string> onError = null)
        {
            // Declared outside the try so the catch can hand them to HandleTurnDeliveryFailed;
            // they are still null if the failure comes before they are set.
            string turnContextSnapshot = null;
            string navigationNote = null;
            try
            {
                var aiAgentManager = Singleton<AIAgentManager>.Instance;
                var configs = aiAgentManager.PromptConfigs;

                await EnsureThreadExists(configs);

                // Build dynamic instructions (user data + app context + emotion flag)
                string additionalInstructions = BuildAdditionalInstructionsForConversation();

                // Build tool definitions JSON from enabled capabilities
                var enabledCapabilities = aiAgentManager.GetEnabledCapabilities();
                // Capabilities are read per turn, so enabling or disabling one changes the tools
                // offered on the next run.
                string toolsJson = BuildToolDefinitionsJson(enabledCapabilities, aiAgentManager.ToolActionDescriptions);

                turnContextSnapshot = aiAgentManager.LogTurnContextToChatLog();
                // Consumed before any request is sent; if the turn then fails, the catch passes
                // the note back through HandleTurnDeliveryFailed.
                navigationNote = aiAgentManager.ConsumePendingNavigationNote();

                // Add navigation note if applicable
                if (!string.IsNullOrEmpty(navigationNote))
                {
                    // Posted before the user message so it comes first in the thread when the run
                    // reads it.
                    await AddMessageToThread(_currentThreadId, "user", navigationNote, configs);
                }

                // Add the user message to the thread
                await AddMessageToThread(_currentThreadId, "user", userMessage, configs);

                // Create a run with instructions and tools
                string runId = await CreateRun(_currentThreadId, additionalInstructions, 0.6f, 256, configs, toolsJson);

                // Poll until the run completes or requires action
                var run = await PollRun(_currentThreadId, runId, configs);

                // Handle tool calls
                var actions = new List<(string action, string value)>();
                // Stays true when the run asks for no action, and actions stays empty, so the
                // failure apology and action history are skipped.
                bool actionsSucceeded = true;
                List<string> actionDescriptions = null;
                if (run.status == "requires_action")
                {
                    if (run.required_action?.submit_tool_outputs?.tool_calls != null)
                    {
                        var toolCalls = run.required_action.submit_tool_outputs.tool_calls;

                        // Collect all tool calls
                        foreach (var toolCall in toolCalls)
                        {
                            if (toolCall.function != null)
                            {
                                // Calls without a function object are skipped as actions, but they
                                // still receive a tool output in the loop below.
                                var value = ExtractToolCallValue(toolCall.function.arguments);
                                actions.Add((toolCall.function.name, value));
                            }
                        }

                        // In the action path the user message is recorded here, before
                        // HandleActions runs; the non-action path records it later, so each turn
                        // adds it once.
                        aiAgentManager.AddUserMessageToHistory(userMessage);
                        // HandleActions reports one success flag for the whole batch and can ask
                        // to suppress the spoken text; the first out value is discarded.
                        actionsSucceeded = aiAgentManager.HandleActions(actions, out bool _, out bool suppressText, out actionDescriptions);

                        // Build tool outputs for each call
                        var toolOutputs = new List<(string toolCallId, string output)>();
                        // Every tool call gets the same output text, based on the batch's overall
                        // success, since the run cannot finish until each call id has an output.
                        foreach (var toolCall in toolCalls)
                        {
                            string output = actionsSucceeded
                                ? "Action executed successfully."
                                : "Action failed.";
                            toolOutputs.Add((toolCall.id, output));
                        }

                        // Submit tool outputs and poll until the run completes
                        run = await SubmitToolOutputsAndPoll(_currentThreadId, runId, toolOutputs, configs);

                        // A suppressed reply stores a compact history entry and hands an empty
                        // string to onSuccess, so no text is shown and no speech is played.
                        if (actionsSucceeded && suppressText)
                        {
                            Debug.Log("[AIAgent] SuppressTextResponse — skipping text display and TTS (Azure)");
                            var compactHistory = BuildHistoryMessage("[action completed]", actions, true, actionDescriptions);
                            aiAgentManager.AddAssistantMessageToHistory(compactHistory);
                            onSuccess?.Invoke(string.Empty);
                            return;
                        }
                    }
                }

                // Get the assistant's response
                string messageWithTags;
                // Both branches read the latest message; a run that asks for action again only
                // logs a warning first.
                if (run.status == "completed")
                {
                    messageWithTags = await GetLatestAssistantMessage(_currentThreadId, configs);
                }
                else
                {
                    Debug.LogWarning($"[AIAgent] Run ended with unexpected status: {run.status}");
                    messageWithTags = await GetLatestAssistantMessage(_currentThreadId, configs);
                }

                // On a failed action the model's text is replaced with a fixed apology, in French
                // when the playing user's language is French and in English otherwise.
                if (actions.Count > 0 && !actionsSucceeded)
                {
                    var isFrench = GlobalBehaviours.Global.UserSettings.PlayingUser?.Language == General.Localization.Language.French;
                    messageWithTags = isFrench
                        ? "Je suis désolé, quelque chose s'est mal passé en essayant de faire ça pour vous."
                        : "I'm sorry, something went wrong when trying to do that for you.";
                }

                // Prefetch the TTS for the response before handing it on
                await aiAgentManager.PrefetchTTS(messageWithTags);

                // Prefetching above uses the tagged text for speech, while display history stores
                // the stripped version.
                string messageWithoutTags = AIAgentEmotionTags.StripTags(messageWithTags);

                // When actions ran, the history entry also records which actions were executed or
                // attempted.
                string historyMessage = actions.Count > 0
                    ? BuildHistoryMessage(messageWithoutTags, actions, actionsSucceeded, actionDescriptions)
                    : messageWithoutTags;
                if (actions.Count == 0)
                {
                    aiAgentManager.AddUserMessageToHistory(userMessage);
                }
                aiAgentManager.AddAssistantMessageToHistory(historyMessage);

                // The tagged text is passed on so the receiver can still use emotion tags.
                onSuccess?.Invoke(messageWithTags);
            }
            catch (Exception ex)
            {
                Debug.LogError($"[AIAgent] GetChatResponseToUser failed: {ex.Message}");
                // Lets the manager restore the turn's context snapshot and navigation note after a
                // failed delivery.
                Singleton<AIAgentManager>.Instance?.HandleTurnDeliveryFailed(turnContextSnapshot, navigationNote);
                onError?.Invoke(ex.Message);
            }
        }

        // -------------------- Request/Response model classes --------------------

        [Serializable]
        private class CreateMessageRequest
        {
            public string role;
            public string content;
        }

        /// <summary>
        /// Thread creation only needs the id; any other keys in the response are ignored by
        /// JsonUtility.
        /// </summary>
        [Serializable]
        private class ThreadResponse
        {
            public string id;
        }

        /// <summary>
        /// Shared by create, poll and submit responses; last_error and required_action are filled
        /// only when the payload includes them.
        /// </summary>
        [Serializable]
        private class RunResponse
        {
            public string id;
            public string status;
            public RunError last_error;
            public RequiredAction required_action;
        }

        [Serializable]
        private class RunError
        {
            public string code;
            public string message;
        }

        [Serializable]
        private class RequiredAction
        {
            public string type;
            public SubmitToolOutputsAction submit_tool_outputs;
        }

        /// <summary>
        /// tool_calls is null when the JSON has no such array, which the caller checks before
        /// reading it.
        /// </summary>
        [Serializable]
        private class SubmitToolOutputsAction
        {
            public ToolCall[] tool_calls;
        }

        [Serializable]
        private class ToolCall
        {
            public string id;
            public string type;
            public FunctionCall function;
        }

        [Serializable]
        private class FunctionCall
        {
            public string name;
            /// <summary>
            /// The arguments field holds a JSON string that
            /// AIAgentRequestHelper.ExtractToolParameter reduces to a single value.
            /// </summary>
            public string arguments;
        }

        /// <summary>
        /// Unity's JsonUtility can read arrays only as fields of a class, so the message list is
        /// wrapped in this data holder.
        /// </summary>
        [Serializable]
        private class MessageListResponse
        {
            public MessageResponse[] data;
        }

        [Serializable]
        private class MessageResponse
        {
            public string id;
            public string role;
            public MessageContent[] content;
        }

        [Serializable]
        private class MessageContent
        {
            public string type;
            public MessageText text;
        }

        [Serializable]
        private class MessageText
        {
            public string value;
        }

        [Serializable]
        private class OAuthTokenResponse
        {
            public string access_token;
            public string token_type;
            /// <summary>
            /// Lifetime in seconds, used to set _tokenExpiresAt.
            /// </summary>
            public int expires_in;
        }
    }
}
