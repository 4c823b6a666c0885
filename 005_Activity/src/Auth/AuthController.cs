/*
 * Owns one deep link router and the four SSO controllers, and merges their events into a single
 * set tagged by auth type. Awake builds the router first because every controller constructor
 * takes it. It then subscribes a handler trio to each controller and records it, so OnDestroy can
 * detach exactly those delegates after disposing the router. UI code calls the SignInWith methods,
 * and Update forwards the frame tick to the Apple controller. On macOS builds it also toggles
 * fullscreen when a deep link arrives, with guards for startup and for web logins in progress.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using Auth.DeepLinking;
using Auth.GoogleAuth;
using Auth.MicrosoftAuth;
using General;
using General.Debugging;
using OBTENEX.Portal.Contract.WCFModels;
using OBTENEX.Portal.Lib;
using UnityEngine;
using WCF;

namespace Auth
{
    public class AuthController : MonoBehaviour
    {
        /// <summary>
        /// True only in macOS player builds, never in the editor.
        /// </summary>
        private static bool DeepLinkFullscreenHack => ApplicationValvotix.IsMacOS && !Application.isEditor;

        private DeepLinkRouter _deepLinkRouter;

        private AppleAuthController _appleController;
        private GoogleAuthController _googleController;
        private MicrosoftAuthController _microsoftController;
        private SyrivioAuthController _syrivioController;

        private float _awakeTime;

        /// <summary>
        /// Each entry keeps the exact delegate instances that were subscribed. Unsubscribing with
        /// freshly created lambdas would not match them and would leave the handlers attached.
        /// </summary>
        private readonly List<(ISsoAuthController, Action<Status, WCFLoginResponse, WCFSSOLoginRequest>, Action<string>, Action<bool>)> _wiredControllers = new ();

        public event Action<Status, WCFLoginResponse, WCFSSOLoginRequest> OnComplete;
        public event Action<AuthType, string> OnError;
        public event Action<AuthType, bool> OnLoading;

        private void Awake()
        {
            _deepLinkRouter = new DeepLinkRouter();

            if (DeepLinkFullscreenHack)
                _deepLinkRouter.Register(DebugUtils.UriScheme, MacOsDeepLinkHack);

            // Recorded so MacOsDeepLinkHack can ignore links that arrive in the first five
            // seconds.
            _awakeTime = Time.time;

            _appleController = new AppleAuthController(_deepLinkRouter);
            _googleController = new GoogleAuthController(_deepLinkRouter);
            _microsoftController = new MicrosoftAuthController(_deepLinkRouter);
            _syrivioController = new SyrivioAuthController(_deepLinkRouter);

            Wire(_appleController, AuthType.Apple);
            Wire(_googleController, AuthType.Google);
            Wire(_microsoftController, AuthType.Microsoft);
            Wire(_syrivioController, AuthType.BraleRix);
        }
        
        private void OnDestroy()
        {
            // The router is disposed before the handlers are detached; the controllers themselves
            // are not disposed here.
            _deepLinkRouter.Dispose();
            UnwireAll();
        }

        private void Wire(ISsoAuthController controller, AuthType type)
        {
            // Completion is relayed untagged, while error and loading events get the AuthType
            // captured from this call's argument.
            Action<Status, WCFLoginResponse, WCFSSOLoginRequest> completeHandler = (status, res, req) => { OnComplete?.Invoke(status, res, req);};
            Action<string> errorHandler = (message) => { OnError?.Invoke(type, message); };            
            Action<bool> loadingHandler = (isLoading) => { OnLoading?.Invoke(type, isLoading); };

            controller.OnComplete += completeHandler;
            controller.OnError += errorHandler;
            controller.OnLoading += loadingHandler;
            
            _wiredControllers.Add((controller, completeHandler, errorHandler, loadingHandler));
        }

        private void UnwireAll()
        {
            foreach (var (controller, completeHandler, errorHandler, loadingHandler) in _wiredControllers)
            {
                controller.OnComplete -= completeHandler;
                controller.OnError -= errorHandler;
                controller.OnLoading -= loadingHandler;
            }
            
            _wiredControllers.Clear();
        }

        private void Update()
        {
            _appleController.Update();
        }
        
        /// <summary>
        /// Consume the startup URL to prevent it from being re-triggered on subsequent Unity updates.
        /// </summary>
        public void ConsumeStartupUrlForDeepLink() => _deepLinkRouter.ConsumeStartupUrl();        

        public void SignInWithApple() => _appleController.SignIn();        
        public void SignInWithGoogle() => _googleController.SignIn();        
        public void SignInWithMicrosoft() => _microsoftController.SignIn();        
        public void SignInWithSyrivio() => _syrivioController.SignIn();
        public void SignOutOfGoogle() => _googleController.SignOut();

        private void MacOsDeepLinkHack(string url, NameValueCollection queryParams)
        {
            if (!Screen.fullScreen)
                return; // not fullscreen

            // If a auth flow is in progress, do not attempt to re-enter fullscreen mode
            if (_syrivioController.AppleWebAuthInProgress || _googleController.AppleWebAuthInProgress || _microsoftController.AppleWebAuthInProgress)
                return;

            // If the app is starting up, the URL activation event is probably a registration thing and we don't
            // want to steal tap-focus away from the login modal.
            if (Time.time - _awakeTime < 5.0f)
                return;

            Debug.Log("Deep link activated, toggling fullscreen off and on");
            StartCoroutine(FullscreenCoroutine());
        }

        /// <summary>
        /// Leaves fullscreen, waits one frame via yield return null, then re-enters it, so the two
        /// changes land on different frames.
        /// </summary>
        private IEnumerator FullscreenCoroutine()
        {
            Screen.fullScreen = false;
            yield return null;
            Screen.fullScreen = true;
        }
    }
}
