using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Auth.DeepLinking;
using Auth.OAuth;
using General.Debugging;
using General.Globals;
using General.Utilities;
using OBTENEX.Portal.Contract;
using OBTENEX.Portal.Contract.WCFModels;
using OBTENEX.Portal.Lib;
using UnityEngine;
using WCF;
using WCF.Commands;

namespace Auth.AppleAuthWeb
{
    /// <summary>
    /// Apple OAuth implementation that opens the Apple sign-in URL in the user's default browser.
    /// The login result is delivered through a portal long-poll; the Apple redirect deep link,
    /// routed through the <see cref="DeepLinkRouter"/>, only marks that the browser handed
    /// control back so that the following focus regain doesn't cancel that long-poll.
    /// </summary>
    public class AppleAuthWindows
    {
        private const string ClientId = "YOUR_APPLE_SERVICES_ID";
        private const string AuthorizationEndpoint = "https://appleid.apple.com/auth/authorize";
        private const string AppleDeepLinkPrefix = "com.jaltador.telmevia:/oauth2/apple";

        // Our nonce is really just a uuid that we echo back out.
        // New uuid is generated for each sign-in attempt.
        private string _nonce;
        private string _state;
        private AsyncSsoLoginCommand _webCommand;

        // Set when the browser returns the user to the app via the Apple redirect
        // deep link. If focus is then regained, we must NOT cancel — the portal
        // long-poll is already resolving.
        private volatile bool _appleDeepLinkReceived;

        // Redirect URI that gets whitelisted on the apple identity services as a valid location for Apple to
        // redirect to, after a user has authenticated.
        private static readonly string _redirectUrl = UrlUtils.Combine(DebugUtils.PortalUrl, "sso/applereturn");

        /// <summary>
        /// Fires when the portal long-poll resolves, with its status, response and request.
        /// </summary>
        public event Action<Status, WCFLoginResponse, WCFSSOLoginRequest> OnComplete;

        /// <summary>
        /// Fires when focus returns to the app before the Apple deep link arrived,
        /// after the pending portal long-poll has been cancelled.
        /// </summary>
        public event Action OnCancel;

        public AppleAuthWindows(DeepLinkRouter deepLinkRouter)
        {
            deepLinkRouter.Register(
                AppleDeepLinkPrefix,
                OnAppleDeepLinkReceived);
        }

        /// <summary>
        /// Begin Sign in With Apple via the system browser. A long-poll is started on the portal
        /// first, then the user is sent to appleid.apple.com to authenticate, and Apple posts the
        /// result (<c>form_post</c>) to <c>_redirectUrl</c>. The long-poll resolving finishes off
        /// this authentication pipeline.
        ///
        /// Cancellation:
        /// - A focus-regain hook cancels the portal long-poll if the user returns to the app
        ///   without the Apple deep link having arrived.
        /// </summary>
        public void SignIn()
        {
            // Cleared before anything else so a deep link from an earlier attempt can't stop this
            // attempt's focus-regain cancel.
            _appleDeepLinkReceived = false;
            // Fresh nonce each sign-in attempt; state echoes it back.
            _nonce = Guid.NewGuid().ToString();
            // State carries the same value as the nonce, so one value identifies the attempt both
            // in Apple's response and in the portal long-poll.
            _state = _nonce;

            // Install a sentinel that lets us detect the "user closed browser without
            // signing in" case. The browser steals focus from Unity for the duration of the
            // OAuth flow, so we have to hook the first focus return after we hand off.
            ApplicationFocusHook.Create(UserCancelledHook);

            // Kick off the async portal command before we leave Unity.
            PortalAsyncLogin();

            // Build the URL by hand; every value goes through EscapeDataString, so literal
            // '?' and '&' separators are safe. Apple requires response_mode=form_post to
            // receive the code via POST.
            var queryParams = new Dictionary<string, string>
                {
                    { "response_type", "code id_token" },
                    { "response_mode", "form_post" },
                    { "client_id", ClientId },
                    { "redirect_uri", _redirectUrl },
                    { "scope", "email name" },
                    { "nonce", _nonce },
                    { "state", _state }
                };
            // Joined from a Dictionary, so parameter order follows insertion order; Apple reads
            // them by name, so order doesn't matter.
            var query = string.Join("&", queryParams.Select(pair => $"{pair.Key}={Uri.EscapeDataString(pair.Value)}"));
            var signInUrl = $"{AuthorizationEndpoint}?{query}";

            // Only the endpoint is logged, so the nonce and state stay out of the log.
            Debug.Log($"Authorization request: {AuthorizationEndpoint}");
            // The long-poll and focus hook are already set up above; this call is what hands focus
            // to the browser.
            Application.OpenURL(signInUrl);
        }

        private void PortalAsyncLogin()
        {
            // The nonce passed here must equal the one sent to Apple, so SignIn must assign _nonce
            // before calling this.
            _webCommand = Singleton<PortalService>.Instance.AsyncSsoLogin(
                    LoginMode.AppleSSO,
                    _nonce,
                    (status, response, request)  => 
                    {
                        // The focus hook is dropped once the portal answers, so a later focus
                        // return can't fire OnCancel after OnComplete.
                        ApplicationFocusHook.Cancel();
                        OnComplete?.Invoke(status, response, request);
                    });
        }


        /// <summary>
        /// Runs on the router's callback; only sets a volatile flag, which the focus hook reads
        /// later.
        /// </summary>
        private void OnAppleDeepLinkReceived(string url, NameValueCollection queryParams)
        {
            // The browser handed control back via the Apple redirect deep link, so the
            // sign-in is done on Apple's side and the portal long-poll is (about to be)
            // resolving. When focus returns we must let the long-poll finish rather than
            // cancel it.
            Debug.Log($"Apple deep-link received — sign-in completed in browser, awaiting portal long-poll");
            _appleDeepLinkReceived = true;
        }

        /// <summary>
        /// Runs on the first focus return after the hand-off, which may come before or after the
        /// deep link; the flag decides which.
        /// </summary>
        private void UserCancelledHook()
        {
            // Apple's deep link already delivered the sign-in. Don't cancel; the portal
            // long-poll will resolve on its own.
            if (_appleDeepLinkReceived)
            {
                Debug.Log($"Focus regain after Apple deep-link — letting long-poll finish, not cancelling");
                return;
            }

            // The user returned without completing sign-in, so cancel the portal long-poll.
            _webCommand.CancelIfAsync();
            // OnCancel fires only after CancelIfAsync, so listeners never see the long-poll still
            // live.
            OnCancel?.Invoke();
        }

        
    }

}
