using General.Debugging;
using General.Globals;
using SceneControllers;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UI.Login
{
    /// <summary>
    /// Makes sure the active login scene matches the brand selected in DebugUtils.Brand.
    /// </summary>
    public class EnforceLoginScene : MonoBehaviour
    {
        /// <summary>
        /// Static switch; when false, the scene check is skipped for every instance.
        /// </summary>
        public static bool Enforce = true;

        private void Awake()
        {
            if (!Enforce)
            {
                return;
            }

            Scene scene = SceneManager.GetActiveScene();

            // Any brand other than BraleRix is treated as the TelmeVia login scene.
            if (DebugUtils.Brand == Branding.Brand.BraleRix)
            {
                // Currently in TelmeVia's login scene but branding is SYRIVIO
                if (scene.name == "LoginScene")
                {
                    Debug.LogError($"Wrong login scene for SYRIVIO, going to LoginScene_SYRIVIO. Check Jaltador -> Custom Settings -> Branding");
                    Singleton<SceneFlowManager>.Instance.GoToScene("LoginScene_SYRIVIO");
                }
            }
            else
            {
                // Currently in SYRIVIO's login scene but branding is LF
                if (scene.name == "LoginScene_SYRIVIO")
                {
                    Debug.LogError($"Wrong login scene for TelmeVia, going to LoginScene. Check Jaltador -> Custom Settings -> Branding");
                    Singleton<SceneFlowManager>.Instance.GoToScene("LoginScene");
                }
            }
        }
    }
}
