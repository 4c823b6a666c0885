/*
 * Starts Apple sign-in in the external browser with a fresh nonce, then, when the focus hook
 * fires, asks the portal to finish the login by that nonce. The outcome goes to whichever
 * OnComplete handlers were attached at that moment.
 */
using System;
using General.Debugging;
using General.Utilities;
using Auth.OAuth;
using General.Globals;
using OBTENEX.Portal.Contract.WCFModels;
using OBTENEX.Portal.Lib;
using UnityEngine;
using WCF;

namespace Auth.AppleAuthWeb
{
    public class AppleAuthAndroid
    {
        private const string ClientId = "YOUR_APPLE_SERVICES_ID";
        private const string AuthorizationEndpoint = "https://appleid.apple.com/auth/authorize";

        private static readonly string RedirectUrl = UrlUtils.Combine(DebugUtils.PortalUrl, "sso/applereturn");

        private string _nonce;

        public event Action<Status, WCFLoginResponse, WCFSSOLoginRequest> OnComplete;

        public void SignIn()
        {
            // A new nonce is made for each SignIn, and HandleFocus reads this field. Calling
            // SignIn again before the hook fires replaces the nonce that the portal is asked
            // about.
            _nonce = Guid.NewGuid().ToString();

            ApplicationFocusHook.Create(HandleFocus);

            // With response_mode form_post, Apple posts the result to RedirectUrl on the portal
            // rather than to the app. The nonce doubles as state so the portal can match that post
            // to this login.
            var parameters = new System.Collections.Generic.Dictionary<string, string>
            {
                { "response_type", "code id_token" },
                { "response_mode", "form_post" },
                { "client_id", ClientId },
                { "redirect_uri", RedirectUrl },
                { "scope", "email name" },
                { "nonce", _nonce },
                { "state", _nonce }
            };

            // Only values are escaped, so "code id_token" is sent as "code%20id_token".
            string query = string.Join("&", System.Linq.Enumerable.Select(parameters, pair => pair.Key + "=" + Uri.EscapeDataString(pair.Value)));

            string authorizationRequest = AuthorizationEndpoint + "?" + query;
            Debug.Log("Authorization request: " + AuthorizationEndpoint);

            Application.OpenURL(authorizationRequest);
        }

        private void HandleFocus()
        {
            // The event's current delegate is passed by value. Handlers added after this call are
            // not included, and null is passed if none are attached.
            Singleton<PortalService>.Instance.SsoLoginByNonce(LoginMode.AppleSSO, _nonce, OnComplete);
        }
    }
}
