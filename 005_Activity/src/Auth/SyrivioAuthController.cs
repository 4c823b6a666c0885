// Stand-in for the partner's single sign-on (its sign-in pages and the hand-back to the portal),
// which can't be had here: written from its caller, AuthController. It never signs in: SignIn
// reports an error at once.
using System;
using Auth.DeepLinking;
using OBTENEX.Portal.Contract.WCFModels;
using UnityEngine;
using WCF;

namespace Auth
{
    public sealed class SyrivioAuthController : ISsoAuthController
    {
        public event Action<Status, WCFLoginResponse, WCFSSOLoginRequest> OnComplete;
        public event Action<string> OnError;
        public event Action<bool> OnLoading;

        public bool AppleWebAuthInProgress => false;

        public SyrivioAuthController(DeepLinkRouter deepLinkRouter)
        {
        }

        public void SignIn()
        {
            Debug.LogWarning("Partner sign-in is not available");
            OnError?.Invoke(null);
            OnLoading?.Invoke(false);
        }
    }
}
