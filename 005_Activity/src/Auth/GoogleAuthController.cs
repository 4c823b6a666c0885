/*
 * Signs in with Google in two stages: GoogleAuth sign-in returns user info, then an access token
 * request yields the ID token. That token goes to PortalService.SsoSignIn with the user's given
 * and family names and an empty nonce, and the portal's result goes straight to OnComplete. A
 * failure at either stage logs a warning, raises OnError with a null message, clears loading and
 * signs out of GoogleAuth.
 */
using System;
using General;
using General.Debugging;
using OBTENEX.Portal.Contract.WCFModels;
using OBTENEX.Portal.Lib;
using UnityEngine;
using Auth.GoogleAuth;
using Auth.DeepLinking;
using WCF;
using Globals = General.Globals;

namespace Auth
{
    public sealed class GoogleAuthController : ISsoAuthController
    {
        /// <summary>
        /// Loaded once when the class is first used and shared by every instance.
        /// </summary>
        public static readonly GoogleAuthSettings Settings = ResourceList.Load<GoogleAuthSettings>(ResourceList.Asset.GoogleAuthSettings);

        private readonly GoogleAuth.GoogleAuth _googleAuth;

        public event Action<Status, WCFLoginResponse, WCFSSOLoginRequest> OnComplete;
        public event Action<string> OnError;
        public event Action<bool> OnLoading;
        public bool AppleWebAuthInProgress => _googleAuth.AppleWebAuthInProgress;
        
        public GoogleAuthController(DeepLinkRouter deepLinkRouter)
        {            
            _googleAuth = new GoogleAuth.GoogleAuth(deepLinkRouter, Settings);
        }
        
        public void SignIn()
        {
            Debug.Log("Signing in with Google");            
            _googleAuth.SignIn(HandleSignIn, true);
            OnLoading?.Invoke(true);
        }
        
        public void SignOut()
        {
            _googleAuth.SignOut();
        }
        
        private void HandleSignIn(bool success, string error, UserInfo userInfo)
        {
            if (!success)
            {
                Debug.LogWarning($"Google sign in failed: {error}");
                OnError?.Invoke(null);
                OnLoading?.Invoke(false);
                _googleAuth.SignOut();
            }
            else
            {
                Debug.Log("Google sign in successful");
                // The lambda carries userInfo from the first stage into the token callback, which
                // supplies only the token response.
                _googleAuth.GetAccessToken((a, b, c) => { HandleTokenRetrieved(a, b, c, userInfo); });
            }
        }
        
        private void HandleTokenRetrieved(bool success, string error, TokenResponse tokenResponse, UserInfo userInfo)
        {
            if (!success)
            {
                Debug.LogWarning($"Google token retrieval failed: {error}");
                OnError?.Invoke(null);
                OnLoading?.Invoke(false);
                _googleAuth.SignOut();
            }
            else
            {
                Debug.Log("Google access token retrieval successful");
                // The Google path sends an empty nonce, unlike Apple's per-attempt GUID.
                Globals.Singleton<PortalService>.Instance.SsoSignIn(LoginMode.GoogleSSO, tokenResponse.IdToken, "", userInfo.given_name, userInfo.family_name, OnComplete);
            }
        }
    }
}
