/*
 * Button that opens the user's performance data page on the portal in an external browser. The
 * path carries the logged-in user's language code, the playing user's ID and the lowercased
 * platform name. BrowserExchangeAddress.OpenPage receives the portal base URL, that path, and
 * OpenURL as the callback that opens the result. An analytics timer runs while the app lacks
 * focus.
 */
using General;
using General.Configuration;
using General.Debugging;
using General.JaltadorAnalytics;
using General.Localization;
using Auth.GoogleAuth;
using UnityEngine;
using UnityEngine.UI;
using Application = UnityEngine.Application;
using Globals = General.Globals;

namespace UI.ActivitySelection
{
    public class ViewDataButton : MonoBehaviour
    {
        [SerializeField] private Button _button;

        private const string PerformanceDataAnalyticsKey = "View Performance Data Page";

        private void Awake()
        {
            _button.onClick.AddListener(OnButtonClick);
        }

        private void OnApplicationFocus(bool hasFocus)
        {
            if (hasFocus)
            {
                // Losing focus starts the timer and regaining it stops it, so the timer measures
                // time away from the app whether or not this button caused it.
                Globals.Singleton<AnalyticsManager>.Instance.StopTimer(PerformanceDataAnalyticsKey);
            }
            else
            {
                Globals.Singleton<AnalyticsManager>.Instance.StartTimer(PerformanceDataAnalyticsKey);
            }
        }

        private void OnButtonClick()
        {
            string portalUrl = DebugUtils.PortalUrl;
            string path = GetDataPagePath();
            
            WCF.BrowserExchangeAddress.OpenPage(portalUrl, path, OpenURL);
        }

        private void OpenURL(string url) => Application.OpenURL(url);

        private string GetDataPagePath()
        {
            var settings = Globals.Singleton<AppSettings>.Instance;

            var trainer = settings.UserSettings.LoggedInUser;
            var player = settings.UserSettings.PlayingUser;

            var language = trainer.Language.GetLanguageCode();
            var patientId = player.ID;
            var platform = ApplicationValvotix.Platform.ToString().ToLower();

            // Language code en and ID 42 give "en/user?id=42&platform=<lowercased
            // platform>&referrer=ingame".
            var path = $"{language}/user?id={patientId}&platform={platform}&referrer=ingame";

            // validation of the entire URL
            string fullUrl = WCF.BrowserExchangeAddress.BarePage(DebugUtils.PortalUrl, path);
            // An invalid full URL is only logged; the path is still returned and opened.
            if (!System.Uri.IsWellFormedUriString(fullUrl, System.UriKind.Absolute))
            {
                Debug.LogError("Invalid data page URL: " + fullUrl);
            }

            return path;
        }

        private void SendTimerAnalytics()
        {
            Globals.Singleton<AnalyticsManager>.Instance.StopTimer(PerformanceDataAnalyticsKey);
        }

        private void OnDestroy()
        {
            // Detaches SendTimerAnalytics from SafariViewController.DidFinish when this object is
            // destroyed.
            SafariViewController.DidFinish -= SendTimerAnalytics;
        }
    }
}
