using System;
using General.Globals;
using General.Utilities;

namespace WCF
{
    // Builds portal page addresses that first redeem a short-lived browser
    // exchange token and then return to the requested page.
    public static class BrowserExchangeAddress
    {
        private const string RedeemPath = "auth/browser-exchange";

        /// <summary>
        /// The page path gets a leading "/" and is escaped as a whole, slashes included, so it
        /// travels as one query value.
        /// </summary>
        public static string Redeem(string portalUrl, string exchangeToken, string pagePath)
        {
            var returnUrl = Uri.EscapeDataString("/" + pagePath);
            // The token is escaped as well, so characters such as "+" or "&" in it can't break up
            // the query.
            return $"{UrlUtils.Combine(portalUrl, RedeemPath)}?t={Uri.EscapeDataString(exchangeToken)}&returnUrl={returnUrl}";
        }

        public static string BarePage(string portalUrl, string pagePath)
            => UrlUtils.Combine(portalUrl, pagePath);

        // `open` is called exactly once. Falls back to BarePage when the portal service or
        // token isn't available so the unauthenticated user still lands on the portal.
        public static void OpenPage(string portalUrl, string pagePath, Action<string> open)
        {
            // A destroyed or missing instance tests false here, so the page opens without a token.
            if (!Singleton<PortalService>.Instance)
            {
                open(BarePage(portalUrl, pagePath));
                return;
            }

            // Exactly one of these callbacks is expected: the first on success, the second on
            // failure.
            Singleton<PortalService>.Instance.IssueBrowserExchange(
                token => open(Redeem(portalUrl, token, pagePath)),
                () => open(BarePage(portalUrl, pagePath)));
        }
    }
}
