/*
 * Analytics reasons an onboarding run failed, from connection to microphone.
 */
namespace General.JaltadorAnalytics
{
    public enum OnboardingFailReason
    {
        ConnectionError,
        SsoError,
        UpdateRequired,
        CameraDenied,
        MicDead,
        MicDenied
    }
}
