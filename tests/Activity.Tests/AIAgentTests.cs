/*
 * Tests the agent's standalone pieces against hand-built inputs: JSON frames for the live-session
 * protocol, fake slot storage for the memory store, raw PCM bytes, scriptable objects filled in
 * code, and a local HTTP listener for the shared request helper. Memory tests delete their
 * per-user cache file in a finally block, because a second store for the same user reads that file
 * back. The microphone tests reset the engine loop before and after, and drive it frame by frame.
 * The class sits in an xUnit collection, so xUnit does not run it in parallel with other classes
 * in the same collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AIAgent;
using General.Configuration;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Activity.Tests
{
    /// <summary>
    /// The AI agent's parts that run apart from its manager: the live session's wire format, the
    /// memory slots, streamed speech, activity knowledge, voice choice, screen rules and the HTTP
    /// client under every service client.
    /// </summary>
    [Collection("Engine")]
    public class AIAgentTests
    {
        // ---------------------------------------------------------------- live session

        [Fact]
        public void A_backend_tool_call_from_the_live_session_is_parsed_and_answered()
        {
            // The escaped arguments string is JSON inside a JSON string, so the parser must hand
            // it on still as text, {"x":1}, rather than as a nested object.
            string frame = "{\"type\":\"response.event\",\"event\":{\"type\":\"response.output_item.done\"," +
                           "\"item\":{\"type\":\"function_call\",\"name\":\"open_cycling\",\"call_id\":\"c7\",\"arguments\":\"{\\\"x\\\":1}\"}}}";

            AIAgentLiveProtocol.LiveEvent evt = AIAgentLiveProtocol.ParseServerEvent(frame);

            Assert.Equal(AIAgentLiveProtocol.LiveEventKind.FunctionCall, evt.Kind);
            Assert.Equal("open_cycling", evt.Name);
            Assert.Equal("c7", evt.CallId);
            Assert.Equal("{\"x\":1}", evt.Arguments);

            // The reply is parsed back into JSON so the test checks field values rather than exact
            // spacing or key order.
            JObject reply = JObject.Parse(AIAgentLiveProtocol.BuildFunctionOutput(evt.CallId, "done"));
            Assert.Equal("response.item.create", (string)reply["type"]);
            Assert.Equal("function_call_output", (string)reply["item"]["type"]);
            Assert.Equal("c7", (string)reply["item"]["call_id"]);
            Assert.Equal("done", (string)reply["item"]["output"]);
        }

        [Fact]
        public void A_live_session_starts_with_the_configured_voice_backend_and_tools()
        {
            var settings = new AIAgentLiveProtocol.SessionSettings
            {
                LiveInstructions = "Be brief.",
                Voice = "marin",
                BackendModel = "gpt-4o-mini",
                BackendInstructions = "You control the app.",
                ToolsJson = "[{\"type\":\"function\",\"name\":\"go_home\"}]",
                ReasoningEffort = "low"
            };

            JObject start = JObject.Parse(AIAgentLiveProtocol.BuildSessionStart(settings));

            Assert.Equal("session.start", (string)start["type"]);
            JToken session = start["session"];
            Assert.Equal("Be brief.", (string)session["instructions"]);
            Assert.Equal("marin", (string)session["audio"]["output"]["voice"]);
            // The audio rate is compared against the protocol's own constant, so changing that
            // constant does not break this test.
            Assert.Equal(AIAgentLiveProtocol.SampleRate, (int)session["audio"]["format"]["rate"]);
            JToken responses = session["delegation"]["responses"];
            Assert.Equal("gpt-4o-mini", (string)responses["model"]);
            Assert.Equal("go_home", (string)responses["tools"][0]["name"]);
            Assert.Equal("low", (string)responses["reasoning"]["effort"]);

            // Clearing the effort and tools shows the optional parts: the reasoning object is left
            // out entirely, while tools becomes an empty array rather than missing.
            settings.ReasoningEffort = null;
            settings.ToolsJson = null;
            JToken plain = JObject.Parse(AIAgentLiveProtocol.BuildSessionStart(settings))["session"]["delegation"]["responses"];
            Assert.Null(plain["reasoning"]);
            Assert.Empty((JArray)plain["tools"]);
        }

        /// <summary>
        /// Text carries whatever each kind needs: the error code when an error object has one, else
        /// the top-level message, a "backend: " prefix for a failed backend response, the response
        /// status for a finished one, and the content pieces joined with no separator ("Hel" + "lo"
        /// gives "Hello"). Unknown frame types become Ignored with empty text.
        /// </summary>
        [Theory]
        [InlineData("{\"type\":\"session.started\"}", AIAgentLiveProtocol.LiveEventKind.SessionStarted, "")]
        [InlineData("{\"type\":\"session.input_transcript.delta\",\"delta\":\"hi\",\"end_ms\":40}", AIAgentLiveProtocol.LiveEventKind.InputTranscript, "hi")]
        [InlineData("{\"type\":\"rate_limit.error\",\"error\":{\"code\":\"slow_down\"}}", AIAgentLiveProtocol.LiveEventKind.Error, "slow_down")]
        [InlineData("{\"type\":\"error\",\"message\":\"bad frame\"}", AIAgentLiveProtocol.LiveEventKind.Error, "bad frame")]
        [InlineData("{\"type\":\"response.event\",\"event\":{\"type\":\"response.failed\",\"error\":{\"message\":\"quota\"}}}", AIAgentLiveProtocol.LiveEventKind.Error, "backend: quota")]
        [InlineData("{\"type\":\"response.event\",\"event\":{\"type\":\"response.done\",\"response\":{\"status\":\"completed\"}}}", AIAgentLiveProtocol.LiveEventKind.BackendDone, "completed")]
        [InlineData("{\"type\":\"response.event\",\"event\":{\"type\":\"response.output_item.done\",\"item\":{\"type\":\"message\",\"content\":[{\"text\":\"Hel\"},{\"text\":\"lo\"}]}}}", AIAgentLiveProtocol.LiveEventKind.BackendText, "Hello")]
        [InlineData("{\"type\":\"session.something_new\"}", AIAgentLiveProtocol.LiveEventKind.Ignored, "")]
        public void Live_server_frames_are_sorted_by_kind(string json, AIAgentLiveProtocol.LiveEventKind kind, string text)
        {
            AIAgentLiveProtocol.LiveEvent evt = AIAgentLiveProtocol.ParseServerEvent(json);

            Assert.Equal(kind, evt.Kind);
            Assert.Equal(text, evt.Text);
        }

        /// <summary>
        /// The fourth case shows that malformed JSON is reported as Unparseable instead of
        /// throwing.
        /// </summary>
        [Fact]
        public void Live_tool_calls_need_a_name_and_a_typeless_one_also_a_call_id()
        {
            // Wraps an item in the same envelope as a finished backend output item, so each case
            // changes only the item itself.
            string Call(string item) =>
                "{\"type\":\"response.event\",\"event\":{\"type\":\"response.output_item.done\",\"item\":" + item + "}}";

            AIAgentLiveProtocol.LiveEvent typeless = AIAgentLiveProtocol.ParseServerEvent(Call("{\"name\":\"go_home\",\"call_id\":\"c1\"}"));
            Assert.Equal(AIAgentLiveProtocol.LiveEventKind.FunctionCall, typeless.Kind);
            // A call with no arguments field still yields "{}", so callers can always parse
            // Arguments as a JSON object.
            Assert.Equal("{}", typeless.Arguments);

            // A typeless item with a name but no call id is ignored, and so is a function_call
            // item with an id but no name.
            Assert.Equal(AIAgentLiveProtocol.LiveEventKind.Ignored,
                AIAgentLiveProtocol.ParseServerEvent(Call("{\"name\":\"go_home\"}")).Kind);
            Assert.Equal(AIAgentLiveProtocol.LiveEventKind.Ignored,
                AIAgentLiveProtocol.ParseServerEvent(Call("{\"type\":\"function_call\",\"call_id\":\"c1\"}")).Kind);
            Assert.Equal(AIAgentLiveProtocol.LiveEventKind.Unparseable,
                AIAgentLiveProtocol.ParseServerEvent("{not json").Kind);
        }

        [Fact]
        public void The_spoken_transcript_is_joined_cleaned_and_checked_for_a_sentence_end()
        {
            // Joining trims the edges of each piece and puts one space between pieces: "Sure." +
            // "Opening it " + "  now" gives "Sure. Opening it now".
            var transcript = new StringBuilder();
            AIAgentLiveProtocol.AppendTranscript(transcript, "Sure.");
            AIAgentLiveProtocol.AppendTranscript(transcript, "Opening it ");
            AIAgentLiveProtocol.AppendTranscript(transcript, "  now");

            Assert.Equal("Sure. Opening it now", transcript.ToString());
            // Bracketed tags are removed, including an unclosed one at the end, and the spaces
            // they leave collapse to one.
            Assert.Equal("hello there", AIAgentLiveProtocol.StripNonSpeechTags("[muffled] hello [pause] there [nois"));
            // A closing quote and trailing space after the period still count as a sentence end.
            Assert.True(AIAgentLiveReplyTracker.EndsSentence("All done.\" "));
            Assert.False(AIAgentLiveReplyTracker.EndsSentence("and then"));
        }

        [Fact]
        public void Microphone_audio_is_resampled_to_the_session_rate()
        {
            // Packs each 16-bit sample little-endian, low byte first, which is the byte order the
            // resampler's input and output are compared in.
            byte[] Pcm(params short[] samples) => samples.SelectMany(s => new[] { (byte)(s & 0xFF), (byte)((s >> 8) & 0xFF) }).ToArray();

            // Halving the rate: the expected 200 and -300 are the means of the pairs (100, 300)
            // and (-200, -400).
            byte[] halved = AIAgentLiveProtocol.ResamplePcm16(Pcm(100, 300, -200, -400), 48000, 24000);
            Assert.Equal(Pcm(200, -300), halved);

            // Doubling the rate: 0 and 100 become 0, 50, 100, 100, a midpoint between neighbours,
            // with the last sample repeated because it has no next neighbour.
            byte[] doubled = AIAgentLiveProtocol.ResamplePcm16(Pcm(0, 100), 12000, 24000);
            Assert.Equal(Pcm(0, 50, 100, 100), doubled);

            byte[] same = Pcm(1, 2);
            // When the two rates are equal, the very same array comes back, not a copy.
            Assert.Same(same, AIAgentLiveProtocol.ResamplePcm16(same, 24000, 24000));
        }

        [Fact]
        public void The_microphone_capture_starts_on_the_attached_microphone_and_delivers_its_silence()
        {
            // Resetting clears the engine loop's state so earlier tests leave no frames, objects
            // or capture running.
            EngineLoop.Reset();
            MicrophoneCapture capture = MicrophoneCapture.Instance;
            var chunks = new List<byte[]>();
            Task start = null;
            // Started inside a frame, as the agent starts it, so its awaits go on in later frames.
            new GameObject("Agent").AddComponent<MonoBehaviour>().StartCoroutine(Begin());
            // Yielding once first means the capture starts during a later frame, and its awaits
            // then continue only as the loop is advanced.
            System.Collections.IEnumerator Begin()
            {
                yield return null;
                start = capture.StartCaptureAsync();
            }
            try
            {
                // RunUntil advances the loop until the condition holds or the limit of 600 runs
                // out, and the messages say which stage stalled.
                Assert.True(EngineLoop.RunUntil(() => start != null && start.IsCompleted, 600), "the capture never started");
                Assert.True(start.IsCompletedSuccessfully, start.Exception?.InnerException?.Message);
                Assert.True(capture.IsCapturing);
                Assert.Equal(16000, capture.ActualSampleRate);
                capture.Subscribe(chunks.Add, false);

                Assert.True(EngineLoop.RunUntil(() => chunks.Count >= 3, 600), "no audio arrived");
                // Every chunk is 3200 zero bytes, the silence the attached microphone delivers in
                // this test setup.
                Assert.All(chunks, c => Assert.Equal(new byte[3200], c));
                Assert.False(MicrophoneCapture.StartFailed);
            }
            finally { EngineLoop.Reset(); }
        }

        // ---------------------------------------------------------------- memory

        private sealed class Slots
        {
            /// <summary>
            /// Stands in for the store's external slot storage: the getters return null for a slot
            /// never written, as the lambdas in Store show, and the setters overwrite.
            /// </summary>
            public readonly Dictionary<string, string> Session = new Dictionary<string, string>();
            public readonly Dictionary<string, string> Persistent = new Dictionary<string, string>();
            /// <summary>
            /// Records each push call as slot number, memory id and text, so tests can see what the
            /// store sent out.
            /// </summary>
            public readonly List<(int slot, string id, string text)> Pushed = new List<(int, string, string)>();

            public AIMemoryStore Store() => new AIMemoryStore(
                s => Session.TryGetValue(s, out var v) ? v : null, (s, v) => Session[s] = v,
                s => Persistent.TryGetValue(s, out var v) ? v : null, (s, v) => Persistent[s] = v,
                (slot, id, text) => Pushed.Add((slot, id, text)));
        }

        /// <summary>
        /// Draws a user id from 900000 to 998999, so the cache file name carries that id.
        /// </summary>
        private static int NewUserId() => 900000 + new System.Random().Next(99999);

        /// <summary>
        /// Removes the per-user cache file that the store writes under the persistent data path.
        /// </summary>
        private static void DeleteCache(int userId) =>
            File.Delete(Path.Combine(Application.persistentDataPath, $"ai_memory_user_{userId}.json"));

        [Fact]
        public void A_persistent_memory_is_pushed_to_the_portal_and_restored_from_the_users_cache()
        {
            int user = NewUserId();
            try
            {
                var first = new Slots();
                AIMemoryStore store = first.Store();
                // The user has to be set first, since the cache file and the pushes belong to that
                // user.
                store.HandleUserChanged(user);

                // The slot label "Slot 2" is accepted as slot 2, and the value is trimmed before
                // it is stored and pushed.
                Assert.True(store.SetPersistent("Slot 2", "  likes cycling "));

                var pushed = Assert.Single(first.Pushed);
                Assert.Equal(2, pushed.slot);
                Assert.Equal("likes cycling", pushed.text);
                Assert.Equal(new[] { pushed.id }, store.GetActivePersistentMemoryIds());
                // One persistent write raises the write version from 0 to 1.
                Assert.Equal(1, store.PersistentWriteVersion);

                // A fresh store with empty storage, given the same user, fills slot "2" from the
                // cache file the first store wrote.
                var second = new Slots();
                AIMemoryStore restored = second.Store();
                restored.HandleUserChanged(user);

                Assert.True(restored.HasCachedMemory);
                Assert.Equal("likes cycling", second.Persistent["2"]);
                Assert.Equal(new[] { pushed.id }, restored.GetActivePersistentMemoryIds());
            }
            finally
            {
                DeleteCache(user);
            }
        }

        [Fact]
        public void Server_memories_replace_the_persistent_slots()
        {
            int user = NewUserId();
            try
            {
                var slots = new Slots();
                AIMemoryStore store = slots.Store();
                store.HandleUserChanged(user);
                store.SetPersistent("3", "old note");

                // Server data replaces the slots rather than merging with them: slot 3 is not in
                // the list, so it is blanked, slot 9 is out of range and dropped, and slot 4's
                // whitespace-only text blanks it.
                store.ApplyServerMemories(new List<(int, string, string)>
                {
                    (1, "m1", " walks daily "),
                    (9, "m9", "unknown slot"),
                    (4, "m4", "   ")
                });

                Assert.Equal("walks daily", slots.Persistent["1"]);
                Assert.Equal(string.Empty, slots.Persistent["3"]);
                Assert.Equal(string.Empty, slots.Persistent["4"]);
                Assert.False(slots.Persistent.ContainsKey("9"));
                // Only m1 stays active, since the other two ids either named a dropped slot or
                // carried blank text.
                Assert.Equal(new[] { "m1" }, store.GetActivePersistentMemoryIds());
                Assert.True(store.HasCachedMemory);
            }
            finally
            {
                DeleteCache(user);
            }
        }

        [Fact]
        public void Switching_to_another_user_blanks_every_slot_and_a_bad_slot_is_refused()
        {
            int user = NewUserId();
            try
            {
                var slots = new Slots();
                AIMemoryStore store = slots.Store();
                store.HandleUserChanged(user);
                // Slot names are trimmed and matched without case, so " b " writes session slot B.
                // Letters past C and numbers past 5 are refused and return false.
                Assert.True(store.SetSession(" b ", "wants music"));
                Assert.False(store.SetSession("D", "nowhere"));
                Assert.False(store.SetPersistent("6", "nowhere"));
                store.SetPersistent("1", "has a bad knee");

                // Passing -1 as the user blanks every session and persistent slot and forgets the
                // active ids and the cache flag.
                store.HandleUserChanged(-1);

                // Checked through the fakes' dictionaries, which shows the blanking went through
                // the setters and did not merely clear internal state.
                Assert.All(AIMemoryStore.SessionSlots, s => Assert.Equal(string.Empty, slots.Session[s]));
                Assert.All(AIMemoryStore.PersistentSlots, s => Assert.Equal(string.Empty, slots.Persistent[s]));
                Assert.Empty(store.GetActivePersistentMemoryIds());
                Assert.False(store.HasCachedMemory);
            }
            finally
            {
                DeleteCache(user);
            }
        }

        [Fact]
        public void Memory_goes_into_the_prompt_as_labelled_slots_and_an_active_footer()
        {
            var slots = new Slots();
            AIMemoryStore store = slots.Store();
            store.SetSession("A", "tired today");
            // Written straight into storage, so rendering must read the slots back and trim them
            // itself.
            slots.Persistent["5"] = " prefers mornings ";

            // Each slot gets its own line, and empty ones show EMPTY. Line endings are normalised
            // so the comparison holds with either \r\n or \n.
            string block = store.RenderSlots();
            Assert.Equal(
                "Session Memory:\nSlot A: tired today\nSlot B: EMPTY\nSlot C: EMPTY\nPersistent Memory:\n" +
                "Slot 1: EMPTY\nSlot 2: EMPTY\nSlot 3: EMPTY\nSlot 4: EMPTY\nSlot 5: prefers mornings",
                block.Replace("\r\n", "\n"));

            string footer = store.RenderActiveMemoryFooter().Replace("\r\n", "\n");
            // The footer lists only non-empty values, one "- " line each, session ones before
            // persistent ones.
            Assert.EndsWith("\n- tired today\n- prefers mornings", footer);
            // With a null session map and only blank persistent values, the seeded footer is an
            // empty string, not a bare heading.
            Assert.Equal(string.Empty, AIMemoryStore.RenderSeededActiveMemoryFooter(null, new Dictionary<string, string> { ["1"] = " " }));
            Assert.DoesNotContain("EMPTY", AIMemoryStore.RenderSeededSlots(
                new Dictionary<string, string> { ["A"] = "a", ["B"] = "b", ["C"] = "c" },
                new Dictionary<string, string> { ["1"] = "1", ["2"] = "2", ["3"] = "3", ["4"] = "4", ["5"] = "5" }));
        }

        // ---------------------------------------------------------------- streamed speech

        [Fact]
        public void Streamed_reply_text_is_cut_into_sentences_for_speech()
        {
            var buffer = new SentenceBuffer();

            // "Hello the" has no sentence end, so nothing is released yet.
            Assert.Null(buffer.AddDelta("Hello the"));
            // "Hello there." is released as soon as "re. How" completes it, and " How" is held
            // back.
            Assert.Equal("Hello there.", buffer.AddDelta("re. How"));
            // Every complete sentence in the buffer comes out in one string, up to the last end
            // mark, keeping the leading space held from before.
            Assert.Equal(" How are you? Fine!", buffer.AddDelta(" are you? Fine!"));
            // A newline alone, or text with no end mark, releases nothing.
            Assert.Null(buffer.AddDelta("\n"));
            Assert.Null(buffer.AddDelta("Bye"));
            // Flush hands over the unfinished rest, "Bye", without the earlier newline. A second
            // flush with nothing left returns null.
            Assert.Equal("Bye", buffer.Flush());
            Assert.Null(buffer.Flush());
        }

        [Fact]
        public void Emotion_tags_are_hidden_from_the_text_and_unknown_tags_from_speech()
        {
            // StripTags removes every bracketed tag, whatever its case, and the double space a tag
            // leaves becomes one.
            Assert.Equal("Great job! Keep going.", AIAgentEmotionTags.StripTags("[happy] Great job!  [LAUGHING] Keep going."));
            Assert.Equal("Let's go.", AIAgentEmotionTags.StripTags("[excited] Let's go."));
            // StripUnknownTags keeps the tags it knows, such as [happy], and drops the rest. A
            // string made only of unknown tags ends up empty.
            Assert.Equal("[happy] Nice work.", AIAgentEmotionTags.StripUnknownTags("[cheerful] [happy] Nice work."));
            Assert.Equal(string.Empty, AIAgentEmotionTags.StripUnknownTags("[giggles]"));
            Assert.Null(AIAgentEmotionTags.StripTags(null));
        }

        // ---------------------------------------------------------------- knowledge and voices

        private static SOActivityKnowledge Knowledge(params SOActivityKnowledge.ActivityKnowledgeEntry[] entries)
        {
            // The entries list is private, so reflection fills it to build knowledge without an
            // asset file.
            var knowledge = ScriptableObject.CreateInstance<SOActivityKnowledge>();
            typeof(SOActivityKnowledge).GetField("_entries", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(knowledge, entries.ToList());
            return knowledge;
        }

        [Fact]
        public void Activity_knowledge_is_found_by_what_the_user_says_and_rendered_for_the_prompt()
        {
            SOActivityKnowledge knowledge = Knowledge(
                new SOActivityKnowledge.ActivityKnowledgeEntry
                {
                    Type = ModuleType.Cycling, DisplayName = "Bike Ride", Aliases = "bike, cycle\nbicycle",
                    Purpose = " Builds leg strength. ", CameraSetup = "  "
                },
                new SOActivityKnowledge.ActivityKnowledgeEntry { Type = ModuleType.Temple, DisplayName = "Temple Quiz" });

            // Matching ignores case, and aliases can be separated by commas or newlines, so
            // "BICYCLE" finds the cycling entry.
            Assert.Equal(ModuleType.Cycling, knowledge.ResolveModule("BICYCLE"));
            // A display name found inside a longer sentence also resolves, and a single word of a
            // display name ("Temple") does too.
            Assert.Equal(ModuleType.Cycling, knowledge.ResolveModule("tell me about the bike ride game"));
            Assert.Equal(ModuleType.Temple, knowledge.ResolveModule("Temple"));
            Assert.Null(knowledge.ResolveModule("chess"));
            Assert.Null(knowledge.GetKnowledgeText("chess"));

            // The rendered text has a fixed heading and trimmed field values, and it leaves out a
            // field that is only whitespace, here the camera setup.
            string text = knowledge.GetKnowledgeText("bike").Replace("\r\n", "\n");
            Assert.StartsWith("ACTIVITY REFERENCE — ", text);
            Assert.EndsWith("\nPurpose: Builds leg strength.", text);
            Assert.DoesNotContain("Camera setup", text);
            Assert.True(knowledge.HasEntry(ModuleType.Cycling));
            Assert.False(knowledge.HasEntry(ModuleType.Pickleball));
        }

        [Fact]
        public void The_speaking_voice_follows_the_language_and_falls_back_to_English()
        {
            var configs = ScriptableObject.CreateInstance<SOAIAgentPromptConfigurations>();
            configs.Inworld_FemaleVoice = new InworldVoiceConfig { VoiceId = "Ashley" };
            configs.Inworld_MaleVoice = new InworldVoiceConfig { VoiceId = "Alex" };
            configs.Inworld_FrenchFemaleVoice = new InworldVoiceConfig { VoiceId = "Helene" };
            configs.Inworld_FrenchMaleVoice = new InworldVoiceConfig { VoiceId = "" };

            // Plain "fr" picks the French voices. The French male id is blank, so the male choice
            // falls back to the English male voice.
            Assert.Equal("Helene", configs.GetInworldVoiceConfig(AIAgentVoices.Female, "fr").VoiceId);
            Assert.Equal("Alex", configs.GetInworldVoiceConfig(AIAgentVoices.Male, "fr").VoiceId);
            // "fr-FR" does not count as French here and gets the English voice.
            Assert.Equal("Ashley", configs.GetInworldVoiceConfig(AIAgentVoices.Female, "fr-FR").VoiceId);
            // The narrator lookup follows the same language choice as the speaking voice.
            Assert.Equal("Helene", configs.GetInworldNarratorVoiceConfig(AIAgentVoices.Female, "fr").VoiceId);
        }

        // ---------------------------------------------------------------- screens

        [Fact]
        public void A_tool_that_opens_a_screen_is_found_and_a_popups_own_tools_stay_inside_it()
        {
            // Looking up a tool name that opens a screen returns that screen's definition, here
            // the same context tag as PreActivity. An unknown tool gives null.
            AIScreenContext.ScreenDefinition? opened = AIScreenContext.FindScreenByTrigger("start_program");
            Assert.True(opened.HasValue);
            Assert.Equal(AIScreenContext.PreActivity.AppContextTag, opened.Value.AppContextTag);
            Assert.Null(AIScreenContext.FindScreenByTrigger("no_such_tool"));

            // Within the popup, go_home counts as closing it, while set_left_arm and free_play
            // count neither as closing nor as leaving it. A screen that is not a popup reports no
            // external actions.
            AIScreenContext.ScreenDefinition popup = AIScreenContext.PreActivity;
            Assert.True(AIScreenContext.IsCloseAction(popup, "go_home"));
            Assert.False(AIScreenContext.IsCloseAction(popup, "set_left_arm"));
            Assert.False(AIScreenContext.IsPopupExternalAction(popup, "free_play"));
            Assert.False(AIScreenContext.IsPopupExternalAction(AIScreenContext.HomeScreen, "start_program"));
        }

        // ---------------------------------------------------------------- HTTP under the service clients

        internal sealed class LoopbackServer : IDisposable
        {
            /// <summary>
            /// Listens on the loopback port chosen in the constructor. Closing it ends the serve
            /// loop.
            /// </summary>
            private readonly HttpListener _listener = new HttpListener();
            /// <summary>
            /// Holds the canned replies, used one per request in the order given.
            /// </summary>
            private readonly Queue<Action<HttpListenerResponse>> _replies;
            public readonly List<(string auth, string body)> Requests = new List<(string, string)>();
            public readonly string Url;

            public LoopbackServer(params Action<HttpListenerResponse>[] replies)
            {
                _replies = new Queue<Action<HttpListenerResponse>>(replies);
                // Binding port 0 lets the system pick a free port. The probe is stopped straight
                // away so the HTTP listener can take that port.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Url = $"http://127.0.0.1:{port}/";
                _listener.Prefixes.Add(Url);
                _listener.Start();
                // The serve loop runs on a pool thread, so the constructor returns while requests
                // are still being answered.
                Task.Run(Serve);
            }

            private async Task Serve()
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext ctx;
                    // Once the listener is closed, waiting for a context throws, and returning
                    // ends the loop.
                    try { ctx = await _listener.GetContextAsync(); }
                    catch { return; }
                    using (var reader = new StreamReader(ctx.Request.InputStream))
                    {
                        // The authorization header and full body of each request are recorded
                        // under a lock, because this runs off the test thread.
                        lock (Requests) Requests.Add((ctx.Request.Headers["Authorization"], reader.ReadToEnd()));
                    }
                    Action<HttpListenerResponse> reply;
                    // When the queued replies run out, each further request gets a 500.
                    lock (_replies) reply = _replies.Count > 0 ? _replies.Dequeue() : r => r.StatusCode = 500;
                    reply(ctx.Response);
                    // Closing the response sends it and ends that exchange, before the loop waits
                    // for the next request.
                    ctx.Response.Close();
                }
            }

            /// <summary>
            /// Builds a canned reply with a status and a UTF-8 body, and adds a Retry-After header
            /// only when one is given.
            /// </summary>
            public static Action<HttpListenerResponse> Reply(int status, string body, string retryAfter = null) => r =>
            {
                r.StatusCode = status;
                if (retryAfter != null) r.AddHeader("Retry-After", retryAfter);
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                r.OutputStream.Write(bytes, 0, bytes.Length);
            };

            public void Dispose() => _listener.Close();
        }

        [Fact]
        public async Task A_rate_limited_service_request_is_retried_and_returns_the_reply()
        {
            // The first reply is a 429 with a zero Retry-After, so the retry can go out without a
            // wait. The second reply succeeds.
            using var server = new LoopbackServer(
                LoopbackServer.Reply(429, "slow down", retryAfter: "0"),
                LoopbackServer.Reply(200, "{\"text\":\"hi\"}"));
            // The retry counter is shared across requests, so the test compares against its value
            // before the call instead of expecting an exact number.
            int retriesBefore = AIHttp.RetriesSinceReset;

            string reply = await AIHttp.SendAsync(new AIHttp.Request
            {
                Url = server.Url, Body = Encoding.UTF8.GetBytes("{\"q\":1}"), AuthHeader = "Bearer k", Provider = "Test", SuppressLogs = true
            });

            Assert.Equal("{\"text\":\"hi\"}", reply);
            // Two requests arrived, and the retry carried the same authorization and body as the
            // first.
            Assert.Equal(2, server.Requests.Count);
            Assert.All(server.Requests, r => Assert.Equal(("Bearer k", "{\"q\":1}"), r));
            Assert.True(AIHttp.RetriesSinceReset > retriesBefore);
        }

        [Fact]
        public async Task A_client_error_fails_at_once_with_its_status_and_body()
        {
            // A 401 reply is not retried: exactly one request arrives, and the exception carries
            // its status, body and provider name.
            using var server = new LoopbackServer(LoopbackServer.Reply(401, "bad key"));

            var error = await Assert.ThrowsAsync<AIHttpException>(() => AIHttp.SendAsync(new AIHttp.Request
            {
                Url = server.Url, Provider = "Test", SuppressLogs = true
            }));

            Assert.Equal(401, error.StatusCode);
            Assert.Equal("bad key", error.ResponseBody);
            Assert.Equal("Test", error.Provider);
            Assert.Single(server.Requests);
        }

        [Fact]
        public async Task A_streamed_reply_is_handed_on_line_by_line_until_the_reader_stops()
        {
            // The body holds a line after [DONE], which shows that reading stops when the callback
            // says so rather than at the end of the body.
            using var server = new LoopbackServer(LoopbackServer.Reply(200, "data: a\ndata: b\ndata: [DONE]\ndata: c\n"));
            var lines = new List<string>();

            // The callback returns false on the [DONE] line. That line is still delivered, but
            // nothing after it is.
            await AIHttp.StreamLinesAsync(new AIHttp.Request { Url = server.Url, Provider = "Test", SuppressLogs = true },
                line => { lines.Add(line); return line != "data: [DONE]"; });

            Assert.Equal(new[] { "data: a", "data: b", "data: [DONE]" }, lines);
        }
    }
}
