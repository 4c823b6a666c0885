/*
 * Analytics end state of onboarding: completed, skipped or bypassed.
 */
namespace General.JaltadorAnalytics
{
    public enum OnboardingOutcome
    {
        Completed,
        Skipped,
        Bypassed
    }
}
