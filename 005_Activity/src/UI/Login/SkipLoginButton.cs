/*
 * A debug-only button that lets the login screen be skipped by raising its OnClick event. It is
 * deactivated in the Live environment and tagged with VisibleOnlyInDebug everywhere else.
 */
using System;

using General;
using General.Debugging;
using General.Attributes;
using UI.General;

using UnityEngine;
using UnityEngine.UI;

namespace UI.Login
{
    public class SkipLoginButton : ValvotixMonoBehaviour
    {
        /// <summary>
        /// Starts with an empty handler, so raising it with no subscribers does not throw.
        /// </summary>
        public event Action OnClick = () => { };

        [GetComponent]
        private Button _button;

        protected override void Awake()
        {
            base.Awake();

            // Add ability to skip Login screen, only visible in Debug.
            _button.onClick.AddListener(OnButtonClicked);

            // The listener is added before this check, but a deactivated object in Live never
            // shows the button.
            if (DebugUtils.Environment == DebugUtils.EnvironmentType.Live)
            {
                gameObject.SetActive(false);
            }
            else
            {
                gameObject.AddComponent<UI.General.VisibleOnlyInDebug>();
            }
        }

        private void OnButtonClicked()
        {
            Debug.Log("Skip login button clicked");
            OnClick();
        }
    }
}
