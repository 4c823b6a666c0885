/*
 * Wraps Azure Speech for the AI agent. RecognizeSpeechAsync streams the shared microphone capture
 * into a recogniser and resolves one transcript, and GetTextToSpeech posts SSML and turns the PCM
 * reply into an AudioClip. One static cancellation source marks the current recognition session:
 * StopIfActive cancels it and stops the microphone, and a newer call replaces it. Each session
 * therefore checks that it is still current before it releases the shared capture or clears the
 * field. Recognition results, watchdog timers, stream end and cancellation all race to complete
 * one TaskCompletionSource, and whichever finishes first picks the callback.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using General;
using GlobalBehaviours;
using UnityEngine;
using UnityEngine.Networking;
using General.Localization;
using Microsoft.CognitiveServices.Speech;
using Microsoft.CognitiveServices.Speech.Audio;
using Globals = General.Globals;

namespace AIAgent
{
    public static class AIAgentAzureSpeech
    {
        /// <summary>
        /// Holds the current recognition session's source, or null when no session is running.
        /// </summary>
        private static CancellationTokenSource _sessionCts;

        private static string API_SPEECH_KEY => AISecrets.AzureSpeech_SubscriptionKey;

        /// <summary>
        /// Cancels the Speech-to-Text session if one is currently in flight.
        /// No-op when no recording is active.
        /// </summary>
        public static void StopIfActive()
        {
            // The field is copied and cleared before cancelling, so the running session's finally
            // sees it is no longer current and leaves the microphone to the StopIfActive call
            // below.
            var cts = _sessionCts;
            if (cts == null)
            {
                return;
            }
            _sessionCts = null;
            cts.Cancel();
            MicrophoneCapture.StopIfActive();
        }

        /// <summary>
        /// Single Speech-to-Text entry point. Streams microphone audio to the Azure recogniser
        /// and reports the first recognized span through <paramref name="onFinalResult"/>.
        /// <paramref name="speechTimeoutOverrideSeconds"/> overrides the initial-silence window
        /// (15 s by default), <paramref name="maxRecordingOverrideSeconds"/> the recording
        /// ceiling (30 s by default). Silence, timeouts and empty results call
        /// <paramref name="onSilence"/>; a session cancelled by <see cref="StopIfActive"/> stays silent.
        /// </summary>
        public static async Task RecognizeSpeechAsync(
            Action<string> onInterimResult,
            Action<string> onFinalResult,
            Action<string> onError = null,
            Action onSilence = null,
            float? speechTimeoutOverrideSeconds = null,
            float? maxRecordingOverrideSeconds = null)
        {
            CancellationTokenSource inactivityCts = null;
            PushAudioInputStream pushStream = null;
            Action<byte[]> sink = null;
            var releasedCapture = false;

            var capture = MicrophoneCapture.Instance;

            var sessionCts = new CancellationTokenSource();
            // The source is published before the first await, so StopIfActive can cancel even
            // while the microphone is still starting; an earlier session's source is overwritten
            // and stops being current.
            _sessionCts = sessionCts;

            try
            {
                await capture.StartCaptureAsync();

                SpeechConfig speechConfig;
                AudioStreamFormat audioFormat;
                AudioConfig audioConfig;

                var sttToken = sessionCts.Token;
                // Catches a StopIfActive that arrived during StartCaptureAsync; the exception
                // reaches the catch, which stays quiet because the session is cancelled.
                sttToken.ThrowIfCancellationRequested();

                //null means the default window, a value overrides it for this single capture.
                var initialSilenceMs = (int)((speechTimeoutOverrideSeconds ?? 15f) * 1000f);
                // Example: an override of 2.5 s gives 2500 ms, and no overrides give 15000 and
                // 30000 ms.
                var maxRecordingMs = (int)((maxRecordingOverrideSeconds ?? 30f) * 1000f);

                speechConfig = SpeechConfig.FromSubscription(API_SPEECH_KEY, "eastus");
                speechConfig.SpeechRecognitionLanguage = Global.UserSettings.PlayingUser?.Language == Language.French ? "fr-CA" : "en-US";

                //Azure's own initial-silence timeout is kept longer than the local watchdog.
                speechConfig.SetProperty(PropertyId.SpeechServiceConnection_InitialSilenceTimeoutMs, Math.Max(60000, initialSilenceMs + 5000)
                    .ToString());
                // With the default 15000 ms window the service gets max(60000, 20000) = 60000 ms,
                // and a 70 s override gives 75000 ms; once speech has started, 1500 ms of quiet
                // ends an utterance.
                speechConfig.SetProperty(PropertyId.SpeechServiceConnection_EndSilenceTimeoutMs, "1500");

                // The stream format uses the capture's real sample rate, 16-bit and mono, so raw
                // chunks from the sink can be written straight in.
                audioFormat = AudioStreamFormat.GetWaveFormatPCM((uint)capture.ActualSampleRate, 16, 1);
                pushStream = AudioInputStream.CreatePushStream(audioFormat);
                audioConfig = AudioConfig.FromStreamInput(pushStream);

                using var recognizer = new SpeechRecognizer(speechConfig, audioConfig);

                var timedOut = false;
                var tcs = new TaskCompletionSource<string>();
                inactivityCts = new CancellationTokenSource();
                // After the first interim result, this 10000 ms window replaces the
                // initial-silence window, and every later interim result restarts it.
                var inactivityMs = 10000;
                var maxRecordingToken = CancellationToken.None;

                async Task ResetInactivity(bool isInitialSilence = false)
                {
                    // Cancelling the previous timer makes its Task.Delay throw, and the catch
                    // swallows that, so only the newest timer can end the session.
                    inactivityCts?.Cancel();
                    inactivityCts = new CancellationTokenSource();
                    var token = inactivityCts.Token;
                    var delayBeforeCompletingOnSilence = isInitialSilence ? initialSilenceMs : inactivityMs;

                    try
                    {
                        await Task.Delay(delayBeforeCompletingOnSilence, token);
                        timedOut = true;
                        // The empty result sends the session down the onSilence path.
                        tcs.TrySetResult(string.Empty);
                    }
                    catch (TaskCanceledException)
                    {
                    }
                }

                void OnRecognizing(object sender, SpeechRecognitionEventArgs e)
                {
                    if (e.Result.Reason == ResultReason.RecognizingSpeech)
                    {
                        onInterimResult?.Invoke(e.Result.Text);
                        _ = ResetInactivity();
                    }
                }

                void OnRecognized(object sender, SpeechRecognitionEventArgs e)
                {
                    if (e.Result.Reason == ResultReason.RecognizedSpeech)
                    {
                        // The first final utterance ends the session, and TrySetResult ignores any
                        // later ones.
                        tcs.TrySetResult(e.Result.Text);
                        return;
                    }

                    if (e.Result.Reason == ResultReason.NoMatch)
                    {
                        tcs.TrySetResult(string.Empty);
                    }
                }

                void OnCanceled(object sender, SpeechRecognitionCanceledEventArgs e)
                {
                    if (e.Reason == CancellationReason.EndOfStream)
                    {
                        // The end of the pushed stream counts as silence; any other cancellation
                        // reason becomes an exception that reaches onError.
                        tcs.TrySetResult(string.Empty);
                    }
                    else
                    {
                        tcs.TrySetException(new Exception($"Cancelled: {e.Reason} - {e.ErrorDetails}"));
                    }
                }

                void OnSessionStopped(object sender, SessionEventArgs e)
                {
                    timedOut = true;
                    tcs.TrySetResult(string.Empty);
                }

                async Task MaxRecordingWatchdogAsync()
                {
                    try
                    {
                        // ObjectDisposedException is caught as well, because the session source is
                        // disposed in finally, possibly before this background task wakes.
                        await Task.Delay(maxRecordingMs, maxRecordingToken);
                        timedOut = true;
                        tcs.TrySetResult(string.Empty);
                    }
                    catch (OperationCanceledException)
                    {
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                }

                // Starts the initial-silence timer without awaiting it.
                _ = ResetInactivity(true);

                recognizer.Recognizing += OnRecognizing;
                recognizer.Recognized += OnRecognized;
                recognizer.Canceled += OnCanceled;
                recognizer.SessionStopped += OnSessionStopped;

                // Forwards each captured audio chunk into the recogniser's push stream.
                sink = chunk => pushStream.Write(chunk);
                capture.Subscribe(sink, true);

                // A StopIfActive cancel completes the wait with empty text; the registration is
                // disposed when the method leaves this scope.
                using var stopRegistration = sttToken.Register(() =>
                {
                    tcs.TrySetResult(string.Empty);
                });

                // Set just before the watchdog starts, so the task reads the session token rather
                // than None.
                maxRecordingToken = sessionCts.Token;
                _ = Task.Run(MaxRecordingWatchdogAsync);

                await recognizer.StartContinuousRecognitionAsync();
                // Waits for whichever completion source fires first.
                var finalText = await tcs.Task;

                if (sink != null)
                {
                    // Detaching before stopping keeps chunks from being written during shutdown,
                    // and nulling the sink stops finally from unsubscribing a second time.
                    capture.Unsubscribe(sink);
                    sink = null;
                }

                //Only release the shared recorder while this is still the current session.
                if (_sessionCts == sessionCts)
                {
                    // releasedCapture tells finally not to stop the capture again.
                    capture.StopCapture();
                    releasedCapture = true;
                }

                inactivityCts?.Cancel();

                await recognizer.StopContinuousRecognitionAsync();

                UnityEngine.Debug.Log($"[AIAgentAzureSpeech] STT session ended — timedOut={timedOut}, " +
                                      $"gotTranscript={!string.IsNullOrEmpty(finalText)}, " +
                                      $"cancelled={sessionCts.IsCancellationRequested}");

                // Checked after cleanup, so a cancelled session still stops recognition but
                // reports nothing.
                if (sessionCts.IsCancellationRequested)
                {
                    //Cancelled by StopIfActive — silent.
                    return;
                }

                if (!string.IsNullOrEmpty(finalText))
                {
                    onFinalResult?.Invoke(finalText);
                }
                else
                {
                    onSilence?.Invoke();
                }
            }
            catch (Exception ex)
            {
                // Errors raised after StopIfActive are dropped, matching the silent cancel.
                if (!sessionCts.IsCancellationRequested)
                {
                    onError?.Invoke(ex.Message);
                }
            }
            finally
            {
                inactivityCts?.Cancel();
                inactivityCts?.Dispose();

                if (sink != null)
                {
                    capture.Unsubscribe(sink);
                }

                // Stops the capture only if the normal path did not already release it and this
                // session is still current; otherwise a newer session or StopIfActive owns the
                // microphone.
                if (!releasedCapture && _sessionCts == sessionCts)
                {
                    capture.StopCapture();
                }

                pushStream?.Dispose();
                // A newer session's source is left in place.
                if (_sessionCts == sessionCts)
                {
                    _sessionCts = null;
                }
                sessionCts.Dispose();
            }
        }

        /// <summary>
        /// Posts SSML to the configured endpoint and decodes the 24 kHz 16-bit mono PCM reply. The
        /// text is XML-escaped before it is placed into the document.
        /// </summary>
        public static async Task GetTextToSpeech(string text, Action<AudioClip> onSuccess = null, Action<string> onError = null)
        {
            // The voice name comes from the agent manager, and SecurityElement.Escape turns
            // characters such as < and & into entities so the text cannot break the SSML document.
            var aiAgentManager = Globals.Singleton<AIAgentManager>.Instance;
            var promptConfigs = aiAgentManager.PromptConfigs;
            string ssml =
            $@"<speak version='1.0' xmlns='http://www.w3.org/2001/10/synthesis' xml:lang='en-US'>
              <voice name='{aiAgentManager.AIVoiceKey}'>
                  {System.Security.SecurityElement.Escape(text)}
              </voice>
            </speak>";


            using var req = new UnityWebRequest(promptConfigs.Azure_TTS_Uri, "POST");
            req.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(ssml));
            req.downloadHandler = new DownloadHandlerBuffer();
            req.SetRequestHeader("Content-Type", "application/ssml+xml");
            req.SetRequestHeader("Ocp-Apim-Subscription-Key", API_SPEECH_KEY);
            // This output format matches the 24000 Hz, mono, 16-bit constants that WavToAudioClip
            // assumes.
            req.SetRequestHeader("X-Microsoft-OutputFormat", "riff-24khz-16bit-mono-pcm");

            try
            {
                // The operation is polled with Task.Yield until it is done rather than awaited
                // directly.
                var op = req.SendWebRequest();
                while (!op.isDone) await Task.Yield();

                // Non-success results are thrown so that the catch below reports them through
                // onError.
                if (req.result != UnityWebRequest.Result.Success)
                    throw new Exception($"TTS error: {req.responseCode} - {req.error}");

                AudioClip clip = WavToAudioClip(req.downloadHandler.data);
                onSuccess?.Invoke(clip);
            }
            catch (Exception ex)
            {
                onError?.Invoke(ex.Message);
            }
        }

        private static AudioClip WavToAudioClip(byte[] wavData)
        {
            int sampleRate = 24000;
            int channels = 1;

            // Skips a 44-byte header and reads two bytes per sample; for example, a 48044-byte
            // reply gives 24000 samples, one second at 24 kHz.
            int sampleCount = (wavData.Length - 44) / 2;
            float[] samples = new float[sampleCount];
            for (int i = 0; i < sampleCount; i++)
            {
                short sample = BitConverter.ToInt16(wavData, 44 + i * 2);
                // Dividing by 32768 maps the range -32768..32767 to roughly -1..1.
                samples[i] = sample / 32768f;
            }

            var clip = AudioClip.Create("TTS", sampleCount, channels, sampleRate, false);
            clip.SetData(samples, 0);
            return clip;
        }
    }
}
