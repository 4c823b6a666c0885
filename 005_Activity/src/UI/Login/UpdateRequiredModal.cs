/*
 * Shows a modal saying an update is required, with its text chosen by platform. Awake picks the
 * Apple or Windows detail term and the yes-button label, and wires the yes click. On Apple
 * platforms, yes opens the store page for the app. Anywhere else, it quits the application.
 */
using UI.General;
using UI.General.Modal;
using UnityEngine;
using General;
using General.Debugging;
using I2.Loc;

namespace UI.Login
{
    public class UpdateRequiredModal : MonoBehaviour
    {
        [SerializeField] private Modal _modal;
        [SerializeField] private DialogBox _dialogBox;
        [SerializeField] private Localize _details;
        [SerializeField] private LocalizedString _appleDetailsTerm;
        [SerializeField] private LocalizedString _windowsDetailsTerm;
        [SerializeField] private Localize _yesButton;
        [SerializeField] private LocalizedString _openAppStoreTerm;
        [SerializeField] private LocalizedString _closeAppTerm;

        private void Awake()
        {
            _dialogBox.OnYesClick += HandleYesClick;
            _details.Term = ApplicationValvotix.IsApple ? _appleDetailsTerm.mTerm : _windowsDetailsTerm.mTerm;
            _yesButton.Term = ApplicationValvotix.IsApple ? _openAppStoreTerm.mTerm : _closeAppTerm.mTerm;
        }

        public void Open()
        {
            _modal.Open();
        }

        public void Close()
        {
            _modal.Close();
        }

        void HandleYesClick()
        {           
            if (ApplicationValvotix.IsApple)
            {
                // The URL scheme is itms-apps on iOS and macappstore on other Apple platforms,
                // followed by the Apple app id from DebugUtils.
                var url = (ApplicationValvotix.IsIOS ? "itms-apps" : "macappstore") + "://itunes.apple.com/app/" + DebugUtils.AppleAppId;
                Application.OpenURL(url);
            }
            else
            {
                // Non-Apple builds get no store link here, so yes closes the app, matching the
                // close-app label set in Awake.
                Application.Quit();
            }
        }
    }
}
