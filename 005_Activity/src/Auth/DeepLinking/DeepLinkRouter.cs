/*
 * Sends deep-link URLs from Unity's deepLinkActivated and from WindowsDeepLinking's pipe messages
 * to handlers registered by prefix. Links are ignored until ConsumeStartupUrl runs. That call then
 * handles the launch URL, taken from the Windows startup arguments or Application.absoluteURL.
 * Each matching route runs, in registration order, with the URL and its parsed query.
 */
using General.Debugging;
using Auth.OAuth;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using BrowserApp;
using General;
using UnityEngine;

namespace Auth.DeepLinking
{
    public class DeepLinkRouter : IDisposable
    {
        private bool _startupUrlConsumed;

        private readonly WindowsDeepLinking _windowsDeepLinking;

        public DeepLinkRouter()
        {
            Application.deepLinkActivated += HandleDeepLinkActivated;

            _windowsDeepLinking = new WindowsDeepLinking(HandleDeepLinkActivated);
        }

        public void ConsumeStartupUrl()
        {
            // Only the first call does anything. The flag is set before the URL is handled so that
            // HandleDeepLinkActivated passes its own guard.
            if (_startupUrlConsumed) return;
            _startupUrlConsumed = true;

            string uri = ApplicationValvotix.IsWindows ? BrowserAppCommunicator.StartupArgsParser.DeepLink : Application.absoluteURL;
            
            Debug.Log("CheckStartupUrl " + uri);
            if (string.IsNullOrEmpty(uri)) return;
            
            HandleDeepLinkActivated(uri);
        }

        /// <summary>
        /// Prefixes are not checked for duplicates, so a prefix registered twice runs both
        /// handlers.
        /// </summary>
        public void Register(string prefix, Action<string, NameValueCollection> handler) => _routes.Add(new DeepLinkRoute {Prefix = prefix, Handler = handler});

        public void Dispose()
        {
            Application.deepLinkActivated -= HandleDeepLinkActivated;
            _windowsDeepLinking.Dispose();
        }

        public void HandleDeepLinkActivated(string url)
        {
            // Links that arrive before ConsumeStartupUrl are dropped, not queued.
            if (!_startupUrlConsumed) return;
            
            Debug.Log($"DeepLinkRouter received: {url}");
            url = url.Replace(":///", ":/");
            
            foreach (DeepLinkRoute route in _routes)
            {
                // The match ignores case, and the loop does not stop at the first hit, so every
                // matching route fires.
                if (!url.StartsWith(route.Prefix, StringComparison.OrdinalIgnoreCase)) continue;

                Debug.Log($"Matched route: {route.Prefix}");
                NameValueCollection query = url.ParseQueryString();
                route.Handler(url, query);
            }
        }

        private class DeepLinkRoute
        {
            public string Prefix;
            public Action<string, NameValueCollection> Handler;
        }

        private readonly List<DeepLinkRoute> _routes = new List<DeepLinkRoute>();
    }
}
