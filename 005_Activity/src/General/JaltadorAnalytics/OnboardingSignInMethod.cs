/*
 * Analytics tag for how the user signed in.
 */
namespace General.JaltadorAnalytics
{
    public enum OnboardingSignInMethod
    {
        Email,
        Google,
        Microsoft,
        Apple,
        SyrivioSso
    }
}
