/*
 * Declares user32 functions as static externs, with the constants and enums they take. Each call
 * goes straight to the native function, so every number here must equal its Win32 value.
 */
using System;
using System.Runtime.InteropServices;

namespace GlobalBehaviours.WindowManager
{
    /// <summary>
    /// The user32 calls the Windows window manager and the caps-lock check make; Windows only.
    /// </summary>
    public static class WindowsDllImport
    {
        public const int SM_TABLETPC = 86;
        public const int SM_CONVERTIBLESLATEMODE = 0x2003;

        /// <summary>
        /// Marshalled as an int, so each member's number is the ShowWindow command value itself.
        /// </summary>
        public enum ShowWindowCommand
        {
            SW_MAXIMIZE = 3,
            SW_MINIMIZE = 6
        }

        public enum ORIENTATION_PREFERENCE
        {
            ORIENTATION_PREFERENCE_LANDSCAPE = 0x1
        }

        [DllImport("user32.dll")]
        public static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, int dwExtraInfo);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, ShowWindowCommand nCmdShow);

        [DllImport("user32.dll")]
        public static extern IntPtr GetActiveWindow();

        [DllImport("user32.dll")]
        public static extern int GetSystemMetrics(int nIndex);

        [DllImport("user32.dll")]
        public static extern bool SetDisplayAutoRotationPreferences(ORIENTATION_PREFERENCE orientation);

        /// <summary>
        /// The result's low-order bit is set while a toggle key such as caps lock is switched on.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern short GetKeyState(int nVirtKey);
    }
}
