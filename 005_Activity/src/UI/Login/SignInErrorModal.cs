/*
 * A modal that reports a sign-in failure and closes on its yes button. Open shows either the
 * localized description or, when given a non-empty message, that message in place of it.
 */
using I2.Loc;
using UI.General.Modal;
using TMPro;

using UnityEngine;

namespace UI.Login
{
    public class SignInErrorModal : MonoBehaviour
    {
        [SerializeField]
        private Modal _modal;

        [SerializeField]
        private General.DialogBox _dialogBox;

        [SerializeField]
        private TMP_Text _description;

        [SerializeField]
        private Localize _localize;

        private void Awake()
        {
            // Yes only closes the modal; no other outcome is reported.
            _dialogBox.OnYesClick += _modal.Close;
        }

        /// <param name="message">If provided then this message is used instead of the localized text</param>
        public void Open(string message)
        {
            _modal.Open();

            bool hasMessage = !string.IsNullOrEmpty(message);
            // A null or empty message leaves Localize on, so the localized term fills the text.
            // Otherwise Localize is switched off so it cannot overwrite the message written next.
            _localize.enabled = !hasMessage;
            if (hasMessage)
            {
                _description.text = message;
            }
        }
    }
}
