/*
 * Tells the user that an email belongs to an Apple, Google or Microsoft single sign-on account and
 * should be signed in that way. Open names the provider in the header's LOGIN_MODE parameter and
 * picks the matching body term. The yes button only closes the modal.
 */
using I2.Loc;
using OBTENEX.Portal.Lib;
using UI.General;
using UI.General.Modal;
using UnityEngine;

namespace UI.Login
{
    public class UseSsoSignInModal : MonoBehaviour
    {
        [SerializeField] private Modal _modal;
        [SerializeField] private DialogBox _dialogBox;
        [SerializeField] private LocalizationParamsManager _headerParams;
        [SerializeField] private Localize _content;

        private void Awake()
        {
            _dialogBox.OnYesClick += _modal.Close;
        }

        public void Open(LoginMode mode)
        {
            // Any non-SSO mode returns before the modal opens. Because of this, the fallback arms
            // of both switches below are never reached.
            if (mode is not (LoginMode.AppleSSO or LoginMode.GoogleSSO or LoginMode.MicrosoftSSO)) return;
            _modal.Open();

            string loginMode = mode switch {
                LoginMode.AppleSSO => "Apple",
                LoginMode.GoogleSSO => "Google",
                LoginMode.MicrosoftSSO => "Microsoft",                
                _ => "",
            };
            _headerParams.SetParameterValue("LOGIN_MODE", loginMode);
            _content.Term = mode switch {
                LoginMode.AppleSSO => "Login/Sso/UseAppleAccountContent",
                LoginMode.GoogleSSO => "Login/Sso/UseGoogleAccountContent",
                LoginMode.MicrosoftSSO => "Login/Sso/UseMicrosoftAccountContent",                
                _ => _content.Term,
            };
        }
    }
}
