/*
 * Drives AIAgentManager through whole turns in the engine loop: each test builds the manager on a
 * host object, signs a user in, opens screens that register rules and tools, then checks the
 * system prompt the manager assembles, what its tool dispatch does, and what reaches the portal or
 * a loopback AI server. The tests share static state: the manager singleton, the signed-in user,
 * the cached secrets field, the thread culture and the portal accounts' master prompt. So the
 * constructor and Dispose reset the game around each test, and any test that changes secrets,
 * culture or the master prompt puts them back in a finally block. RunUntil is how each
 * asynchronous result is awaited.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using AIAgent;
using General;
using General.Configuration;
using General.Globals;
using General.PlayHistory;
using GlobalBehaviours;
using OBTENEX.Portal.Contract.WCFModels;
using OBTENEX.Portal.Lib;
using TMPro;
using UI.ActivitySelection;
using UI.General;
using UnityEngine;
using UnityEngine.UI;
using WCF;
using Xunit;
using static Activity.Tests.PortalStandInForTests;

namespace Activity.Tests
{
    /// <summary>
    /// The agent manager as the game runs it: a singleton on the engine stand-in, with a signed-in
    /// user and screens that register their context and voice actions. No service key is set, so
    /// the chat clients report themselves not configured and nothing leaves this machine.
    /// </summary>
    [Collection("Engine")]
    public class AIAgentManagerTests : IDisposable
    {
        /// <summary>
        /// Each [BLOCK:name] and [ACTION:name] section is tagged by name, and the tests expect only
        /// sections for what is in play to survive into the built prompt: with the exit popup open,
        /// "EXIT RULES" and the cancel_exit text appear, while "HOME RULES" and "open_settings" do
        /// not.
        /// </summary>
        private const string MasterPrompt =
            "You are the coach.\n" +
            "[BLOCK:screen_confirm_exit]EXIT RULES[/BLOCK:screen_confirm_exit]\n" +
            "[BLOCK:screen_home]HOME RULES[/BLOCK:screen_home]\n" +
            "[BLOCK:idle_wakeup]WAKE-UP RULES[/BLOCK:idle_wakeup]\n" +
            "[ACTION:cancel_exit]cancel_exit: stay in the app.[/ACTION:cancel_exit]\n" +
            "[ACTION:open_settings]open_settings: show the settings.[/ACTION:open_settings]\n";

        /// <summary>
        /// Runs before every test: StartGame brings up the game and its portal, then the manager
        /// singleton is set up for tests before any host adds the component.
        /// </summary>
        public AIAgentManagerTests()
        {
            StartGame();
            Singleton<AIAgentManager>.OneTimeSetupForTest();
        }

        /// <summary>
        /// Signs the user out and resets the engine loop after every test, so the next test's
        /// SignIn and StartAgent don't meet this test's user.
        /// </summary>
        public void Dispose()
        {
            Singleton<AppSettings>.Instance.ClearLoggedInUser();
            EngineLoop.Reset();
        }

        /// <summary>
        /// The manager as the scene holds it, with its prompt configuration set. Every address that
        /// is a setting points at a closed loopback port.
        /// </summary>
        private static AIAgentManager StartAgent()
        {
            // The host stays inactive while the component is added and PromptConfigs is assigned,
            // so the manager's activation-time setup only runs once the configuration is in place.
            var host = new GameObject("AIAgentManager");
            host.SetActive(false);
            var manager = host.AddComponent<AIAgentManager>();
            var configs = ScriptableObject.CreateInstance<SOAIAgentPromptConfigurations>();
            configs.TextGenProvider = TextGenerationProvider.OpenAI;
            // The override stands in for the master prompt the manager would otherwise get from
            // the portal, so prompt tests see MasterPrompt at once; the in-flight test clears it
            // to use the portal's.
            configs.SystemPromptOverride = MasterPrompt;
            configs.ElevenLabs_TTS_Uri = configs.Azure_TTS_Uri = configs.Azure_Uri = configs.Azure_AgentsEndpoint = "http://127.0.0.1:9";
            configs.Azure_Token_Uri = configs.OpenAI_Uri = configs.Gemini_Uri = "http://127.0.0.1:9";
            manager.PromptConfigs = configs;
            host.SetActive(true);
            // Two frames let the newly active component run its first frame's work before the test
            // uses it.
            EngineLoop.RunFrames(2);
            return manager;
        }

        private static User SignIn(string firstName = "Ana")
        {
            // A random Id from 7000 to 7999 keeps consecutive tests from reusing one user's Id.
            var user = new User(new WCFUser { Id = 7000 + new System.Random().Next(1000), FirstName = firstName, Type = "Patient",
                AIFeaturesEnabled = true, AIFeaturePreference = AIFeaturePreference.TextAndVoice });
            // The same user becomes both the logged-in and the playing user; the two frames after
            // it let the change reach its listeners.
            Global.UserSettings.SetLoggedInAndPlayingUser(user);
            EngineLoop.RunFrames(2);
            return user;
        }

        /// <summary>The exit confirmation as its prefab holds it, opened.</summary>
        private static GameObject OpenConfirmExit()
        {
            // Each object is built inactive and activated only after its private fields are set
            // through UIRig.Set, so the components start with the buttons, dialog box and quitting
            // display already wired, as a prefab would have them.
            var popup = new GameObject("ConfirmQuit");
            popup.SetActive(false);
            popup.AddComponent<CanvasGroup>();
            var screen = popup.AddComponent<ConfirmQuitScreen>();
            var dialog = new GameObject("Dialog");
            dialog.SetActive(false);
            var box = dialog.AddComponent<DialogBox>();
            UIRig.Set(box, "_yesButton", new GameObject("Yes").AddComponent<TelmeViaButton>());
            UIRig.Set(box, "_noButton", new GameObject("No").AddComponent<TelmeViaButton>());
            dialog.SetActive(true);
            UIRig.Set(screen, "_dialogBox", box);
            UIRig.Set(screen, "_quittingDisplay", new GameObject("Quitting"));
            popup.SetActive(true);
            EngineLoop.RunFrames(2);
            return popup;
        }

        // ---------------------------------------------------------------- jobs

        [Fact]
        public void The_system_prompt_carries_the_open_screens_rules_and_tools_and_the_users_profile()
        {
            StartAgent();
            SignIn("Ana");
            OpenConfirmExit();

            // Line endings are normalized to \n so the assertions can spell out exact multi-line
            // text whatever newline the builder writes.
            string instructions = AIAgentOpenAI.BuildLiveBackendInstructions().Replace("\r\n", "\n");

            // Expected trace: the prompt opens with "You are the coach.\n" and then the
            // screen_confirm_exit block's content, drops the home block and the open_settings
            // action, adds the user's profile fields and an active-screens section naming the
            // popup, and ends with the emotion-tag line.
            Assert.StartsWith("You are the coach.\nEXIT RULES\n", instructions);
            Assert.DoesNotContain("HOME RULES", instructions);
            Assert.Contains("cancel_exit: stay in the app.", instructions);
            Assert.DoesNotContain("open_settings", instructions);
            Assert.Contains("\"first_name\": \"Ana\",", instructions);
            Assert.Contains("\"todays_program_status\": \"no program set\"", instructions);
            Assert.Contains("=== ACTIVE SCREENS ===\n[Popup: Confirm Exit] The user is being asked", instructions);
            Assert.EndsWith("EMOTION_TAGS: DISABLED\n", instructions);
        }

        [Fact]
        public void A_tool_call_in_the_models_reply_runs_the_screens_action_and_the_next_prompt_sees_the_result()
        {
            AIAgentManager manager = StartAgent();
            SignIn();
            GameObject popup = OpenConfirmExit();
            // A complete, non-streamed response body holding one text message and one
            // function_call item named cancel_exit with empty JSON arguments.
            const string reply = "{\"id\":\"resp_9\",\"output\":[" +
                "{\"type\":\"message\",\"content\":[{\"type\":\"output_text\",\"text\":\"Okay, staying.\"}]}," +
                "{\"type\":\"function_call\",\"call_id\":\"call_1\",\"name\":\"cancel_exit\",\"arguments\":\"{}\"}]}";

            AIAgentRequestHelper.ResponseResult parsed = AIAgentRequestHelper.ParseResponse(reply);
            // Each tool call becomes a (name, parameter) pair; for "{}" the parameter is the empty
            // string, as the ExtractToolParameter theory below shows.
            var actions = parsed.ToolCalls.Select(c => (c.Name, AIAgentRequestHelper.ExtractToolParameter(c.Arguments))).ToList();
            // The out parameters report whether the screen context changed, whether the reply text
            // should be dropped, and each action's description; cancel_exit is expected to set
            // neither flag.
            bool done = manager.HandleActions(actions, out bool contextChanged, out bool suppressText, out List<string> descriptions);

            Assert.Equal(("resp_9", "Okay, staying."), (parsed.ResponseId, parsed.Text));
            Assert.True(done);
            Assert.False(contextChanged || suppressText);
            Assert.Equal(new[] { "Cancels exiting and returns to the home screen" }, descriptions);
            // Each run action leaves a "[Tool: name] description" entry at the end of the chat
            // history.
            Assert.Equal("[Tool: cancel_exit] Cancels exiting and returns to the home screen", manager.GetChatHistory().Last().Content);
            // Closing the popup may take frames, so the test waits; once it is gone the next
            // prompt must lose its screen entry, its rules and its tool.
            Assert.True(RunUntil(() => !popup.activeSelf), "the exit popup never closed");
            string next = AIAgentOpenAI.BuildLiveBackendInstructions();
            Assert.DoesNotContain("Confirm Exit", next);
            Assert.DoesNotContain("EXIT RULES", next);
            Assert.DoesNotContain("cancel_exit", next);
        }

        [Fact]
        public void A_requested_break_wakes_the_agent_once_its_clamped_time_is_up()
        {
            AIAgentManager manager = StartAgent();
            SignIn();
            manager.HandleAIAgentActivated();

            // Asks for a 45-minute break. The ticks check the clamp: after 29 minutes (1740 s) the
            // wake-up block is still absent, and one minute later (1800 s) it is present, so the
            // break ended after 29 and by 30 minutes instead of at 45.
            Assert.True(manager.HandleAction("go_sleep_for_time", "45"));
            EngineLoop.Tick(29 * 60f);
            // Two frames after each tick let anything that fell due run before the prompt is read.
            EngineLoop.RunFrames(2);
            Assert.DoesNotContain("WAKE-UP RULES", AIAgentOpenAI.BuildLiveBackendInstructions());

            EngineLoop.Tick(60f);
            EngineLoop.RunFrames(2);
            string woken = AIAgentOpenAI.BuildLiveBackendInstructions();
            Assert.Contains("=== CURRENT DIRECTIVES (FOR THIS RESPONSE) ===", woken);
            Assert.Contains("WAKE-UP RULES", woken);
        }

        [Fact]
        public void Stopping_the_flow_ends_the_turn_so_neither_the_break_nor_the_microphone_comes_back()
        {
            AIAgentManager manager = StartAgent();
            SignIn();
            manager.HandleAIAgentActivated();
            // A one-minute break is pending when the flow stops; five minutes of ticks later it
            // must not have woken the agent.
            manager.HandleAction("go_sleep_for_time", "1");

            manager.StopAIFlow();
            EngineLoop.Tick(5 * 60f);
            EngineLoop.RunFrames(2);

            Assert.False(manager.IsListening() || manager.IsProcessing() || manager.IsGeneratingResponse);
            Assert.False(manager.IsDisplayingMessage);
            Assert.DoesNotContain("WAKE-UP RULES", AIAgentOpenAI.BuildLiveBackendInstructions());
            // Even an explicit request to reopen the screen microphone must leave the agent not
            // listening once the flow was stopped.
            manager.ReopenScreenMicrophone();
            Assert.False(manager.IsListening());
        }

        [Theory]
        [InlineData("en-US")]
        // A French device writes decimals with a comma; the request must still be valid JSON.
        [InlineData("fr-FR")]
        public void A_turn_handed_to_the_default_provider_comes_back_as_the_reply_and_a_named_tool_runs_the_games_handler(string culture)
        {
            // Binding to port 0 lets the system pick a free loopback port; the listener is stopped
            // at once and that port number goes to the AI service started next.
            var free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            free.Start();
            int port = ((System.Net.IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            using var ai = new AIService.StandInAIService(port).Start();
            // Writes the secrets resource under Application.dataPath/Resources with a value for
            // each of the four credential fields; the finally block deletes it again.
            string secrets = System.IO.Path.Combine(Application.dataPath, "Resources", AISecrets.ResourcePath + ".json");
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(secrets));
            System.IO.File.WriteAllText(secrets, "{\"Azure_TenantId\":\"t\",\"Azure_ClientId\":\"c\",\"Azure_ClientSecret\":\"s\",\"ElevenLabs_ApiKey\":\"k\"}");
            // Nulls the static _keys field once the file is written; finally later sets it to a
            // fresh instance made through its non-public constructor rather than leaving it null.
            FieldInfo keys = typeof(AISecrets).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static);
            keys.SetValue(null, null);
            // The portal now hands out MasterPrompt; after the portal sign-in below, the manager's
            // cached prompt is expected to become it.
            PortalStandInForTests.Portal.Accounts.MasterPrompt = MasterPrompt;
            // A token cached from an earlier stand-in is unknown to this one.
            typeof(AIAgentAzureOpenAI).GetField("_cachedAccessToken", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // CurrentCulture belongs to the thread, so it is swapped for the theory's culture here
            // and restored in finally before later tests run on this thread.
            var userCulture = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo(culture);
            try
            {
                var host = new GameObject("AIAgentManager");
                host.SetActive(false);
                var manager = host.AddComponent<AIAgentManager>();
                var configs = ScriptableObject.CreateInstance<SOAIAgentPromptConfigurations>();
                // Every endpoint the manager uses points at the local AI service's URL, and both
                // voice configs share one voice id.
                configs.Azure_Token_Uri = ai.Url;
                configs.Azure_AgentsEndpoint = ai.Url + "api/projects/aiagent-project";
                configs.ElevenLabs_TTS_Uri = ai.Url + "v1/text-to-speech";
                configs.ElevenLabs_FemaleVoice = configs.ElevenLabs_MaleVoice = new ElevenLabsVoiceConfig { VoiceId = "voice" };
                manager.PromptConfigs = configs;
                host.SetActive(true);
                // No user from an earlier test is playing when the agent starts.
                Global.UserSettings.ClearLoggedInUser();
                EngineLoop.RunFrames(2);
                StandInPortalAccount(out _, out _);
                Assert.True(RunUntil(() => manager.GetCachedMasterPrompt() == MasterPrompt), "the master prompt never came from the portal");
                // AnswerUser is private, so it is reached through reflection.
                MethodInfo answerUser = typeof(AIAgentManager).GetMethod("AnswerUser", BindingFlags.NonPublic | BindingFlags.Instance);

                answerUser.Invoke(manager, new object[] { "my knee feels better" });
                // The expected reply echoes the user's words, and history ends with the user's
                // line then the reply, which is why [^2] is the user's message.
                Assert.True(RunUntil(() => manager.GetChatHistory().LastOrDefault()?.Content == "You said: my knee feels better"), "no reply came back");
                Assert.True(RunUntil(() => manager.LastTTSDuration > 0), "the reply never went to text to speech");
                Assert.Equal("my knee feels better", manager.GetChatHistory()[^2].Content);

                // A message of the form "tool_name {json}" is expected to lead to a record_pain
                // call with that JSON, after which the tool's output is stated and pain level 6 in
                // area Knee is recorded.
                answerUser.Invoke(manager, new object[] { "record_pain {\"pain_level\": 6, \"area\":\"Knee\"}" });
                Assert.True(RunUntil(() => manager.GetChatHistory().Last().Content.StartsWith("record_pain: Action executed successfully.")), "the tool's output was never stated");
                Assert.Equal((6, "Knee"), (Global.Pain.CurrentPainLevel, Global.Pain.CurrentPainArea));
            }
            finally
            {
                // Restores the culture, the portal's master prompt, the secrets file and the keys
                // field even when an assertion failed.
                System.Globalization.CultureInfo.CurrentCulture = userCulture;
                PortalStandInForTests.Portal.Accounts.MasterPrompt = null;
                System.IO.File.Delete(secrets);
                keys.SetValue(null, Activator.CreateInstance(keys.FieldType, true));
            }
        }

        [Fact]
        public void A_master_prompt_that_changes_while_a_turn_is_in_flight_is_reported_to_that_turn()
        {
            AIAgentManager manager = StartAgent();
            // Clearing the override makes the manager use the master prompt it gets from the
            // portal.
            manager.PromptConfigs.SystemPromptOverride = null;
            try
            {
                // The first sign-in must leave "Old coach." cached before the prompt changes.
                PortalStandInForTests.Portal.Accounts.MasterPrompt = "Old coach.";
                StandInPortalAccount(out _, out _);
                Assert.True(RunUntil(() => manager.GetCachedMasterPrompt() == "Old coach."), "the first prompt never came");

                // The portal's prompt changes and a second account signs in, so a new fetch is
                // under way.
                PortalStandInForTests.Portal.Accounts.MasterPrompt = "New coach.";
                StandInPortalAccount(out _, out _);
                // The turn starts with the new user's fetch still in flight.
                System.Threading.Tasks.Task<bool> changed = manager.RefreshMasterPrompt();

                // RefreshMasterPrompt's task is expected to report true, meaning the prompt
                // changed during this turn, and the cache to hold the new text.
                Assert.True(RunUntil(() => changed.IsCompleted), "the refresh never ended");
                Assert.True(changed.Result);
                Assert.Equal("New coach.", manager.GetCachedMasterPrompt());
            }
            finally { PortalStandInForTests.Portal.Accounts.MasterPrompt = null; }
        }

        [Fact]
        public void A_reply_regenerated_after_a_screen_change_still_hands_over_the_outputs_owed_from_the_turn_before()
        {
            // Builds a streamed reply as server-sent event lines: one text delta, an optional
            // function_call item added at output index 1, and a completed event carrying the
            // response id.
            string Reply(string id, string text, string callId, string tool) =>
                $"data: {{\"type\":\"response.output_text.delta\",\"delta\":\"{text}\"}}\n" +
                (callId == null ? "" : $"data: {{\"type\":\"response.output_item.added\",\"output_index\":1,\"item\":{{\"type\":\"function_call\",\"call_id\":\"{callId}\",\"name\":\"{tool}\"}}}}\n") +
                $"data: {{\"type\":\"response.completed\",\"response\":{{\"id\":\"{id}\"}}}}\n";
            // The three replies are served in order: the first answers "note that", the second
            // answers "open the settings", and because open_settings is context-changing that
            // reply is regenerated, which takes the third reply with no tool call.
            using var ai = new AIAgentTests.LoopbackServer(
                AIAgentTests.LoopbackServer.Reply(200, Reply("resp_1", "Noted.", "call_1", "note")),
                AIAgentTests.LoopbackServer.Reply(200, Reply("resp_2", "Opening.", "call_2", "open_settings")),
                AIAgentTests.LoopbackServer.Reply(200, Reply("resp_3", "Here are your settings.", null, null)));
            // Unlike the other tests, the keys object gets a non-empty API key here, so the chat
            // client sends its turns to the loopback server; finally resets the field to a blank
            // instance.
            FieldInfo keys = typeof(AISecrets).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static);
            object key = Activator.CreateInstance(keys.FieldType, true);
            keys.FieldType.GetField("OpenAI_ApiKey").SetValue(key, "k");
            keys.SetValue(null, key);
            try
            {
                AIAgentManager manager = StartAgent();
                // The URI is set after StartAgent, so only this test's loopback server receives
                // the turns.
                manager.PromptConfigs.OpenAI_Uri = ai.Url;
                SignIn();
                // note does nothing when run; open_settings is marked ContextChanging, which is
                // what forces the regeneration in the second turn.
                manager.AddAIFunctionality("note", "Note", _ => { });
                manager.AddAIFunctionality("open_settings", "Settings panel.", _ => { }).ContextChanging = true;

                var first = AIAgentOpenAI.GetChatResponseToUser("note that");
                Assert.True(RunUntil(() => first.IsCompleted), "the first turn never ended");
                var second = AIAgentOpenAI.GetChatResponseToUser("open the settings");
                Assert.True(RunUntil(() => second.IsCompleted), "the second turn never ended");

                // The regeneration chains onto the first reply, whose call is answered in its input.
                Assert.Equal(3, ai.Requests.Count);
                Assert.Contains("\"previous_response_id\":\"resp_1\"", ai.Requests[2].body);
                Assert.Contains("{\"type\":\"function_call_output\",\"call_id\":\"call_1\"", ai.Requests[2].body);
            }
            finally { keys.SetValue(null, Activator.CreateInstance(keys.FieldType, true)); }
        }

        // ---------------------------------------------------------------- tool dispatch rules

        [Fact]
        public void A_batch_of_tool_calls_runs_each_known_enabled_action_and_reports_any_failure()
        {
            AIAgentManager manager = StartAgent();
            SignIn();
            var ran = new List<string>();
            // The description "Settings panel. Shows options." is expected to give "Opened
            // Settings panel": its first sentence without the full stop, after "Opened".
            manager.AddAIFunctionality("open_settings", "Settings panel. Shows options.", v => ran.Add("settings:" + v)).ContextChanging = true;
            manager.AddAIFunctionality("broken", "Broken", _ => throw new InvalidOperationException("boom"));
            manager.AddAIFunctionality("hidden", "Hidden", _ => ran.Add("hidden")).Enabled = false;

            // Expected per entry: "none" gives a null description and runs nothing; an unknown
            // name gives "unknown action no_such_tool"; the disabled action reports its
            // description but does not run; the throwing one reports its description and logs
            // FAILED with the exception message; open_settings runs with "audio" and sets
            // contextChanged. The one failure makes the result false.
            bool all = manager.HandleActions(new List<(string, string)>
            {
                ("none", ""), ("no_such_tool", ""), ("hidden", ""), ("broken", ""), ("open_settings", "audio")
            }, out bool contextChanged, out _, out List<string> descriptions);

            Assert.False(all);
            Assert.True(contextChanged);
            Assert.Equal(new[] { "settings:audio" }, ran);
            Assert.Equal(new[] { null, "unknown action no_such_tool", "Hidden", "Broken", "Opened Settings panel" }, descriptions);
            Assert.Equal(new[] { "[Tool: broken] FAILED: boom", "[Tool: open_settings] Opened Settings panel" },
                manager.GetChatHistory().Select(h => h.Content).TakeLast(2));
        }

        [Fact]
        public void Speech_that_was_not_the_users_runs_no_other_tool_and_suppresses_the_reply()
        {
            AIAgentManager manager = StartAgent();
            SignIn();
            int opened = 0;
            manager.AddAIFunctionality("open_settings", "Settings", _ => opened++);

            // stop_listening_not_user comes after open_settings yet still keeps it from running,
            // and only one description is returned.
            bool done = manager.HandleActions(new List<(string, string)> { ("open_settings", ""), ("stop_listening_not_user", "") },
                out _, out bool suppressText, out List<string> descriptions);

            Assert.True(done);
            Assert.True(suppressText);
            Assert.Equal(0, opened);
            Assert.Single(descriptions);
        }

        /// <summary>
        /// Cases include a level of 15 that is expected to be clamped to 10 with area Knee kept,
        /// and a bare "3" read as the level with area General.
        /// </summary>
        [Theory]
        [InlineData("{\"pain_level\": 15, \"area\":\"Knee\"}", 10, "Knee")]
        [InlineData("{\"pain_level\": 4, \"area\": \"Knee\"}", 4, "General")]
        [InlineData("3", 3, "General")]
        public void A_pain_rating_from_the_model_is_read_from_its_arguments_and_recorded(string arguments, int level, string area)
        {
            AIAgentManager manager = StartAgent();
            SignIn();

            Assert.True(manager.HandleAction("record_pain", arguments));

            Assert.Equal(level, Global.Pain.CurrentPainLevel);
            Assert.Equal(area, Global.Pain.CurrentPainArea);
            // The recorded level also appears in the prompt's profile as pain_severity.
            Assert.Contains($"\"pain_severity\": \"{level}\"", AIAgentOpenAI.BuildLiveBackendInstructions());
        }

        [Fact]
        public void The_pain_popup_of_a_closed_scene_can_no_longer_be_opened_by_the_agent()
        {
            AIAgentManager manager = StartAgent();
            SignIn();
            // Two frames after building the popup pass before the agent is asked to open it.
            var popup = UIRig.Build<PainRatingPopup>();
            EngineLoop.RunFrames(2);
            Assert.True(manager.HandleAction("open_pain_popup", ""));
            Assert.True(popup.IsOpen);

            // Once the popup's object is destroyed, both of its actions are expected to return
            // false.
            UnityEngine.Object.Destroy(popup.gameObject);
            EngineLoop.RunFrames(2);

            Assert.False(manager.HandleAction("open_pain_popup", ""));
            Assert.False(manager.HandleAction("set_pain_level", "3"));
        }

        /// <summary>
        /// A "value" field wins over other fields; a single field gives its value as text (45); two
        /// fields with no "value" give the whole object; an empty object gives "".
        /// </summary>
        [Theory]
        [InlineData("{\"value\":\"Male\",\"why\":\"asked\"}", "Male")]
        [InlineData("{\"pain_level\":3,\"area\":\"knee\"}", "{\"pain_level\":3,\"area\":\"knee\"}")]
        [InlineData("{\"minutes\": 45}", "45")]
        [InlineData("{}", "")]
        public void A_tool_calls_arguments_give_its_value_field_or_its_only_value_or_the_whole_object(string arguments, string parameter)
        {
            Assert.Equal(parameter, AIAgentRequestHelper.ExtractToolParameter(arguments));
        }

        // ---------------------------------------------------------------- conversation log

        [Fact]
        public void Conversation_rows_reach_the_portal_and_a_row_whose_latest_send_failed_stays_stale_until_resent()
        {
            AIAgentManager manager = StartAgent();
            StandInPortalAccount(out PortalServer.PortalAccounts.Account account, out WCFLoginResponse login);
            // Consent lives in the user's save data: it is given once the first upload of that data has come back,
            // and counts once the portal's copy holds it.
            Assert.True(RunUntil(() => account.UserData != null), "the user's save data never reached the portal");
            // RunUntil with an elapsed-time condition serves as a 500 ms wait that keeps the
            // engine running before consent is set.
            var settle = Stopwatch.StartNew();
            RunUntil(() => settle.ElapsedMilliseconds > 500);
            Global.UserSettings.ConversationLogConsent = true;
            Assert.True(RunUntil(() => account.UserData.Contains("\"ConversationLogConsent\":true")), "the consent never reached the portal");
            var portal = Singleton<PortalService>.Instance;

            manager.AddUserMessageToHistory("my knee is better");
            Assert.True(RunUntil(() => Rows(account).Any(r => r.Content == "my knee is better" && !r.IsAgent)), "the user row never reached the portal");

            var settings = Singleton<AppSettings>.Instance;
            // An invalid token makes the assistant row's send fail, so its id lands in
            // StaleConversationMessageIds.
            settings.ApiToken = "not-a-token";
            manager.AddAssistantMessageToHistory("Great to hear.");
            Assert.True(RunUntil(() => portal.StaleConversationMessageIds.Count == 1), "the failed row was not marked stale");
            Guid stale = portal.StaleConversationMessageIds.Single();

            // With the real token back, flagging the current agent message sends that row again;
            // the stale set must empty and the portal's copy must carry the flag text.
            settings.ApiToken = login.Token;
            Assert.True(manager.FlagCurrentAgentMessage("sounded odd"));
            Assert.True(RunUntil(() => portal.StaleConversationMessageIds.Count == 0), "the resent row stayed stale");
            WCFLogConversationMessageRequest row = Rows(account).Single(r => r.Id == stale);
            Assert.Equal(("Great to hear.", "sounded odd", true), (row.Content, row.FlaggedByUser, row.IsAgent));
        }

        private static WCFLogConversationMessageRequest[] Rows(PortalServer.PortalAccounts.Account account)
        {
            // Copies the account's rows into an array under the account's lock and returns the
            // copy for searching.
            lock (account) return account.Conversation.ToArray();
        }

        private static void StandInPortalAccount(out PortalServer.PortalAccounts.Account account, out WCFLoginResponse login)
        {
            // A fresh address on every call gives each sign-in a new account, even twice in one
            // test as the master prompt test needs.
            string email = $"agent-{Guid.NewGuid():N}@example.test";
            account = PortalStandInForTests.Portal.Accounts.Add(email, "agent-pass", firstName: "Ana", aiFeaturesEnabled: true);
            WCFLoginResponse answer = null;
            // Login answers through a callback; the test waits for the answer and requires it to
            // succeed.
            Singleton<PortalService>.Instance.Login(email, "agent-pass", (_, r) => answer = r);
            Assert.True(RunUntil(() => answer != null) && answer.Success, "no sign-in at the portal stand-in");
            var settings = Singleton<AppSettings>.Instance;
            // The app settings then take the username and token and process the validated login,
            // as after an ordinary sign-in, so the game's later portal calls use this account.
            settings.CurrentUsername = email;
            settings.ApiToken = answer.Token;
            settings.ProcessValidatedToken(answer);
            login = answer;
        }
    }
}
