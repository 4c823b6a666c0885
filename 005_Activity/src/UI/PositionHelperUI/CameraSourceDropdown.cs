/*
 * Keeps a TMP dropdown filled with the sensor's webcams and passes the user's choice back to the
 * sensor. Enabling subscribes to the sensor's list and active-camera events and starts GetDevices.
 * For a browser sensor still initializing, GetDevices locks the dropdown to the saved webcam until
 * initialization ends, then loads the real list and selects the active camera. Update restarts the
 * fetch when the dropdown opens, unless one is already running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using General;
using General.Globals;
using General.ProgramLoader;
using InputValvotix;
using InputValvotix.MoveNet;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI.PositionHelperUI
{
    public class CameraSourceDropdown : MonoBehaviour
    {
        /// <summary>
        /// Raised only for user picks, because SetCurrentWebcam selects with SetValueWithoutNotify.
        /// </summary>
        public event Action CameraSelected;

        [SerializeField] private TMP_Dropdown _dropdown;
        [SerializeField] private GameObject _dropdownArrow;

        private Coroutine _getDevicesCoroutine;

        // One-frame-behind expansion flag so the list refreshes on open (see Update).
        private bool _dropdownOpenLastFrame;

        private void Awake()
        {
            _dropdown.onValueChanged.AddListener(OnDropdownValueChanged);
        }

        private void OnEnable()
        {
            Singleton<InputManager>.Instance.Sensor.OnWebcamsUpdated += OnWebcamsUpdated;
            Singleton<InputManager>.Instance.Sensor.OnActiveWebcamChanged += SetCurrentWebcam;
            _getDevicesCoroutine = StartCoroutine(GetDevices());
        }

        private void OnDisable()
        {
            if (_getDevicesCoroutine != null)
            {
                StopCoroutine(_getDevicesCoroutine);
                _getDevicesCoroutine = null;
            }

            if (Singleton<InputManager>.Instance != null)
            {
                Singleton<InputManager>.Instance.Sensor.OnWebcamsUpdated -= OnWebcamsUpdated;
                Singleton<InputManager>.Instance.Sensor.OnActiveWebcamChanged -= SetCurrentWebcam;
            }
        }

        private void OnDestroy()
        {
            if (_dropdown != null)
            {
                _dropdown.onValueChanged.RemoveListener(OnDropdownValueChanged);
            }
        }

        private void Update()
        {
            // Refresh the device list each time the dropdown is opened.
            if (!_dropdownOpenLastFrame && _dropdown.IsExpanded && _getDevicesCoroutine == null)
            {
                _getDevicesCoroutine = StartCoroutine(GetDevices());
            }
            _dropdownOpenLastFrame = _dropdown.IsExpanded;
        }

        private IEnumerator GetDevices()
        {
            if (Singleton<InputManager>.Instance.Sensor is BrowserSensor)
            {
                // While the browser sensor is initializing, lock the dropdown and show only the saved webcam.
                if (Singleton<InputManager>.Instance.Sensor.IsInitializing)
                {
                    _dropdown.interactable = false;
                    if (_dropdownArrow != null)
                    {
                        _dropdownArrow.SetActive(false);
                    }

                    // Falls back to "Default" when no webcam has been saved.
                    string savedWebcam = Singleton<AppSettings>.Instance.SelectedWebcam ?? "Default";
                    OnWebcamsUpdated(new List<string> { savedWebcam });
                    SetCurrentWebcam(savedWebcam);

                    // With the sensor not connected, the routine ends here, leaving the dropdown
                    // locked, the arrow hidden and only the saved entry listed.
                    if (Singleton<InputManager>.Instance.Sensor.Status == Sensor.SensorStatus.NotConnected)
                    {
                        _getDevicesCoroutine = null;
                        yield break;
                    }
                }

                // WaitWhile re-checks once per frame.
                yield return new WaitWhile(() => Singleton<InputManager>.Instance.Sensor.IsInitializing);

                _dropdown.interactable = true;
                if (_dropdownArrow != null)
                {
                    _dropdownArrow.SetActive(true);
                }
            }

            OnWebcamsUpdated(Singleton<InputManager>.Instance.Sensor.GetAvailableWebcams());
            SetCurrentWebcam(Singleton<InputManager>.Instance.Sensor.GetActiveWebcam());
            _getDevicesCoroutine = null;
        }

        /// <summary>
        /// Options are replaced wholesale and the index is not restored, so callers follow this
        /// with SetCurrentWebcam. An open list is hidden and shown again so it redraws with the new
        /// entries.
        /// </summary>
        private void OnWebcamsUpdated(List<string> webcams)
        {
            _dropdown.ClearOptions();
            _dropdown.AddOptions(webcams);

            if (_dropdown.IsExpanded)
            {
                _dropdown.Hide();
                _dropdown.Show();
            }
        }

        private void OnDropdownValueChanged(int value)
        {
            // The option's text is used as the webcam name in both settings and the sensor.
            string selectedWebcam = _dropdown.options[value].text;
            Singleton<AppSettings>.Instance.SelectedWebcam = selectedWebcam;

            Singleton<InputManager>.Instance.Sensor.ChangeActiveWebcam(selectedWebcam);
            CameraSelected?.Invoke();
        }

        private void SetCurrentWebcam(string webcamName)
        {
            // Matches by exact text and stops at the first match; with no match, the current
            // selection stays unchanged.
            for (int i = 0; i < _dropdown.options.Count; i++)
            {
                if (_dropdown.options[i].text == webcamName)
                {
                    _dropdown.SetValueWithoutNotify(i);
                    break;
                }
            }
        }
    }
}
