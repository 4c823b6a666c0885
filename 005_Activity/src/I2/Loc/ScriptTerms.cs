/*
 * Localization term keys grouped into nested static classes by category; each constant is a
 * Category/Name path string, and the Login terms add a Sso segment.
 */
namespace I2.Loc
{
    public static class ScriptTerms
    {
        public static class Common
        {
            /// <summary>
            /// These are const, so their strings are copied into callers at build time, and code
            /// that uses them must be rebuilt after a value changes.
            /// </summary>
            public const string Error = "Common/Error";
        }

        public static class Login
        {
            public const string UseGoogleAccountContent = "Login/Sso/UseGoogleAccountContent";
            public const string UseAppleAccountContent = "Login/Sso/UseAppleAccountContent";
            public const string UseMicrosoftAccountContent = "Login/Sso/UseMicrosoftAccountContent";
        }

        public static class RockClimb
        {
            public const string ReachUp = "RockClimb/ReachUp";
        }

        public static class WebcamError
        {
            public const string ErrorTitle = "WebcamError/ErrorTitle";
            public const string ErrorTitleLaptop = "WebcamError/ErrorTitleLaptop";
            /// <summary>
            /// Webcam error detail text comes per platform, Windows, Mac and iPad, with a separate
            /// title for laptops.
            /// </summary>
            public const string ErrorDetailWindows = "WebcamError/ErrorDetailWindows";
            public const string ErrorDetailMac = "WebcamError/ErrorDetailMac";
            public const string ErrorDetailIpad = "WebcamError/ErrorDetailIpad";
        }
    }
}
