/*
 * Closes the promo success modal when its dialog's yes button is clicked.
 */
using UI.General;
using UI.General.Modal;
using UnityEngine;

namespace UI.Login
{
    public class LoginPromoSuccessModal : MonoBehaviour
    {
        [SerializeField] private Modal _modal;
        [SerializeField] private DialogBox _dialogBox;

        private void Awake()
        {
            _dialogBox.OnYesClick += _modal.Close;
        }
    }
}
