/*
 * Signs in with Microsoft in one stage: MicrosoftAuth returns the ID token and name parts
 * together, and they go to PortalService.SsoSignIn with an empty nonce. The portal's result is
 * reported directly through OnComplete. On failure it logs a warning, raises OnError with a null
 * message and clears loading; unlike the Google controller it does not sign out.
 */
using System;
using General;
using General.Debugging;
using OBTENEX.Portal.Contract.WCFModels;
using OBTENEX.Portal.Lib;
using UnityEngine;
using Auth.MicrosoftAuth;
using Auth.DeepLinking;
using WCF;
using Globals = General.Globals;

namespace Auth
{
    public sealed class MicrosoftAuthController : ISsoAuthController
    {
        private readonly MicrosoftAuth.MicrosoftAuth _microsoftAuth;

        public event Action<Status, WCFLoginResponse, WCFSSOLoginRequest> OnComplete;
        public event Action<string> OnError;
        public event Action<bool> OnLoading;
        /// <summary>
        /// Forwarded from MicrosoftAuth. AuthController reads it to decide whether to skip the
        /// macOS fullscreen toggle.
        /// </summary>
        public bool AppleWebAuthInProgress => _microsoftAuth.AppleWebAuthInProgress;
        
        public MicrosoftAuthController(DeepLinkRouter deepLinkRouter)
        {            
            _microsoftAuth = new MicrosoftAuth.MicrosoftAuth(deepLinkRouter);
        }
        
        public void SignIn()
        {
            Debug.Log("Signing in with Microsoft");            
            _microsoftAuth.SignIn(HandleSignIn);
            OnLoading?.Invoke(true);
        }
        
        private void HandleSignIn(bool success, string error, MicrosoftSignInResult result)
        {
            if (!success)
            {
                Debug.LogWarning($"Microsoft sign in failed: {error}");
                OnError?.Invoke(null);
                OnLoading?.Invoke(false);
            }
            else
            {
                Debug.Log("Microsoft sign in successful");
                Globals.Singleton<PortalService>.Instance.SsoSignIn(LoginMode.MicrosoftSSO, result.IdToken, "", result.FirstName, result.LastName, OnComplete);                
            }
        }
    }
}
