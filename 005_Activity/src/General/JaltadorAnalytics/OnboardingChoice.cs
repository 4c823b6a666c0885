/*
 * Analytics tag for the user's answer at an onboarding prompt.
 */
namespace General.JaltadorAnalytics
{
    public enum OnboardingChoice
    {
        Accepted,
        Declined,
        MicDenied
    }
}
