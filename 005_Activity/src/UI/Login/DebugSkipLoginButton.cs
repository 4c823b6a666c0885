/*
 * An editor-only shortcut: outside the editor the button deactivates itself whenever it is
 * enabled. In the editor, a click sends the scene flow straight to the activity selection home
 * screen, skipping login.
 */
using General.Globals;
using SceneControllers;
using UI.ActivitySelection;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Login
{
    public class DebugSkipLoginButton : MonoBehaviour
    {
        [SerializeField] private Button _button;

        private void OnEnable()
        {
            if (!Application.isEditor)
            {
                gameObject.SetActive(false);
            }
        }

        private void Awake()
        {
            _button.onClick.AddListener(SkipLogin);
        }

        private void SkipLogin()
        {
            Singleton<SceneFlowManager>.Instance.GoToActivitySelectScreen(ActivitySelectMenuState.HomeScreen);
        }
    }
}
