using DG.Tweening;
using General;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Unity.Services.Analytics;
using Unity.Services.Core;
using Unity.Services.Core.Environments;
using General.Extensions;
using General.Debugging;
using General.Globals;
using OBTENEX.Portal.Lib;
using UnityEngine.Device;

#if UNITY_IOS
using Unity.Advertisement.IosSupport;
#endif
using System.Threading;
using Unity.Services.Analytics;

namespace AIAgent
{
    //Boots up ---> Agent Initialization -----> From Settings:  If agent is active, show it with idle message "hi" ---> if playing show agent paused.. On Activity End, Show ai post activity
    public partial class AIAgentManager : Singleton<AIAgentManager>
    {
        private void GenerateAgentGreeting()
        {
            if (_setupCompleteGreetingOwed)
            {
                _setupCompleteGreetingOwed = false;
                // A setup-complete greeting also consumes the once-per-session HOME
                // arrival intro — otherwise the next home entry would immediately
                // re-announce home on top of the setup completion.
                GlobalBehaviours.Global.UserSettings.TryClaimHomeScreenIntro();
                _isProcessing = true;
                InjectMessage(SetupCompleteTextKey.GetLocalizedText(), SetupCompleteNarratorKey);
                return;
            }

            // NOTE (home-entry intro invariant): the once-per-session home gate MUST run
            // BEFORE any other home work that enqueues live context. The arrival line
            // is constant so it bypasses the conversation model entirely.
            if (GlobalBehaviours.Global.UserSettings.TryClaimHomeScreenIntro())
            {
                // First ever home arrival: play the constant introduction line instead of
                // fetching a model-generated greeting.
                string firstGreeting = "AIAgent/FirstGreeting".GetLocalizedText();
                _isProcessing = true;
                AudioClip intoClip = NarratorAudio.GetClip(HomeScreenGreetingNarratorKey);
                Debug.Log($"[AIAgent] Home arrival line: clip={(intoClip != null ? intoClip.name : "NULL")} " +
                          $"mode={CurrentAIMode} widgetReady={IsWidgetReady} widgetActivated={_widgetActivated} " +
                          $"text=\"{firstGreeting}\"");
                InjectMessage(firstGreeting, HomeScreenGreetingNarratorKey);
                General.JaltadorAnalytics.OnboardingFunnel.Passed(General.JaltadorAnalytics.OnboardingStep.FirstGreeting, General.JaltadorAnalytics.OnboardingOutcome.Completed);
                return;
            }

            // Greet from the home intent gesture.
            EnqueueGreetingBlocks();
            _taskCounter++;
            _activeTask = _taskCounter;
            _isProcessing = true;
            _requestStartTime = Time.realtimeSinceStartup;
            int localTracker = _activeTask;

            bool liveVoiced = UseLivePipeline;
            _liveVoicedTask = liveVoiced ? localTracker : 0;
            if (!liveVoiced
                && PromptConfigs != null
                && PromptConfigs.VoicePipeline == VoicePipeline.GPTLive)
            {
                // Configured for live but unable to run right now. Say so — never stay
                // mute or fall back invisibly while the product copy promises instant voice.
                Debug.Log("[AIAgentLive] Greeting stays on the chained pipeline — " + LivePipelineBlocker);
            }

            InitializeTextGenProvider();
            _textGenStartTime = Time.realtimeSinceStartup;
            _textGenFirstDeltaCaptured = false;

            Action<string> onSuccess = response =>
            {
                if (localTracker == _activeTask)
                {
                    _activeTask = 0;

                    // Live voice owns delivery: the spoken greeting and its companions come
                    // from the live model's turn, and SpeakThroughLive owns the turn's life
                    // from here. Writing the text into the output surface too would render
                    // every word — on home entry, the first impression — twice.
                    if (liveVoiced)
                    {
                        SpeakThroughLive(response);
                        return;
                    }

                    SetMessageToShow(response);
                }
                else
                {
                    _isProcessing = false;
                }
            };
            Action<string> onFailure = failureMsg =>
            {
                Debug.LogError($"[AIAgent] GenerateAgentGreeting failed: {failureMsg}");
                _isProcessing = false;
                if (localTracker == _activeTask) _activeTask = 0;
            };

            var conversation = RenewTurnCancellation();
            switch (PromptConfigs.TextGenProvider)
            {
                case TextGenerationProvider.OpenAI:
                    AIAgentOpenAI.GetChatResponseToUser("Start the conversation.", onSuccess, onFailure, null, conversation, null, false);
                    break;
                case TextGenerationProvider.Gemini:
                    AIAgentGemini.GetChatResponseToUser("Start the conversation.", onSuccess, onFailure);
                    break;
                case TextGenerationProvider.AzureOpenAI:
                default:
                    AIAgentAzureOpenAI.GetChatResponseToUser("Start the conversation.", onSuccess, onFailure);
                    break;
            }
        }

        // === Post-Activity Message ===

        /// <summary>
        /// Called by PendingNavigationController before scene transition to set
        /// which activity the user just completed. The actual message generation
        /// is deferred to GeneratePostActivityMessage() which is called when the
        /// new scene's UI is ready.
        /// This method stores context that is safe to call during OnDisable.
        /// </summary>
        public void SetLastCompletedActivity(string activityName, bool premature = false)
        {
            _lastCompletedActivityName = activityName;
            _lastActivityWasPremature = premature;
            // NEVER call StopCoroutine/StartCoroutine here — this can run on the Shutter UI
            // (which may be a non-rooted prefab whose StartCoroutine calls would error).
        }

        /// <summary>
        /// Called from AgentPanels.OnEnable to check if there's a pending
        /// post-activity message to generate.
        /// </summary>
        public bool HasPendingPostActivityMessage()
        {
            if (!IsAgentActive)
                return false;
            return !string.IsNullOrEmpty(_lastCompletedActivityName);
        }

        public void GeneratePostActivityMessage()
        {
            if (!IsAgentActive)
                return;
            if (string.IsNullOrEmpty(_lastCompletedActivityName))
                return;

            SetBaseBackgroundMode(false);
            _widget?.Show();

            string activityName = _lastCompletedActivityName;
            bool activityWasPremature = _lastActivityWasPremature;
            _lastCompletedActivityName = null;
            _lastActivityWasPremature = false;
            _currentAIContext = AIAgentContext.PostActivity;
            MarkConversationStart(nameof(AIAgentContext.PostActivity));

            _taskCounter++;
            _activeTask = _taskCounter;
            _isProcessing = true;
            _requestStartTime = Time.realtimeSinceStartup;
            int localTracker = _activeTask;

            InitializeTextGenProvider();

            // Default to the standard post-activity block; if the user stopped the activity
            // via the X without completing, swap to the premature variant so the agent
            // doesn't congratulate them or refer to "today's remaining activities" as if
            // the current one had finished.
            string messagePrompt;
            if (activityWasPremature)
            {
                EnqueuePromptBlockGroup("post_activity_premature");
                messagePrompt = $"The user stopped the activity '{activityName}' before completing it. Start the conversation.";
            }
            else
            {
                string nextBlock = GetTodaysProgramStatus() == "all activities completed for today"
                    ? "post_activity_program_done"
                    : "post_activity_program_next";
                EnqueuePromptBlockGroup("post_activity", nextBlock);
                messagePrompt = $"The user just completed the activity: {activityName}. Start the conversation.";
            }
            _textGenStartTime = Time.realtimeSinceStartup;
            _textGenFirstDeltaCaptured = false;

            Action<string> onSuccess = response =>
            {
                if (localTracker == _activeTask)
                {
                    LastTextGenDuration = Time.realtimeSinceStartup - _textGenStartTime;
                    if (!_textGenFirstDeltaCaptured)
                    {
                        // Non-streaming path: first-delta == full duration; no overlap possible.
                        LastTextGenFirstDeltaDuration = LastTextGenDuration;
                        _textGenFirstDeltaCaptured = true;
                    }
                    _activeTask = 0;
                    SetMessageToShow(response);
                    // SetMessageToShow stores a tagged copy in _injectedMessage for proactive messages.
                    // For post-activity, push to chat history ourselves with tags stripped.
                    string cleanText = AIAgentEmotionTags.StripTags(response);
                    AddAssistantMessageToHistory(cleanText);
                }
                else
                {
                    _isProcessing = false;
                }
            };

            Action<string> onFailure = failureMsg =>
            {
                Debug.LogError($"[AIAgent] GeneratePostActivityMessage failed: {failureMsg}");
                _isProcessing = false;
                if (localTracker == _activeTask) _activeTask = 0;
            };

            var conversation = RenewTurnCancellation();
            switch (PromptConfigs.TextGenProvider)
            {
                case TextGenerationProvider.OpenAI:
                    AIAgentOpenAI.GetChatResult(messagePrompt, onSuccess, onFailure, conversation);
                    break;
                case TextGenerationProvider.Gemini:
                    AIAgentGemini.GetChatResult(messagePrompt, onSuccess, onFailure);
                    break;
                case TextGenerationProvider.AzureOpenAI:
                default:
                    AIAgentAzureOpenAI.GetChatResult(messagePrompt, onSuccess, onFailure);
                    break;
            }
        }

        // === Idle Wake-Up Message ===

        private void GenerateIdleWakeUpMessage(float minutesSlept)
        {
            if (!IsAgentActive)
                return;

            SetBaseBackgroundMode(false);
            _widget?.Show();
            _currentAIContext = AIAgentContext.IdleWakeUp;
            EnqueuePromptBlockGroup("idle_wakeup");

            _taskCounter++;
            _activeTask = _taskCounter;
            _isProcessing = true;
            _requestStartTime = Time.realtimeSinceStartup;
            int localTracker = _activeTask;

            InitializeTextGenProvider();

            string messagePrompt = $"The user asked for a {minutesSlept}-minute break and the timer just ended. Check in warmly — do not open or suggest a specific activity yet.";
            _textGenStartTime = Time.realtimeSinceStartup;
            _textGenFirstDeltaCaptured = false;

            Action<string> onSuccess = response =>
            {
                if (localTracker == _activeTask)
                {
                    LastTextGenDuration = Time.realtimeSinceStartup - _textGenStartTime;
                    if (!_textGenFirstDeltaCaptured)
                    {
                        // Non-streaming path: first-delta == full duration; no overlap possible.
                        LastTextGenFirstDeltaDuration = LastTextGenDuration;
                        _textGenFirstDeltaCaptured = true;
                    }
                    _activeTask = 0;
                    SetMessageToShow(response);
                    string cleanText = AIAgentEmotionTags.StripTags(response);
                    AddAssistantMessageToHistory(cleanText);
                }
                else
                {
                    _isProcessing = false;
                }
            };

            Action<string> onFailure = failureMsg =>
            {
                Debug.LogError($"[AIAgent] GenerateIdleWakeUpMessage failed: {failureMsg}");
                _isProcessing = false;
                if (localTracker == _activeTask) _activeTask = 0;
            };

            var conversation = RenewTurnCancellation();
            switch (PromptConfigs.TextGenProvider)
            {
                case TextGenerationProvider.OpenAI:
                    AIAgentOpenAI.GetChatResponseToUser(messagePrompt, onSuccess, onFailure, null, conversation, null, true);
                    break;
                case TextGenerationProvider.Gemini:
                    AIAgentGemini.GetChatResponseToUser(messagePrompt, onSuccess, onFailure);
                    break;
                case TextGenerationProvider.AzureOpenAI:
                default:
                    AIAgentAzureOpenAI.GetChatResponseToUser(messagePrompt, onSuccess, onFailure);
                    break;
            }
        }

        /// <summary>
        /// Cancels the previous turn's requests and hands out a fresh token for the new turn.
        /// Also re-arms the one-shot latency timeout for that turn.
        /// </summary>
        private CancellationToken RenewTurnCancellation()
        {
            _turnCts?.Cancel();
            _turnCts?.Dispose();
            _turnCts = new CancellationTokenSource();
            _latencyTimeoutHandled = false;
            return _turnCts.Token;
        }

        // === Latency Timeout / STT Failure Messages ===

        /// <summary>
        /// Aborts the in-flight turn when no output arrived inside the latency budget
        /// and shows the canned connection-degraded message, once per turn.
        /// </summary>
        public void HandleLatencyTimeout()
        {
            if (_currentAIContext == AIAgentContext.None)
                return;

            // If the voice turn was abandoned (user dismissed or re-triggered the agent),
            // silently stop — don't inject the "I can't reach the AI" message into a new session.
            if (!_isProcessing)
                return;

            // Only ever show this once — don't pile up repeated "can't reach the AI"
            // announcements if the timer re-fires.
            if (_latencyTimeoutHandled)
                return;
            _latencyTimeoutHandled = true;

            // No output arrived inside the latency budget: abort the in-flight turn
            // entirely (provider request AND TTS synthesis) and say the canned
            // connection-degraded line. This is the single timeout response — there
            // is no LLM "explain the delay" turn anymore.
            Debug.LogWarning("[AIAgent] AI latency budget exceeded with no output — aborting turn and showing connection-degraded message");
            AbandonPendingTurnTelemetry("timeout");
            _turnCts?.Cancel();
            _activeTask = 0;
            InterruptTTS();

            string degradedMsg = ConnectionDegradedLocalizationKey.GetLocalizedText();
            _suppressAutoListenAfterMessage = true;
            InjectMessage(degradedMsg, ConnectionDegradedNarratorKey, suppressTtsFallback: true);
        }

        /// <summary>
        /// Shows the canned terminal failure message — turn abandoned, protected
        /// session state untouched (see AIAgentConfig.TerminalFailureLocalizationKey).
        /// </summary>
        public void HandleTerminalFailure()
        {
            if (_currentAIContext == AIAgentContext.None || _latencyTimeoutHandled)
                return;

            var message = TerminalFailureLocalizationKey.GetLocalizedText();
            _suppressAutoListenAfterMessage = true;
            InjectMessage(message, TerminalFailureNarratorKey, suppressTtsFallback: true);
        }

        /// <summary>
        /// Shows the canned local STT failure message (see
        /// AIAgentConfig.STTFailureLocalizationKey). Platform-STT-only: the AI
        /// service is never told, so this must not increment the provider
        /// failure streak.
        /// </summary>
        public void HandleSTTFailure()
        {
            if (_currentAIContext == AIAgentContext.None)
                return;

            var message = STTFailureLocalizationKey.GetLocalizedText();
            _suppressAutoListenAfterMessage = true;
            InjectMessage(message, STTFailureNarratorKey, suppressTtsFallback: true);
        }

        // === STT Restart Coroutine ===

        private IEnumerator RestartListeningNextFrame()
        {
            yield return null; // Wait one frame for provider cleanup
            // If the agent went away (user tapped OFF while permission dialog was showing), don't restart
            if (_currentAIContext == AIAgentContext.None)
            {
                _isListening = false;
                _widget?.ResetToIdle();
                yield break;
            }
            _isListening = false;
            StartListening();
        }

        /// <summary>
        /// Keeps the agent in a listening state while the user may still fix the
        /// microphone device. Nothing is announced and no error state is shown —
        /// the widget's normal listening rings are the whole signal.
        /// </summary>
        private void HoldListeningForDeadMicrophone(string failureMessage)
        {
            _sttAttempt = 0;
            if (!_micHoldActive)
            {
                _micHoldActive = true;
                _micHoldStartedAt = Time.realtimeSinceStartup;
                Debug.LogWarning($"[AIAgent] Microphone could not start — holding the listen for the mic rescue: {failureMessage}");
            }

            if (MicHoldExpired())
            {
                _micHoldActive = false;
                _widget?.ResetToIdle();
                return;
            }

            _isListening = true;
            StartCoroutine(RetryMicStartWhenWorthIt());
        }

        private bool MicHoldExpired()
        {
            if (_widget != null && _widget.IsMicSettingsOpen)
                return false;
            return Time.realtimeSinceStartup - _micHoldStartedAt >= MicStartHoldSeconds;
        }

        /// <summary>
        /// Tries again only once the device becomes selectable or when a user
        /// action explicitly asks us to try, not every two seconds forever.
        /// </summary>
        private IEnumerator RetryMicStartWhenWorthIt()
        {
            var poll = new WaitForSecondsRealtime(MicStartPollSeconds);
            do
            {
                yield return poll;
                if (!_micHoldActive || !_isListening)
                    yield break;

                if (_currentAIContext == AIAgentContext.None || MicHoldExpired())
                {
                    _isListening = false;
                    _micHoldActive = false;
                    _widget?.ResetToIdle();
                    yield break;
                }
            } while (!MicrophoneDevice.ShouldAttemptStart);

            _isListening = false;
            _isMicStartRetry = true;
            StartListening();
        }

        /// <summary>
        /// Asks for microphone permission first, then resumes this same listen.
        /// Runtime permission prompts cannot safely run while Unity is opening an
        /// input device, so permission always comes before device start.
        /// </summary>
        private IEnumerator AskForMicrophoneThenListen(bool micStartRetry, int listenGeneration)
        {
            yield return StartCoroutine(MicrophoneDevice.RequestPermission());

            if (!_isListening || listenGeneration != _listenGeneration ||
                _currentAIContext == AIAgentContext.None)
            {
                yield break;
            }

            _isListening = false;
            _isMicStartRetry = micStartRetry;
            StartListening();
        }

        private IEnumerator RetryListeningNextFrame()
        {
            yield return null; // Wait one frame for provider cleanup
            // If the agent went away (user tapped OFF mid-listen), don't restart.
            // Do NOT touch IsProcessing or IsAudioPlaying — those are cleared only through
            // the single-owner path (StopOut).
            if (_currentAIContext == AIAgentContext.None)
                yield break;
            StartListening();
        }

        /// <summary>
        /// Applies a deferred disable after the exit animation completes.
        /// </summary>
        private void ApplyPendingModeChange()
        {
            if (!_disablePending) return;
            _disablePending = false;
            CurrentAIMode = AIFeaturePreference.Off;
            UpdateAISettingsHints();
            Debug.Log("[AIAgent] Deferred disable applied.");
        }

        // Idle timer management

        private void CancelIdleTimer()
        {
            if (_idleTimerCoroutine != null)
            {
                StopCoroutine(_idleTimerCoroutine);
                _idleTimerCoroutine = null;
                Debug.Log("[AIAgent] Idle timer cancelled");
            }
        }

        /// <summary>
        /// "OK, rest a while" — user accepted the break. The agent says goodbye, but
        /// no wake-up timer runs: they come back the way they wanted — by speaking.
        /// </summary>
        public void GoToSleep()
        {
            CancelIdleTimer();
            _suppressAutoListenAfterMessage = true;
            Debug.Log("[AIAgent] go_to_sleep: sleeping with no auto-wake timer");
        }

        public void StopListeningNotUser()
        {
            if (_currentAIContext == AIAgentContext.None) return;
            CancelIdleTimer();
            new TelemetryEvent("AITelemetry", "not_user_stop")
                .Add("outcome", "not_user_stop")
                .Add("ctx", _currentAIContext.ToString())
                .Add("words", AIAgentDeepgramStreaming.CountWords(_lastUserTranscript))
                .Log(LogType.Warning);
            _suppressAutoListenAfterMessage = true;
            string notTheUser = NotTheUserLocalizationKey.GetLocalizedText();
            if (!string.IsNullOrWhiteSpace(notTheUser))
                InjectMessage(notTheUser, NotTheUserNarratorKey);
            else
            {
                _suppressAutoListenAfterMessage = false;
                _widget?.ResetToIdle();
                TryRestoreBackgroundAfterWake();
            }
        }

        private IEnumerator IdleTimerCoroutine(float minutes)
        {
            yield return new WaitForSecondsRealtime(minutes * 60f);
            _idleTimerCoroutine = null;

            if (_currentAIContext == AIAgentContext.None)
                yield break;

            if (CurrentAIMode == AIFeaturePreference.Off)
                yield break;

            Debug.Log($"[AIAgent] Idle timer fired after {minutes} minutes, generating wake-up message");
            GenerateIdleWakeUpMessage(minutes);
        }

        public void InjectMessage(string displayText, string narratorKey = null, bool suppressTtsFallback = false, AudioClip clipOverride = null)
        {
            if (_currentAIContext == AIAgentContext.None)
                return;

            ResetAcknowledgement();
            _injectedMessage = displayText;
            // Agent chat lines are user-facing narrative: shown in subtitles, persisted
            // to session memory.
            if (!SubtitleMode)
            {
                StagePendingAgentLog(displayText);
            }

            // Use pre-loaded clip if provided by caller
            AudioClip clip = clipOverride;
            if (clip == null && !string.IsNullOrEmpty(narratorKey))
            {
                clip = NarratorAudio.GetClip(narratorKey);
            }

            if (clip != null && (CurrentAIMode == AIFeaturePreference.TextAndVoice || SubtitleMode))
            {
                // Play pre-recorded audio directly — no TTS needed.
                // In subtitle mode, always play audio (subtitles + voice, never text-only).
                _messageToShow = displayText;
                _messageAudio = clip;
                _messageAudioIsOwned = false;
                BeginMessageDelivery();
                _isProcessing = false;
                _isStreamingTTS = false;
                _streamingTTSComplete = false;
                _streamedAudioDuration = 0f;
                return;
            }

            // No pre-recorded clip — use SetMessageToShow which triggers TTS when needed
            if (suppressTtsFallback)
            {
                // No TTS fallback (e.g., connection degraded) — show as text immediately
                _messageToShow = AIAgentEmotionTags.StripTags(displayText);
                BeginMessageDelivery();
                _isProcessing = false;
                _isStreamingTTS = false;
                _streamingTTSComplete = false;
                _streamedAudioDuration = 0f;
                return;
            }

            SetMessageToShow(displayText);
        }

        private void SetMessageToShow(string newMessage)
        {
            if (_currentAIContext == AIAgentContext.None)
                return;
            // Drop a reply whose turn completed after the agent was disabled. Otherwise it
            // would be saved to memory and added to chat history.
            // Deliberate empty/sentinel writes still pass through.
            if (!string.IsNullOrEmpty(newMessage) && IsStaleForDisabledAgent())
                return;

            _rawMessageText = newMessage; // Preserved for emotion tag extraction in BeginMessageDelivery
            string cleanStreamingText = AIAgentEmotionTags.StripTags(newMessage);
            // Inworld: keep the [bracket] direction tags in the SPOKEN text; only UNKNOWN
            // bracket content is removed.
            string ttsStreamingText = PromptConfigs.TTSProvider == TTSProvider.Inworld
                ? AIAgentEmotionTags.StripUnknownTags(newMessage) : cleanStreamingText;
            // If an acknowledgement is currently on screen, hold the real response
            // so it swaps in right after the ack fades out (bundling, not stacking).
            if (_ackActive && !string.IsNullOrEmpty(newMessage))
            {
                _ackHeldText = cleanStreamingText;
            }
            else
            {
                _messageToShow = WithAckPrefix(cleanStreamingText);
            }
            if (!string.IsNullOrEmpty(newMessage) && !_isDisplayingMessage)
            {
                LastRequestToWidgetDuration = Time.realtimeSinceStartup - _requestStartTime;
            }

            if (!string.IsNullOrEmpty(_messageToShow))
            {
                BeginMessageDelivery();

                if (CurrentAIMode == AIFeaturePreference.TextAndVoice)
                {
                    // Streaming TTS prefetch produced audio for exactly this text — drop the
                    // local copy and skip synthesis.
                    if (_prefetchedTtsText != null && _prefetchedTtsText == ttsStreamingText)
                    {
                        _prefetchedTtsText = null;
                        _isProcessing = false;
                        return;
                    }
                    _prefetchedTtsText = null;

                    // Cancel any in-flight TTS before starting a new one, so rapid successive
                    // messages don't play back as an overlapping backlog.
                    DestroyMessageAudioIfOwned();
                    _ttsTaskCounter++;
                    _activeTtsTask = _ttsTaskCounter;
                    int localTtsTracker = _activeTtsTask;
                    _ttsStartTime = Time.realtimeSinceStartup;

                    // Determine which TTS path to use
                    if (ShouldUseStreamingTTS())
                    {
                        // Streaming path - begin playback as soon as chunks arrive
                        RequestStreamingTTS(
                            ttsStreamingText,
                            onFirstChunkReady: () =>
                            {
                                // TTS dispatch completed (audio may still be streaming)
                            },
                            onError: errorMsg =>
                            {
                                if (localTtsTracker != _activeTtsTask) return;
                                _isProcessing = false;
                                _activeTtsTask = 0;
                                _messageToShow = string.Empty;
                                FlushPendingAgentLog();
                                _isDisplayingMessage = false;
                            }
                        );
                    }
                    else
                    {
                        // CLASSIC: Wait for full audio, then play
                        RequestTTS(
                            ttsStreamingText,
                            onSuccess: audioClip =>
                            {
                                if (localTtsTracker != _activeTtsTask)
                                {
                                    // Stale TTS result from a previous message.
                                    // Destroy the orphan clip to prevent memory leaks.
                                    if (audioClip != null) Destroy(audioClip);
                                    return;
                                }
                                // First-batch-play == end-of-whole-TTS for the classic path (single shot).
                                LastTTSDuration = Time.realtimeSinceStartup - _ttsStartTime;
                                LastTTSTotalDuration = LastTTSDuration;
                                _isProcessing = false;
                                _activeTtsTask = 0;
                                _messageAudio = audioClip;
                            },
                            onError: errorMsg =>
                            {
                                if (localTtsTracker != _activeTtsTask) return;
                                _isProcessing = false;
                                _activeTtsTask = 0;
                                _messageToShow = string.Empty;
                                FlushPendingAgentLog();
                                _isDisplayingMessage = false;
                            }
                        );
                    }
                }
                else
                {
                    _isProcessing = false;
                }
            }
            else
            {
                _isProcessing = false;
                FlushPendingAgentLog();
                _isDisplayingMessage = false;
                _rawMessageText = null;
                _activeTtsTask = 0; // No TTS — cancel stale-tracking
                CleanupStreamingTTS();
                DestroyMessageAudioIfOwned();
            }
        }

        /// <summary>
        /// Called by OptionsMenuController when the microphone setting changes while listening.
        /// Tears down the whole capture pipeline and re-listens on the new device.
        /// Valid only while still listening.
        /// </summary>
        public void RestartListeningForMicrophoneChange()
        {
            if (!_isListening)
                return;
            StopActiveSttProviders();
            StopLiveMic();
            _isListening = false;
            UserRecordingText = "";
            StartListening();
        }

        /// <summary>
        /// Stop whichever STT capture is live.
        /// </summary>
        private static void StopActiveSttProviders()
        {
            AIAgentDeepgram.StopIfActive();
            AIAgentWhisper.StopIfActive();
            AIAgentAzureSpeech.StopIfActive();
            AIAgentDeepgramStreaming.StopIfActive();
        }

        private void StartListening()
        {
            bool micStartRetry = _isMicStartRetry;
            _isMicStartRetry = false;

            // Don't start a new STT session while an LLM request is in flight.
            // AnswerUser (which is called when STT succeeds) owns _activeTask during the
            // request lifetime. Starting a second STT session now would cause the second
            // session's callback to call AnswerUser, which would then be silently ignored
            // (AnswerUser guards against _activeTask != 0) — discarding what the user said.
            if (_activeTask != 0)
            {
                return;
            }

            // Don't open the microphone over the agent's OWN audio: without this gate the
            // mic captures the tail of the agent's spoken utterance as "user speech".
            // Refuse here, BEFORE the _isListening latch, so callers can simply re-request
            // once the message signals its end.
            if (_isDisplayingMessage || (_widget != null && _widget.IsAudioPlaying))
            {
                Debug.LogWarning("[AIAgent] StartListening refused — agent message still delivering (half-duplex gate)");
                return;
            }

            if (_isListening)
                return;
            _isListening = true;
            _listenGeneration++;

            // Ask for runtime microphone permission once per run before opening the device.
            if (!_micPermissionAskedThisRun && MicrophoneDevice.ShouldAskForPermission)
            {
                _micPermissionAskedThisRun = true;
                StartCoroutine(AskForMicrophoneThenListen(micStartRetry, _listenGeneration));
                return;
            }

            // Permission is settled (already granted, or this is not a permission-gated
            // platform).
            if (!MicrophoneDevice.ShouldAskForPermission)
                General.Globals.Singleton<AppSettings>.Instance.MicrophoneAccessRequested = true;

            // A fresh listen begins: a turn still in flight is discarded here.
            AbandonPendingTurnTelemetry("replaced");

            // Only a returned retry attempt keeps a hold; ordinary new user turns clear it.
            if (!micStartRetry)
                _micHoldActive = false;

            MicrophoneCapture.ClearStartFailure();
            UserRecordingText = "";
            STTProvider provider = PromptConfigs.STTProvider;
            _lastDispatchedSttProvider = provider;
            _sttStartTime = Time.realtimeSinceStartup;
            SpeechTiming.Reset();
            // First-time users get a longer silence wait: non-native speakers and anyone
            // who hasn't learned the trigger window yet routinely take longer to start.
            bool isFirstTimeMicUse = !General.Globals.Singleton<AppSettings>.Instance.HasMicrophoneEverWorked
                                   || UseExtendedListenTimeout;
            float? silenceTimeout = isFirstTimeMicUse ? FirstTimeMicTimeoutSeconds : null;
            float? speechTimeout = isFirstTimeMicUse ? FirstTimeMicTimeoutSeconds : null;

            // LIVE pipeline: audio streams into a persistent model session (see
            // StartLiveListening). The chained providers below are the fallback path.
            if (UseLivePipeline)
            {
                StartLiveListening(isFirstTimeMicUse ? FirstTimeMicTimeoutSeconds : LiveSpeechTimeoutSeconds);
                return;
            }
            // Chained mode takes the floor back from a lingering live session, so turns
            // are not captured twice and answered by two voices.
            CloseLiveSession("chained pipeline selected");

            Action<string> onInterim = interimResponse =>
            {
                // Guard: ignore interims if STT was already cancelled/completed
                if (!_isListening) return;
                UserRecordingText = interimResponse;
            };

            Action<string> onFinal = message =>
            {
                // Guard: if final fired again after STT was already handled (duplicate SDK callback), ignore
                if (!_isListening) return;
                _isListening = false;

                _sttAttempt = 0;
                UserRecordingText = "";
                LastSTTDuration = Time.realtimeSinceStartup - _sttStartTime;
                // User-done → recognizer-final lag (measures the cloud STT's tail
                // after speech actually ended).
                float speechEnded = SpeechTiming.SpeechEndedAt;
                _speechEndToTextDuration = speechEnded >= 0f
                    ? Time.realtimeSinceStartup - speechEnded
                    : -1f;
                _turnMicPeak = SpeechTiming.PeakAmplitude;

                // An async cloud-STT callback can land while the agent is still delivering.
                // Acting on it would treat harmless non-speech as a real request. Discard it.
                if (_isDisplayingMessage ||
                    (_widget != null && _widget.IsAudioPlaying))
                {
                    Debug.LogWarning("[AIAgent] Discarded final transcript that arrived while the agent was speaking (probable self-echo): \"" + ConversationText.ForLog(message) + "\"");
                    return;
                }

                if (!string.IsNullOrEmpty(message))
                {
                    // First successful STT transcription — mark that the mic works so
                    // future triggers use the default (shorter) timeout.
                    if (!General.Globals.Singleton<AppSettings>.Instance.HasMicrophoneEverWorked)
                    {
                        General.Globals.Singleton<AppSettings>.Instance.HasMicrophoneEverWorked = true;
                    }

                    // Let an on-device listener consume the transcript BEFORE the LLM sees it.
                    OnUserSpeechTranscribed?.Invoke(message);
                    if (SuppressUserTurnReply)
                    {
                        return;
                    }

                    _isProcessing = true;
                    _requestStartTime = Time.realtimeSinceStartup;
                    _lastUserTranscript = message;
                    TryStartAcknowledgement();
                    AnswerUser(message);
                }
            };

            Action onTimeoutOrEmpty = () =>
            {
                if (!_isListening) return;
                // Mic Setup modal has its own retry flow; don't also reset to idle while it is open.
                if (_widget != null && _widget.IsMicSettingsOpen)
                {
                    _sttAttempt = 0; // reopening the mic is not a failure
                    StartCoroutine(RestartListeningNextFrame());
                    return;
                }
                _isListening = false;
                _sttAttempt = 0;
                LogListenWithoutTurn(provider, SpeechTiming.HeardSpeech ? "no_transcript" : "no_speech");
                _widget?.ResetToIdle();
                TryRestoreBackgroundAfterWake();
            };

            Action<string> onStillListening = failureMessage =>
            {
                _isListening = false;
                // Only retry if still in agent context — if the user tapped OFF while
                // the mic permission dialog was open, don't restart STT.
                if (_currentAIContext == AIAgentContext.None)
                    return;

                if (MicrophoneCapture.StartFailed)
                {
                    HoldListeningForDeadMicrophone(failureMessage);
                    return;
                }

                // Transient provider error — this is NOT a necessarily-failed mic, just one
                // failed listen attempt. Bounded retry: each failure is LOGGED with its reason
                // and the attempt number so it is findable in telemetry.
                _sttAttempt++;
                if (_sttAttempt < 3)
                {
                    Debug.LogWarning($"[AIAgent] STT error ({provider}): {failureMessage} — retrying ({_sttAttempt}/3)");
                    StartCoroutine(RetryListeningNextFrame());
                }
                else
                {
                    _sttAttempt = 0; // next listen start fresh
                    Debug.LogError($"[AIAgent] STT failed after 3 attempts ({provider}): {failureMessage}");
                    LogListenWithoutTurn(provider, "failed");
                    // User-visible STT failure line. Local only — never counted as
                    // a provider failure, never sent to the AI.
                    HandleSTTFailure();
                }
            };

            switch (provider)
            {
                case STTProvider.DeepgramNova2:
                    AIAgentDeepgram.RecognizeSpeechAsync(
                        onInterimResult: onInterim,
                        onFinalResult: onFinal,
                        onError: onStillListening,
                        onSilence: onTimeoutOrEmpty,
                        speechTimeoutOverrideSeconds: silenceTimeout,
                        maxRecordingOverrideSeconds: speechTimeout,
                        model: "nova-2");
                    break;

                case STTProvider.DeepgramNova3:
                    AIAgentDeepgram.RecognizeSpeechAsync(
                        onInterimResult: onInterim,
                        onFinalResult: onFinal,
                        onError: onStillListening,
                        onSilence: onTimeoutOrEmpty,
                        speechTimeoutOverrideSeconds: silenceTimeout,
                        maxRecordingOverrideSeconds: speechTimeout,
                        model: "nova-3");
                    break;

                case STTProvider.DeepgramFluxStreaming:
                    AIAgentDeepgramStreaming.RecognizeSpeechAsync(
                        onInterimResult: onInterim,
                        onFinalResult: onFinal,
                        onError: onStillListening,
                        onSilence: onTimeoutOrEmpty,
                        speechTimeoutOverrideSeconds: silenceTimeout,
                        maxRecordingOverrideSeconds: speechTimeout,
                        model: AIAgentDeepgramStreaming.StreamingModel.Flux
                    );
                    break;

                case STTProvider.DeepgramNova3Streaming:
                    AIAgentDeepgramStreaming.RecognizeSpeechAsync(
                        onInterimResult: onInterim,
                        onFinalResult: onFinal,
                        onError: onStillListening,
                        onSilence: onTimeoutOrEmpty,
                        speechTimeoutOverrideSeconds: silenceTimeout,
                        maxRecordingOverrideSeconds: speechTimeout,
                        model: AIAgentDeepgramStreaming.StreamingModel.Nova3
                    );
                    break;

                case STTProvider.OpenAIWhisper:
                    AIAgentWhisper.RecognizeSpeechAsync(
                        onInterimResult: onInterim, // No interim for Whisper
                        onFinalResult: onFinal,
                        onError: onStillListening,
                        onSilence: onTimeoutOrEmpty,
                        speechTimeoutOverrideSeconds: silenceTimeout,
                        maxRecordingOverrideSeconds: speechTimeout
                    );
                    break;

                case STTProvider.Azure:
                default:
                    AIAgentAzureSpeech.RecognizeSpeechAsync(
                        onInterimResult: onInterim, // No interim for Azure
                        onFinalResult: onFinal,
                        onError: onStillListening,
                        onSilence: onTimeoutOrEmpty,
                        speechTimeoutOverrideSeconds: silenceTimeout,
                        maxRecordingOverrideSeconds: speechTimeout
                    );
                    break;
            }
        }

        /// <summary>
        /// Sends the user's message to the configured LLM provider.
        /// </summary>
        /// <param name="message">Message send to the LLMs. CAN BE INVALID.</param>
        private void AnswerUser(string message)
        {
            if (_activeTask != 0)
            {
                Debug.LogWarning($"[AIAgent] AnswerUser called while task {_activeTask} is active. Ignoring duplicate call.");
                return;
            }

            // If InjectMessage was called, it stored the injected message.
            // Now that the user is replying to it, restore it into the chat history.
            string preInjectedMessageBeforeReply = _injectedMessage;
            if (_injectedMessage != null)
            {
                AddAssistantMessageToHistory(_injectedMessage);
                _injectedMessage = null;
            }

            _taskCounter++;
            _activeTask = _taskCounter;
            int localTracker = _activeTask;
            _currentAIContext = AIAgentContext.ReplyingToUser;

            InitializeTextGenProvider();
            _textGenStartTime = Time.realtimeSinceStartup;
            _textGenFirstDeltaCaptured = false; // Reset for the new request

            // Track the longest text generation duration seen for this request
            Action onLLMRequestStart = () =>
            {
                if (localTracker == _activeTask)
                {
                    var newTotal = Time.realtimeSinceStartup - _textGenStartTime;
                    LastTextGenDuration = Mathf.Max(LastTextGenDuration, newTotal);
                }
            };

            Action<string> onSuccess = response =>
            {
                if (localTracker == _activeTask)
                {
                    _activeTask = 0;
                    // A turn without agent speech shows nothing and injects nothing.
                    if (string.IsNullOrEmpty(response))
                    {
                        _isProcessing = false;
                        return;
                    }
                    SetMessageToShow(response);
                }
                else
                {
                    _isProcessing = false;
                }
            };

            Action<string> onFailure = failureMsg =>
            {
                Debug.LogError($"[AIAgent] GetChatResponseToUser failed: {failureMsg}");
                _isProcessing = false;
                if (localTracker == _activeTask) _activeTask = 0;
            };

            var conversation = RenewTurnCancellation();
            switch (PromptConfigs.TextGenProvider)
            {
                case TextGenerationProvider.OpenAI:
                    AIAgentOpenAI.GetChatResponseToUser(message, onSuccess, onFailure, onLLMRequestStart, conversation, preInjectedMessageBeforeReply, true);
                    break;
                case TextGenerationProvider.Gemini:
                    AIAgentGemini.GetChatResponseToUser(message, onSuccess, onFailure, onLLMRequestStart);
                    break;
                case TextGenerationProvider.AzureOpenAI:
                default:
                    AIAgentAzureOpenAI.GetChatResponseToUser(message, onSuccess, onFailure);
                    break;
            }
        }

        // ====================================================================
        // Acknowledgement line — see AcknowledgementKeys (localization keys)
        // ====================================================================

        /// <summary>
        /// Localization keys of the short acknowledgement lines in rotation.
        /// </summary>
        public static readonly string[] AcknowledgementKeys =
        {
            "AIAgent/Acknowledge/OneMoment",
            "AIAgent/Acknowledge/LetMeSee",
            "AIAgent/Acknowledge/Sure",
            "AIAgent/Acknowledge/LetMeThink"
        };

        /// <summary>
        /// Whether the memory-recall / memory-write machinery is enabled.
        /// </summary>
        public static readonly bool MemoryFeaturesEnabled = false;

        /// <summary>A library passage staged for the next reasoning turn, already PII-masked.</summary>
        public readonly struct StagedReference
        {
            /// <summary>The masked passage text, or null when only a section topology had to ride along.</summary>
            public string Text { get; }
            /// <summary>A bracketed ASSETS TO DISPLAY block with the ACTUAL screen ordinals, or null.</summary>
            public string ScaffoldBlock { get; }
            /// <summary>The section's masked heading, used as this message's section title — or null (keep last).</summary>
            public string SectionTitle { get; }
            public bool HasText => !string.IsNullOrEmpty(Text);
            public StagedReference(string text, string scaffoldBlock, string sectionTitle)
            {
                Text = text;
                ScaffoldBlock = scaffoldBlock;
                SectionTitle = sectionTitle;
            }
        }

        /// <summary>Shape of the set_memory tool call the model emits when it chooses a slot.</summary>
        [System.Serializable]
        private class MemoryToolArgs { public string slot; public string text; }

        /// <summary>A single entry in unified chat history.</summary>
        public class ChatHistoryEntry
        {
            public string Role;     // "user" or "assistant"
            public string Content;
            public ChatHistoryEntry(string role, string content) { Role = role; Content = content; }
        }

        // Shapes of the turn_diagnostics tool call's app-computed fields
        // (field names are the wire contract).
        [System.Serializable]
        internal class TurnDiagnosticsBlob
        {
            public string[] screens;
            public string[] tools;
            public string activeActivity;
            public string navNote;
            public string[] sessionMemory;
        }

        [System.Serializable]
        internal partial class TurnTimingsBlob
        {
            public string pipeline;
            public string outcome;
            public string llm;
            public string tts;
            public string stt_provider;
        }
    }
}
