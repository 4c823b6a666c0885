/*
 * A modal for a disabled SSO user. Yes closes it and raises OnSignUpAgain, while no only closes
 * it.
 */
using System;
using UI.General.Modal;
using UnityEngine;

namespace UI.Login
{
    public class SsoUserDisabledErrorModal : MonoBehaviour
    {
        public event Action OnSignUpAgain;

        [SerializeField]
        private Modal _modal;

        [SerializeField]
        private General.DialogBox _dialogBox;

        private void Awake()
        {
            _dialogBox.OnYesClick += HandleYesClick;
            _dialogBox.OnNoClick += _modal.Close;
        }

        private void HandleYesClick()
        {
            _modal.Close();
            // Closing happens first, then subscribers are told; with no subscribers nothing
            // further runs.
            OnSignUpAgain?.Invoke();
        }

        public void Open()
        {
            _modal.Open();
        }
    }
}
