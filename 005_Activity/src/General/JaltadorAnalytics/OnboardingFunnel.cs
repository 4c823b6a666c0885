using System;
using System.Collections.Generic;
using System.Linq;
using AIAgent;
using General.Configuration;
using General.Save;
using GlobalBehaviours;
using UnityEngine;

namespace General.JaltadorAnalytics
{
    #region ENUMS
    /// <summary>
    /// The steps that make up onboarding, in order.
    /// </summary>
    public enum OnboardingStep
    {
        /// <summary>The app reached a portal. Begins the onboarding run.</summary>
        Launch,
        /// <summary>The login screen.</summary>
        LoginScreen,
        /// <summary>A saved account or successful sign-in.</summary>
        AccountFound,
        /// <summary>The welcome form page.</summary>
        Welcome,
        /// <summary>The name confirmation page.</summary>
        Name,
        /// <summary>The exercise preference page.</summary>
        ExercisePreference,
        /// <summary>Terms of service.</summary>
        AcceptTerms,
        /// <summary>Onboarding complete, control passing to the guide or home modal.</summary>
        HomeReached,
        /// <summary>The guide senses the camera for a new user.</summary>
        FirstGreeting,
        /// <summary>The guide explains what it is listening for.</summary>
        VoiceIntro,
        /// <summary>The guide reads the voice privacy notice.</summary>
        VoicePrivacy,
        /// <summary>The guide suggests a first activity.</summary>
        ActivityPicked,
        /// <summary>The guide teaches framing, distance and lighting.</summary>
        CameraBasics,
        /// <summary>The guide offers to set heart rate and pain preferences.</summary>
        Personalize,
        /// <summary>The sit-to-stand calibration assessment.</summary>
        SitToStand,
        /// <summary>The starting-point questionnaire.</summary>
        Questionnaire,
        /// <summary>The first real activity.</summary>
        FirstActivity,
        /// <summary>Not a funnel step. Sent at launch when a person comes back, with the
        /// days since their run started.</summary>
        Returned
    }

    public enum OnboardingOutcome
    {
        /// <summary>The person finished the step.</summary>
        Completed,
        /// <summary>The person explicitly declined or skipped it.</summary>
        Skipped,
        /// <summary>The step was passed over as part of a bypassed stretch.</summary>
        Bypassed
    }

    public enum OnboardingChoice
    {
        Accepted,
        Declined,
        MicDenied
    }

    /// <summary>
    /// Why a step could not be completed.
    /// </summary>
    public enum OnboardingFailReason
    {
        ConnectionError,
        SsoError,
        UpdateRequired,
        CameraDenied,
        MicDead,
        MicDenied,
        VoicePermissionRefused,
        VoiceEscalationGaveUp
    }

    /// <summary>How the user signed in to reach the portal.</summary>
    public enum OnboardingSignInMethod
    {
        Email,
        Google,
        Microsoft,
        Apple,
        SyrivioSso
    }

    /// <summary>Where the account onboarding used came from. Distinguishes brand-new
    /// self-signups, accounts provisioned in the portal first, and existing accounts
    /// that owe no onboarding.</summary>
    public enum OnboardingAccountOrigin
    {
        SelfSignup,
        PortalCreated,
        Existing
    }
    #endregion

    /// <summary>
    /// Tracks how far through onboarding each user gets, and sends one event per step.
    ///
    /// When the device has seen an account before, the events from launch onwards are
    /// held back until the login shows what kind of account the person has: an account
    /// that still owes onboarding releases them, any other account discards the run.
    ///
    /// The run id and which steps have gone through are saved as each step completes,
    /// so closing the app does not start a new run and repeat every step.
    /// </summary>
    public static class OnboardingFunnel
    {
        #region PUBLIC
        /// <summary>
        /// The app reached a portal. Starts a run if there is none; a saved run whose person has returned sends one welcome-back event instead.
        /// </summary>
        public static void Launch()
        {
            // Reads the saved run once per process, so a run carried over from a previous launch
            // is picked up.
            Load();

            // A saved run always ends Launch here; it is never restarted.
            if (_run != null)
            {
                //Welcome back: send one event with how long it has been since the run started.
                if (!_run.PassedSteps.Contains((int)OnboardingStep.Returned))
                {
                    var step = NewStepEvent(OnboardingStep.Returned, OnboardingOutcome.Completed, 0);
                    step.SetDaysSinceStart((int)(DateTime.UtcNow - _run.StartedUtc).TotalDays);
                    Send(step);
                    // The welcome-back event is recorded on the run, so it is sent at most once.
                    _run.PassedSteps.Add((int)OnboardingStep.Returned);
                    SaveRun();
                }

                return;
            }

            //Has this device seen an account at all. A local account, or a logged in
            //user with a valid id.
            if (!_accountSeen && DeviceHasKnownUser()) MarkAccountSeen();

            // A device that has seen an account holds events back until AccountFound decides
            // whether this person owes onboarding.
            StartRun(_accountSeen);
            Passed(OnboardingStep.Launch);
        }

        /// <summary>
        /// The login succeeded. Releases or discards a held run depending on whether the account still owes onboarding, or starts a run for an account that does.
        /// </summary>
        public static void AccountFound(User user, OnboardingSignInMethod signInMethod, bool isSignUp)
        {
            Load();

            //Any login means this device has now seen an account.
            if (!_accountSeen) MarkAccountSeen();
            // Clinicians and anyone who has already agreed to the terms have no onboarding ahead
            // of them.
            var hasOnboarding = user.Type != UserType.Clinician && !user.AgreedToTermsOfService;

            var accountOrigin = !hasOnboarding ? OnboardingAccountOrigin.Existing : isSignUp ? OnboardingAccountOrigin.SelfSignup : OnboardingAccountOrigin.PortalCreated;

            // UserId stays at -1 until a login is attached to the run.
            if (_run is { UserId: >= 0 })
            {
                // The same account logging in again leaves the run untouched.
                if (_run.UserId == user.ID) return;
                //A run has only one account on it, so a different one means two people on this device; the first is closed and the new one decided on its own.
                EndRun();
            }

            if (_run == null)
            {
                // An account with no onboarding never gets a run, so it produces no funnel events.
                if (!hasOnboarding) return;
                // The login has already happened, so the run is sent immediately and the earlier
                // steps are marked as passed.
                StartRun(false);
                Passed(OnboardingStep.Launch);
                Passed(OnboardingStep.LoginScreen);
            }
            else if (_holding)
            {
                // A held run for an account with nothing to onboard is thrown away unsent.
                if (!hasOnboarding) { EndRun(); return; }

                ReleaseHeldEvents();
            }

            // These are set before AccountFound is passed, so that step event and every later one
            // carry the sign-in method and origin.
            _run.UserId = user.ID;
            _run.SignInMethod = SignInMethodKey(signInMethod);
            _run.AccountOrigin = AccountOriginKey(accountOrigin);

            Passed(OnboardingStep.AccountFound);

            // Existing accounts still report AccountFound, then the run is discarded.
            if (!hasOnboarding) EndRun();
            //else onboarding comes next.
        }

        /// <summary>
        /// The step appeared on screen. Sends a shown event and starts timing the step.
        /// </summary>
        public static void Shown(OnboardingStep step)
        {
            // A step that has already passed is not shown or timed again after a restart.
            if (_run == null || HasPassed(step)) return;
            _currentStep = step;
            _currentStepShownAt = Time.realtimeSinceStartup;
            Send(new OnboardingStepShownEvent(step, _run.RunId));
        }

        /// <summary>
        /// The step is finished, whether the person did it or it was skipped past. A step can only pass once, so a repeat is ignored.
        /// </summary>
        public static void Passed(OnboardingStep step, OnboardingOutcome outcome = OnboardingOutcome.Completed, OnboardingChoice? choice = null)
        {
            // Repeats are ignored so a step is counted once per run, including across restarts.
            if (_run == null || HasPassed(step)) return;

            int seconds = 0;
            // Only the step currently on screen gets a duration. Steps passed without Shown report
            // 0 seconds.
            if (_currentStep == step)
            {
                seconds = Mathf.RoundToInt(Time.realtimeSinceStartup - _currentStepShownAt);
                _currentStep = null;
            }

            _run.PassedSteps.Add((int)step);
            var stepEvent = NewStepEvent(step, outcome, seconds);
            if (choice != null) stepEvent.SetChoice(ChoiceKey(choice.Value));
            Send(stepEvent);

            // Saving after each step means a restart resumes the run rather than repeating steps.
            SaveRun();
        }

        /// <summary>
        /// A stretch of steps passed over, reported as one bypassed event each.
        /// </summary>
        public static void Bypass(OnboardingStep first, OnboardingStep last)
        {
            // Walks the enum by value, so first must not be after last. The range includes both
            // ends and every step between them in declaration order.
            for (var step = first; step <= last; step++) Passed(step, OnboardingOutcome.Bypassed);
        }

        /// <summary>
        /// Why a step could not be finished. Does not end the run.
        /// </summary>
        public static void Failed(OnboardingStep step, OnboardingFailReason reason)
        {
            // Sent even for a step that has already passed, and leaves the run and timing
            // unchanged.
            if (_run == null) return;
            Send(new OnboardingStepFailedEvent(step, _run.RunId, reason));
        }

        /// <summary>
        /// The app is closing or going to the background mid-funnel. Reports the step the person was on, since an ordinary exit produces no event at all.
        /// </summary>
        public static void Abandon()
        {
            // Nothing is sent unless a step is on screen, which means Shown must have been called
            // for it.
            if (_run == null || _currentStep == null) return;
            var seconds = Mathf.RoundToInt(Time.realtimeSinceStartup - _currentStepShownAt);
            Send(new OnboardingAbandonEvent(_currentStep.Value, _run.RunId, seconds));
        }

        /// <summary>
        /// Wipes all onboarding tracking state. For testing.
        /// </summary>
        public static void ResetForTesting()
        {
            // Leaves _loaded true so the next call does not read the file that was just deleted.
            Storage.DeleteFileForKeyGroup(SaveGroup);
            _run = null;
            _holding = false;
            _accountSeen = false;
            _currentStep = null;
            HeldEvents.Clear();
            _loaded = true;
        }

        // Spelled out rather than ToString() so a rename does not silently rename a
        // parameter value that already sits in the analytics backend.

        public static string StepKey(OnboardingStep step)
        {
            return step switch
            {
                OnboardingStep.Launch => "launch",
                OnboardingStep.LoginScreen => "login_screen",
                OnboardingStep.AccountFound => "account_found",
                OnboardingStep.Welcome => "welcome",
                OnboardingStep.Name => "name",
                OnboardingStep.ExercisePreference => "exercise_preference",
                OnboardingStep.AcceptTerms => "accept_terms",
                OnboardingStep.HomeReached => "home_reached",
                OnboardingStep.FirstGreeting => "first_greeting",
                OnboardingStep.VoiceIntro => "voice_intro",
                OnboardingStep.VoicePrivacy => "voice_privacy",
                OnboardingStep.ActivityPicked => "activity_picked",
                OnboardingStep.CameraBasics => "camera_basics",
                OnboardingStep.Personalize => "personalize",
                OnboardingStep.SitToStand => "sit_to_stand",
                OnboardingStep.Questionnaire => "questionnaire",
                OnboardingStep.FirstActivity => "first_activity",
                OnboardingStep.Returned => "returned",
                _ => step.ToString()
            };
        }

        public static string OutcomeKey(OnboardingOutcome outcome)
        {
            return outcome switch
            {
                OnboardingOutcome.Completed => "completed",
                OnboardingOutcome.Skipped => "skipped",
                OnboardingOutcome.Bypassed => "bypassed",
                _ => outcome.ToString()
            };
        }

        public static string ChoiceKey(OnboardingChoice choice)
        {
            return choice switch
            {
                OnboardingChoice.Accepted => "accepted",
                OnboardingChoice.Declined => "declined",
                OnboardingChoice.MicDenied => "mic_denied",
                _ => choice.ToString()
            };
        }

        public static string FailReasonKey(OnboardingFailReason reason)
        {
            return reason switch
            {
                OnboardingFailReason.ConnectionError => "connection_error",
                OnboardingFailReason.SsoError => "sso_error",
                OnboardingFailReason.UpdateRequired => "update_required",
                OnboardingFailReason.CameraDenied => "camera_denied",
                OnboardingFailReason.MicDead => "mic_dead",
                OnboardingFailReason.MicDenied => "mic_denied",
                OnboardingFailReason.VoicePermissionRefused => "voice_permission_refused",
                OnboardingFailReason.VoiceEscalationGaveUp => "voice_escalation_gave_up",
                _ => reason.ToString()
            };
        }

        private static string SignInMethodKey(OnboardingSignInMethod method)
        {
            return method switch
            {
                OnboardingSignInMethod.Email => "email",
                OnboardingSignInMethod.Google => "google",
                OnboardingSignInMethod.Microsoft => "microsoft",
                OnboardingSignInMethod.Apple => "apple",
                OnboardingSignInMethod.SyrivioSso => "syrivio_sso",
                _ => method.ToString()
            };
        }

        private static string AccountOriginKey(OnboardingAccountOrigin origin)
        {
            return origin switch
            {
                OnboardingAccountOrigin.SelfSignup => "self_signup",
                OnboardingAccountOrigin.PortalCreated => "portal_created",
                OnboardingAccountOrigin.Existing => "existing",
                _ => origin.ToString()
            };
        }
        #endregion

        #region PRIVATE
        #region UTILITIES
        private static OnboardingStepEvent NewStepEvent(OnboardingStep step, OnboardingOutcome outcome, int seconds)
        {
            return new OnboardingStepEvent(step, _run.RunId, outcome, seconds, IsAIGuideOn(), _run.SignInMethod, _run.AccountOrigin);
        }

        private static bool IsAIGuideOn()
        {
            // AI is counted as on when there is no playing user yet, unless the backend has it
            // disabled.
            if (!AIAgentManager.IsBackendAIEnabled || !Global.HasUserSettings) return false;
            var user = Global.UserSettings.PlayingUser;
            //PlayingUser is null before a patient is assigned.
            return user == null || user.AIFeaturePreference != OBTENEX.Portal.Lib.AIFeaturePreference.Off;
        }

        private static bool HasPassed(OnboardingStep step) => _run.PassedSteps.Contains((int)step);

        /// <summary>The device has been used before if it holds a local account, or the logged in
        /// user has a valid id.</summary>
        private static bool DeviceHasKnownUser()
        {
            // Any local account, or a logged-in user with a valid id, marks the device as seen.
            return UserManager.Users.Any() ||
                Global.HasUserSettings && Global.UserSettings.LoggedInUser.HasValidID;
        }

        private static void MarkAccountSeen()
        {
            _accountSeen = true;
            // Saved at once, so the device stays marked as seen even if no run is ever saved.
            Storage.Save(SaveGroup, AccountSeenKey, true, false);
        }

        /// <summary>
        /// Begins a new run. A held run keeps its events back, and is not saved, until it learns what kind of account the person has.
        /// </summary>
        private static void StartRun(bool hold)
        {
            // A fresh run id with an empty list of passed steps. Run timing is in UTC.
            _run = new Run { RunId = Guid.NewGuid().ToString(), StartedUtc = DateTime.UtcNow };
            _holding = hold;
            _currentStep = null;
            // Has no effect when hold is true, because SaveRun skips held runs.
            SaveRun();
        }

        /// <summary>Discards the run without reporting anything, for when the person turns out to have no onboarding ahead of them.</summary>
        private static void EndRun()
        {
            _run = null;
            _holding = false;
            _currentStep = null;
            HeldEvents.Clear();

            // Deletes the saved run, so the next Launch starts fresh.
            if (Storage.KeyExists(SaveGroup, RunKey)) Storage.DeleteKey(SaveGroup, RunKey);
        }

        /// <summary>Sends everything a held run has accumulated, in order.</summary>
        private static void ReleaseHeldEvents()
        {
            // _holding is cleared first, so RecordEvent sends the events instead of adding them
            // back to the list.
            _holding = false;
            foreach (var heldEvent in HeldEvents) AnalyticsManager.Instance.RecordEvent(heldEvent);
            HeldEvents.Clear();
            SaveRun();
        }

        private static void Send(OnboardingEvent onboardingEvent)
        {
            Debug.Log($"[Onboarding] {onboardingEvent.Summary} (run {_run.RunId}{(_holding ? ", held" : "")})");
            // Held events are kept only in memory, so quitting while held loses them.
            if (_holding) { HeldEvents.Add(onboardingEvent); return; }
            AnalyticsManager.Instance.RecordEvent(onboardingEvent);
        }

        private static void SaveRun()
        {
            // Held runs are never saved. After a restart they start over from Launch.
            if (_run == null || _holding) return;
            Storage.Save(SaveGroup, RunKey, _run, false);
        }

        private static void Load()
        {
            // Loads only once; after that, the static fields are the source of truth.
            if (_loaded) return;
            _run = Storage.Load<Run>(SaveGroup, RunKey, null);
            _accountSeen = Storage.Load(SaveGroup, AccountSeenKey, false);
            _loaded = true;
        }
        #endregion

        [Serializable]
        public class Run
        {
            public string RunId;
            public DateTime StartedUtc;
            /// <summary>
            /// -1 means no account is attached yet.
            /// </summary>
            public int UserId = -1;
            /// <summary>
            /// Holds step enum values as ints so the run can be saved.
            /// </summary>
            public List<int> PassedSteps = new();
            public string SignInMethod;
            public string AccountOrigin;
        }

        private static readonly SaveData Storage = SaveData.GetSystemSaveData();
        private static readonly List<OnboardingEvent> HeldEvents = new();

        private const string SaveGroup = "OnboardingFunnel";
        private const string RunKey = "Run";
        private const string AccountSeenKey = "AccountSeen";

        private static bool _loaded;
        private static bool _accountSeen;
        private static Run _run;
        private static bool _holding;
        /// <summary>
        /// Null when no step is on screen. Cleared once that step passes.
        /// </summary>
        private static OnboardingStep? _currentStep;
        private static float _currentStepShownAt;
        #endregion
    }
}
