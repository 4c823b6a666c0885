/*
 * Signs the user in with Apple through one of three backends picked once at construction: the
 * native manager where the platform supports it, an Android web flow, or otherwise a desktop web
 * flow that is given the deep link router. On the native path the identity token, a per-attempt
 * nonce and any name parts go to PortalService.SsoSignIn, which reports straight to this class's
 * OnComplete subscribers. The web backends produce the login response themselves, and it is
 * relayed. OnLoading(true) follows each SignIn call, and failures or cancellations clear it.
 * Update must be called every frame for the native path to progress.
 */
using System;
using System.Text;
using AppleAuth;
using AppleAuth.Enums;
using AppleAuth.Extensions;
using AppleAuth.Interfaces;
using AppleAuth.Native;
using Auth.AppleAuthWeb;
using Auth.DeepLinking;
using General;
using General.Debugging;
using GlobalBehaviours;
using OBTENEX.Portal.Contract.WCFModels;
using OBTENEX.Portal.Lib;
using UnityEngine;
using WCF;
using Globals = General.Globals;

namespace Auth
{
    public class AppleAuthController : ISsoAuthController
    {
        private readonly IAppleAuthManager _appleAuthManager;

        private readonly AppleAuthAndroid _appleAuthAndroid;
        private readonly AppleAuthWindows _appleAuthWindows;

        public static bool IsNativeSupported => AppleAuthManager.IsCurrentPlatformSupported;
        
        public event Action<Status, WCFLoginResponse, WCFSSOLoginRequest> OnComplete;
        public event Action<string> OnError;
        public event Action<bool> OnLoading;
        
        public AppleAuthController(DeepLinkRouter deepLinkRouter)
        {
            // Exactly one backend field ends up non-null. SignIn branches on the same conditions,
            // so it reaches the backend created here.
            if (IsNativeSupported)
            {
                _appleAuthManager = new AppleAuthManager(new PayloadDeserializer());    
            }
            else if (ApplicationValvotix.IsAndroid)
            {
                _appleAuthAndroid = new AppleAuthAndroid();
                _appleAuthAndroid.OnComplete += HandleWebSignIn;    
            }
            else
            {
                // Only the desktop flow is given the router and has its cancel event subscribed.
                _appleAuthWindows = new AppleAuthWindows(deepLinkRouter);
                _appleAuthWindows.OnComplete += HandleWebSignIn;    
                _appleAuthWindows.OnCancel += HandleWebCancel;    
            }
        }

        public void Update()
        {
            // The null-conditional makes this a no-op on the web paths, where no native manager
            // exists.
            _appleAuthManager?.Update();
        }

        public void SignIn()
        {
            if (_appleAuthManager != null)
            {
                Debug.Log("Signing in with Apple using native API");

                // A new GUID is made for each attempt. The lambda below captures it, so
                // HandleNativeSuccess forwards to the portal the same nonce that went into the
                // request.
                var nonce = Guid.NewGuid().ToString();
                var args = new AppleAuthLoginArgs(LoginOptions.IncludeEmail | LoginOptions.IncludeFullName, nonce);
                _appleAuthManager.LoginWithAppleId(args, credential => HandleNativeSuccess(credential, nonce), HandleNativeFailure);
            }
            else if (ApplicationValvotix.IsAndroid)
            {
                Debug.Log("Signing in with Apple using android web oauth");
                _appleAuthAndroid.SignIn();
            }
            else
            {
                Debug.Log("Signing in with Apple using windows web oauth");
                _appleAuthWindows.SignIn();
            }

            OnLoading?.Invoke(true);
        }

        private void HandleNativeSuccess(ICredential credential, string nonce)
        {
            Debug.Log("Apple sign in successful");

            // Only an Apple ID credential is turned into a portal sign-in. Other credential kinds
            // end loading and raise OnError with a null message.
            if (credential is IAppleIDCredential id)
            {
                var token = Encoding.Default.GetString(id.IdentityToken);
                // FullName may be null, in which case both names are passed on as null.
                var firstName = id.FullName?.GivenName;
                var lastName = id.FullName?.FamilyName;

                Globals.Singleton<PortalService>.Instance.SsoSignIn(LoginMode.AppleSSO, token, nonce, firstName, lastName, OnComplete);
            }
            else if (credential is IPasswordCredential pwd)
            {
                Debug.LogError("Received keychain credential for user " + pwd.User + ". Unable to handle");
                OnLoading?.Invoke(false);
                OnError?.Invoke(null);
            }
            else
            {
                Debug.LogError("Unknown credentials received from Apple for user: " + credential.User);
                OnLoading?.Invoke(false);
                OnError?.Invoke(null);
            }
        }

        private void HandleNativeFailure(IAppleError error)
        {
            var code = error.GetAuthorizationErrorCode();

            // Cancellation is not treated as an error: it only clears the loading state.
            if (code != AuthorizationErrorCode.Canceled)
            {
                Debug.LogWarning($"Sign in or quick login with Apple failed {code} {error}");
                OnError?.Invoke(null);
            }
            else
            {
                Debug.Log("User cancelled Apple sign in");
            }
            
            OnLoading?.Invoke(false);
        }

        private void HandleWebSignIn(Status status, WCFLoginResponse response, WCFSSOLoginRequest request)
        {
            Debug.Log("Apple web sign in complete");

            Globals.Singleton<GlobalBehaviour>.Instance.Window.BringToForeground();
            OnComplete?.Invoke(status, response, request);
        }

        private void HandleWebCancel()
        {
            // Apple oauth window was cancelled
            Debug.Log("User cancelled Apple web auth");
            OnLoading?.Invoke(false);
        }
    }
}
