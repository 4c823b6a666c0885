/*
 * Switches a button between three displays: its label (Default), a spinner while waiting after a
 * click, and a checkmark after success. After success the checkmark shows for a fixed time, then
 * the label returns; a failed result goes straight back to the label. Callers report the outcome
 * through OnOperationComplete.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace UI.ActivitySelection.UserPanel
{
    public class CallbackButton : MonoBehaviour
    {
        public enum CallbackState
        {
            Default = 0,
            Waiting = 1,
            Complete = 2
        }
        [SerializeField] private Button _button;
        [SerializeField] private Image _checkmark;
        [SerializeField] private Image _waitingSpinner;
        [SerializeField] private TextMeshProUGUI _buttonText;

        public Button Button => _button;

        private CallbackState _currentState;
        /// <summary>
        /// Seconds the checkmark stays visible before Update returns the button to Default.
        /// </summary>
        private const float CheckDisplayTime = 3f;
        private float _timer;

        private void Awake()
        {
            _button.onClick.AddListener(OnButtonClick);
            SetState(CallbackState.Default);
        }

        private void OnButtonClick()
        {
            SetState(CallbackState.Waiting);
        }

        protected void Update()
        {
            if (_currentState == CallbackState.Complete)
            {
                UpdateCheckmark();
            }
        }
        private void UpdateCheckmark()
        {
            // Unscaled time makes the checkmark still time out when Time.timeScale is zero; at 60
            // fps the 3-second timer runs about 180 frames.
            _timer -= Time.unscaledDeltaTime;
            if (_timer <= 0f)
            {
                SetState(CallbackState.Default);
            }
        }

        public void SetState(CallbackState state)
        {
            _currentState = state;
            // Each state enables exactly one of text, spinner and checkmark.
            _buttonText.enabled = state == CallbackState.Default;
            _waitingSpinner.enabled = state == CallbackState.Waiting;
            _checkmark.enabled = state == CallbackState.Complete;
            if (state == CallbackState.Complete)
            {
                _timer = CheckDisplayTime;
            }
        }
        public void OnOperationComplete(bool success)
        {
            // A failure skips the checkmark and shows the label again at once.
            SetState(success ? CallbackState.Complete : CallbackState.Default);
        }
    }
}
