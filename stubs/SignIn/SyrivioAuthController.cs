// Stand-in for the partner's single sign-on (its sign-in pages and the hand-back to the portal),
// which can't be had here: written from its caller, AuthController, and built with the game, whose
// types it takes. It never signs in: SignIn shows loading, then on a later frame, through the game's
// main-thread queue as an answer from the browser arrives, reports its error with its words.
using System;
using Auth.DeepLinking;
using General;
using General.Globals;
using OBTENEX.Portal.Contract.WCFModels;
using UnityEngine;
using WCF;

namespace Auth
{
    public sealed class SyrivioAuthController : ISsoAuthController
    {
        private const string NotAvailable = "Partner sign-in is not available here";

        public event Action<Status, WCFLoginResponse, WCFSSOLoginRequest> OnComplete;
        public event Action<string> OnError;
        public event Action<bool> OnLoading;

        public bool AppleWebAuthInProgress => false;

        public SyrivioAuthController(DeepLinkRouter deepLinkRouter)
        {
        }

        public void SignIn()
        {
            OnLoading?.Invoke(true);
            Singleton<MainThreadTaskQueue>.Instance.Queue.Enqueue(() =>
            {
                Debug.LogWarning(NotAvailable);
                OnError?.Invoke(NotAvailable);
                OnLoading?.Invoke(false);
            });
        }
    }
}
