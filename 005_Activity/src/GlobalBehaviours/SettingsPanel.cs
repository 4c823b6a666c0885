/*
 * Builds the settings modal, which covers webcam choice, microphone choice, camera mirroring and
 * sensor reset or capture buttons. Awake wires the UI controls and the manager events, and
 * OnDestroy removes the same handlers. Enabling the panel starts a coroutine that fills the camera
 * dropdown from the sensor. Opening either dropdown refetches its device list. Camera changes go
 * through AppSettings and the sensor. Microphone entries are delegated to MicrophoneDevice.
 * Opening the panel pauses game time under this object's name, and the modal's close event resumes
 * it under the same key.
 */
using System.Collections;
using System.Collections.Generic;
using AIAgent;
using General;
using General.Debugging;
using General.Globals;
using I2.Loc;
using InputValvotix;
using InputValvotix.MoveNet;
using InputValvotix.Settings;
using UI.General;
using UI.General.Modal;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace GlobalBehaviours
{
    /// <summary>
    /// Relies on ValvotixMonoBehaviour.Awake running first, which is why the override calls
    /// base.Awake before touching any serialized reference.
    /// </summary>
    public class SettingsPanel : ValvotixMonoBehaviour
    {
        public const string NotLoggedInKey = "Options/NotLoggedIn";
        /// <summary>
        /// Reads this GameObject's own active state, so Show and Hide treat an active object as an
        /// open panel and do nothing when it is already in the requested state.
        /// </summary>
        public bool Visible => gameObject.activeSelf;

        [SerializeField] private Modal _settingsModal;

        [SerializeField] private Toggle _mirrorInputToggle;

        [SerializeField] private GameObject _cameraSelectRoot;

        [SerializeField] private TMPro.TMP_Dropdown _cameraDropdown;

        [SerializeField] private GameObject _cameraDropdownArrow;
        

        [SerializeField] private GameObject _microphoneSelectRoot;

        [SerializeField] private TMPro.TMP_Dropdown _microphoneDropdown;

        [SerializeField] private GameObject _microphoneDropdownArrow;

        [SerializeField] private HorizontalLayoutGroup _sensorDebugButtons;

        [SerializeField] private Button _resetButton;

        [SerializeField] private Button _startCaptureButton;

        /// <summary>
        /// Set from outside through SetMicrophoneSelectVisible. It is combined with whether an AI
        /// agent is active, so the microphone row shows only when both are true.
        /// </summary>
        private bool _microphoneSelectPlatformSupported = true;

        /// <summary>
        /// Handle of the running GetDevices coroutine. Update checks it before starting another
        /// fetch, and OnDisable uses it to stop the fetch.
        /// </summary>
        private Coroutine _getDevicesCoroutine;

        protected override void Awake()
        {
            base.Awake();

            _resetButton.onClick.AddListener(ResetSensor);
            _startCaptureButton.onClick.AddListener(StartCapture);

            _cameraDropdown.onValueChanged.AddListener(DropdownValueChanged);
            _microphoneDropdown.onValueChanged.AddListener(MicrophoneDropdownValueChanged);
            // The toggle is synced from saved settings before the listener is added, so this
            // initial assignment does not call SetMirrorInput or touch the sensor.
            _mirrorInputToggle.isOn = AppSettings.Instance.MirrorInput;
            _mirrorInputToggle.onValueChanged.AddListener(SetMirrorInput);
            _settingsModal.OnClose += OnModalClose;

            // Re-evaluates microphone row visibility whenever the AI mode changes, because the row
            // depends on AIAgentManager.IsAgentActive.
            AIAgentManager.Instance.CurrentAIModeChanged += UpdateMicrophoneSelectVisibility;

            InputManager.Instance.Sensor.OnWebcamsUpdated += WebcamInfoUpdated;
            InputManager.Instance.Sensor.OnActiveWebcamChanged += SetCurrentWebcam;
            LocalizationManager.OnLocalizeEvent += RelocalizeMicrophoneDefault;
            SceneManager.sceneLoaded += OnSceneChanged;
        }

        /// <summary>
        /// These edge flags let Update react only on the frame a dropdown goes from closed to open,
        /// not on every frame it stays open.
        /// </summary>
        private bool _devicesDropdownOpenLastFrame;
        private bool _microphoneDropdownOpenLastFrame;
        private void OnDestroy()
        {
            _resetButton.onClick.RemoveListener(ResetSensor);
            _startCaptureButton.onClick.RemoveListener(StartCapture);
            _cameraDropdown.onValueChanged.RemoveListener(DropdownValueChanged);
            _microphoneDropdown.onValueChanged.RemoveListener(MicrophoneDropdownValueChanged);
            _mirrorInputToggle.onValueChanged.RemoveListener(SetMirrorInput);
            _settingsModal.OnClose -= OnModalClose;

            // The singleton managers can already be gone during scene or application teardown, so
            // their unsubscribes are guarded, while the static LocalizationManager and
            // SceneManager events are always removed.
            if (AIAgentManager.Instance != null)
            {
                AIAgentManager.Instance.CurrentAIModeChanged -= UpdateMicrophoneSelectVisibility;
            }

            if (InputManager.Instance != null)
            {
                InputManager.Instance.Sensor.OnWebcamsUpdated -= WebcamInfoUpdated;
                InputManager.Instance.Sensor.OnActiveWebcamChanged -= SetCurrentWebcam;
            }

            LocalizationManager.OnLocalizeEvent -= RelocalizeMicrophoneDefault;
            SceneManager.sceneLoaded -= OnSceneChanged;
        }

        private void OnEnable()
        {
            // Each time the panel is enabled, the camera list is refetched and the microphone row
            // and list are refreshed, so the contents reflect devices plugged in while the panel
            // was hidden.
            _getDevicesCoroutine = StartCoroutine(GetDevices());
            UpdateMicrophoneSelectVisibility();
            RefreshMicrophones();
        }

        private void OnDisable()
        {
            if (_getDevicesCoroutine != null)
            {
                StopCoroutine(_getDevicesCoroutine);
            }
        }

        private void Update()
        {
            // A new camera fetch starts only on the closed-to-open transition and only while no
            // coroutine handle is held.
            if (!_devicesDropdownOpenLastFrame && _cameraDropdown.IsExpanded && _getDevicesCoroutine == null)
            {
                _getDevicesCoroutine = StartCoroutine(GetDevices());
            }
            _devicesDropdownOpenLastFrame = _cameraDropdown.IsExpanded;

            // The microphone list is repopulated synchronously on each open, without a coroutine
            // guard.
            if (!_microphoneDropdownOpenLastFrame && _microphoneDropdown.IsExpanded)
            {
                RefreshMicrophones();
            }
            _microphoneDropdownOpenLastFrame = _microphoneDropdown.IsExpanded;
        }

        public void ShowSettingsPanel()
        {
            if (Visible) return;

            _settingsModal.Open();
            // The pause key is the GameObject name, and OnModalClose resumes with the same key; if
            // the two differ, the pause is not released.
            GameTimeHelper.Instance.Pause(name);
        }

        public void HideSettingsPanel()
        {
            if (!Visible) return;

            _settingsModal.Close();
        }
        
        public void SetDebugUIVisible(bool visible)
        {
            _sensorDebugButtons.gameObject.SetActive(visible);
        }

        /// <summary>
        /// Resumption is tied to the modal's close event rather than to HideSettingsPanel, so the
        /// pause is released however the modal gets closed.
        /// </summary>
        private void OnModalClose()
        {
            GameTimeHelper.Instance.Resume(name);
        }

        public void ResetSensor()
        {
            InputManager.Instance.Sensor.ResetSensor();
        }

        public void StartCapture()
        {
            InputManager.Instance.Sensor.StartCapture();
        }

        #region Webcam choosing

        /// <summary>
        /// BrowserSensor uses MediaStreamTrack.getSources() to get devices, which may not work until a stream has been acquired
        /// This returned list can also change at any time in that scenario, so rely on the event fired as devices are added/removed as well as this initial fetch
        /// </summary>
        private IEnumerator GetDevices()
        {
            // Only BrowserSensor needs to wait for initialization before its device list is
            // reliable; any other sensor goes straight to the final fetch.
            if (InputManager.Instance.Sensor is BrowserSensor)
            {
                // wait for sensor to load so requesting the devices is more accurate
                if (InputManager.Instance.Sensor.IsInitializing)
                {
                    _cameraDropdown.interactable = false;
                    _cameraDropdownArrow.SetActive(false);

                    // While the sensor initializes, the dropdown is locked and shows one
                    // placeholder entry: the saved webcam name, or "Default" when none is saved.
                    // That entry is selected so the label is not blank.
                    string options = AppSettings.Instance.SelectedWebcam ?? "Default";
                    WebcamInfoUpdated(new List<string> { options });
                    SetCurrentWebcam(options);

                    // On an initialization error the coroutine ends here, so the dropdown stays
                    // locked with only the placeholder entry.
                    if (InputManager.Instance.Sensor.Status == SensorSettings.InitializationStatus.Error)
                    {
                        yield break;
                    }
                }
                // Suspends until IsInitializing turns false. For a sensor that was not
                // initializing, this finishes on the first check.
                yield return new WaitWhile(() => InputManager.Instance.Sensor.IsInitializing);

                _cameraDropdown.interactable = true;
                _cameraDropdownArrow.SetActive(true);
            }

            // The list is filled first and the active webcam is selected second, because
            // SetCurrentWebcam can only select a name already present in the options.
            WebcamInfoUpdated(InputManager.Instance.Sensor.GetAvailableWebcams());
            SetCurrentWebcam(InputManager.Instance.Sensor.GetActiveWebcam());
        }


        /// <summary>
        /// Only on demos, so the main menu user doesn't accidentally enable it
        /// </summary>
        public void SetWebcamSelectVisible(bool visible)
        {
            _cameraSelectRoot.SetActive(visible);
        }

        /// <summary>
        /// Also subscribed to the sensor's OnWebcamsUpdated, so devices added or removed while the
        /// panel is open replace the whole option list.
        /// </summary>
        private void WebcamInfoUpdated(List<string> webcams)
        {
            _cameraDropdown.ClearOptions();
            _cameraDropdown.AddOptions(webcams);

            // force clear of highlited item
            if (_cameraDropdown.IsExpanded)
            {
                // Hiding and reshowing an open dropdown rebuilds its item list, which drops the
                // highlight left on a row from the old option set.
                _cameraDropdown.Hide();
                _cameraDropdown.Show();
            }
        }

        /// <summary>
        /// The index from the dropdown is mapped back to the option text. That text is saved as the
        /// preferred webcam and passed to the sensor by name, so option labels must match the
        /// sensor's webcam names exactly.
        /// </summary>
        private void DropdownValueChanged(int value)
        {
            string newCamera = _cameraDropdown.options[value].text;
            AppSettings.Instance.SelectedWebcam = newCamera;
            InputManager.Instance.Sensor.ChangeActiveWebcam(newCamera);
        }

        private void SetCurrentWebcam(string webcamName)
        {
            // Check there actually is a webcam to switch to
            for (int i = 0; i < _cameraDropdown.options.Count; ++i)
            {
                if (_cameraDropdown.options[i].text == webcamName)
                {
                    Debug.Log("Setting active webcam in dropdown to: " + webcamName);
                    // SetValueWithoutNotify updates the shown selection without firing
                    // onValueChanged, so syncing from the sensor does not loop back through
                    // DropdownValueChanged into ChangeActiveWebcam. If no option matches, the
                    // current selection is left unchanged; with duplicate names, the first match
                    // wins.
                    _cameraDropdown.SetValueWithoutNotify(i);
                    break;
                }
            }
        }

        #endregion
        
        #region Microphone Select

        /// <summary>
        /// Stores the platform capability flag and applies it at once, since the row's visibility
        /// is derived from this flag and the agent state together.
        /// </summary>
        public void SetMicrophoneSelectVisible(bool visible)
        {
            _microphoneSelectPlatformSupported = visible;
            UpdateMicrophoneSelectVisibility();
        }

        private void UpdateMicrophoneSelectVisibility()
        {
            // For example, a supported platform with no active agent hides the row, and an active
            // agent on an unsupported platform also hides it.
            _microphoneSelectRoot.SetActive(_microphoneSelectPlatformSupported && AIAgentManager.IsAgentActive);
        }

        private void RefreshMicrophones()
        {
            // PopulateDropdown returns whether the list can be interacted with, and that result
            // decides whether the dropdown arrow is shown.
            bool isInteractable = MicrophoneDevice.PopulateDropdown(_microphoneDropdown);

            _microphoneDropdownArrow.SetActive(isInteractable);
        }

        private void MicrophoneDropdownValueChanged(int value)
        {
            MicrophoneDevice.ApplyDropdownSelection(_microphoneDropdown, value);
        }

        private void RelocalizeMicrophoneDefault()
        {
            MicrophoneDevice.RelocalizeDefaultEntry(_microphoneDropdown);
        }
        #endregion

        #region Mirror
        private void SetMirrorInput(bool mirror)
        {
            InputManager.Instance.Sensor.SetCameraMirroring(mirror);
        }
        #endregion

        /// <summary>
        /// Any scene load, additive or single, closes the panel.
        /// </summary>
        private void OnSceneChanged(Scene scene, LoadSceneMode mode)
        {
            HideSettingsPanel();
        }
        
    }
}
