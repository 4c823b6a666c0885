// Stand-in for the AI and speech services that the game's agent calls (outside servers that can't be had here).
// Written from the game's clients (005_Activity/src/AIAgent: AIAgentAzureOpenAI, AIAgentOpenAI, AIAgentElevenLabs),
// not from the real services. It listens on loopback only and answers, in each protocol's own shape:
//     POST <Azure_Token_Uri>/<tenant>/oauth2/v2.0/token            the client-credentials token
//     <Azure_AgentsEndpoint>/threads[/<id>/messages|/runs[/<id>[/submit_tool_outputs]]]   the agents service
//     POST <OpenAI_Uri>/responses                                   the Responses API, plain or streamed
//     POST <ElevenLabs_TTS_Uri>/<voice>?output_format=pcm_<rate>    text to speech: silence as long as the text
// No model runs: the reply repeats the user's last words. When those words begin with the name of a tool that the
// request offers, followed by its JSON arguments, the answer asks for that tool call instead; once the tool's output
// comes back, the reply states it. A missing key or token is refused, as the services refuse it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

namespace AIService
{
    public sealed class StandInAIService : IDisposable
    {
        private sealed class Run
        {
            public string Id, ThreadId, AssistantId, Status;
            public JsonArray ToolCalls;
            public long CreatedAt;
        }

        private readonly HttpListener _listener = new HttpListener();
        private readonly HashSet<string> _tokens = new HashSet<string>();
        private readonly Dictionary<string, List<JsonObject>> _threads = new Dictionary<string, List<JsonObject>>();
        private readonly Dictionary<string, Run> _runs = new Dictionary<string, Run>();
        private readonly HashSet<string> _responses = new HashSet<string>();
        private readonly Dictionary<string, string> _callNames = new Dictionary<string, string>();
        private Thread _thread;
        private int _next;

        public int Port { get; }

        /// <summary>The base address to give the agent's settings.</summary>
        public string Url => $"http://localhost:{Port}/";

        public StandInAIService(int port)
        {
            Port = port;
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Prefixes.Add($"http://localhost:{port}/");
        }

        public StandInAIService Start()
        {
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true, Name = "StandInAIService" };
            _thread.Start();
            return this;
        }

        public void Dispose()
        {
            if (_listener.IsListening) _listener.Stop();
            _listener.Close();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                string body;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                var path = request.Url.AbsolutePath.TrimEnd('/');
                var post = request.HttpMethod == "POST";
                (int status, string type, byte[] bytes) answer;
                lock (this)
                    answer = post && path.EndsWith("/oauth2/v2.0/token") ? Token(path, body)
                        : path.Contains("/threads") ? Agents(request, path, post, body)
                        : post && path.EndsWith("/responses") ? Responses(request, body)
                        : post && path.Contains("/text-to-speech/") ? Speech(request, path, body)
                        : Json(404, Error("not_found", "No such operation: " + request.HttpMethod + " " + path));
                response.StatusCode = answer.status;
                response.ContentType = answer.type;
                response.ContentLength64 = answer.bytes.Length;
                response.OutputStream.Write(answer.bytes, 0, answer.bytes.Length);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("StandInAIService: " + e);
                response.StatusCode = 500;
            }
            finally
            {
                response.Close();
            }
        }

        // -------------------- the turn, shared by every protocol --------------------

        /// <summary>The tool call that the user's words ask for: an offered tool's name, then its JSON arguments.</summary>
        private static (string name, string arguments)? ToolCallIn(string words, IEnumerable<string> offered)
        {
            foreach (var name in offered.OrderByDescending(n => n.Length))
            {
                if (!words.StartsWith(name, StringComparison.Ordinal)) continue;
                var arguments = words.Substring(name.Length).Trim();
                try { if (JsonNode.Parse(arguments) is JsonObject) return (name, arguments); }
                catch (JsonException) { }
            }
            return null;
        }

        private static string Repeat(string words) => "You said: " + words;

        private static string State(IEnumerable<(string name, string output)> outputs) =>
            string.Join(" ", outputs.Select(o => $"{o.name}: {o.output}"));

        private string NewId(string prefix) => $"{prefix}_{++_next:D6}";

        private static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        // -------------------- Azure: the client-credentials token --------------------

        private (int, string, byte[]) Token(string path, string body)
        {
            var form = body.Split('&', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=', 2))
                .ToDictionary(p => WebUtility.UrlDecode(p[0]), p => p.Length > 1 ? WebUtility.UrlDecode(p[1]) : "");
            string Field(string key) => form.TryGetValue(key, out var v) ? v : "";
            var tenant = path.Substring(0, path.Length - "/oauth2/v2.0/token".Length).Trim('/');
            if (tenant.Length == 0)
                return Json(400, new JsonObject { ["error"] = "invalid_request", ["error_description"] = "No tenant was given." });
            if (Field("grant_type") != "client_credentials")
                return Json(400, new JsonObject { ["error"] = "unsupported_grant_type", ["error_description"] = "Only client_credentials is granted." });
            // Any non-empty client id and secret are accepted here. Microsoft's identity platform
            // grants a token only for credentials that match a registered application.
            if (Field("client_id").Length == 0 || Field("client_secret").Length == 0)
                return Json(401, new JsonObject { ["error"] = "invalid_client", ["error_description"] = "A client id and client secret are required." });
            var token = NewId("token") + Guid.NewGuid().ToString("N");
            // A token issued here stays valid for as long as the process runs, whatever the
            // expires_in in the answer says. A token from Azure stops working once it expires.
            _tokens.Add(token);
            return Json(200, new JsonObject { ["token_type"] = "Bearer", ["expires_in"] = 3599, ["ext_expires_in"] = 3599, ["access_token"] = token });
        }

        // -------------------- Azure: the agents service (threads, messages, runs) --------------------

        private (int, string, byte[]) Agents(HttpListenerRequest request, string path, bool post, string body)
        {
            var auth = request.Headers["Authorization"] ?? "";
            if (!auth.StartsWith("Bearer ") || !_tokens.Contains(auth.Substring(7)))
                return Json(401, Error("unauthorized", "A valid bearer token is required."));
            var parts = path.Substring(path.IndexOf("/threads", StringComparison.Ordinal)).Split('/', StringSplitOptions.RemoveEmptyEntries);
            JsonObject json;
            try { json = body.Length > 0 ? JsonNode.Parse(body) as JsonObject : null; }
            catch (JsonException) { return Json(400, Error("invalid_request", "The body is not JSON.")); }

            if (parts.Length == 1 && post)
            {
                var id = NewId("thread");
                _threads[id] = new List<JsonObject>();
                return Json(200, new JsonObject { ["id"] = id, ["object"] = "thread", ["created_at"] = Now, ["metadata"] = new JsonObject() });
            }
            if (parts.Length < 3 || !_threads.TryGetValue(parts[1], out var messages))
                return Json(404, Error("not_found", "No such thread."));
            var threadId = parts[1];

            if (parts[2] == "messages" && parts.Length == 3)
            {
                if (!post)
                {
                    var limit = int.TryParse(request.QueryString["limit"], out var l) ? l : 20;
                    var ordered = request.QueryString["order"] == "asc" ? messages : Enumerable.Reverse(messages);
                    var data = new JsonArray(ordered.Take(limit).Select(m => m.DeepClone()).ToArray());
                    return Json(200, new JsonObject { ["object"] = "list", ["data"] = data, ["has_more"] = messages.Count > limit });
                }
                var role = json?["role"]?.GetValue<string>();
                var content = json?["content"]?.GetValue<string>();
                if ((role != "user" && role != "assistant") || string.IsNullOrEmpty(content))
                    return Json(400, Error("invalid_request", "A message needs a role of user or assistant and its content."));
                return Json(200, AddMessage(threadId, messages, role, content, null, null));
            }
            if (parts[2] != "runs")
                return Json(404, Error("not_found", "No such operation."));

            if (parts.Length == 3 && post)
            {
                var assistant = json?["assistant_id"]?.GetValue<string>();
                if (string.IsNullOrEmpty(assistant))
                    return Json(400, Error("invalid_request", "assistant_id is required."));
                var run = new Run { Id = NewId("run"), ThreadId = threadId, AssistantId = assistant, CreatedAt = Now };
                _runs[run.Id] = run;
                var offered = (json["tools"] as JsonArray ?? new JsonArray()).Select(t => t?["function"]?["name"]?.GetValue<string>()).Where(n => n != null);
                var words = messages.LastOrDefault(m => (string)m["role"] == "user")?["content"]?[0]?["text"]?["value"]?.GetValue<string>();
                if (words == null)
                    run.Status = "failed";
                else if (ToolCallIn(words, offered) is { } call)
                {
                    run.Status = "requires_action";
                    var callId = NewId("call");
                    _callNames[callId] = call.name;
                    run.ToolCalls = new JsonArray(new JsonObject
                    {
                        ["id"] = callId, ["type"] = "function",
                        ["function"] = new JsonObject { ["name"] = call.name, ["arguments"] = call.arguments },
                    });
                }
                else
                {
                    run.Status = "completed";
                    AddMessage(threadId, messages, "assistant", Repeat(words), assistant, run.Id);
                }
                // The run is already settled when this answer calls it queued, so the first poll
                // returns completed, requires_action or failed. The Azure agents service works on
                // a run after answering and passes it through in_progress, a status that never
                // appears here.
                return Json(200, RunJson(run, "queued"));
            }
            if (parts.Length < 4 || !_runs.TryGetValue(parts[3], out var found) || found.ThreadId != threadId)
                return Json(404, Error("not_found", "No such run."));
            if (parts.Length == 4 && !post)
                return Json(200, RunJson(found, found.Status));
            if (parts.Length == 5 && parts[4] == "submit_tool_outputs" && post)
            {
                if (found.Status != "requires_action")
                    return Json(400, Error("invalid_request", $"Run {found.Id} is {found.Status}; it takes no tool outputs."));
                var outputs = (json?["tool_outputs"] as JsonArray ?? new JsonArray())
                    .Select(o => (id: o?["tool_call_id"]?.GetValue<string>(), output: o?["output"]?.GetValue<string>() ?? "")).ToList();
                var asked = found.ToolCalls.Select(c => (string)c["id"]).ToList();
                if (!asked.All(id => outputs.Any(o => o.id == id)))
                    return Json(400, Error("invalid_request", "Every tool call of the run needs its output."));
                found.Status = "completed";
                found.ToolCalls = null;
                AddMessage(threadId, messages, "assistant", State(outputs.Select(o => (_callNames.GetValueOrDefault(o.id ?? "", o.id), o.output))), found.AssistantId, found.Id);
                return Json(200, RunJson(found, "queued"));
            }
            return Json(404, Error("not_found", "No such operation."));
        }

        private JsonObject AddMessage(string threadId, List<JsonObject> messages, string role, string text, string assistantId, string runId)
        {
            var message = new JsonObject
            {
                ["id"] = NewId("msg"), ["object"] = "thread.message", ["created_at"] = Now, ["thread_id"] = threadId, ["role"] = role,
                ["content"] = new JsonArray(new JsonObject { ["type"] = "text", ["text"] = new JsonObject { ["value"] = text, ["annotations"] = new JsonArray() } }),
                ["assistant_id"] = assistantId, ["run_id"] = runId,
            };
            messages.Add(message);
            return message;
        }

        private static JsonObject RunJson(Run run, string status) => new JsonObject
        {
            ["id"] = run.Id, ["object"] = "thread.run", ["created_at"] = run.CreatedAt, ["thread_id"] = run.ThreadId,
            ["assistant_id"] = run.AssistantId, ["status"] = status,
            ["required_action"] = status == "requires_action"
                ? new JsonObject { ["type"] = "submit_tool_outputs", ["submit_tool_outputs"] = new JsonObject { ["tool_calls"] = run.ToolCalls.DeepClone() } }
                : null,
            ["last_error"] = status == "failed" ? new JsonObject { ["code"] = "invalid_request", ["message"] = "The thread holds no user message." } : null,
        };

        // -------------------- OpenAI: the Responses API --------------------

        private (int, string, byte[]) Responses(HttpListenerRequest request, string body)
        {
            var auth = request.Headers["Authorization"] ?? "";
            // Any non-empty key is accepted here, whereas OpenAI refuses a key it did not issue.
            if (!auth.StartsWith("Bearer ") || auth.Substring(7).Trim().Length == 0)
                return Json(401, Error("invalid_request_error", "You didn't provide an API key."));
            JsonObject json;
            try { json = JsonNode.Parse(body) as JsonObject; }
            catch (JsonException) { return Json(400, Error("invalid_request_error", "The body is not JSON.")); }
            var previous = json?["previous_response_id"]?.GetValue<string>();
            if (previous != null && !_responses.Contains(previous))
                return Json(400, Error("invalid_request_error", $"Previous response with id '{previous}' not found."));

            // The user's last words, or else the tool outputs that the input hands back.
            string words = null;
            var outputs = new List<(string name, string output)>();
            if (json?["input"] is JsonValue plain)
                words = plain.GetValue<string>();
            else if (json?["input"] is JsonArray items && items.Count > 0)
            {
                if ((string)items[^1]?["role"] == "user")
                    words = items[^1]["content"] is JsonArray parts
                        ? string.Join(" ", parts.Select(p => (string)p?["text"]))
                        : (string)items[^1]["content"];
                foreach (var item in items.Where(i => (string)i?["type"] == "function_call_output"))
                {
                    var callId = (string)item["call_id"] ?? "";
                    if (!_callNames.TryGetValue(callId, out var name))
                        return Json(400, Error("invalid_request_error", $"No tool call found for function call output with call_id {callId}."));
                    outputs.Add((name, (string)item["output"]));
                }
            }
            if (string.IsNullOrEmpty(words) && outputs.Count == 0)
                return Json(400, Error("invalid_request_error", "The input holds no user message and no tool output."));

            var offered = (json["tools"] as JsonArray ?? new JsonArray()).Select(t => (string)t?["name"]).Where(n => n != null);
            var output = new JsonArray();
            if (!string.IsNullOrEmpty(words) && ToolCallIn(words, offered) is { } call)
            {
                var callId = NewId("call");
                _callNames[callId] = call.name;
                output.Add(new JsonObject { ["type"] = "function_call", ["id"] = NewId("fc"), ["call_id"] = callId, ["name"] = call.name, ["arguments"] = call.arguments, ["status"] = "completed" });
            }
            else
            {
                var text = string.IsNullOrEmpty(words) ? State(outputs) : Repeat(words);
                output.Add(new JsonObject
                {
                    ["type"] = "message", ["id"] = NewId("msg"), ["status"] = "completed", ["role"] = "assistant",
                    ["content"] = new JsonArray(new JsonObject { ["type"] = "output_text", ["text"] = text, ["annotations"] = new JsonArray() }),
                });
            }
            var id = NewId("resp");
            _responses.Add(id);
            // Usage counts whitespace-separated words, not model tokens, so the numbers will not
            // match what OpenAI reports for the same text. The input side counts the instructions
            // and the input's text, and the output side counts the output items' JSON.
            int Words(string s) => s.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Length;
            int inputTokens = Words(json["instructions"]?.ToString() ?? "") + Words(json["input"]?.ToString() ?? "");
            int outputTokens = Words(output.ToJsonString());
            var done = new JsonObject
            {
                ["id"] = id, ["object"] = "response", ["created_at"] = Now, ["status"] = "completed",
                ["model"] = (string)json["model"], ["previous_response_id"] = previous, ["output"] = output,
                ["usage"] = new JsonObject
                {
                    ["input_tokens"] = inputTokens, ["input_tokens_details"] = new JsonObject { ["cached_tokens"] = 0 },
                    ["output_tokens"] = outputTokens, ["total_tokens"] = inputTokens + outputTokens,
                },
            };
            if (json["stream"]?.GetValue<bool>() != true)
                return Json(200, done);

            // Streamed: the same response as server-sent events, each event's type its first field.
            var events = new StringBuilder();
            void Event(string type, JsonObject fields)
            {
                var e = new JsonObject { ["type"] = type };
                foreach (var (key, value) in fields) e[key] = value?.DeepClone();
                events.Append("event: ").Append(type).Append("\ndata: ").Append(e.ToJsonString(Plain)).Append("\n\n");
            }
            var started = (JsonObject)done.DeepClone();
            started["status"] = "in_progress";
            started["output"] = new JsonArray();
            Event("response.created", new JsonObject { ["response"] = started });
            for (int i = 0; i < output.Count; i++)
            {
                var item = (JsonObject)output[i];
                var itemId = (string)item["id"];
                var opened = (JsonObject)item.DeepClone();
                if ((string)item["type"] == "function_call")
                {
                    opened["arguments"] = "";
                    Event("response.output_item.added", new JsonObject { ["output_index"] = i, ["item"] = opened });
                    Event("response.function_call_arguments.delta", new JsonObject { ["item_id"] = itemId, ["output_index"] = i, ["delta"] = (string)item["arguments"] });
                    Event("response.function_call_arguments.done", new JsonObject { ["item_id"] = itemId, ["output_index"] = i, ["arguments"] = (string)item["arguments"] });
                }
                else
                {
                    var text = (string)item["content"][0]["text"];
                    opened["content"] = new JsonArray();
                    Event("response.output_item.added", new JsonObject { ["output_index"] = i, ["item"] = opened });
                    var pieces = text.Split(' ');
                    for (int p = 0; p < pieces.Length; p++)
                        Event("response.output_text.delta", new JsonObject { ["item_id"] = itemId, ["output_index"] = i, ["content_index"] = 0, ["delta"] = (p > 0 ? " " : "") + pieces[p] });
                    Event("response.output_text.done", new JsonObject { ["item_id"] = itemId, ["output_index"] = i, ["content_index"] = 0, ["text"] = text });
                }
                Event("response.output_item.done", new JsonObject { ["output_index"] = i, ["item"] = item.DeepClone() });
            }
            Event("response.completed", new JsonObject { ["response"] = done });
            // Every event is gathered into one body and sent only after the whole reply is built,
            // so the client receives the full stream at once. OpenAI sends each event as it is
            // produced.
            return (200, "text/event-stream", Encoding.UTF8.GetBytes(events.ToString()));
        }

        // -------------------- ElevenLabs: text to speech --------------------

        private (int, string, byte[]) Speech(HttpListenerRequest request, string path, string body)
        {
            // Any non-empty xi-api-key is accepted here, whereas ElevenLabs refuses a key it does
            // not know.
            if (string.IsNullOrWhiteSpace(request.Headers["xi-api-key"]))
                return Json(401, new JsonObject { ["detail"] = new JsonObject { ["status"] = "needs_authorization", ["message"] = "An API key is required (xi-api-key)." } });
            var voice = path.Substring(path.LastIndexOf('/') + 1);
            JsonObject json;
            try { json = JsonNode.Parse(body) as JsonObject; }
            catch (JsonException) { json = null; }
            var text = (string)json?["text"];
            if (voice.Length == 0 || string.IsNullOrWhiteSpace(text))
                return Json(400, new JsonObject { ["detail"] = new JsonObject { ["status"] = "invalid_request", ["message"] = "A voice and a text are required." } });
            var format = request.QueryString["output_format"] ?? "";
            // Only raw PCM is produced here. ElevenLabs also serves mp3 and other output formats,
            // which are refused here with 400.
            if (!format.StartsWith("pcm_") || !int.TryParse(format.Substring(4), out var rate))
                return Json(400, new JsonObject { ["detail"] = new JsonObject { ["status"] = "invalid_output_format", ["message"] = "This stand-in speaks raw PCM only (output_format=pcm_<rate>)." } });
            // Silence, 16-bit mono, as long as the text takes to say at 150 words a minute and the voice's speed.
            var speed = json["voice_settings"]?["speed"]?.GetValue<double>() is double s && s > 0 ? s : 1.0;
            var seconds = text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Length * 0.4 / speed;
            return (200, "audio/pcm", new byte[2 * (int)(rate * seconds)]);
        }

        // -------------------- answers --------------------

        /// <summary>Quotes escaped as \", as the services write them, not as \u0022.</summary>
        private static readonly JsonSerializerOptions Plain = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        private static JsonObject Error(string code, string message) =>
            new JsonObject { ["error"] = new JsonObject { ["message"] = message, ["type"] = code, ["code"] = code } };

        private static (int, string, byte[]) Json(int status, JsonNode body) =>
            (status, "application/json", Encoding.UTF8.GetBytes(body.ToJsonString(Plain)));
    }
}
