using System;
using Consolation;
using General;
using UnityEngine;
using Console = Consolation.Console;

namespace GlobalBehaviours.Debugging
{
    public class ConsoleManager : MonoBehaviour
    {
        private const float TextRelativeFontSize = 0.015f;

        public event Action OnVisibilityChanged;

        /// <summary>
        /// Visibility is always read from the Consolation console component that Awake adds.
        /// </summary>
        public bool IsVisible => _console.isVisible;
        public bool ToggleVisibilityEnabled
        {
            get => _console.ToggleVisibilityEnabled;
            set => _console.ToggleVisibilityEnabled = value;
        }

        private Console _console;

        private void Awake()
        {
            // The console is created at runtime, so _console is null until Awake has run.
            _console = gameObject.AddComponent<Console>();
            _console.shakeToOpen = false;
            _console.restrictLogCount = true;
            _console.maxLogCount = 1000;

            float scaleFactor = GetScaleFactor();
            // scaleFactor multiplies the relative font size, and GetRelativeFontSize divides by it
            // again, so the net log font size does not change with DPI.
            _console.scaleFactor = scaleFactor; // Controls the font size of log and user-input [for testing purpose only]
            _console.logRelativeFontSize = GetRelativeFontSize(scaleFactor);

            _console.OnVisibilityChanged += OnConsoleVisibilityChanged;
        }

        private void OnDestroy()
        {
            if (_console != null)
            {
                _console.OnVisibilityChanged -= OnConsoleVisibilityChanged;
            }
        }

        private void OnConsoleVisibilityChanged()
        {
            OnVisibilityChanged?.Invoke();
        }

        public void ToggleVisible()
        {
            _console.ToggleConsoleVisible();
        }

        private float GetScaleFactor()
        {
            // IsMobile is checked before IsIOS and IsAndroid, so a device matching both gets 2.5.
            if (ApplicationValvotix.IsMobile)
            {
                return 2.5f;
            }

            if (ApplicationValvotix.IsIOS || ApplicationValvotix.IsAndroid)
            {
                return 2.2f;
            }

            float dpi = Screen.dpi;

            // Screen.dpi can be 0 when the platform cannot report it, and a factor of 1 is used
            // then.
            if (dpi <= 0f)
            {
                return 1f;
            }

            // For example 144 dpi gives 1.5, while anything below 96 dpi becomes 1 and anything
            // above 288 dpi becomes 3.
            return Mathf.Clamp(dpi / 96f, 1f, 3f);
        }

        // consoleScaleFactor * logRelativeFontSize = configured_potential_font_size
        //     current_font_size = configured_potential_font_size / consoleScaleFactor
        //     current_font_size = logRelativeFontSize

        // DPI (Dots Per Inch) represents the pixel density of the screen - the higher the DPI, the smaller each pixel appears
        // 96 DPI is the default for Windows and Mac in software scaling
        //     MOBILE / IPADS / IPHONES DPI IS WAY HIGHER BUT SOFTWARE USES SCALING ... DEVICES ADAPTED TO THE 96 DPI Standard
        float GetRelativeFontSize(float scaleFactor)
        {
            if (scaleFactor <= 0f)
            {
                Debug.LogWarning($"Invalid console scaleFactor {scaleFactor}, using default font size");
                return TextRelativeFontSize;
            }

            // With a factor of 1.5 this gives 0.015 / 1.5 = 0.01, which the console scales back up
            // to 0.015.
            float baseFontSize = TextRelativeFontSize / scaleFactor;

            if (ApplicationValvotix.IsMobile)
            {
                return baseFontSize * 1.5f;
            }

            if (ApplicationValvotix.IsIOS || ApplicationValvotix.IsAndroid)
            {
                return baseFontSize * 1.2f;
            }

            return baseFontSize;
        }
    }
}
