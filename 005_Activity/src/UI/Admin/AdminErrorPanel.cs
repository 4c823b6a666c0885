using System;
using General.Extensions;
using TMPro;
using UI.General;
using UI.General.Modal;
using UnityEngine;

namespace UI.Admin
{
    /// <summary>
    /// Error modal of the admin screens: a title, a message and one button that runs the action
    /// the caller hands in (usually a retry of the request that failed), then closes.
    /// </summary>
    public class AdminErrorPanel : MonoBehaviour
    {
        private const string DefaultButtonTerm = "Common/Ok";
        private const string ConnectionErrorTitle = "Admin/ConnectionErrorTitle";
        private const string ConnectionErrorMessage = "Admin/ConnectionErrorMessage";

        [SerializeField] private Modal _modal;
        [SerializeField] private DialogBox _dialogBox;
        [SerializeField] private TMP_Text _title;
        [SerializeField] private TMP_Text _message;
        [SerializeField] private TMP_Text _buttonText;

        private Action _onButton;

        private void Awake()
        {
            _dialogBox.OnYesClick += OnButtonClicked;
            _dialogBox.OnCancelClick += _modal.Close;
        }

        /// <summary>The portal could not be reached; the button retries.</summary>
        public void ShowConnectionErrorScreen(Action retry)
        {
            Show(ConnectionErrorTitle.GetLocalizedText(), ConnectionErrorMessage.GetLocalizedText(), retry, "Common/TryAgain");
        }

        public void ShowGenericErrorScreen(string title, string message, Action onButton, string buttonTerm = DefaultButtonTerm)
        {
            Show(title, message, onButton, buttonTerm);
        }

        /// <summary>The request was refused because of the client's subscription.</summary>
        public void ShowSubscriptionErrorScreen(string title, string message, Action onButton, string buttonTerm = DefaultButtonTerm)
        {
            Show(title, message, onButton, buttonTerm);
        }

        private void Show(string title, string message, Action onButton, string buttonTerm)
        {
            _onButton = onButton;
            _title.text = title;
            _message.text = message;
            if (_buttonText != null)
                _buttonText.text = buttonTerm.GetLocalizedText();
            _modal.Open();
        }

        private void OnButtonClicked()
        {
            // Taken before closing, so an action that opens this panel again keeps its own.
            Action onButton = _onButton;
            _onButton = null;
            _modal.Close();
            onButton?.Invoke();
        }
    }
}
