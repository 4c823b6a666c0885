using System;
using UnityEngine;

namespace Auth.OAuth
{
    /// <summary>
    /// Calls back once, on the first time the app regains focus after Create: a sign-in handed to
    /// the browser counts as cancelled when the user comes back without finishing it. One hook at
    /// a time; Create replaces the previous one.
    /// </summary>
    public static class ApplicationFocusHook
    {
        private static Action _onFocus;

        public static void Create(Action onFocusRegained)
        {
            Cancel();
            _onFocus = onFocusRegained;
            Application.focusChanged += HandleFocusChanged;
        }

        public static void Cancel()
        {
            Application.focusChanged -= HandleFocusChanged;
            _onFocus = null;
        }

        private static void HandleFocusChanged(bool hasFocus)
        {
            if (!hasFocus) return;

            Action onFocus = _onFocus;
            Cancel();
            onFocus?.Invoke();
        }
    }
}
