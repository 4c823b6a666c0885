/*
 * Sends chat requests to the Gemini generateContent REST endpoints and keeps a static multi-turn
 * history that is replayed in every request body, which is built by hand as JSON. GetChatResult
 * opens a conversation with one non-streamed call and no tools. GetChatResponseToUser streams a
 * reply as server-sent events, feeds the text deltas to the display and to sentence-level TTS, and
 * collects any function calls. Those calls go to AIAgentManager.HandleActions, and its outcome
 * decides whether the streamed text is kept, replaced by a follow-up call, or swapped for a fixed
 * apology. Actions taken are summarized into a pending note, which the next send method puts
 * before its user text and then clears, and the two send methods append a user/model pair only
 * after a successful response.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.Networking;
using General;
using Globals = General.Globals;

namespace AIAgent
{
    /// <summary>
    /// Google Gemini API implementation using the REST API.
    /// Uses gemini-2.5-flash model by default with function calling support.
    /// </summary>
    public static class AIAgentGemini
    {
        /// <summary>
        /// Read from AISecrets on every access. The public entry points check it first and report
        /// an error through onError when it is empty, so no request is attempted without a key.
        /// </summary>
        private static string API_Key { get { return AISecrets.Gemini_ApiKey; } }

        /// <summary>
        /// Not readonly so that SetDefaultModel can replace it. The value is read each time a URL
        /// is built, so a change affects only requests made afterwards.
        /// </summary>
        private static string DefaultModel = "gemini-2.5-flash";

        /// <summary>
        /// One replayed turn. role is written into the JSON without escaping, and the only values
        /// added here are "user" and "model".
        /// </summary>
        [Serializable]
        private class ConversationMessage
        {
            public string role;
            public string text;
        }

        // Conversation memory for multi-turn conversations
        private static List<ConversationMessage> _conversationHistory = new List<ConversationMessage>();

        // Pending action context - injected into next user message for conversation memory
        private static string _pendingActionContext = null;

        /// <summary>
        /// Changes the model segment of the generateContent and streamGenerateContent URLs for
        /// later calls. The value is not checked.
        /// </summary>
        public static void SetDefaultModel(string model)
        {
            DefaultModel = model;
        }

        /// <summary>
        /// Clears the conversation thread, resetting it to empty.
        /// </summary>
        public static void ClearThread()
        {
            // The pending action note is dropped too, so a note from the old thread is not put
            // before the first message of a new one.
            _conversationHistory.Clear();
            _pendingActionContext = null;
        }

        #region Response Types

        /// <summary>
        /// These classes mirror only the response fields that ExtractTextFromResponse reads.
        /// JsonUtility needs [Serializable] and public fields whose names match the JSON keys, and
        /// it leaves any other keys unread.
        /// </summary>
        [Serializable]
        private class GeminiResponse
        {
            public GeminiCandidate[] candidates;
        }

        [Serializable]
        private class GeminiCandidate
        {
            public GeminiContent content;
        }

        [Serializable]
        private class GeminiContent
        {
            public GeminiPart[] parts;
        }

        [Serializable]
        private class GeminiPart
        {
            public string text;
        }

        /// <summary>
        /// One parsed functionCall. Name is the function name. Value is the string that
        /// AIAgentRequestHelper.ExtractToolParameter returns for the args object, or empty when no
        /// args object was found.
        /// </summary>
        public class ToolCallResult
        {
            public string Name;
            public string Value;
        }

        /// <summary>
        /// Result of one streamed turn: the text deltas joined in arrival order, plus each function
        /// call found in the stream, in the order it appeared.
        /// </summary>
        public class StreamedResponse
        {
            public string Text;
            /// <summary>
            /// Created empty so that callers can loop over it even when the stream held no calls.
            /// </summary>
            public List<ToolCallResult> ToolCalls = new List<ToolCallResult>();
        }

        #endregion

        #region JSON Request Builder (constructed manually to support function calling)

        /// <summary>
        /// Builds the full request JSON body manually using StringBuilder.
        /// JsonUtility cannot serialize nested arrays like functionDeclarations.
        /// </summary>
        private static string BuildRequestJson(string userInput, string instructions, float temperature, int maxTokens, string toolsJson = null)
        {
            // The body is built from strings in a fixed order: optional system_instruction,
            // contents (history then the current message), optional tools, then generationConfig.
            // Every section before generationConfig ends with a comma, and generationConfig always
            // comes last, so the commas stay valid JSON whichever optional parts are left out.
            var sb = new StringBuilder(1024);
            sb.Append('{');

            // system_instruction
            if (!string.IsNullOrEmpty(instructions))
            {
                // Left out entirely when instructions is null or empty. The text is escaped so
                // that quotes and newlines in the prompt cannot break the JSON.
                sb.Append("\"system_instruction\":{\"parts\":[{\"text\":\"");
                sb.Append(EscapeJson(instructions));
                sb.Append("\"}]},");
            }

            // contents (conversation history + current user message)
            sb.Append("\"contents\":[");
            // History is replayed oldest first. Each entry is followed by a comma because the
            // current user message is always appended after the last one, so the array never ends
            // with a trailing comma.
            for (int i = 0; i < _conversationHistory.Count; i++)
            {
                ConversationMessage msg = _conversationHistory[i];
                sb.Append("{\"role\":\"");
                sb.Append(msg.role);
                sb.Append("\",\"parts\":[{\"text\":\"");
                sb.Append(EscapeJson(msg.text));
                sb.Append("\"}]}");
                sb.Append(',');
            }
            // Add current user message
            sb.Append("{\"role\":\"user\",\"parts\":[{\"text\":\"");
            // The current message goes last. It may already start with the pending action note
            // that the send methods put before it.
            sb.Append(EscapeJson(userInput));
            sb.Append("\"}]}");
            // The comma after the contents array is safe because generationConfig is always
            // appended further on.
            sb.Append("],");

            // tools
            if (!string.IsNullOrEmpty(toolsJson))
            {
                // toolsJson is inserted as is, without escaping, so it must already be a valid
                // JSON array of function declarations.
                sb.Append("\"tools\":[{\"function_declarations\":");
                sb.Append(toolsJson);
                sb.Append("}],");
            }

            // generationConfig
            sb.Append("\"generationConfig\":{");
            // F1 rounds the temperature to one decimal, so 0.65 is sent as a single-decimal value.
            // The format uses the invariant culture, so the decimal separator is always a dot.
            sb.Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, "\"temperature\":{0:F1}", temperature));
            // The integer is formatted without any culture setting. For example, 2048 becomes
            // "maxOutputTokens":2048.
            sb.Append(string.Format(",\"maxOutputTokens\":{0}", maxTokens));
            sb.Append('}');

            // Closes the root object. A call with instructions, one history turn and no tools
            // gives
            // {"system_instruction":{...},"contents":[{history},{user}],"generationConfig":{...}}.
            sb.Append('}');
            return sb.ToString();
        }

        /// <summary>
        /// Escapes special characters in a string for JSON embedding.
        /// </summary>
        private static string EscapeJson(string s)
        {
            // A null input also becomes an empty string, so a null history text or user input is
            // sent as "".
            if (string.IsNullOrEmpty(s))
                return "";

            var sb = new StringBuilder(s.Length + 16);
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"':  sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n");  break;
                    case '\r': sb.Append("\\r");  break;
                    case '\t': sb.Append("\\t");  break;
                    default:
                        if (c < 0x20)
                            sb.Append(string.Format("\\u{0:X4}", (int)c));
                        else
                            sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }

        #endregion

        #region Request Helpers

        /// <summary>
        /// Builds tool definitions JSON for Gemini functionDeclarations.
        /// </summary>
        public static string BuildToolDefinitionsJson(List<AIAgentCapability> capabilities, Dictionary<string, string> promptDescriptions = null)
        {
            // Returning null makes BuildRequestJson leave out the tools block, so the request is
            // sent with no function declarations.
            if (capabilities == null || capabilities.Count == 0)
                return null;

            // The helper first resolves one description per capability, preferring the optional
            // prompt descriptions where given. It then formats them in the Gemini
            // function_declarations shape.
            var descInfos = AIAgentRequestHelper.ResolveToolDescriptions(capabilities, promptDescriptions);
            return AIAgentRequestHelper.BuildToolDefinitionsJson(descInfos, AIAgentRequestHelper.ToolJsonFormat.Gemini);
        }

        /// <summary>
        /// Sends a generateContent request with conversation history and system instruction (no tools).
        /// </summary>
        private static async Task<string> SendGenerateContentRequest(string userInput, string instructions, float temperature, int maxTokens)
        {
            // Inject pending action context into user input if present
            // (single prefix — BuildRequestJson includes _conversationHistory, so the model
            // sees both the conversation turns and this context without duplication)
            if (!string.IsNullOrEmpty(_pendingActionContext))
            {
                // The note is added once and cleared here, so only this request carries it. The
                // combined text is what gets stored as the user turn in history below.
                userInput = _pendingActionContext + "\n\n" + userInput;
                _pendingActionContext = null;
            }

            // Surrounding whitespace and any trailing slashes are removed from the configured base
            // before "/models/" is appended, so a base ending in "/" does not produce a double
            // slash. The key is passed as a query parameter.
            string url = Globals.Singleton<AIAgentManager>.Instance.PromptConfigs.Gemini_Uri.Trim().TrimEnd('/') + "/models/" + DefaultModel + ":generateContent?key=" + API_Key;

            string requestBody = BuildRequestJson(userInput, instructions, temperature, maxTokens);

            using (UnityWebRequest req = new UnityWebRequest(url, "POST"))
            {
                byte[] bodyBytes = System.Text.Encoding.UTF8.GetBytes(requestBody);
                req.uploadHandler = new UploadHandlerRaw(bodyBytes);
                req.downloadHandler = new DownloadHandlerBuffer();
                req.SetRequestHeader("Content-Type", "application/json");

                // The operation is polled, and Task.Yield hands control back between checks, so
                // the caller's async flow does not block while waiting.
                UnityWebRequestAsyncOperation op = req.SendWebRequest();
                while (!op.isDone) await Task.Yield();

                // On any non-success result, the error is logged and an exception is thrown.
                // History is not touched, but the pending note was already cleared above.
                if (req.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogError("[AIAgentGemini] POST failed: " + req.result + ", Code: " + req.responseCode + ", Response: " + req.downloadHandler.text);
                    throw new Exception("Gemini error: " + req.responseCode + " - " + req.downloadHandler.text);
                }

                // This returns an empty string when the body cannot be parsed or has no text part,
                // so the history entry below may be empty.
                string responseText = ExtractTextFromResponse(req.downloadHandler.text);

                // The pair is appended only after a successful response, keeping the user turn and
                // model turn adjacent in history.
                _conversationHistory.Add(new ConversationMessage { role = "user", text = userInput });
                _conversationHistory.Add(new ConversationMessage { role = "model", text = responseText });

                return responseText;
            }
        }

        /// <summary>
        /// Extracts text content from Gemini response candidates.
        /// </summary>
        private static string ExtractTextFromResponse(string responseJson)
        {
            try
            {
                // Only the first part of the first candidate is read. Any further candidates or
                // parts in the response are ignored.
                GeminiResponse response = JsonUtility.FromJson<GeminiResponse>(responseJson);
                if (response?.candidates != null && response.candidates.Length > 0)
                {
                    GeminiContent content = response.candidates[0].content;
                    if (content?.parts != null && content.parts.Length > 0)
                    {
                        return content.parts[0].text ?? string.Empty;
                    }
                }
            }
            catch (Exception e)
            {
                // Parse failures are logged as warnings and fall through to the empty-string
                // return instead of throwing.
                Debug.LogWarning("[AIAgentGemini] Failed to parse response: " + e.Message);
            }
            return string.Empty;
        }

        #endregion

        #region SSE Streaming

        /// <summary>
        /// Sends a streamGenerateContent request with SSE streaming.
        /// Parses SSE events for text and functionCall parts. Supports cancellation.
        /// </summary>
        private static async Task<StreamedResponse> SendStreamingGenerateContentRequest(
            string userInput, string instructions, float temperature, int maxTokens,
            string toolsJson, CancellationToken cancellationToken = default, Action<string> onTextDelta = null)
        {
            // Inject pending action context into user input if present
            if (!string.IsNullOrEmpty(_pendingActionContext))
            {
                // Same single-use note handling as the non-streamed request: it is put before the
                // input, then cleared.
                userInput = _pendingActionContext + "\n\n" + userInput;
                _pendingActionContext = null;
            }

            // alt=sse asks the server to send each chunk as a server-sent event "data: " line,
            // which the loop below reads as it arrives.
            string url = Globals.Singleton<AIAgentManager>.Instance.PromptConfigs.Gemini_Uri.Trim().TrimEnd('/') + "/models/" + DefaultModel + ":streamGenerateContent?alt=sse&key=" + API_Key;

            string requestBody = BuildRequestJson(userInput, instructions, temperature, maxTokens, toolsJson);
            var result = new StreamedResponse();
            // Collects every text delta. It is declared outside the try so the cancellation
            // handler can read the partial text.
            System.Text.StringBuilder textBuilder = new System.Text.StringBuilder();

            // These are declared outside the try so the finally block can dispose whatever was
            // opened before a failure or cancellation.
            System.Net.HttpWebRequest httpRequest = null;
            System.Net.HttpWebResponse httpResponse = null;
            System.IO.Stream responseStream = null;
            System.IO.StreamReader reader = null;

            try
            {
                // HttpWebRequest with a StreamReader is used here so the response can be read one
                // line at a time while the server is still sending.
                httpRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
                httpRequest.Method = "POST";
                httpRequest.ContentType = "application/json";
                byte[] bodyBytes = System.Text.Encoding.UTF8.GetBytes(requestBody);
                httpRequest.ContentLength = bodyBytes.Length;

                // Each blocking call runs inside Task.Run. The token only stops a task that has
                // not started yet; a call that is already blocking is not aborted by it.
                using (var requestStream = await Task.Run(() => httpRequest.GetRequestStream(), cancellationToken))
                {
                    await Task.Run(() => requestStream.Write(bodyBytes, 0, bodyBytes.Length), cancellationToken);
                }

                // Checked between sending the upload and waiting for the response, so a cancel
                // requested during the upload stops here.
                cancellationToken.ThrowIfCancellationRequested();

                try
                {
                    // GetResponse throws a WebException for error status codes. The filtered catch
                    // below reads the error body from that exception.
                    var webResponse = await Task.Run(() => httpRequest.GetResponse(), cancellationToken);
                    httpResponse = (System.Net.HttpWebResponse)webResponse;
                }
                catch (System.Net.WebException webEx) when (webEx.Response is System.Net.HttpWebResponse errorResponse)
                {
                    // The server's error body is read and included in the thrown message. A
                    // WebException with no HTTP response, such as a connection failure, is not
                    // caught here and propagates unchanged.
                    using (var errorStream = errorResponse.GetResponseStream())
                    using (var errorReader = new System.IO.StreamReader(errorStream, System.Text.Encoding.UTF8))
                    {
                        string errorText = await Task.Run(() => errorReader.ReadToEnd(), cancellationToken);
                        Debug.LogError($"[AIAgentGemini] Streaming request failed ({errorResponse.StatusCode}): {errorText}");
                        throw new Exception($"Gemini streaming error {(int)errorResponse.StatusCode}: {errorText}");
                    }
                }

                // Only 2xx responses are accepted, because HttpStatusCode.Ambiguous is 300. For
                // example, 204 passes and 302 throws.
                if (httpResponse.StatusCode < System.Net.HttpStatusCode.OK ||
                    httpResponse.StatusCode >= System.Net.HttpStatusCode.Ambiguous)
                {
                    throw new Exception($"Gemini streaming error: {httpResponse.StatusCode}");
                }

                responseStream = httpResponse.GetResponseStream();
                reader = new System.IO.StreamReader(responseStream, System.Text.Encoding.UTF8);

                // The loop ends when ReadLine returns null at the end of the stream. Cancellation
                // is checked on each pass, because a read that is already blocking is not
                // interrupted.
                while (true)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    string line = await Task.Run(() => reader.ReadLine(), cancellationToken);
                    if (line == null) break;

                    // Only data lines are handled. Blank event separators and other server-sent
                    // event fields are skipped. Substring(6) removes the "data: " prefix.
                    if (line.StartsWith("data: "))
                    {
                        string eventJson = line.Substring(6);
                        if (!string.IsNullOrWhiteSpace(eventJson))
                        {
                            // Extract text delta from streaming chunk
                            string textDelta = ExtractGeminiTextFromChunk(eventJson);
                            // A null result means the chunk had no usable text part. Otherwise the
                            // delta is appended and passed to the callback in the order the lines
                            // were read.
                            if (textDelta != null)
                            {
                                textBuilder.Append(textDelta);
                                onTextDelta?.Invoke(textDelta);
                            }

                            // Extract function call from streaming chunk
                            int callIdx = eventJson.IndexOf("\"functionCall\"", StringComparison.Ordinal);
                            // Every "functionCall" occurrence in the chunk is tried. The extractor
                            // gets the text starting at that occurrence, so it reads the name and
                            // args that follow it. The next search starts one character further
                            // on.
                            while (callIdx >= 0)
                            {
                                var functionCall = ExtractGeminiFunctionCallFromChunk(eventJson.Substring(callIdx));
                                if (functionCall != null)
                                {
                                    result.ToolCalls.Add(functionCall);
                                }
                                callIdx = eventJson.IndexOf("\"functionCall\"", callIdx + 1, StringComparison.Ordinal);
                            }
                        }
                    }
                }

                // Text is set only once the stream has ended. It keeps any emotion tags exactly as
                // they were streamed.
                result.Text = textBuilder.ToString();

                // History gains the user/model pair only on success. A failed or cancelled stream
                // adds nothing.
                _conversationHistory.Add(new ConversationMessage { role = "user", text = userInput });
                _conversationHistory.Add(new ConversationMessage { role = "model", text = result.Text });

                return result;
            }
            catch (OperationCanceledException)
            {
                // On cancellation the partial text is stored before rethrowing. The result object
                // is not returned, and history is left unchanged.
                result.Text = textBuilder.ToString();
                throw;
            }
            finally
            {
                // The reader is disposed first, then the stream and the response. The request
                // stream was already closed by its using block.
                reader?.Dispose();
                responseStream?.Dispose();
                httpResponse?.Dispose();
            }
        }

        /// <summary>
        /// Extracts text content from a Gemini SSE streaming chunk.
        /// Gemini streams text as: {"candidates":[{"content":{"parts":[{"text":"..."}]}}]}
        /// </summary>
        private static string ExtractGeminiTextFromChunk(string json)
        {
            // The chunk is scanned by hand rather than parsed, and only the first "text":" key is
            // taken as the delta.
            string textKey = "\"text\":\"";
            int textStart = json.IndexOf(textKey, StringComparison.Ordinal);
            if (textStart < 0) return null;

            // Make sure this "text" key is not inside a functionCall block
            int funcCallIdx = json.LastIndexOf("\"functionCall\"", textStart, StringComparison.Ordinal);
            // LastIndexOf searches backward from the text key. If any "functionCall" appears
            // before it in the chunk, the chunk gives no text, even if a real text part follows
            // the call.
            if (funcCallIdx >= 0) return null;

            int valueStart = textStart + textKey.Length;

            var sb = new System.Text.StringBuilder();
            // The scan runs up to the first quote that is not escaped. For example, the value Hi
            // \"there\" becomes Hi "there".
            for (int i = valueStart; i < json.Length; i++)
            {
                char c = json[i];
                if (c == '\\' && i + 1 < json.Length)
                {
                    char next = json[i + 1];
                    switch (next)
                    {
                        case '"': sb.Append('"'); i++; continue;
                        case '\\': sb.Append('\\'); i++; continue;
                        case 'n': sb.Append('\n'); i++; continue;
                        case 'r': sb.Append('\r'); i++; continue;
                        case 't': sb.Append('\t'); i++; continue;
                        default: sb.Append(c); continue;
                    }
                }
                if (c == '"')
                {
                    return sb.ToString();
                }
                sb.Append(c);
            }

            // Null is returned when the chunk ends before a closing quote.
            return null;
        }

        /// <summary>
        /// Extracts a function call from a Gemini SSE streaming chunk.
        /// Parses: {"functionCall":{"name":"func_name","args":{"param":val}}}
        /// The parameter value is extracted from the args object and stored in ToolCallResult.Value.
        /// </summary>
        private static ToolCallResult ExtractGeminiFunctionCallFromChunk(string json)
        {
            // The caller passes the chunk starting at a "functionCall" occurrence, so this search
            // normally finds it at index 0.
            string callKey = "\"functionCall\"";
            int callStart = json.IndexOf(callKey, StringComparison.Ordinal);
            if (callStart < 0) return null;

            // Extract name
            string nameKey = "\"name\":\"";
            int nameStart = json.IndexOf(nameKey, callStart, StringComparison.Ordinal);
            if (nameStart < 0) return null;
            int nameValueStart = nameStart + nameKey.Length;
            // The name runs to the next quote, with no escape handling, which is enough for plain
            // identifier names.
            int nameEnd = json.IndexOf('"', nameValueStart);
            if (nameEnd < 0) return null;
            string funcName = json.Substring(nameValueStart, nameEnd - nameValueStart);

            // Extract args JSON object (not a single parameter value)
            string argsKey = "\"args\":";
            int argsStart = json.IndexOf(argsKey, nameEnd, StringComparison.Ordinal);
            string param = "";
            if (argsStart >= 0)
            {
                // Only a balanced args object is passed to the helper. When args is missing or
                // unbalanced, Value stays "".
                string argsJson = ExtractJsonObject(json, argsStart + argsKey.Length);
                if (argsJson != null)
                    param = AIAgentRequestHelper.ExtractToolParameter(argsJson);
            }

            return new ToolCallResult
            {
                Name = funcName,
                Value = param
            };
        }

        /// <summary>
        /// Extracts a balanced JSON object starting from the first '{' at or after startFrom.
        /// Handles nested braces, strings with escapes, and returns null if unbalanced.
        /// </summary>
        private static string ExtractJsonObject(string json, int startFrom)
        {
            // Any characters before the first brace, such as the space after "args":, are skipped.
            // If there is no brace, the result is null.
            int objStart = startFrom;
            while (objStart < json.Length && json[objStart] != '{')
                objStart++;
            if (objStart >= json.Length) return null;

            // depth counts braces outside strings. For {"a":{"b":"}"}} it goes 1, 2, then back to
            // 1 and 0; the brace inside the string is ignored, and the whole text is returned.
            int depth = 0;
            bool inString = false;
            int valueEnd = objStart;

            for (int i = objStart; i < json.Length; i++)
            {
                char c = json[i];
                // A backslash inside a string skips the next character, so \" does not end the
                // string and flip inString.
                if (c == '\\' && inString) { i++; continue; }
                if (c == '"') { inString = !inString; continue; }
                if (!inString)
                {
                    if (c == '{') depth++;
                    else if (c == '}')
                    {
                        depth--;
                        if (depth == 0) { valueEnd = i; break; }
                    }
                }
            }

            // A non-zero depth means the text ended before the object closed, which happens with a
            // partial chunk, so null is returned.
            if (depth != 0) return null;
            return json.Substring(objStart, valueEnd - objStart + 1);
        }

        #endregion

        #region GetChatResult

        /// <summary>
        /// Builds the instructions string from the cropped master prompt and the additional instructions.
        /// </summary>
        private static string BuildInstructions(string additionalInstructions)
        {
            // The result is the cropped master prompt, a blank line, then the additional
            // instructions. When no master prompt is cached, only the additional instructions are
            // returned.
            var sb = new StringBuilder();

            // This reads the cached copy, so callers await EnsureMasterPromptLoaded first.
            string masterPrompt = Globals.Singleton<AIAgentManager>.Instance.GetCachedMasterPrompt();
            if (!string.IsNullOrEmpty(masterPrompt))
            {
                masterPrompt = Globals.Singleton<AIAgentManager>.Instance.CropMasterPrompt(masterPrompt, false);
                sb.AppendLine(masterPrompt);
                sb.AppendLine();
            }

            sb.Append(additionalInstructions);
            return sb.ToString();
        }

        /// <summary>
        /// Appends the EMOTION_TAGS flag to the system prompt, indicating whether emotion tags are enabled.
        /// </summary>
        private static void AppendEmotionTagFlag(StringBuilder sb, SOAIAgentPromptConfigurations configs)
        {
            // The flag reads ENABLED only when the configured TTSProvider equals the one enum
            // value checked here. A blank line always comes before it.
            bool useEmotionTags = configs.TTSProvider == TTSProvider.Inworld;
            sb.AppendLine();
            sb.AppendLine("EMOTION_TAGS: " + (useEmotionTags ? "ENABLED" : "DISABLED"));
        }

        /// <summary>
        /// Appends a language instruction to the prompt based on the user's selected language.
        /// No-op when no language instruction is set.
        /// </summary>
        private static void AppendLanguageInstruction(StringBuilder sb, AIAgentManager aiAgentManager)
        {
            // Adds nothing when the manager has no language instruction, so the prompt then has no
            // extra line.
            string langInstruction = aiAgentManager.LanguageInstruction;
            if (!string.IsNullOrEmpty(langInstruction))
                sb.AppendLine(langInstruction);
        }

        /// <summary>
        /// Builds additional instructions for GetChatResult calls (conversation start).
        /// Includes user data, language instruction and the emotion tag flag.
        /// </summary>
        private static string BuildAdditionalInstructionsForChatResult()
        {
            // The order is user data, then the language instruction, then the emotion tag flag.
            // Parts that are empty are skipped, except the flag, which is always written.
            var sb = new StringBuilder();
            var aiAgentManager = Globals.Singleton<AIAgentManager>.Instance;

            if (!string.IsNullOrEmpty(aiAgentManager.AIAgentUserData))
                sb.AppendLine(aiAgentManager.AIAgentUserData);

            AppendLanguageInstruction(sb, aiAgentManager);
            AppendEmotionTagFlag(sb, aiAgentManager.PromptConfigs);
            return sb.ToString();
        }

        /// <summary>
        /// Builds additional instructions for GetChatResponseToUser calls (ongoing conversation).
        /// Includes user data, language instruction, speech instruction, app context and the emotion tag flag.
        /// </summary>
        private static string BuildAdditionalInstructionsForConversation()
        {
            // The order is user data, language instruction, the fixed speech rules, the current
            // app context if any, then the emotion tag flag. The flag is last here too, as in the
            // conversation-start variant.
            var sb = new StringBuilder();
            var aiAgentManager = Globals.Singleton<AIAgentManager>.Instance;

            if (!string.IsNullOrEmpty(aiAgentManager.AIAgentUserData))
                sb.AppendLine(aiAgentManager.AIAgentUserData);

            AppendLanguageInstruction(sb, aiAgentManager);

            // Speech-ready instruction appended in code (not the editor-configured base prompt)
            sb.AppendLine();
            sb.AppendLine("Your text response is spoken directly to the user via text-to-speech. ALWAYS include a spoken response to the user alongside any tool calls — never return only tool calls with no text. Use the available tools to perform actions when appropriate, but do not describe the action mechanics in your speech. IMPORTANT: When you call a tool, the action WILL be performed on the user's behalf. Your text response must reflect that you ARE doing it — never say you \"can't\" do something while simultaneously calling the tool to do it.");

            if (!string.IsNullOrEmpty(aiAgentManager.CurrentAppContext))
            {
                sb.AppendLine();
                sb.AppendLine(aiAgentManager.CurrentAppContext);
            }

            AppendEmotionTagFlag(sb, aiAgentManager.PromptConfigs);
            return sb.ToString();
        }

        /// <summary>
        /// Gets the initial chat result from Gemini (conversation start).
        /// Sends: master prompt + user data (no tools).
        /// </summary>
        public static async Task GetChatResult(string messagePrompt, Action<string> onSuccess = null, Action<string> onError = null)
        {
            // Errors are reported through onError instead of thrown, both here and in the catch
            // below. Callers therefore only learn of a failure through the callbacks.
            if (string.IsNullOrEmpty(API_Key))
            {
                onError?.Invoke("Gemini API key not configured");
                return;
            }

            try
            {
                // This must finish before BuildInstructions runs, because that method reads the
                // cached master prompt.
                await Globals.Singleton<AIAgentManager>.Instance.EnsureMasterPromptLoaded();

                string additionalInstructions = BuildInstructions(BuildAdditionalInstructionsForChatResult());

                // A blank prompt is replaced by a fixed opener so the current user turn is never
                // empty.
                string userInput = string.IsNullOrWhiteSpace(messagePrompt)
                    ? "Start the conversation."
                    : messagePrompt;

                // This call is non-streamed and sends no tools, with temperature 0.7 and 2048
                // output tokens. History is updated inside the send method.
                string text = await SendGenerateContentRequest(userInput, additionalInstructions, 0.7f, 2048);

                onSuccess?.Invoke(text);
            }
            catch (Exception e)
            {
                Debug.LogError("[AIAgentGemini] GetChatResult failed: " + e.Message);
                onError?.Invoke(e.Message);
            }
        }

        /// <summary>
        /// Sends user message with tools included - for conversation TURN 1+.
        /// Uses streamGenerateContent with tool definitions for function calling capability.
        /// onTextGenComplete fires after text generation finishes; TTS may still be running.
        /// </summary>
        public static async Task GetChatResponseToUser(string userMessage, Action<string> onSuccess = null, Action<string> onError = null, Action onTextGenComplete = null)
        {
            if (string.IsNullOrEmpty(API_Key))
            {
                onError?.Invoke("Gemini API key not configured");
                return;
            }

            try
            {
                // Exceptions rethrown by the tool path, including streaming failures after their
                // rollback, are logged and turned into an onError call here.
                await GetChatResponseWithTools(userMessage, onSuccess, onError, onTextGenComplete);
            }
            catch (Exception e)
            {
                Debug.LogError("[AIAgentGemini] GetChatResponseToUser failed: " + e.Message);
                onError?.Invoke(e.Message);
            }
        }

        /// <summary>
        /// Tool-calling path for GetChatResponseToUser.
        /// Uses streaming with SSE for text deltas and progressive display.
        /// </summary>
        private static async Task GetChatResponseWithTools(string userMessage, Action<string> onSuccess, Action<string> onError, Action onTextGenComplete)
        {
            // The turn runs in this order: build instructions and tools, stream the reply while
            // feeding TTS, then act on any tool calls. The outcome of HandleActions picks which
            // text is spoken and what goes into the manager's history.
            var aiAgentManager = Globals.Singleton<AIAgentManager>.Instance;

            await Globals.Singleton<AIAgentManager>.Instance.EnsureMasterPromptLoaded();

            string additionalInstructions = BuildAdditionalInstructionsForConversation();
            string instructions = BuildInstructions(additionalInstructions);
            string toolsJson = BuildToolDefinitionsJson(aiAgentManager.GetEnabledCapabilities(), aiAgentManager.ToolActionDescriptions);

            // This snapshot is kept so it can be passed to HandleTurnDeliveryFailed if the stream
            // fails.
            string turnContextSnapshot = aiAgentManager.LogTurnContextToChatLog();

            // The pickup note becomes its own user entry before the history length is captured.
            // The rollback on failure therefore keeps it.
            string pickupNote = aiAgentManager.ConsumePendingNavigationNote();
            if (!string.IsNullOrEmpty(pickupNote))
            {
                _conversationHistory.Add(new ConversationMessage { role = "user", text = pickupNote });
            }

            // Counted after the pickup note, so a failed request trims only the entries the
            // request itself added.
            int historyLengthBeforeRequest = _conversationHistory.Count;
            // Several, but not all, of the branches below call ReleaseFromToolHold once tool
            // handling no longer needs the hold.
            aiAgentManager.HoldForToolResolution();

            // Streaming TTS pipeline: set up before streaming so TTS overlaps with token generation
            var sentenceTTS = aiAgentManager.SetupSentenceTTSPipeline();
            // These stay null when SetupSentenceTTSPipeline returns null. In that case no delta
            // callback is passed, and TTS is handled later through PrefetchTTS or the branches
            // below.
            SentenceBuffer sentenceBuffer = null;
            System.Text.StringBuilder displayAccumulator = null;
            System.Collections.Concurrent.ConcurrentQueue<string> streamPipelineQueue = null;
            Action<string> onTextDelta = null;
            if (sentenceTTS != null)
            {
                sentenceBuffer = new SentenceBuffer();
                streamPipelineQueue = sentenceTTS.Value.SentenceQueue;
                displayAccumulator = new System.Text.StringBuilder();
                // For each delta: the full text so far is shown, and the sentence buffer returns a
                // finished sentence or null. Each finished sentence has leading unknown tags
                // stripped, and is queued for TTS unless it ends up blank.
                onTextDelta = delta =>
                {
                    displayAccumulator.Append(delta);
                    aiAgentManager.UpdateStreamingDisplayText(displayAccumulator.ToString());
                    string sentence = sentenceBuffer.AddDelta(delta);
                    if (sentence != null)
                    {
                        var stripped = AIAgentEmotionTags.StripUnknownTags(sentence);
                        if (!string.IsNullOrWhiteSpace(stripped))
                            streamPipelineQueue.Enqueue(stripped);
                    }
                };
            }

            StreamedResponse streamResult;
            try
            {
                // Streamed with tools, at temperature 0.6 and 2048 output tokens.
                streamResult = await SendStreamingGenerateContentRequest(userMessage, instructions, 0.6f, 2048, toolsJson, onTextDelta: onTextDelta);
            }
            catch (Exception ex)
            {
                // On failure, TTS already started is stopped, any history added after the saved
                // count is removed, and the failure is reported. The exception is then rethrown to
                // GetChatResponseToUser.
                if (sentenceTTS != null)
                    aiAgentManager.InterruptTTS();
                Debug.LogWarning("[AIAgentGemini] Streaming failed: " + ex.Message);
                if (_conversationHistory.Count > historyLengthBeforeRequest)
                    _conversationHistory.RemoveRange(historyLengthBeforeRequest, _conversationHistory.Count - historyLengthBeforeRequest);
                aiAgentManager.HandleTurnDeliveryFailed(turnContextSnapshot, null);
                throw;
            }

            // The unfinished last sentence is flushed and queued, then SignalComplete tells the
            // pipeline that no more sentences will arrive.
            if (sentenceTTS != null && sentenceBuffer != null)
            {
                var flush = sentenceBuffer.Flush();
                if (!string.IsNullOrWhiteSpace(flush))
                {
                    var cleaned = AIAgentEmotionTags.StripUnknownTags(flush);
                    if (!string.IsNullOrWhiteSpace(cleaned))
                        sentenceTTS.Value.SentenceQueue.Enqueue(cleaned);
                }
                sentenceTTS.Value.SignalComplete?.Invoke();
            }

            // The text keeps its emotion tags. onTextGenComplete fires before any tool handling,
            // so TTS may still be running.
            string messageWithTags = streamResult.Text ?? "";
            onTextGenComplete?.Invoke();

            var actions = new List<(string name, string value)>();
            foreach (var tc in streamResult.ToolCalls)
            {
                actions.Add((tc.Name, tc.Value));
            }

            // Calls named "none" do not count. For example, [] or [none] give false, while [none,
            // open] gives true.
            bool hasAction = actions.Count > 0 && !actions.TrueForAll(a => a.name == "none");

            if (!hasAction)
            {
                // No action was taken, so the hold is released at once and the turn ends with the
                // streamed text.
                aiAgentManager.ReleaseFromToolHold();

                // When sentences were already streamed to TTS, the complete tagged text is handed
                // over here instead of being fetched again.
                if (sentenceTTS != null)
                    aiAgentManager.SetPrefetchedTtsText(messageWithTags);

                // The history gets the text with tags stripped, while onSuccess still receives the
                // tagged text.
                string messageForHistory = AIAgentEmotionTags.StripTags(messageWithTags);
                aiAgentManager.AddUserMessageToHistory(userMessage);
                aiAgentManager.AddAssistantMessageToHistory(messageForHistory);

                onSuccess?.Invoke(messageWithTags);
                return;
            }

            // Tool call path
            Task ttsPrefetchTask = null;
            // Without streaming TTS, prefetching starts now and runs alongside the actions. Only
            // the plain context-changing branch awaits this task later.
            if (sentenceTTS == null)
                ttsPrefetchTask = aiAgentManager.PrefetchTTS(messageWithTags);

            // The text is shown unless a message is already on screen, and the code waits for the
            // typewriter to start, with 2000 as its limit, before the actions run.
            if (!string.IsNullOrWhiteSpace(messageWithTags) && !aiAgentManager.IsDisplayingMessage)
                aiAgentManager.UpdateStreamingDisplayText(messageWithTags);
            await aiAgentManager.WaitForTypewriterStart(2000);

            // The user message is recorded before the actions run. Each branch below then adds its
            // own assistant entry.
            aiAgentManager.AddUserMessageToHistory(userMessage);
            // The final else branch treats a false result as a failed action. The out flags choose
            // between a silent result, regenerated text, and a follow-up call.
            bool isContextChanging = aiAgentManager.HandleActions(actions, out bool isChangingLLMContext, out bool suppressTextResponse, out List<string> preCapturedDescriptions);

            // The action speaks for itself here. No text is shown or spoken by this branch, and
            // history gets a placeholder entry with the action summary.
            if (isContextChanging && suppressTextResponse)
            {
                Debug.Log("[AIAgentGemini] SuppressTextResponse — skipping text display and TTS");
                StoreActionContext(actions, succeeded: true, aiAgentManager, preCapturedDescriptions);
                string historyMessage = BuildHistoryMessage("[action completed]", actions, true, preCapturedDescriptions);
                aiAgentManager.AddAssistantMessageToHistory(historyMessage);
                onSuccess?.Invoke(String.Empty);
            }
            else if (isContextChanging)
            {
                // The actions changed what the model should see, so the streamed text is thrown
                // away and new text is requested.
                if (isChangingLLMContext && !string.IsNullOrWhiteSpace(messageWithTags))
                {
                    Debug.Log("[AIAgentGemini] Context-changing action detected — regenerating text with new screen context");
                    if (sentenceTTS != null)
                        aiAgentManager.InterruptTTS();

                    // BuildInstructions runs again so the master prompt is re-read and cropped
                    // after the actions. additionalInstructions is reused as built before the
                    // actions.
                    string updatedInstructions = BuildInstructions(additionalInstructions);
                    // The note is stored before sending "", so the follow-up user turn consists
                    // only of the action note.
                    StoreActionContext(actions, succeeded: true, aiAgentManager, preCapturedDescriptions);

                    try
                    {
                        // A short reply is requested, with 256 tokens at temperature 0.7. If this
                        // call fails or returns blank text, the streamed text is kept.
                        string regeneratedText = await SendGenerateContentRequest("", updatedInstructions, 0.7f, 256);
                        if (!string.IsNullOrWhiteSpace(regeneratedText))
                        {
                            messageWithTags = regeneratedText;
                            Debug.Log("[AIAgentGemini] Regenerated text: " + ConversationText.ForLog(regeneratedText));
                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.LogWarning($"[AIAgentGemini] Context-change text regeneration failed: {ex.Message}");
                    }

                    // TTS is fetched and awaited for whichever text survived.
                    await aiAgentManager.PrefetchTTS(messageWithTags);
                }
                else if (string.IsNullOrWhiteSpace(messageWithTags))
                {
                    // The model returned only tool calls, so a second call with the original
                    // instructions and the action note asks for spoken text. If that call fails,
                    // "Done!" is used.
                    Debug.Log("[AIAgentGemini] No text in tool call response — making follow-up call for text");
                    aiAgentManager.ReleaseFromToolHold();

                    StoreActionContext(actions, succeeded: true, aiAgentManager, preCapturedDescriptions);

                    try
                    {
                        messageWithTags = await SendGenerateContentRequest("", instructions, 0.7f, 256);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogWarning($"[AIAgentGemini] Follow-up text generation failed: {ex.Message}");
                        messageWithTags = "Done!";
                    }

                    await aiAgentManager.PrefetchTTS(messageWithTags);
                }
                else
                {
                    // The streamed text stands. It is either handed to the streaming TTS or
                    // covered by the prefetch started earlier, which is awaited here.
                    aiAgentManager.ReleaseFromToolHold();

                    if (sentenceTTS != null)
                        aiAgentManager.SetPrefetchedTtsText(messageWithTags);
                    else
                        await ttsPrefetchTask;

                    StoreActionContext(actions, succeeded: true, aiAgentManager, preCapturedDescriptions);
                }

                // The history entry is the stripped text plus an action summary, built by
                // BuildHistoryMessage.
                string messageForHistory = AIAgentEmotionTags.StripTags(messageWithTags);
                string historyMessage = BuildHistoryMessage(messageForHistory, actions, true, preCapturedDescriptions);
                aiAgentManager.AddAssistantMessageToHistory(historyMessage);

                onSuccess?.Invoke(messageWithTags);
            }
            else
            {
                // The actions failed, so a fixed apology replaces the model text. It is French
                // when the playing user's language is French and English otherwise.
                Debug.LogWarning("[AIAgentGemini] Actions failed in tool calling mode — using static failure message");
                aiAgentManager.InterruptTTS();
                bool isFrench = GlobalBehaviours.Global.UserSettings.PlayingUser?.Language == General.Localization.Language.French;
                messageWithTags = isFrench
                    ? "Je suis d\u00e9sol\u00e9, quelque chose s'est mal pass\u00e9 en essayant de faire \u00e7a pour vous."
                    : "I'm sorry, something went wrong when trying to do that for you.";
                await aiAgentManager.PrefetchTTS(messageWithTags);

                // The history entry and the pending note are both marked as failed, so the next
                // turn tells the model the action did not happen.
                string messageForHistory = AIAgentEmotionTags.StripTags(messageWithTags);
                string historyMessage = BuildHistoryMessage(messageForHistory, actions, false, preCapturedDescriptions);

                StoreActionContext(actions, succeeded: false, aiAgentManager, preCapturedDescriptions);

                aiAgentManager.AddAssistantMessageToHistory(historyMessage);

                onSuccess?.Invoke(messageWithTags);
            }
        }

        /// <summary>
        /// Stores action context so it can be injected into the next user message.
        /// </summary>
        private static void StoreActionContext(List<(string name, string value)> actions, bool succeeded, AIAgentManager aiAgentManager, List<string> preCapturedDescriptions)
        {
            // Descriptions match actions by index. A pre-captured one is used when the list is
            // long enough, otherwise the manager's description. For example,
            // [("open_map","x"),("none","")] with ["Opened map"] gives "[System: Actions executed:
            // Opened map]". When no descriptions result, any earlier pending note is left as it
            // was.
            var descriptions = new List<string>();
            for (int i = 0; i < actions.Count; i++)
            {
                if (actions[i].name == "none") continue;
                string desc = (i < preCapturedDescriptions.Count) ? preCapturedDescriptions[i] : aiAgentManager.GetActionDescription(actions[i].name, actions[i].value);
                if (desc != null)
                    descriptions.Add(desc);
            }
            if (descriptions.Count > 0)
            {
                string status = succeeded ? "executed" : "failed";
                _pendingActionContext = $"[System: Actions {status}: {string.Join("; ", descriptions)}]";
            }
        }

        /// <summary>
        /// Builds a condensed history message capturing what actions were taken.
        /// </summary>
        private static string BuildHistoryMessage(string displayedMessage, List<(string name, string value)> actions, bool succeeded, List<string> preCapturedDescriptions)
        {
            var descriptions = new List<string>();
            for (int i = 0; i < actions.Count; i++)
            {
                if (actions[i].name == "none") continue;
                string desc = (i < preCapturedDescriptions.Count) ? preCapturedDescriptions[i] : Globals.Singleton<AIAgentManager>.Instance.GetActionDescription(actions[i].name, actions[i].value);
                if (desc != null)
                    descriptions.Add(desc);
            }
            if (descriptions.Count == 0)
                return displayedMessage;
            string actionSummary = string.Join("; ", descriptions);
            string label = succeeded ? "I executed" : "I attempted but failed";
            return $"{displayedMessage} [{label}: {actionSummary}]";
        }

        #endregion
    }
}
