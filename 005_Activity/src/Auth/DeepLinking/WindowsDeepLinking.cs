/*
 * Passes browser-app pipe messages that begin with the app's URI scheme to a callback. It also
 * registers that scheme for the current user so Windows starts the client executable with the link
 * as its argument. Registration is skipped in the editor. A static flag keeps it to one success
 * per process, so a failed attempt is tried again on the next construction. Dispose detaches the
 * pipe handler that the constructor attached.
 */
using System;
using System.IO;
using BrowserApp;
using General.Debugging;
using General.Globals;
using Microsoft.Win32;
using UnityEngine;

namespace Auth.DeepLinking
{
    public sealed class WindowsDeepLinking : IDisposable
    {
        private readonly Action<string> _callback;

        public WindowsDeepLinking(Action<string> callback = null)
        {
            _callback = callback;
            Singleton<BrowserAppCommunicator>.Instance.ReadPipeClient.OnMessageReceived += OnBrowserAppMessageReceived;

            //Register deep link with current launcher path, unless it's running in the editor
            //We do not want to be overwriting the deep linking registry key to point to the editor
            if (_uriRegistered == false && !Application.isEditor)
            {
                RegisterCustomUriScheme();
            }
        }

        public void Dispose()
        {
            // Unity's bool conversion is false for destroyed objects, so unsubscribing is skipped
            // once the communicator or its pipe client is gone.
            if (Singleton<BrowserAppCommunicator>.Instance && Singleton<BrowserAppCommunicator>.Instance.ReadPipeClient)
                Singleton<BrowserAppCommunicator>.Instance.ReadPipeClient.OnMessageReceived -= OnBrowserAppMessageReceived;
        }

        private static bool _uriRegistered;
        /// <summary>
        /// Resolves the executable two directories above Application.dataPath. This is the path
        /// that the registry command launches.
        /// </summary>
        private static readonly string ClientHomePath = Path.GetFullPath(Path.Combine(Application.dataPath, "../../", "OBTENEX.Windows.Client.exe"));

        private static void RegisterCustomUriScheme()
        {
            try
            {
                //Register for current user to avoid requiring administrative privileges
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey($"SOFTWARE\\Classes\\{DebugUtils.UriScheme}"))
                {
                    if (key == null)
                        throw new Exception("Unable to create registry key.");

                    // An empty "URL Protocol" value is what marks the key as a URL protocol
                    // handler in Windows.
                    key.SetValue("URL Protocol", "");

                    using (RegistryKey shellKey = key.CreateSubKey("shell\\open\\command"))
                    {
                        if (shellKey == null)
                            throw new Exception("Unable to create registry sub key.");

                        // Windows replaces %1 with the activated URL. Both parts are quoted so
                        // paths and URLs with spaces stay single arguments.
                        shellKey.SetValue("", $"\"{ClientHomePath}\" \"%1\"");
                        // The flag is set only after both keys are written. Any exception leaves
                        // it false.
                        _uriRegistered = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged rather than thrown, so the constructor still completes and
                // deep links from the pipe keep working.
                Debug.LogError($"Failed to register custom URI scheme: {ex}");
            }
        }

        private void OnBrowserAppMessageReceived(string message)
        {
            // This check is ordinal and case-sensitive, unlike the router's prefix match. With no
            // callback, matching messages are discarded.
            if (message.StartsWith(DebugUtils.UriScheme, StringComparison.Ordinal))
            {
                _callback?.Invoke(message);
            }
        }
    }
}
