/*
 * Controls the Unity player's own window on Windows through native calls. It caches the active
 * window handle, minimizes or maximizes the window, and brings it to the foreground before
 * re-applying full screen. On convertible devices in slate mode it asks for landscape rotation.
 * Minimizing is also wired to the global minimize button for the component's lifetime.
 */
using System;
using UnityEngine;
using JetBrains.Annotations;
using General;
using Globals = General.Globals;

namespace GlobalBehaviours.WindowManager
{
    public class WindowsWindowManager : MonoBehaviour, IWindowManager
    {
        /// <summary>
        /// Stays zero until GetActiveWindow succeeds; once set, it is never re-queried.
        /// </summary>
        private IntPtr _window;

        private const int Alt = 0xA4;
        private const int AltScanCode = 0x38;
        private const int Extendedkey = 0x1;
        private const int Keyup = 0x2;

        private void Awake()
        {
            AttemptToGetActiveWindow();
            Globals.Singleton<GlobalButtonSet>.Instance.OnMinimizeButtonPressedEvent += MinimizeWindow;
        }

        private void OnDestroy()
        {
            if (Globals.Singleton<GlobalButtonSet>.Instance != null)
            {
                Globals.Singleton<GlobalButtonSet>.Instance.OnMinimizeButtonPressedEvent -= MinimizeWindow;
            }
        }

        public void BringToForeground()
        {
            // A synthesized Alt press and release makes this process the source of the latest
            // input, which Windows' foreground rules require before SetForegroundWindow is
            // honored.
            WindowsDllImport.keybd_event(Alt, AltScanCode, Extendedkey, 0);
            WindowsDllImport.keybd_event(Alt, AltScanCode, Extendedkey | Keyup, 0);

            MaximizeWindow();
            WindowsDllImport.SetForegroundWindow(_window);
            StartCoroutine(FullScreenCoroutine());
        }

        private System.Collections.IEnumerator FullScreenCoroutine()
        {
            // Leaving full screen and re-entering it one frame later makes the player apply full
            // screen again after the window was maximized.
            Screen.fullScreen = false;
            yield return null;
            Screen.fullScreen = true;
        }

        public void MinimizeWindow()
        {
            AttemptToGetActiveWindow();
            // If no handle could be obtained, nothing is sent to the window.
            if (_window.ToInt32() == 0) return;
            ShowWindowHelper(_window, WindowsDllImport.ShowWindowCommand.SW_MINIMIZE);
        }

        public void MaximizeWindow()
        {
            AttemptToGetActiveWindow();
            if (_window.ToInt32() == 0) return;
            ShowWindowHelper(_window, WindowsDllImport.ShowWindowCommand.SW_MAXIMIZE);
        }

        public void ForceLandscape()
        {
            int mode = WindowsDllImport.GetSystemMetrics(WindowsDllImport.SM_CONVERTIBLESLATEMODE);

            // A zero slate-mode metric means the convertible is in tablet posture; other values
            // leave orientation unchanged.
            if (mode == 0) // TABLET DETECTED
            {
                Debug.Log("FOUND A WINDOWS TABLET");
                Debug.Log("Setting Preferred Orientation to Landscape: " + WindowsDllImport.SetDisplayAutoRotationPreferences(WindowsDllImport.ORIENTATION_PREFERENCE.ORIENTATION_PREFERENCE_LANDSCAPE));
            }
        }

        private static void ShowWindowHelper(IntPtr hwnd, WindowsDllImport.ShowWindowCommand nCmdShow)
        {
            bool prevVisible = WindowsDllImport.ShowWindow(hwnd, nCmdShow);
            Debug.LogFormat("ShowWindow: {0} | prevVisible: {1} | hwnd: {2}", nCmdShow, prevVisible, hwnd);
        }

        private void AttemptToGetActiveWindow()
        {
            // Skips the query once a handle is cached; a zero result is retried on the next call.
            if (_window.ToInt32() != 0) return;

            _window = WindowsDllImport.GetActiveWindow();
            Debug.Log("GOT ACTIVE WINDOW! " + WindowsDllImport.GetSystemMetrics(WindowsDllImport.SM_TABLETPC));
            if (_window.ToInt32() == 0)
            {
                // ERROR
                Debug.LogWarning("AttemptToGetActiveWindow - Failed to get active window!");
            }
        }
    }
}
