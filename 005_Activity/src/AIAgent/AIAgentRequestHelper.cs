namespace AIAgent
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Pure helpers for the OpenAI Responses API request/response pipeline.
    /// </summary>
    public static class AIAgentRequestHelper
    {
        // Sent when a context-changing tool call makes the spoken message stale:
        // the model is told the screen changed and asked for a fresh spoken
        // response against the new screen, without calling tools.
        public const string ContextChangeRegenMessage =
            "A screen transition just occurred and the UI context has changed. Your previous spoken message was discarded because it was generated before the transition. Generate a fresh spoken response appropriate for the current screen. Do not call any tools.";

        /// <summary>
        /// Whether the given model accepts a <c>temperature</c> parameter. The gpt-5
        /// family only supports the default temperature, so we omit it for those models.
        /// </summary>
        public static bool SupportsTemperature(string model)
        {
            // A null or empty model name is treated as accepting temperature, so the field is
            // still sent when no model is configured.
            if (string.IsNullOrEmpty(model)) return true;
            // Prefix match, so every variant such as "gpt-5-mini" or "GPT-5o" counts as the gpt-5
            // family, but "gpt-4.5" does not.
            return !model.StartsWith("gpt-5", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The temperature to send for a model, or null when the model doesn't
        /// accept a custom temperature (see <see cref="SupportsTemperature"/>).
        /// </summary>
        public static float? TemperatureFor(string model, float requested)
        {
            if (!SupportsTemperature(model)) return null;
            return requested;
        }

        /// <summary>
        /// FNV-1a 64-bit hash of a string, returned as a fixed-width lowercase hex
        /// token, so a value can be identified in logs without storing the real
        /// string. <c>string.GetHashCode()</c> is not used because .NET randomises it
        /// per process, which would make the token change on every launch.
        /// </summary>
        public static string Fingerprint(string value)
        {
            // Null and empty both map to the fixed token "empty", so the two cannot be told apart
            // in logs.
            if (string.IsNullOrEmpty(value)) return "empty";
            unchecked
            {
                // FNV-1a 64-bit offset basis; the loop xors each UTF-16 code unit in, then
                // multiplies by the FNV prime, wrapping on overflow inside unchecked.
                ulong h = 14695981039346656037UL;
                foreach (char c in value)
                {
                    h ^= c;
                    h *= 1099511628211UL;
                }
                // "x16" pads to exactly 16 lowercase hex digits, so a hash with leading zero bits
                // still yields a fixed-width token.
                return h.ToString("x16");
            }
        }

        /// <summary>
        /// Whether the given model accepts a <c>reasoning</c> parameter. The gpt-5
        /// family does; other models are treated as not accepting the field.
        /// </summary>
        public static bool SupportsReasoning(string model)
        {
            // Mirror image of SupportsTemperature, except that a null or empty model here means
            // the field is left out.
            if (string.IsNullOrEmpty(model)) return false;
            return model.StartsWith("gpt-5", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The <c>reasoning.effort</c> string to send for a model, or null when the
        /// model doesn't accept the parameter or the effort is <see cref="OpenAIReasoningEffort.ProviderDefault"/>.
        /// </summary>
        public static string ReasoningEffortFor(string model, OpenAIReasoningEffort effort)
        {
            if (!SupportsReasoning(model)) return null;
            if (effort == OpenAIReasoningEffort.ProviderDefault) return null;
            // Relies on the enum member names matching the wire values once lowercased;
            // OpenAIReasoningEffort.High becomes "high".
            return effort.ToString().ToLowerInvariant();
        }

        /// <summary>
        /// Build the request JSON string for the /responses endpoint.
        /// <paramref name="model"/> is the deployment/model name to send.
        /// <paramref name="temperature"/> is omitted when null (models that don't
        /// accept a custom temperature, e.g. gpt-5 — see <see cref="SupportsTemperature"/>).
        /// <paramref name="maxTokens"/> is always sent.
        /// <paramref name="toolsJson"/> is an already-serialized JSON array
        /// (from <see cref="BuildToolDefinitionsJson"/>) or null/empty to omit tools.
        /// When <paramref name="inputIsRawJson"/> is false, <paramref name="input"/> is
        /// serialized as a scalar string (a single user message); when true it is
        /// spliced as raw JSON — used for function-output continuation requests whose
        /// input is an array of items.
        /// </summary>
        /// <param name="store">
        /// OpenAI Responses-API <c>store</c> flag. Default true so multi-turn
        /// <c>previous_response_id</c> continuity works.
        /// </param>
        /// <param name="reasoningEffort">
        /// Optional <c>reasoning.effort</c> value. Callers should pass
        /// <see cref="ReasoningEffortFor"/>'s output. The field is omitted entirely
        /// when null/empty.
        /// </param>
        public static string BuildRequestJson(string model, string instructions, string input,
                                              string previousResponseId, float? temperature, int maxTokens,
                                              string toolsJson = null, bool stream = false,
                                              bool inputIsRawJson = false, bool store = true,
                                              string reasoningEffort = null)
        {
            // The first two fields are written without a leading comma, and every later field
            // prepends its own comma, so optional fields can be skipped freely.
            var sb = new StringBuilder(512);
            sb.Append('{');
            AppendJsonString(sb, "model", model);
            sb.Append(',');
            AppendJsonString(sb, "instructions", instructions);
            if (inputIsRawJson)
            {
                sb.Append(",\"input\":");
                // Spliced in verbatim with no escaping or validation; the caller must pass a
                // well-formed JSON array, or the whole request body is malformed.
                sb.Append(input);
            }
            else
            {
                sb.Append(',');
                AppendJsonString(sb, "input", input);
            }
            // Explicit so the service-side default can't override the caller's choice.
            sb.Append($",\"store\":{(store ? "true" : "false")}");
            if (temperature.HasValue)
                sb.Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, ",\"temperature\":{0:F1}", temperature.Value));
            // Always sent, even when zero or negative; no range check is made here.
            sb.Append($",\"max_output_tokens\":{maxTokens}");
            if (!string.IsNullOrEmpty(reasoningEffort))
            {
                sb.Append(",\"reasoning\":{");
                AppendJsonString(sb, "effort", reasoningEffort);
                sb.Append('}');
            }
            if (!string.IsNullOrEmpty(previousResponseId))
            {
                sb.Append(',');
                AppendJsonString(sb, "previous_response_id", previousResponseId);
            }
            if (stream)
                sb.Append(",\"stream\":true");
            if (!string.IsNullOrEmpty(toolsJson))
            {
                sb.Append(",\"tools\":");
                // Like raw input, toolsJson is appended unescaped and must already be a JSON
                // array.
                sb.Append(toolsJson);
            }
            sb.Append('}');
            return sb.ToString();
        }

        /// <summary>
        /// Build the <c>input</c> array (as raw JSON) for a function‑output
        /// continuation request. Each output is threaded back as a
        /// <c>function_call_output</c> item keyed by the original call_id.
        ///
        /// Optionally appends a <paramref name="precedingAssistantLine"/> as an
        /// assistant message so the model sees what it said before calling the
        /// tools. Optionally appends a <paramref name="developerNote"/> as a
        /// developer‑role message, and finally a <paramref name="userMessage"/>.
        /// </summary>
        public static string BuildFunctionOutputsInput(
            List<(string callId, string output)> outputs,
            string userMessage = null,
            string precedingAssistantLine = null,
            string developerNote = null)
        {
            var sb = new StringBuilder();
            sb.Append('[');
            // The first flag tracks whether any item has been written, because each optional
            // section may be absent and the first item written must not get a leading comma.
            bool first = true;
            // A null outputs list is treated as empty; with every optional argument also empty the
            // result is "[]".
            if (outputs != null)
            {
                for (int i = 0; i < outputs.Count; i++)
                {
                    if (!first) sb.Append(',');
                    sb.Append("{\"type\":\"function_call_output\",\"call_id\":\"");
                    sb.Append(EscapeJson(outputs[i].callId));
                    sb.Append("\",\"output\":\"");
                    sb.Append(EscapeJson(outputs[i].output));
                    sb.Append("\"}");
                    first = false;
                }
            }
            // The order is fixed: outputs, then the assistant line, then the developer note, then
            // the user message, regardless of which ones are present.
            if (!string.IsNullOrEmpty(precedingAssistantLine))
            {
                if (!first) sb.Append(',');
                sb.Append("{\"type\":\"message\",\"role\":\"assistant\",\"content\":\"");
                sb.Append(EscapeJson(precedingAssistantLine));
                sb.Append("\"}");
                first = false;
            }
            if (!string.IsNullOrEmpty(developerNote))
            {
                if (!first) sb.Append(',');
                sb.Append("{\"type\":\"message\",\"role\":\"developer\",\"content\":\"");
                sb.Append(EscapeJson(developerNote));
                sb.Append("\"}");
                first = false;
            }
            if (!string.IsNullOrEmpty(userMessage))
            {
                if (!first) sb.Append(',');
                sb.Append("{\"type\":\"message\",\"role\":\"user\",\"content\":\"");
                sb.Append(EscapeJson(userMessage));
                // first is not updated here because the user message is always the last item.
                sb.Append("\"}");
            }
            sb.Append(']');
            return sb.ToString();
        }

        /// <summary>
        /// Build the <c>input</c> array (as raw JSON) for a <i>regenerate</i>
        /// request — a second pass after the UI context has already changed.
        ///
        /// Puts the original user text in its own user message and packages the
        /// executed tools as <c>function_call</c> + <c>function_call_output</c>
        /// items. The trailing <paramref name="developerMessage"/> carries the
        /// regen instruction.
        /// </summary>
        public static string BuildRegenInput(
            string userMessage,
            List<(string callId, string name, string arguments)> functionCalls,
            List<(string callId, string output)> functionOutputs,
            string developerMessage = null)
        {
            var sb = new StringBuilder();
            sb.Append('[');
            // Original user text.
            sb.Append("{\"type\":\"message\",\"role\":\"user\",\"content\":\"");
            // The user message is always written, even when null or empty, so the array never
            // starts with a comma; a null value becomes an empty content string.
            sb.Append(EscapeJson(userMessage));
            sb.Append("\"}");
            // Calls first, then their paired outputs —
            // the model needs to see the tool call before its result.
            if (functionCalls != null)
            {
                foreach (var fc in functionCalls)
                {
                    sb.Append(",{\"type\":\"function_call\",\"call_id\":\"");
                    sb.Append(EscapeJson(fc.callId));
                    sb.Append("\",\"name\":\"");
                    sb.Append(EscapeJson(fc.name));
                    sb.Append("\",\"arguments\":\"");
                    sb.Append(EscapeJson(fc.arguments));
                    sb.Append("\"}");
                }
            }
            // Outputs are matched to calls only by call_id; this method does not check that every
            // call has an output or that the two lists line up.
            if (functionOutputs != null)
            {
                foreach (var fo in functionOutputs)
                {
                    sb.Append(",{\"type\":\"function_call_output\",\"call_id\":\"");
                    sb.Append(EscapeJson(fo.callId));
                    sb.Append("\",\"output\":\"");
                    sb.Append(EscapeJson(fo.output));
                    sb.Append("\"}");
                }
            }
            if (!string.IsNullOrEmpty(developerMessage))
            {
                sb.Append(",{\"type\":\"message\",\"role\":\"developer\",\"content\":\"");
                sb.Append(EscapeJson(developerMessage));
                sb.Append("\"}");
            }
            sb.Append(']');
            return sb.ToString();
        }

        public static void AppendJsonString(StringBuilder sb, string key, string value)
        {
            sb.Append('"');
            sb.Append(key);
            sb.Append("\":\"");
            // The key is appended without escaping, so callers must pass keys that need none; a
            // null value is written as an empty string, not as JSON null.
            sb.Append(EscapeJson(value ?? ""));
            sb.Append('"');
        }

        /// <summary>
        /// Escape a string for embedding in a JSON value: backslash, quote
        /// and control characters. Order matters — backslash must be escaped
        /// first or downstream replacements would double‑escape.
        /// </summary>
        public static string EscapeJson(string s)
        {
            // Only backslash, quote, \n, \r and \t are escaped; other control characters below
            // 0x20 pass through unchanged.
            if (string.IsNullOrEmpty(s)) return "";
            // Backslash goes first; if quotes were escaped first, the backslash that escape adds
            // would be doubled, so a quote would become \\\" instead of \".
            return s
                .Replace("\\", "\\\\")
                .Replace("\"", "\\\"")
                .Replace("\n", "\\n")
                .Replace("\r", "\\r")
                .Replace("\t", "\\t");
        }

        /// <summary>
        /// Extract the key output fields from an OpenAI Responses‑API JSON
        /// response: the response id, the agent's text and any function calls.
        /// </summary>
        public static ResponseResult ParseResponse(string json)
        {
            var result = new ResponseResult();
            // Takes the first "id" anywhere in the payload, within the first 1000 characters,
            // which in a Responses reply is expected to be the top-level response id.
            result.ResponseId = ExtractJsonFieldValue(json, "\"id\"");
            result.Text = ExtractOutputText(json);

            // Scan every "function_call" occurrence; only those that are the value
            // of a nearby "type" key count as calls.
            int callSearchFrom = 0;
            while (true)
            {
                // Ordinal-free IndexOf(string) is culture-sensitive; the needle is plain ASCII so
                // it behaves as expected here.
                int callFuncIdx = json.IndexOf("\"function_call\"", callSearchFrom);
                if (callFuncIdx < 0) break;

                // Searches backwards from the match; within 50 characters it is treated as the
                // type value. Further away the match is taken as mere text, such as inside a
                // message.
                int typeIdx = json.LastIndexOf("\"type\"", callFuncIdx);
                if (typeIdx < 0 || callFuncIdx - typeIdx > 50)
                {
                    // Advancing by one is enough to step past this match and avoid looping on it
                    // forever.
                    callSearchFrom = callFuncIdx + 1;
                    continue;
                }

                // CallId and arguments may come back null when their keys are missing or more than
                // 1000 characters past the match; only a missing name drops the call.
                string callId = ExtractJsonFieldValue(json, "\"call_id\"", afterIndex: callFuncIdx);
                // Query from the function_call occurrence so the "name" field
                // can't be picked up from an earlier occurrence in the document.
                string name = ExtractJsonFieldValue(json, "\"name\"", afterIndex: callFuncIdx);
                string args = ExtractJsonFieldValue(json, "\"arguments\"", afterIndex: callFuncIdx);
                if (name != null)
                {
                    result.ToolCalls.Add(new ToolCall
                    {
                        CallId = callId,
                        Name = name,
                        Arguments = args
                    });
                }
                // Skipping the whole needle keeps the next search from matching inside this
                // occurrence again.
                callSearchFrom = callFuncIdx + "\"function_call\"".Length;
            }

            return result;
        }

        /// <summary>
        /// Build a diagnostic string for a tool-call list so the conversation log
        /// shows which actions were chosen.
        ///
        /// Format per call: <c>[Action: name(arguments)]</c>. The trailing
        /// parenthetical is omitted when the args JSON is empty or <c>{}</c>.
        /// Multiple calls are joined with a comma + space, e.g.
        /// <c>"[Action: open_pain_popup({"area":"back"}), close_settings]"</c>.
        /// Returns null when there are no tool calls so callers can cleanly skip
        /// the insertion.
        /// </summary>
        public static string FormatToolCallTags(List<ToolCall> toolCalls)
        {
            if (toolCalls == null || toolCalls.Count == 0) return null;
            var sb = new StringBuilder();
            foreach (var fc in toolCalls)
            {
                // Separator goes before every entry except the first, giving "[Action: a],
                // [Action: b]".
                if (sb.Length > 0) sb.Append(", ");
                sb.Append("[Action: ").Append(fc.Name);
                // An arguments string of "{ }" or one with whitespace is not treated as empty and
                // is still shown in parentheses.
                if (!string.IsNullOrEmpty(fc.Arguments) && fc.Arguments != "{}")
                    sb.Append('(').Append(fc.Arguments).Append(')');
                sb.Append(']');
            }
            return sb.ToString();
        }

        // ─── Private response‑parsing helpers ─────────────────────────────────

        private static string ExtractOutputText(string json)
        {
            // Find the FIRST output_text block. The Responses API puts model text
            // under output[].content[].text where content[].type == "output_text".
            int idx = json.IndexOf("\"output_text\"");
            if (idx < 0) return null;
            // The "text" key is searched from the output_text marker onward, so a "text" earlier
            // in the payload cannot be picked up; the 1000-character window still applies.
            return ExtractJsonFieldValue(json, "\"text\"", afterIndex: idx);
        }

        /// <summary>
        /// Locate <paramref name="fieldKey"/> (a JSON map key including quotes, e.g.
        /// <c>"name"</c>) and return its string value, or null if absent.
        /// If <paramref name="afterIndex"/> is given, the search begins there;
        /// any JSON-escaped values (<c>\n", \", \\</c>, etc.) are unescaped.
        /// </summary>
        private static string ExtractJsonFieldValue(string json, string fieldKey, int afterIndex = 0)
        {
            // Culture-sensitive IndexOf; the keys passed in are plain quoted ASCII, so matching
            // stays literal in practice.
            int idx = json.IndexOf(fieldKey, afterIndex);
            if (idx < 0) return null;

            // Don't skip forward more than a reasonable window to the value; that
            // would indicate we found a key that isn't adjacent to the opened brace.
            if (idx - afterIndex > 1000) return null;

            int i = idx + fieldKey.Length;
            // Skip colon + whitespace
            while (i < json.Length && (json[i] == ':' || json[i] == ' ' || json[i] == '\n' || json[i] == '\r'))
                i++;
            // Only string values are read; a number, bool, null or object value returns null.
            if (i >= json.Length || json[i] != '"') return null;
            i++;

            var sb = new StringBuilder();
            // When the closing quote is never found, the rest of the payload is returned instead
            // of null.
            for (int j = i; j < json.Length; j++)
            {
                if (json[j] == '\\' && j + 1 < json.Length)
                {
                    j++;
                    switch (json[j])
                    {
                        case 'n': sb.Append('\n'); break;
                        case 'r': sb.Append('\r'); break;
                        case 't': sb.Append('\t'); break;
                        case '"': sb.Append('"'); break;
                        case '\\': sb.Append('\\'); break;
                        case 'u':
                            // Minimal \u0041-style unescape.
                            if (j + 4 < json.Length &&
                                int.TryParse(json.Substring(j + 1, 4),
                                             System.Globalization.NumberStyles.HexNumber,
                                             System.Globalization.CultureInfo.InvariantCulture,
                                             out int cp))
                            {
                                sb.Append((char)cp);
                                j += 4;
                            }
                            else
                            {
                                sb.Append('\\').Append('u');
                            }
                            break;
                        // Escapes such as \/ and \b are kept with their backslash rather than
                        // decoded.
                        default: sb.Append('\\').Append(json[j]); break;
                    }
                    continue;
                }
                if (json[j] == '"') break;
                sb.Append(json[j]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// OpenAI tool-calling schemas, keyed by action key. Actions without an
        /// entry fall back to SchemaNoParams. PainPopup uses a custom schema with
        /// an optional area param.
        /// </summary>
        private static readonly Dictionary<string, string> ToolParameterSchemas = new Dictionary<string, string>
        {
            // ─── Progressive disclosure ──────────────────────────────────────────────
            ["open_pain_popup"] = "{\"type\":\"object\",\"properties\":{\"area\":{\"type\":\"string\",\"description\":\"Body part. Only include if the user mentioned a specific area.\"}}}",
            ["set_pain_level"] = SingleParam("level", "integer", "Pain level 1-10"),
            ["set_pain_area"] = SingleParam("area", "string", "Body area (e.g. lower back, left knee)"),
            ["change_voice"] = SingleParam("voice", "string", "Female or Male"),
            // Turns the AI assistant features on or off.
            ["set_ai_features_enabled"] = SingleParam("enabled", "boolean", "true to enable AI features, false to disable them entirely"),
            ["change_stance"] = SingleParam("stance", "string", "1 (Standing) or 2 (Sitting)"),
            ["change_arms"] = SingleParam("side", "string", "Left, Both, or Right"),
            ["change_rom_left"] = SingleParam("rom", "string", "Full or Limited"),
            ["change_rom_right"] = SingleParam("rom", "string", "Full or Limited"),
            ["change_language"] = SingleParam("language", "string", "English or French"),
            ["change_name"] = SingleParam("name", "string", "The new name"),
            ["clear_pain"] = SingleParam("area", "string", "Body area being cleared (e.g. left shoulder, knee)"),
            ["record_pain"] = "{\"type\":\"object\",\"properties\":{\"pain_level\":{\"type\":\"integer\",\"description\":\"Pain level 1-10.\"},\"area\":{\"type\":\"string\",\"description\":\"Body part (e.g. lower back, left knee). Defaults to General.\"}},\"required\":[\"pain_level\"]}",
            // Session memory — the three slots.
            ["set_short_term_memory"] = "{\"type\":\"object\",\"properties\":{\"slot\":{\"type\":\"string\",\"enum\":[\"A\",\"B\",\"C\"],\"description\":\"Which session-memory slot to write (A, B, or C).\"},\"text\":{\"type\":\"string\",\"description\":\"The memory to store. Send an empty string to clear the slot.\"}},\"required\":[\"slot\",\"text\"]}",
            // Persistent memory — the five long-term slots.
            ["set_long_term_memory"] = "{\"type\":\"object\",\"properties\":{\"slot\":{\"type\":\"string\",\"enum\":[\"1\",\"2\",\"3\",\"4\",\"5\"],\"description\":\"Which persistent-memory slot to write (1-5).\"},\"text\":{\"type\":\"string\",\"description\":\"The memory to store. Send an empty string to clear the slot.\"}},\"required\":[\"slot\",\"text\"]}",

            // ─── Pause menu / audio ──────────────────────────────────────────────
            ["pause_menu_game_volume"] = SingleParam("volume", "integer", "Volume level 0-100"),
            ["pause_menu_system_volume"] = SingleParam("volume", "integer", "Volume level 0-100"),

            // ─── Gameplay ────────────────────────────────────────────────────────
            ["set_rpe_rating"] = SingleParam("rating", "integer", "1=Very Easy, 2=Easy, 3=Just Right, 4=Hard, 5=Very Hard"),
            ["change_duration"] = SingleParam("minutes", "integer", "Duration from the allowed values"),
            ["change_difficulty"] = SingleParam("level", "integer", "Difficulty from the unlocked levels"),
            ["go_sleep_for_time"] = SingleParam("minutes", "integer", "Minutes to rest (1-30, default 5)"),

            // ─── Questionnaire flow ──────────────────────────────────────────────
            ["select_questionnaire_answer"] = SingleParam("option", "integer", "The chosen option number (1-4) for the current question"),

            // ─── Self-service reads ──────────────────────────────────────────────
            ["fetch_activity_info"] = Enumerated(
                "activity",
                AIScreenContext.ActivityKeys.Values.Distinct().ToList(),
                "The activity the user is asking about. Map a casual name to its key (e.g. cycling = tour_de_france, the memory game = explore_the_temple)"),

            // ─── Home-screen navigation ─────────────────────────────────────────
            ["open_home_screen"] = Enumerated(
                "destination",
                UI.HomeScreen.Panels.HomeRouteNames.Keys,
                "Which place on the home screen to open"),

            // ─── Session-bound reads (the participant's own numbers) ────────────
            ["fetch_movement_info"] = SingleParam("movement", "string", "The movement the user named, in their own words (e.g. squats, knee raises, weight shifts)"),
            ["fetch_day_info"] = SingleParam("date", "string", "The day the user named, as YYYY-MM-DD. Work it out from today's date in USER_PROFILE"),
            ["fetch_month_info"] = SingleParam("month", "string", "The month the user named, as YYYY-MM. Work it out from today's date in USER_PROFILE"),
            ["fetch_progress_info"] = Enumerated(
                "topic",
                UI.HomeScreen.Panels.HomeProgressReport.TopicKeys,
                "Which part of the user's record to look up. Use all when the question spans more than one"),

            // ─── Terms & conditions panel actions ───────────────────────────────
            ["scroll_terms"] = SingleParam("target", "string", "top, bottom, up, down, or a section id"),
            ["read_terms_section"] = SingleParam("section", "string", "The section id to read aloud"),
        };

        /// <summary>
        /// Also the fallback for any action key missing from ToolParameterSchemas, so a new
        /// parameterised action silently gets no parameters until it is added there.
        /// </summary>
        private static readonly string SchemaNoParams = "{\"type\":\"object\",\"properties\":{}}";

        public static List<(string actionKey, string description)> ResolveToolDescriptions(List<AIAgentCapability> capabilities, Dictionary<string, string> promptDescriptions = null)
        {
            // Throws on a null capabilities list; the output order matches the input order.
            var result = new List<(string, string)>(capabilities.Count);
            foreach (var cap in capabilities)
            {
                string description = ComposeToolDescription(
                    AIAgentPromptCropper.ResolveActionDescription(promptDescriptions, cap.ActionKey),
                    cap.AIHint,
                    cap.ActionKey);
                // A context-changing tool dismisses the current screen, so any spoken
                // response accompanying it reads wrong. Explicitly tell the model not
                // to speak on this turn.
                if (cap.ContextChanging)
                    description += " When calling this tool, do not include a spoken response.";
                result.Add((cap.ActionKey, description));
            }
            return result;
        }

        /// <summary>
        /// Compose a capability description from two optional inputs: the prompt's
        /// action description and the live action's <c>AIHint</c>. The hint is
        /// suffixed so the model sees one combined description per tool.
        /// Falls back to the action key when both inputs are empty.
        /// </summary>
        public static string ComposeToolDescription(string promptDescription, string liveHint, string actionKey)
        {
            bool hasPrompt = !string.IsNullOrWhiteSpace(promptDescription);
            bool hasHint = !string.IsNullOrWhiteSpace(liveHint);
            if (hasPrompt && hasHint)
                return promptDescription.TrimEnd() + " " + liveHint.Trim();
            if (hasPrompt) return promptDescription;
            if (hasHint) return liveHint;
            return actionKey;
        }

        /// <summary>
        /// Build a JSON schema for a tool that takes a single required parameter.
        /// Separates the parameter name, type, and description.
        /// </summary>
        private static string SingleParam(string name, string type, string description)
        {
            // Name, type and description are concatenated without escaping, so none may contain
            // quotes or backslashes.
            return "{\"type\":\"object\",\"properties\":{\"" + name + "\":{\"type\":\"" + type + "\",\"description\":\"" + description + "\"}},\"required\":[\"" + name + "\"]}";
        }

        /// <summary>
        /// Build a JSON schema for a tool that takes a single required string
        /// parameter restricted to the given values.
        /// </summary>
        private static string Enumerated(string name, IReadOnlyList<string> values, string description)
        {
            var sb = new StringBuilder();
            foreach (string value in values)
            {
                if (sb.Length > 0) sb.Append(',');
                // Values are not escaped; the key collections must hold plain identifiers. An
                // empty collection yields "enum":[], which leaves no valid choice.
                sb.Append('"').Append(value).Append('"');
            }
            return "{\"type\":\"object\",\"properties\":{\"" + name + "\":{\"type\":\"string\"," +
                   $"\"enum\":[{sb}],\"description\":\"{description}\"}}}}," +
                   "\"required\":[\"" + name + "\"]}";
        }

        // Returns the JSON schema for an action's tool parameters.
        // Parameterless actions use the shared SchemaNoParams value.
        private static string GetToolParameterSchema(string actionKey)
        {
            // Throws on a null action key, since Dictionary lookups reject null.
            return ToolParameterSchemas.TryGetValue(actionKey, out string schema) ? schema : SchemaNoParams;
        }

        /// <summary>
        /// Produce the Gemini <c>parameters</c> schema for an action. Gemini's
        /// function-declaration spec uses UPPERCASE <c>type</c> values
        /// (<c>"OBJECT"</c>, <c>"STRING"</c>, <c>"INTEGER"</c>, <c>"BOOLEAN"</c>) —
        /// unlike OpenAI's lowercase JSON Schema. Derived as a transform of the
        /// canonical lowercase <see cref="ToolParameterSchemas"/> entries rather than
        /// duplicating them, so the two providers can never drift.
        /// Parameterless actions map to <c>{"type":"OBJECT","properties":{}}</c>.
        /// </summary>
        private static string GetToolParameterSchemaGemini(string actionKey)
        {
            // Plain text replacement matches only the exact `"type":"x"` form with no spaces;
            // schemas must keep that compact layout, or their types stay lowercase for Gemini.
            return GetToolParameterSchema(actionKey)
                .Replace("\"type\":\"object\"", "\"type\":\"OBJECT\"")
                .Replace("\"type\":\"string\"", "\"type\":\"STRING\"")
                .Replace("\"type\":\"integer\"", "\"type\":\"INTEGER\"")
                .Replace("\"type\":\"boolean\"", "\"type\":\"BOOLEAN\"");
        }

        // ─── Token-usage parsing ───────────────────────────────────────────

        /// <summary>
        /// Parse a <c>usage</c> block from a Responses-API JSON payload. Returns
        /// true and populates <paramref name="usage"/> when the response contains
        /// one; false (and a zero <paramref name="usage"/>) otherwise. Missing
        /// <c>cached_tokens</c> defaults to 0.
        /// </summary>
        public static bool TryExtractUsage(string json, out TokenUsage usage)
        {
            // default zeroes all three counts, so a false return always leaves a zeroed struct.
            usage = default;
            if (string.IsNullOrEmpty(json)) return false;

            // The first "usage" key holding an object is used, wherever it is nested.
            string usageObj = ExtractJsonObject(json, "usage");
            if (usageObj == null) return false;

            usage.InputTokens = ExtractJsonInt(usageObj, "input_tokens", 0);
            // Searched inside the usage object at any depth, so the nested
            // input_tokens_details.cached_tokens is found.
            usage.CachedInputTokens = ExtractJsonInt(usageObj, "cached_tokens", 0);
            usage.OutputTokens = ExtractJsonInt(usageObj, "output_tokens", 0);
            return true;
        }

        /// <summary>
        /// Scan for a <c>"key":{...}</c> and return the brace-balanced object
        /// substring. Every quoted string is walked as a whole, so a key-like text
        /// inside a string value is never mistaken for the key.
        /// Returns null if the key isn't present or isn't followed by an object.
        /// </summary>
        private static string ExtractJsonObject(string json, string key)
        {
            for (int i = 0; i < json.Length; i++)
            {
                if (json[i] != '"') continue;

                // Walk to the closing quote of this string.
                int nameStart = i + 1;
                int nameEnd = nameStart;
                while (nameEnd < json.Length && json[nameEnd] != '"')
                    nameEnd += json[nameEnd] == '\\' ? 2 : 1;
                // An unterminated string means the rest of the payload cannot be scanned reliably,
                // so the search gives up.
                if (nameEnd >= json.Length) return null;
                i = nameEnd; // for-loop's i++ then steps past the closing quote

                // The key is compared against the raw text between quotes, so a key written with
                // escape sequences will not match.
                if (nameEnd - nameStart != key.Length ||
                    string.CompareOrdinal(json, nameStart, key, 0, key.Length) != 0)
                    continue; // a string, but not the key we're after

                int colon = SkipWhitespace(json, nameEnd + 1);
                if (colon >= json.Length || json[colon] != ':') continue;

                int objStart = SkipWhitespace(json, colon + 1);
                if (objStart < json.Length && json[objStart] == '{')
                    return ExtractBracedObject(json, objStart);
                // Not an object here (e.g. a string value) — keep scanning on.
            }
            return null;
        }

        /// <summary>
        /// Return the <c>{...}</c> object substring starting at
        /// <paramref name="start"/>. Counts nesting depth and skips over string
        /// contents so an embedded <c>{</c>/<c>}</c> doesn't fool the depth counter.
        /// Returns null on unterminated JSON.
        /// </summary>
        private static string ExtractBracedObject(string json, int start)
        {
            int depth = 0;
            bool inString = false;
            for (int i = start; i < json.Length; i++)
            {
                char c = json[i];
                if (inString)
                {
                    // Skipping the character after a backslash keeps an escaped quote inside a
                    // string from ending it.
                    if (c == '\\') i++;
                    else if (c == '"') inString = false;
                    continue;
                }

                if (c == '"') inString = true;
                else if (c == '{') depth++;
                else if (c == '}' && --depth == 0)
                    return json.Substring(start, i - start + 1);
            }
            return null;
        }

        private static int SkipWhitespace(string json, int pos)
        {
            while (pos < json.Length && char.IsWhiteSpace(json[pos])) pos++;
            return pos;
        }

        /// <summary>Read an unsigned-integer right after <paramref name="key"/>'s colon. Returns <paramref name="fallback"/> when missing or non-numeric.</summary>
        private static int ExtractJsonInt(string json, string key, int fallback)
        {
            string needle = "\"" + key + "\":";
            // Takes the first match at any depth, and needs the colon right after the closing
            // quote with no space between.
            int start = json.IndexOf(needle, StringComparison.Ordinal);
            if (start < 0) return fallback;
            int pos = start + needle.Length;
            while (pos < json.Length && char.IsWhiteSpace(json[pos])) pos++;
            var digits = new StringBuilder();
            for (int i = pos; i < json.Length; i++)
            {
                char c = json[i];
                // A negative or decimal number stops at the first non-digit; "-5" gives the
                // fallback and "3.9" gives 3.
                if (c < '0' || c > '9') break;
                digits.Append(c);
            }
            // Values past int.MaxValue fail TryParse and also return the fallback.
            return digits.Length > 0 && int.TryParse(digits.ToString(), out int v) ? v : fallback;
        }

        /// <summary>
        /// Extract the primary parameter value from a tool call's arguments JSON.
        /// Prefers an explicit "value" field; returns the whole object for
        /// multi-property calls; otherwise falls back to the first property value.
        /// Returns an empty string for empty/no-parameter calls.
        /// </summary>
        public static string ExtractToolParameter(string argumentsJson)
        {
            if (string.IsNullOrEmpty(argumentsJson)) return "";
            string trimmed = argumentsJson.Trim();
            // Anything shorter than three characters cannot hold a property such as {"a":1}, so it
            // is treated as having no parameters.
            if (trimmed.Length < 3 || trimmed == "{}") return "";

            // Try "value" field first
            string valueMatch = ExtractStringField(trimmed, "value");
            if (valueMatch != null)
                return valueMatch;

            // record_pain has no "value" field (its params are pain_level + area), so
            // returning "" above would log an empty tag and lose the level. Keep the
            // whole object for multi-parameter calls so the transcript tag survives.
            if (HasMultipleProperties(trimmed))
                return trimmed;

            // Fall back to first property value (works for single-property calls).
            return ExtractFirstPropertyValue(trimmed) ?? "";
        }

        /// <summary>
        /// Extracts a string field value from JSON, taking the character after each
        /// backslash literally. Returns null when the field or its closing quote is missing.
        /// </summary>
        private static string ExtractStringField(string json, string key)
        {
            string search = "\"" + key + "\":\"";
            int idx = json.IndexOf(search, StringComparison.Ordinal);
            if (idx < 0) return null;
            int start = idx + search.Length;

            var sb = new StringBuilder();
            for (int i = start; i < json.Length; i++)
            {
                if (json[i] == '\\' && i + 1 < json.Length)
                {
                    // JSON escape: consume the escaped char
                    sb.Append(json[i + 1]);
                    i++;
                    continue;
                }
                if (json[i] == '"') return sb.ToString();
                sb.Append(json[i]);
            }
            return null;
        }

        /// <summary>
        /// Returns true if the JSON object contains more than one top-level key.
        /// </summary>
        private static bool HasMultipleProperties(string json)
        {
            // Count top-level commas — rough heuristic for "multiple properties"
            int depth = 0;
            bool inStr = false;
            for (int i = 0; i < json.Length; i++)
            {
                char c = json[i];
                // Only when inside a string; the escaped character is skipped so \" doesn't toggle
                // inStr.
                if (c == '\\' && inStr) { i++; continue; }
                if (c == '"') { inStr = !inStr; continue; }
                if (inStr) continue;
                if (c == '{' || c == '[') depth++;
                else if (c == '}' || c == ']') depth--;
                else if (c == ',' && depth == 1) return true;
            }
            return false;
        }

        /// <summary>
        /// Extracts the value of the first JSON property, unquoting strings and
        /// taking the character after each backslash literally.
        /// </summary>
        private static string ExtractFirstPropertyValue(string json)
        {
            int depth = 0;
            bool inStr = false;
            int colonIdx = -1;

            for (int i = 0; i < json.Length; i++)
            {
                char c = json[i];
                if (c == '\\' && inStr) { i++; continue; }
                if (c == '"') { inStr = !inStr; continue; }
                if (inStr) continue;
                if (c == '{' || c == '[') depth++;
                else if (c == '}' || c == ']') depth--;
                else if (c == ':' && depth == 1) { colonIdx = i; break; }
            }
            if (colonIdx < 0) return null;

            int valStart = colonIdx + 1;
            while (valStart < json.Length && char.IsWhiteSpace(json[valStart])) valStart++;
            if (valStart >= json.Length) return null;

            if (json[valStart] == '"')
            {
                var sb = new StringBuilder();
                valStart++; // skip opening quote
                for (int i = valStart; i < json.Length; i++)
                {
                    if (json[i] == '\\' && i + 1 < json.Length)
                    {
                        // Same literal escape handling as ExtractStringField: \n yields 'n', not a
                        // newline.
                        sb.Append(json[i + 1]); i++;
                        continue;
                    }
                    if (json[i] == '"') break;
                    sb.Append(json[i]);
                }
                return sb.ToString();
            }

            // Non-string value — take up to next comma or closing brace
            var valueText = new StringBuilder();
            for (int i = valStart; i < json.Length; i++)
            {
                char c = json[i];
                // A nested object or array value is cut at its first comma or closing bracket, so
                // only a fragment comes back.
                if (c == ',' || c == '}' || c == ']') break;
                valueText.Append(c);
            }
            return valueText.ToString().Trim();
        }

        public class ResponseResult
        {
            public string ResponseId;
            public string Text;
            /// <summary>
            /// Never null, so HasToolCalls can read Count with no null check.
            /// </summary>
            public List<ToolCall> ToolCalls = new List<ToolCall>();
            public bool HasText => !string.IsNullOrWhiteSpace(Text);
            public bool HasToolCalls => ToolCalls.Count > 0;
        }

        public class ToolCall
        {
            public string CallId;
            public string Name;
            public string Arguments;
        }

        /// <summary>Per-request token counts read from a Responses-API <c>usage</c> block.</summary>
        public struct TokenUsage
        {
            public int InputTokens;
            public int CachedInputTokens;
            public int OutputTokens;
        }

        /// <summary>
        /// Tool-definition JSON dialect; see <see cref="BuildToolDefinitionsJson"/>.
        /// </summary>
        public enum ToolJsonFormat
        {
            OpenAI,
            Gemini,
            AzureAssistants
        }

        /// <summary>
        /// Build a JSON array of tool definitions for the request.
        /// <paramref name="format"/> selects the wire shape:
        /// <list type="bullet">
        ///   <item><b>OpenAI</b> — Responses API flat:
        ///   <c>[{"type":"function","name":"...","description":"...","parameters":{...}}]</c></item>
        ///   <item><b>Gemini</b> — Gemini API flat (no <c>type</c> wrapper, UPPERCASE
        ///   schema types): <c>[{"name":"...","description":"...","parameters":{...}}]</c></item>
        ///   <item><b>AzureAssistants</b> — Chat Completions tools:
        ///   <c>[{"type":"function","function":{"name":"...","description":"...","parameters":{...}}}]</c></item>
        /// </list>
        /// </summary>
        public static string BuildToolDefinitionsJson(
            IReadOnlyList<(string actionKey, string description)> tools,
            ToolJsonFormat format)
        {
            if (tools == null || tools.Count == 0) return null;
            var sb = new StringBuilder(256);
            sb.Append('[');
            for (int i = 0; i < tools.Count; i++)
            {
                if (i > 0) sb.Append(',');
                var (actionKey, description) = tools[i];
                string escName = EscapeJson(actionKey);
                string escDesc = EscapeJson(description);
                // Only Gemini gets the uppercase-type transform; both other formats share the
                // lowercase schema.
                string paramSchema = format == ToolJsonFormat.Gemini
                    ? GetToolParameterSchemaGemini(actionKey)
                    : GetToolParameterSchema(actionKey);
                switch (format)
                {
                    case ToolJsonFormat.OpenAI:
                        sb.Append("{\"type\":\"function\",\"name\":\"");
                        sb.Append(escName);
                        sb.Append("\",\"description\":\"");
                        sb.Append(escDesc);
                        sb.Append("\",\"parameters\":");
                        sb.Append(paramSchema);
                        sb.Append('}');
                        break;
                    case ToolJsonFormat.Gemini:
                        // Gemini function declaration: no "type":"function" wrapper —
                        // name/description/parameters are top-level, types UPPERCASE.
                        sb.Append("{\"name\":\"");
                        sb.Append(escName);
                        sb.Append("\",\"description\":\"");
                        sb.Append(escDesc);
                        sb.Append("\",\"parameters\":");
                        sb.Append(paramSchema);
                        sb.Append('}');
                        break;
                    case ToolJsonFormat.AzureAssistants:
                        sb.Append("{\"type\":\"function\",\"function\":{\"name\":\"");
                        sb.Append(escName);
                        sb.Append("\",\"description\":\"");
                        sb.Append(escDesc);
                        sb.Append("\",\"parameters\":");
                        sb.Append(paramSchema);
                        sb.Append("}}");
                        break;
                }
            }
            sb.Append(']');
            return sb.ToString();
        }
    }
}
