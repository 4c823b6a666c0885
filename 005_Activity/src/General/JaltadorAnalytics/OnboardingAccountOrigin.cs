/*
 * Analytics tag for where an onboarding account came from.
 */
namespace General.JaltadorAnalytics
{
    public enum OnboardingAccountOrigin
    {
        SelfSignup,
        PortalCreated,
        Existing
    }
}
