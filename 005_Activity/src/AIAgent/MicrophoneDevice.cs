using System;
using System.Collections;
using General;
using General.Extensions;
using General.Globals;
using TMPro;
using UnityEngine;

namespace AIAgent
{
    /// <summary>
    /// The Sample AI demo's microphone-device plumbing: the Options dropdown,
    /// the saved selection, its resolution to a capture device, and the
    /// backoff after failed starts.
    /// </summary>
    public static class MicrophoneDevice
    {
        /// <summary>
        /// The first dropdown entry, "Default Microphone". Everything below it
        /// lists concrete devices; the dropdown's selection is the index in
        /// that combined list.
        /// </summary>
        public const string DefaultMicrophoneKey = "Options/DefaultMicrophone";
        public const int DefaultMicrophoneOptionIndex = 0;

        /// <summary>Fill the Options dropdown with "Default Microphone" plus the
        /// system's devices, and show the current selection. The dropdown is
        /// disabled when no device is available. Returns whether a real device
        /// can be chosen.</summary>
        public static bool PopulateDropdown(TMP_Dropdown dropdown)
        {
            var options = new System.Collections.Generic.List<string>(Microphone.devices);
            bool hasChoice = options.Count > 0;
            dropdown.interactable = hasChoice;
            // Inserted only after hasChoice is computed, so the default entry alone never makes
            // the dropdown interactive.
            options.Insert(DefaultMicrophoneOptionIndex, DefaultMicrophoneKey.GetLocalizedText());

            dropdown.ClearOptions();
            dropdown.AddOptions(options);
            dropdown.RefreshShownValue();

            // When the saved device is missing, this shows "Default Microphone" while the saved
            // name itself is left as it is.
            string resolved = ResolveCaptureDevice();
            if (string.IsNullOrEmpty(resolved))
                dropdown.SetValueWithoutNotify(DefaultMicrophoneOptionIndex);
            else
                SelectDropdownDevice(dropdown, resolved);
            return hasChoice;
        }

        /// <summary>Re-localize the first dropdown entry after a language switch
        /// (the other entries are device names, untouched by I2).</summary>
        public static void RelocalizeDefaultEntry(TMP_Dropdown dropdown)
        {
            if (dropdown == null || dropdown.options.Count <= 0) return;
            dropdown.options[DefaultMicrophoneOptionIndex].text = DefaultMicrophoneKey.GetLocalizedText();
            dropdown.RefreshShownValue();
        }

        /// <summary>Save a dropdown selection: the "Default Microphone" entry
        /// becomes the empty pref (the OS default), anything else is the
        /// concrete device name.</summary>
        public static void ApplyDropdownSelection(TMP_Dropdown dropdown, int value)
        {
            Singleton<AppSettings>.Instance.SelectedMicrophone =
                value == DefaultMicrophoneOptionIndex ? string.Empty : dropdown.options[value].text;
        }

        private static void SelectDropdownDevice(TMP_Dropdown dropdown, string microphoneName)
        {
            for (int i = 0; i < dropdown.options.Count; i++)
            {
                // When no entry matches, the dropdown keeps whatever value it had before.
                if (dropdown.options[i].text == microphoneName)
                {
                    dropdown.SetValueWithoutNotify(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Pick the device capture should open: the saved concrete device
        /// if the system currently offers it, otherwise leave it to the OS
        /// default (null).
        /// </summary>
        public static string ResolveCaptureDevice()
        {
            return ResolveCaptureDevice(Microphone.devices,
                Singleton<AppSettings>.Instance.SelectedMicrophone);
        }

        /// <summary>Pure resolution rule: the saved name when the given
        /// device list still offers it, otherwise null (= OS default).</summary>
        public static string ResolveCaptureDevice(string[] devices, string selectedSetting)
        {
            if (!string.IsNullOrEmpty(selectedSetting) && devices != null)
            {
                foreach (string device in devices)
                {
                    // Exact, case-sensitive match against the device names currently offered.
                    if (device == selectedSetting) return device;
                }
            }
            // Saved name (if any) isn't offered right now — capture falls
            // back to the OS default. No reset: the user's choice stays.
            return null;
        }

        // --- Blocked-start backoff ---
        //
        // When Microphone.Start itself fails, a tight retry just re-fails. Retries
        // are then held back by an exponential backoff (15s → ×2 → capped 5 min)
        // and shortcut by the app regaining focus or the device state changing.

        public static bool IsStartBlocked => _startBlocked;

        /// <summary>A <c>Microphone.Start</c> attempt has failed: repeats grow the
        /// retry delay up to the cap. Snapshots the current device state so
        /// <see cref="ShouldAttemptStart"/> can detect a change.</summary>
        public static void ReportStartFailure()
        {
            // Starts from 0 when not already blocked, so the first failure after a success waits
            // the minimum 15s again. Repeated failures give 15, 30, 60, 120, 240 and then 300
            // seconds.
            _blockedRetryDelay = NextBlockedRetryDelay(_startBlocked ? _blockedRetryDelay : 0f);
            _startBlocked = true;
            _nextBlockedRetryAt = Time.unscaledTime + _blockedRetryDelay;
            // Holds the saved selection and the device list, so plugging in or removing a device,
            // or changing the selection, ends the wait early.
            _blockedDeviceSnapshot = DeviceSnapshot();
            // A fresh failure drops any refocus shortcut left over from before.
            _lostFocusWhileBlocked = false;
        }

        /// <summary>
        /// Success resets the delay, so the backoff grows only across consecutive failures.
        /// </summary>
        public static void ReportStartSuccess()
        {
            _startBlocked = false;
            _blockedRetryDelay = 0f;
        }

        /// <summary>
        /// May open the microphone right now? Always true until a start fails.
        /// While blocked, retries wait out the backoff; regaining focus or a
        /// device change shortcuts it.
        /// </summary>
        public static bool ShouldAttemptStart
        {
            get
            {
                if (!_startBlocked) return true;

                // Block while the app isn't focused, and retry once on refocus
                // in case the device came back.
                if (!Application.isFocused) { _lostFocusWhileBlocked = true; return false; }
                // Stays true until the next ReportStartFailure or ReportStartSuccess, so every
                // check after refocus permits a start.
                if (_lostFocusWhileBlocked) return true;

                // Backoff elapsed.
                if (Time.unscaledTime >= _nextBlockedRetryAt) return true;

                // Poll device changes at most ~2×/sec while blocked.
                if (Time.unscaledTime < _nextBlockedDevicePollAt) return false;
                // The device list is read at most once every 0.5s while blocked.
                _nextBlockedDevicePollAt = Time.unscaledTime + BlockedDevicePollSeconds;
                return DeviceSnapshot() != _blockedDeviceSnapshot;
            }
        }

        /// <summary>The retry delay after a failed start: the minimum on the
        /// first failure, then doubled up to the maximum.</summary>
        public static float NextBlockedRetryDelay(float previous)
        {
            return previous <= 0f
                ? BlockedRetryMinSeconds
                : Mathf.Min(previous * 2f, BlockedRetryMaxSeconds);
        }

        public const float BlockedRetryMinSeconds = 15f;
        public const float BlockedRetryMaxSeconds = 300f; // 5 minutes

        private const float BlockedDevicePollSeconds = 0.5f;

        private static bool  _startBlocked;
        private static float _blockedRetryDelay;
        private static float _nextBlockedRetryAt;
        private static float _nextBlockedDevicePollAt;
        private static string _blockedDeviceSnapshot;
        private static bool  _lostFocusWhileBlocked;

        /// <summary>True when the system reports at least one microphone.</summary>
        public static bool HasCaptureDevice => Microphone.devices.Length > 0;

        /// <summary>
        /// True until the user has explicitly requested microphone access.
        /// </summary>
        public static bool MustDeferToExplicitMicUse => !Singleton<AppSettings>.Instance.MicrophoneAccessRequested;
        /// <summary>
        /// No "permission denied" state is exposed here. A start failure is
        /// reported separately by <see cref="ReportStartFailure"/>.
        /// </summary>
        public static bool IsPermissionDenied => false;

        /// <summary>Never asks for permission here.</summary>
        public static bool ShouldAskForPermission => false;

        /// <summary>Answers the permission request as granted right away.</summary>
        public static System.Collections.IEnumerator RequestPermission(Action<bool> onAnswer = null)
        {
            onAnswer?.Invoke(true);
            yield break;
        }

        private static void RecordExplicitUseIfGranted()
        {
            // IsPermissionDenied is always false here, so this line never returns early.
            if (IsPermissionDenied) return;

            Singleton<AppSettings>.Instance.MicrophoneAccessRequested = true;
        }

        /// <summary>
        /// Joined with "|" so that any change in order, count or names changes the string.
        /// </summary>
        private static string DeviceSnapshot() =>
            Singleton<AppSettings>.Instance.SelectedMicrophone + "|" + string.Join("|", Microphone.devices);

        /// <summary>One-line map of the microphone selection → resolved device,
        /// for debug logs around capture start.</summary>
        public static string DescribeSelection(string resolvedDevice)
        {
            var devices = Microphone.devices;
            string saved = Singleton<AppSettings>.Instance.SelectedMicrophone;
            return $"selected setting: '{(string.IsNullOrEmpty(saved) ? "<none>" : saved)}', " +
                   $"resolved device: '{(string.IsNullOrEmpty(resolvedDevice) ? "default (OS)" : resolvedDevice)}', " +
                   $"{devices.Length} device(s) available: [{string.Join(", ", devices)}]";
        }
    }
}
