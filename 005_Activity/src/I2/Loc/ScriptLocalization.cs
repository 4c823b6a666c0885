/*
 * Exposes a few localized strings as static properties grouped by screen, each reading its
 * translation from LocalizationManager by a fixed term key.
 */
using I2.Loc;

namespace I2.Loc
{
    /// <summary>
    /// Each getter does the lookup on every read, so the text follows the currently selected
    /// language; nothing is cached here.
    /// </summary>
    public static class ScriptLocalization
    {
        public static class Common
        {
            public static string Error { get { return LocalizationManager.GetTranslation("Common/Error"); } }
        }

        /// <summary>
        /// These keys sit under the "Login/Sso/" path rather than directly under "Login/".
        /// </summary>
        public static class Login
        {
            public static string UseGoogleAccountContent { get { return LocalizationManager.GetTranslation("Login/Sso/UseGoogleAccountContent"); } }
            public static string UseAppleAccountContent { get { return LocalizationManager.GetTranslation("Login/Sso/UseAppleAccountContent"); } }
            public static string UseMicrosoftAccountContent { get { return LocalizationManager.GetTranslation("Login/Sso/UseMicrosoftAccountContent"); } }
        }

        public static class RockClimb
        {
            public static string ReachUp { get { return LocalizationManager.GetTranslation("RockClimb/ReachUp"); } }
        }

        /// <summary>
        /// Separate detail texts are provided per platform, and the caller chooses which one to
        /// show.
        /// </summary>
        public static class WebcamError
        {
            public static string ErrorTitle { get { return LocalizationManager.GetTranslation("WebcamError/ErrorTitle"); } }
            public static string ErrorDetailWindows { get { return LocalizationManager.GetTranslation("WebcamError/ErrorDetailWindows"); } }
            public static string ErrorDetailMac { get { return LocalizationManager.GetTranslation("WebcamError/ErrorDetailMac"); } }
            public static string ErrorDetailIpad { get { return LocalizationManager.GetTranslation("WebcamError/ErrorDetailIpad"); } }
        }
    }
}
