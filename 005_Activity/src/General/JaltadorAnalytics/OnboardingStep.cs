/*
 * Onboarding analytics steps numbered 1 to 18 in sequence; no member is 0, so an unset value
 * matches no step.
 */
namespace General.JaltadorAnalytics
{
    public enum OnboardingStep
    {
        Launch = 1,
        LoginScreen = 2,
        AccountFound = 3,
        Welcome = 4,
        Name = 5,
        ExercisePreference = 6,
        AcceptTerms = 7,
        CameraBasics = 8,
        HomeReached = 9,
        FirstGreeting = 10,
        VoiceIntro = 11,
        VoicePrivacy = 12,
        ActivityPicked = 13,
        Personalize = 14,
        SitToStand = 15,
        Questionnaire = 16,
        FirstActivity = 17,
        Returned = 18
    }
}
