/*
 * A modal for a disabled user whose yes and no buttons both only close it.
 */
using UI.General.Modal;
using UnityEngine;

namespace UI.Login
{
    public class SyrivioUserDisabledErrorModal : MonoBehaviour
    {
        [SerializeField]
        private Modal _modal;

        [SerializeField]
        private General.DialogBox _dialogBox;

        private void Awake()
        {
            _dialogBox.OnYesClick += HandleYesClick;
            _dialogBox.OnNoClick += _modal.Close;
        }

        /// <summary>
        /// Yes closes the modal just as no does.
        /// </summary>
        private void HandleYesClick()
        {
            _modal.Close();
        }
        public void Open()
        {
            _modal.Open();
        }
    }
}
