// Stand-in for the Google sign-in client (the browser OAuth flow against Google's servers), which
// can't be had here: written from its callers in GoogleAuthController. It never signs in: SignIn
// and GetAccessToken answer failure at once, and nothing is saved.
using System;
using Auth.DeepLinking;

namespace Auth.GoogleAuth
{
    public class GoogleAuth
    {
        private const string NotAvailable = "Google sign-in is not available";

        public bool AppleWebAuthInProgress => false;

        public GoogleAuth(DeepLinkRouter deepLinkRouter, GoogleAuthSettings settings)
        {
        }

        public void SignIn(Action<bool, string, UserInfo> callback, bool caching)
        {
            callback?.Invoke(false, NotAvailable, null);
        }

        public void GetAccessToken(Action<bool, string, TokenResponse> callback)
        {
            callback?.Invoke(false, NotAvailable, null);
        }

        public void SignOut()
        {
        }
    }
}
