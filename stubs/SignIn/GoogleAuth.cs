// Stand-in for the Google sign-in client (the browser OAuth flow against Google's servers), which
// can't be had here: written from its callers in GoogleAuthController, and built with the game, whose
// types it takes. It never signs in: SignIn and GetAccessToken answer failure, with its words, on a
// later frame through the game's main-thread queue, as an answer from the browser arrives; nothing is saved.
using System;
using Auth.DeepLinking;
using General;
using General.Globals;

namespace Auth.GoogleAuth
{
    public class GoogleAuth
    {
        private const string NotAvailable = "Google sign-in is not available here";

        public bool AppleWebAuthInProgress => false;

        public GoogleAuth(DeepLinkRouter deepLinkRouter, GoogleAuthSettings settings)
        {
        }

        public void SignIn(Action<bool, string, UserInfo> callback, bool caching)
        {
            Singleton<MainThreadTaskQueue>.Instance.Queue.Enqueue(() => callback?.Invoke(false, NotAvailable, null));
        }

        public void GetAccessToken(Action<bool, string, TokenResponse> callback)
        {
            Singleton<MainThreadTaskQueue>.Instance.Queue.Enqueue(() => callback?.Invoke(false, NotAvailable, null));
        }

        public void SignOut()
        {
        }
    }
}
