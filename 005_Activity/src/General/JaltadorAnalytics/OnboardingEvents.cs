using AIAgent;
using Unity.Services.Analytics;

namespace General.JaltadorAnalytics
{
    /// <summary>
    /// A single event in the onboarding funnel.
    ///
    /// <see cref="Summary"/> is a readable one-line description of the step and how it
    /// ended, written to the console when the event is sent. The parameter keys under it
    /// are what the funnel analysis steps on.
    /// </summary>
    public abstract class OnboardingEvent : Event
    {
        public string Summary { get; protected set; }

        /// <summary>
        /// Every onboarding event carries the step key, its enum index and the run id. The index
        /// follows enum order, so reordering OnboardingStep shifts historical values.
        /// </summary>
        protected OnboardingEvent(string name, OnboardingStep step, string runId) : base(name)
        {
            Summary = $"{name} {OnboardingFunnel.StepKey(step)}";
            SetParameter("step", OnboardingFunnel.StepKey(step));
            SetParameter("stepIndex", (int)step);
            SetParameter("funnelRunId", runId);
        }

        /// <summary>
        /// Uses the same "user_id" key as AnalyticsManager's custom events, so both kinds can be
        /// joined.
        /// </summary>
        public void SetUserId(string userId) => SetParameter("user_id", userId);
    }

    /// <summary>
    /// The core funnel event: the step ended.
    /// How long it sat there, and whether the AI guide was on, ride along with every
    /// ending, so timing and the AI-guide correlation need no further events.
    /// </summary>
    public class OnboardingStepEvent : OnboardingEvent
    {
        /// <summary>
        /// Empty sign-in method or account origin values are left off rather than sent as empty
        /// strings. Before the login step they are still unset.
        /// </summary>
        public OnboardingStepEvent(OnboardingStep step, string runId, OnboardingOutcome outcome, int secondsInStep, bool aiGuide, string signInMethod, string accountOrigin) : base("onboardingStep", step, runId)
        {
            SetParameter("outcome", OnboardingFunnel.OutcomeKey(outcome));
            Summary = $"{Summary} {OnboardingFunnel.OutcomeKey(outcome)}";
            SetParameter("secondsInStep", secondsInStep);
            SetParameter("aiGuide", aiGuide);
            if (!string.IsNullOrEmpty(signInMethod)) SetParameter("signInMethod", signInMethod);
            if (!string.IsNullOrEmpty(accountOrigin)) SetParameter("accountOrigin", accountOrigin);
        }

        /// <summary>
        /// Appends to Summary, so calling this twice adds both choices to the console line but
        /// keeps only the last value as the parameter.
        /// </summary>
        public void SetChoice(string choice)
        {
            SetParameter("choice", choice);
            Summary = $"{Summary} {choice}";
        }

        /// <summary>Days since the run started. Sent with the returned step.</summary>
        public void SetDaysSinceStart(int days) => SetParameter("daysSinceStart", days);
    }

    /// <summary>The step appeared on screen.</summary>
    public class OnboardingStepShownEvent : OnboardingEvent
    {
        public OnboardingStepShownEvent(OnboardingStep step, string runId) : base("onboardingStepShown", step, runId) { }
    }

    /// <summary>
    /// Why a step could not be completed. Separate from the step event so the funnel
    /// itself stays clean.
    /// </summary>
    public class OnboardingStepFailedEvent : OnboardingEvent
    {
        public OnboardingStepFailedEvent(OnboardingStep step, string runId, OnboardingFailReason reason) : base("onboardingStepFailed", step, runId)
        {
            SetParameter("failReason", OnboardingFunnel.FailReasonKey(reason));
            Summary = $"{Summary} {OnboardingFunnel.FailReasonKey(reason)}";
        }
    }

    /// <summary>
    /// The app was closed, or taken to the background, while a step was in front of the
    /// user. Fired from the application quit and pause callbacks.
    /// </summary>
    public class OnboardingAbandonEvent : OnboardingEvent
    {
        /// <summary>
        /// secondsInStep counts from when the step was shown to the moment of the pause or quit.
        /// </summary>
        public OnboardingAbandonEvent(OnboardingStep step, string runId, int secondsInStep) : base("onboardingAbandon", step, runId) => SetParameter("secondsInStep", secondsInStep);
    }
}
