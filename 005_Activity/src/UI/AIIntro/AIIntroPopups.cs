using System;
using System.Collections;
using AIAgent;
using General.Globals;
using General.JaltadorAnalytics;
using GlobalBehaviours;
using UnityEngine;

namespace UI.AIIntro
{
    /// <summary>
    /// The two pop-ups that precede a first-time user's first Julie session:
    ///   - the consent pop-up — "Can Julie listen?", a single Yes/No: Yes asks for mic
    ///     permission and turns Julie's text-and-voice mode on, No (or a refused mic) turns
    ///     her off.
    ///   - the conversation-logging privacy pop-up — shown right after the user says yes to the
    ///     above (if not seen before), closed with Yes (conversation logging consent) or No.
    ///
    /// First-time-only by design: each is gated on whether that pop-up has been seen before.
    ///
    /// Narration: each pop-up has a short spoken version (keys below), played through
    /// _narratorAudioSource; it is STOPPED when either pop-up closes with a button, so a clip
    /// never outlives the pop-up. If a clip is missing, the pop-up still shows, just silent.
    /// ShowVoiceIntro waits for the passed-in clip to finish (plus a beat) before speaking.
    /// </summary>
    public class AIIntroPopups : MonoBehaviour
    {
        [SerializeField] private VoiceIntroPopup _voiceIntroPopup;
        [SerializeField] private VoicePrivacyPopup _privacyPopup;

        [Header("Narrator (a short spoken version of each pop-up)")]
        [SerializeField] private AudioSource _narratorAudioSource;

        /// <summary>Narrator clip keys.</summary>
        public const string VoiceIntroNarratorKey = "Audio/AIIntro/VoiceIntro";
        public const string PrivacyNarratorKey = "Audio/AIIntro/Privacy";

        private const float PauseAfterWelcomeSeconds = 1.5f;

        /// <summary>True while either pop-up is showing.</summary>
        public static bool IsShowing { get; private set; }

        /// <summary>
        /// Whether the backend AI is enabled and the voice-intro pop-up hasn't been seen yet
        /// (first time only).
        /// </summary>
        public static bool ShouldShowVoiceIntro =>
            AIAgentManager.IsBackendAIEnabled && !Global.UserSettings.HasSeenVoiceIntroPopup;

        /// <summary>Whether the conversation-logging pop-up should appear (first time only).</summary>
        public static bool ShouldShowPrivacy =>
            AIAgentManager.IsBackendAIEnabled && !Global.UserSettings.HasSeenPrivacyPopup;

        /// <summary>
        /// Shows the consent pop-up, Yes/No. Yes: flag seen, then mic permission → on success
        /// the backend greeting is queued, the consent pop-up closes and, if the
        /// conversation-logging pop-up hasn't been seen either, it shows next; then Julie's
        /// text-and-voice mode turns on. No / mic refused: flag seen, Julie's mode is set to
        /// off. Either way <paramref name="onDone"/> runs at the end.
        /// If <paramref name="after"/> is still playing, waits for it to finish — plus a beat —
        /// before speaking, so the two never overlap.
        /// </summary>
        public void ShowVoiceIntro(Action onDone, AudioSource after = null)
        {
            // Set before the wait so callers see the pop-up as pending even while it holds for the
            // welcome clip.
            IsShowing = true;
            // Wrapping onDone makes every exit path clear IsShowing before the caller's
            // continuation runs.
            onDone = Finishing(onDone);

            StartCoroutine(ShowVoiceIntroWhenQuiet(onDone, after));
        }

        /// <summary>Holds the pop-up until <paramref name="after"/> (if any) goes quiet — the
        /// opening line and the button both wait on the same clock, so the screen doesn't
        /// light up mid-intro.</summary>
        private IEnumerator ShowVoiceIntroWhenQuiet(Action onDone, AudioSource after)
        {
            if (after != null)
            {
                // The null check inside the lambda covers the source being destroyed while
                // waiting; without it the wait would throw. Realtime pause keeps the beat even
                // when time scale is zero.
                yield return new WaitWhile(() => after != null && after.isPlaying);
                yield return new WaitForSecondsRealtime(PauseAfterWelcomeSeconds);
            }

            PlayNarrator(VoiceIntroNarratorKey);

            // Funnel: the consent step opens here, resolved in the callbacks below.
            OnboardingFunnel.Bypass(OnboardingStep.FirstGreeting, OnboardingStep.FirstGreeting);
            OnboardingFunnel.Shown(OnboardingStep.VoiceIntro);

            _voiceIntroPopup.Show(accepted =>
            {
                StopNarrator();
                // Marked seen on either answer, before the mic request, so a refused permission or
                // a closed app still never re-shows it.
                Global.UserSettings.HasSeenVoiceIntroPopup = true;

                if (!accepted)
                {
                    DeclineVoice(onDone, OnboardingChoice.Declined);
                    return;
                }

                // The permission request is asynchronous; the pop-up stays open until its result
                // arrives and is closed only on the granted path here or inside DeclineVoice.
                StartCoroutine(MicrophoneDevice.RequestPermission(granted =>
                {
                    if (!granted)
                    {
                        // Mic refused, logged distinctly — the logging pop-up never appears
                        // for this user.
                        OnboardingFunnel.Failed(OnboardingStep.VoiceIntro, OnboardingFailReason.MicDenied);
                        DeclineVoice(onDone, OnboardingChoice.MicDenied);
                        return;
                    }

                    OnboardingFunnel.Passed(OnboardingStep.VoiceIntro, choice: OnboardingChoice.Accepted);

                    // The greeting is queued before the mode switches to text-and-voice, which
                    // happens only after the privacy pop-up (if any) closes.
                    Singleton<AIAgentManager>.Instance.QueueSetupCompleteGreeting();

                    _voiceIntroPopup.CloseAndThen(() =>
                    {
                        // The privacy skip is still logged as a bypass so each funnel step ends
                        // either passed or bypassed.
                        if (ShouldShowPrivacy)
                            ShowPrivacy(() => TurnVoiceOnAndThen(onDone));
                        else
                        {
                            OnboardingFunnel.Bypass(OnboardingStep.VoicePrivacy, OnboardingStep.VoicePrivacy);
                            TurnVoiceOnAndThen(onDone);
                        }
                    });
                }));
            });
        }

        /// <summary>The decline path shared by the No button and a refused mic — settle the
        /// pop-up and the funnel, set Julie's mode to off, move on.</summary>
        private void DeclineVoice(Action onDone, OnboardingChoice choice)
        {
            OnboardingFunnel.Passed(OnboardingStep.VoiceIntro, choice: choice);
            OnboardingFunnel.Bypass(OnboardingStep.VoicePrivacy, OnboardingStep.VoicePrivacy);
            // Declining sets the mode to off explicitly rather than leaving the previous
            // preference in place.
            Singleton<AIAgentManager>.Instance.CurrentAIMode = OBTENEX.Portal.Lib.AIFeaturePreference.Off;
            _voiceIntroPopup.CloseAndThen(onDone);
        }

        /// <summary>
        /// Asks for mic permission, then turns Julie's text-and-voice mode on; if the
        /// conversation-logging pop-up hasn't been seen, it is shown first. A refused mic runs
        /// <paramref name="onRefused"/>.
        /// </summary>
        public void TurnVoiceOn(Action onRefused)
        {
            // Unlike ShowVoiceIntro this path sets no IsShowing, records no consent-step funnel
            // event, and passes no completion callback beyond the refusal hook.
            StartCoroutine(MicrophoneDevice.RequestPermission(granted =>
            {
                if (!granted)
                {
                    onRefused?.Invoke();
                    return;
                }

                if (ShouldShowPrivacy)
                    ShowPrivacy(() => TurnVoiceOnAndThen(null));
                else
                    TurnVoiceOnAndThen(null);
            }));
        }

        /// <summary>
        /// Shows the conversation-logging privacy pop-up (Yes/No). Either button records the
        /// choice and consumes the pop-up, then runs <paramref name="onDone"/>.
        /// </summary>
        public void ShowPrivacy(Action onDone)
        {
            IsShowing = true;
            onDone = Finishing(onDone);

            PlayNarrator(PrivacyNarratorKey);

            // Funnel: shown here, resolved in the callback.
            OnboardingFunnel.Shown(OnboardingStep.VoicePrivacy);

            _privacyPopup.Show(consented =>
            {
                StopNarrator();
                OnboardingFunnel.Passed(OnboardingStep.VoicePrivacy,
                    choice: consented ? OnboardingChoice.Accepted : OnboardingChoice.Declined);
                // The consent value is written on both answers, so No overwrites an earlier Yes.
                Global.UserSettings.ConversationLogConsent = consented;
                Global.UserSettings.HasSeenPrivacyPopup = true;
                _privacyPopup.CloseAndThen(onDone);
            });
        }

        /// <summary>
        /// IsShowing is a single static flag, so whichever pop-up finishes first clears it even if
        /// the other is still open.
        /// </summary>
        private static Action Finishing(Action onDone)
        {
            return () =>
            {
                IsShowing = false;
                onDone?.Invoke();
            };
        }

        private void Awake()
        {
            // The static flag survives scene reloads; resetting it here stops a stale true left by
            // an interrupted pop-up.
            IsShowing = false;
        }

        private void PlayNarrator(string key)
        {
            AudioClip clip = NarratorAudio.Library != null ? NarratorAudio.Library.GetClip(key) : null;

            // A missing library, clip or audio source makes narration silent; the pop-up still
            // shows.
            if (clip == null || _narratorAudioSource == null)
                return;

            _narratorAudioSource.clip = clip;
            _narratorAudioSource.Play();
        }

        /// <summary>No-op if nothing's playing — safe to call from every close path.</summary>
        private void StopNarrator()
        {
            if (_narratorAudioSource != null)
                _narratorAudioSource.Stop();
        }
        
        /// <summary>
        /// Yes path to the consent pop-up: voice turns on (text mode too),
        /// then <paramref name="onDone"/>. Shared by ShowVoiceIntro and TurnVoiceOn.
        /// </summary>
        private static void TurnVoiceOnAndThen(Action onDone)
        {
            Singleton<AIAgentManager>.Instance.CurrentAIMode = OBTENEX.Portal.Lib.AIFeaturePreference.TextAndVoice;
            onDone?.Invoke();
        }
    }
}
