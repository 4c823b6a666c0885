// Stand-in for the Consolation in-game console (Consolation.Console): the settings the callers give it
// and its visibility, toggled by ToggleConsoleVisible; it draws nothing.
using System;
using UnityEngine;

namespace Consolation
{
    public class Console : MonoBehaviour
    {
        public bool shakeToOpen = true;
        public bool restrictLogCount;
        public int maxLogCount = 1000;
        public float scaleFactor = 1f;
        public float logRelativeFontSize = 0.015f;

        /// <summary>While false, ToggleConsoleVisible leaves the console as it is.</summary>
        public bool ToggleVisibilityEnabled { get; set; } = true;

        public bool isVisible { get; private set; }

        public event Action OnVisibilityChanged;

        public void ToggleConsoleVisible()
        {
            if (!ToggleVisibilityEnabled) return;
            isVisible = !isVisible;
            OnVisibilityChanged?.Invoke();
        }
    }
}
