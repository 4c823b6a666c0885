/*
 * Runs the promo-code dialog chain. Opening the main modal clears and focuses the field, and
 * confirming sends the code to the portal service. The reply closes the main modal and opens
 * either the success or the fail modal. From the fail modal, confirming reopens the main modal for
 * another try, while declining only closes it.
 */
using General;
using General.Globals;
using GlobalBehaviours;
using OBTENEX.Portal.Contract.WCFModels;
using OBTENEX.Portal.Lib;
using UI.Form;
using UI.General;
using UI.General.Modal;
using UnityEngine;
using WCF;

namespace InAppPurchase
{
    public class PromoCodeModals : MonoBehaviour
    {
        [SerializeField] private Modal _mainModal;
        [SerializeField] private DialogBox _mainDialogBox;

        [SerializeField] private Modal _successModal;
        [SerializeField] private DialogBox _successDialogBox;
    
        [SerializeField] private Modal _failModal;
        [SerializeField] private DialogBox _failDialogBox;
    
        [SerializeField] private TextFormField _field;

        private void Awake()
        {
            // Because this is hooked to OnOpen, every reopen, including the one from the fail
            // modal, starts with an empty field.
            _mainModal.OnOpen += OnMainOpen;
        
            _mainDialogBox.OnYesClick += OnMainConfirm;
            _mainDialogBox.OnNoClick += _mainModal.Close;
        
            _successDialogBox.OnYesClick += _successModal.Close;
        
            _failDialogBox.OnYesClick += OnFailModalConfirm;
            _failDialogBox.OnNoClick += _failModal.Close;
        }

        private void OnMainOpen()
        {
            _field.Value = "";
            _field.Select();
        }
    
        private void OnMainConfirm()
        {
            // The entered text is sent unchanged; OnComplete receives the status and, when one
            // exists, the ping response.
            Singleton<PortalService>.Instance.PromoCodeCommand(_field.Value, OnComplete);
        }
    
        private void OnFailModalConfirm()
        {
            _failModal.Close();
            _mainModal.Open();
        }

        private void OnComplete(Status status, WCFPingResponse response)
        {
            if (status == Status.Success)
            {
                Debug.Log($"Promo code applied successfully: {response.User.AppliedDiscountCode}");
                _mainModal.Close();
                _successModal.Open();
                // Storing the applied code on the playing user lets PromoPeriodController's
                // promo-code check see it without another request.
                Global.UserSettings.PlayingUser.AppliedDiscountCode = response.User.AppliedDiscountCode;
            }
            else
            {
                // A failed call may come back with no response, so the error code is read only
                // when a response exists.
                if (response == null)
                    Debug.Log($"Promo code failed to apply (no response — status: {status})");
                else
                    Debug.Log($"Promo code failed to apply, error code {response.ErrorCode}");
                _mainModal.Close();
                _failModal.Open();
                return;
            }
        }
    }
}
