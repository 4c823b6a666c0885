using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Auth.DeepLinking;
using Auth.OAuth;
using General;
using General.Debugging;
using GlobalBehaviours.Debugging;
using Debug = UnityEngine.Debug;

namespace Auth.MicrosoftAuth
{
    public sealed class MicrosoftAuth
    {
        /// <summary>
        /// The URI scheme is the identifier for your app in your Info.plist and AndroidManifest.xml.
        ///
        /// If you use the wrong scheme, the web authentication session callback will never fire.
        /// </summary>
        private static readonly string DeepLinkUriScheme = DebugUtils.UriScheme + "://oauth2/microsoft";

        private const int WebRequestTimeoutSeconds = 30;

        /// <summary>
        /// The Microsoft identity platform v2.0 endpoints for the "common" tenant.
        /// </summary>
        private const string Authority = "https://login.microsoftonline.com/common";
        private const string AuthorizationEndpoint = "https://login.microsoftonline.com/common/oauth2/v2.0/authorize";
        private const string TokenEndpoint = "https://login.microsoftonline.com/common/oauth2/v2.0/token";

        private readonly MicrosoftAuthSettings _settings;

        private OAuth.Implementation _implementation;
        private float _webAuthPresentedTime;
        private string _redirectUri;
        private string _state;
        private string _codeVerifier;
        private System.Action<bool, string, MicrosoftSignInResult> _callback;

        // Info-level log gate: on for InfoMode only.
        private static bool DebugLog => DebugHelper.InfoMode;

        // Gate for uncensored LogSensitive() output: also on for QA builds.
        private static bool SensitiveDebugLog => DebugHelper.InfoMode || DebugUtils.Environment == DebugUtils.EnvironmentType.QA;

        /// True while the in-app web-auth session is open.
        public bool AppleWebAuthInProgress { get; private set; }

        public MicrosoftAuth(DeepLinkRouter deepLinkRouter, MicrosoftAuthSettings settings = null)
        {
            // An explicit settings object wins. Otherwise the asset named MicrosoftAuthSettings is
            // loaded from Resources.
            _settings = settings == null ? Resources.Load<MicrosoftAuthSettings>("MicrosoftAuthSettings") : settings;
            if (_settings == null)
            {
                throw new System.NullReferenceException(nameof(_settings));
            }

            deepLinkRouter.Register(DeepLinkUriScheme, OnDeepLinkActivated);
        }

        public void SignIn(System.Action<bool, string, MicrosoftSignInResult> callback)
        {
            // A second SignIn replaces the callback and state, so the earlier attempt can no
            // longer report.
            _callback = callback;
            Initialize();
            Auth();
        }

        public void Cancel()
        {
            // With these cleared, later deep links and already queued exchanges become no-ops, and
            // nothing is reported.
            _redirectUri = _state = _codeVerifier = null;

            _callback = null;

            ApplicationFocusHook.Cancel();
        }

        private void Initialize()
        {
            // OAuth 2.1 recommends against using the Implicit Grant type. But Microsoft also supports
            // the PKCE Authorization Code Grant. The token exchange uses PKCE only (no client
            // secret), which requires a Microsoft Entra *public client* app registration — using
            // the wrong (confidential) registration also fails with AADSTS700025
            // ("Public clients can't send a client secret").
            _implementation = OAuth.Implementation.DeepLinking;
            // The redirect URI is the scheme string itself. Incoming links must start with it, and
            // the token request repeats it.
            _redirectUri = DeepLinkUriScheme;
        }

        private void Auth()
        {
            // Guid.ToString() gives hex digits and hyphens only, so it goes into the URL
            // unescaped.
            _state = System.Guid.NewGuid().ToString();
            // Besides PKCE, a non-null verifier marks a sign-in as in progress for the deep-link
            // and cancel checks.
            _codeVerifier = Helpers.CreateCodeVerifier();

            // With ManualCancellation, returning to the app never reports a cancel. Only Cancel()
            // ends the attempt.
            if (!_settings.ManualCancellation)
            {
                ApplicationFocusHook.Create(UserCancelledHook);
            }

            string codeChallenge = Helpers.CreateCodeChallenge(_codeVerifier);

            // Scopes are space-separated and escaped, e.g. "openid email profile" becomes
            // "openid%20email%20profile".
            string scopes = System.Uri.EscapeDataString(string.Join(" ", _settings.Scopes));

            // prompt=select_account forces the Microsoft account picker to always show, so a
            // user can sign in with a different Microsoft account than the previous one.
            // https://learn.microsoft.com/en-us/entra/identity-platform/v2-oauth2-auth-code-flow#request-an-authorization-code
            string url = $"{AuthorizationEndpoint}" +
                $"?response_type=code" +
                $"&scope={scopes}" +
                $"&redirect_uri={System.Uri.EscapeDataString(_redirectUri)}" +
                $"&client_id={_settings.ClientId}" +
                $"&state={_state}" +
                $"&code_challenge={codeChallenge}" +
                $"&code_challenge_method=S256" +
                $"&prompt=select_account";

            AuthorizationRequest(url);

            if (_implementation == OAuth.Implementation.LoopbackFlow)
            {
                LoopbackFlow.Initialize(_redirectUri, UrlCallback);
            }
        }

        private void AuthorizationRequest(string url)
        {
            Log("Authorization: " + url);

            // Start time for the sign-in timing, measured in real time so time scale does not skew
            // it.
            _webAuthPresentedTime = Time.realtimeSinceStartup;

            Application.OpenURL(url);
        }

        private void AsWebAuthCallback(string url, string error)
        {
            if (string.IsNullOrEmpty(error))
            {
                float elapsed = Time.realtimeSinceStartup - _webAuthPresentedTime;
                TelemetryEvent.Timing("MicrosoftAuth", "microsoft_sign_in", elapsed, "ok").Log();
                UrlCallback(url);
            }
            else
            {
                string message = Helpers.DescribeWebAuthSessionFailure(error, Time.realtimeSinceStartup - _webAuthPresentedTime);
                _callback?.Invoke(false, message, default(MicrosoftSignInResult));
            }

            // Reset on both the success and the failure path.
            AppleWebAuthInProgress = false;
        }

        /// <summary>
        /// Checking whether the user cancelled the authentication in one-second after the focus is back to the app.
        /// </summary>
        private async void UserCancelledHook()
        {
            if (_settings.ManualCancellation)
            {
                return;
            }

            // Waits one second of game time after focus returns. A deep link arriving with the
            // regained focus can start the exchange first and clear the verifier.
            float time = Time.time;

            while (Time.time < time + 1.0f)
            {
                await Task.Yield();
            }

            // _codeVerifier is null once the code exchange has started or the sign-in was cancelled.
            if (_codeVerifier == null)
            {
                return;
            }

            // Cleared before reporting, so a deep link that arrives after this point is ignored
            // rather than exchanged.
            _codeVerifier = null;
            _callback?.Invoke(false, "User cancelled.", default(MicrosoftSignInResult));
        }

        private void UrlCallback(string url)
        {
            OnDeepLinkActivated(url, Helpers.ParseQueryString(url));
        }

        private void OnDeepLinkActivated(string deepLink, NameValueCollection parameters)
        {
            // Runs for every link routed under the scheme. A null verifier means no sign-in is in
            // progress or its exchange has already started, so a repeated link never redeems a
            // code twice.
            Log("Deep link activated: " + deepLink);

            // Abort early if this is an unintended callback deep link.
            if (_redirectUri == null || !deepLink.StartsWith(_redirectUri) || _codeVerifier == null)
            {
                string reason = _redirectUri == null || _codeVerifier == null ? "no sign-in in progress" : "redirect URI mismatch";
                Debug.LogWarning("Microsoft sign in: ignoring deep link (" + reason + ").");
                return;
            }

            // Check error
            const string errorKey = "error";

            // Error responses are reported before the state check, so a provider error ends the
            // attempt even when it carries no state.
            if (parameters.Get(errorKey) is string error)
            {
                // Ends the attempt, so the focus hook and later links do not act on it.
                _codeVerifier = null;
                string errorDescription = parameters.Get("error_description");
                string message = string.IsNullOrEmpty(errorDescription) ? error : error + ": " + errorDescription;
                // Queued, not invoked directly, so the failure reaches the callback through the
                // same queue as the code exchange.
                General.Globals.Singleton<MainThreadTaskQueue>.Instance.Queue.Enqueue(() =>
                {
                    _callback?.Invoke(false, message, default(MicrosoftSignInResult));
                    return;
                });
                return;
            }

            // Check state
            string state = parameters.Get("state");
            string code = parameters.Get("code");
            // A link without state or code is dropped without calling back. The attempt stays
            // pending until cancel or the focus hook ends it.
            if (state == null || code == null)
            {
                Debug.LogWarning("Microsoft sign in: response missing state or code; ignoring.");
                return;
            }
            // Each SignIn issues a fresh state, so a response from an earlier or replaced attempt
            // is rejected here.
            if (state != _state)
            {
                Debug.LogWarning("Microsoft sign in: state mismatch; ignoring response.");
                return;
            }

            General.Globals.Singleton<MainThreadTaskQueue>.Instance.Queue.Enqueue(() =>
            {
                PerformCodeExchange(code);
                return;
            });
        }

        private void PerformCodeExchange(string code)
        {
            // A cancel can land between queuing the exchange and this main-thread
            // continuation running; skip the exchange in that case.
            if (_codeVerifier == null)
            {
                Debug.LogWarning("Microsoft sign in: code exchange skipped - sign-in was cancelled before it ran.");
                return;
            }

            Dictionary<string, string> form = new Dictionary<string, string>
            {
                { "code", code },
                { "redirect_uri", _redirectUri },
                { "client_id", _settings.ClientId },
                { "code_verifier", _codeVerifier },
                { "scope", string.Join(" ", _settings.Scopes) },
                { "grant_type", "authorization_code" }
            };

            // The verifier is single-use; it is cleared before the request is sent.
            _codeVerifier = null;

            // Post with a dictionary sends form-urlencoded fields, so the space-joined scope is
            // encoded by the form itself.
            UnityWebRequest request = UnityWebRequest.Post(TokenEndpoint, form);
            request.timeout = WebRequestTimeoutSeconds;

            Log("Exchanging code for tokens: " + request.url);

            request.SendWebRequest().completed += _ =>
            {
                // A failed parse or a missing id_token counts as failure even on an HTTP success.
                if (request.error == null)
                {
                    LogSensitive("TokenExchangeResponse=" + request.downloadHandler.text);
                    string idToken = ExtractIdToken(request.downloadHandler.text);
                    if (string.IsNullOrEmpty(idToken))
                    {
                        _callback?.Invoke(false, "No id_token in token response.", default(MicrosoftSignInResult));
                    }
                    else
                    {
                        // ParseIdToken does not throw on bad claims. Names fall back to empty
                        // strings.
                        _callback?.Invoke(true, null, ParseIdToken(idToken));
                    }
                }
                else
                {
                    _callback?.Invoke(false, request.GetError(), default(MicrosoftSignInResult));
                }
                // Disposed only after the callback has run, on every path.
                request.Dispose();
            };
        }

        /// <summary>
        /// Pull the id_token out of the standard Microsoft token response body.
        /// </summary>
        private static string ExtractIdToken(string tokenResponseJson)
        {
            try
            {
                JObject obj = JObject.Parse(tokenResponseJson);
                return (string)obj["id_token"];
            }
            catch (System.Exception e)
            {
                Debug.LogWarning($"Failed to parse Microsoft token response: {e.Message}");
                return null;
            }
        }

        /// <summary>
        /// Decode the id_token JWT payload into the user's first and last name
        /// (given_name / family_name claims). Missing claims become empty strings.
        /// </summary>
        private static MicrosoftSignInResult ParseIdToken(string idToken)
        {
            MicrosoftSignInResult result = new()
            {
                IdToken = idToken,
                FirstName = "",
                LastName = ""
            };

            try
            {
                string jwtPayload = new OAuth.JWT(idToken).Payload;
                JObject payload = JObject.Parse(jwtPayload);
                // A missing claim casts to null and becomes "". A non-string claim throws and is
                // caught below.
                result.FirstName = (string)payload["given_name"] ?? "";
                result.LastName = (string)payload["family_name"] ?? "";
            }
            catch (System.Exception e)
            {
                Debug.LogWarning($"Failed to parse Microsoft id_token claims: {e.Message}");
            }

            return result;
        }

        private void Log(string message)
        {
            if (DebugLog)
            {
                Debug.Log(message);
            }
        }

        private void LogSensitive(string message)
        {
            // Always logs. The body is censored unless InfoMode or a QA build is active.
            Debug.Log(SensitiveDebugLog ? message : Helpers.CensorTokenResponse(message));
        }
    }
}
