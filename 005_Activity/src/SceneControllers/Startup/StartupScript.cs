/*
 * Runs the first scene. Awake hides the error text; Start shows it and halts there when the portal
 * URL is missing on Windows. Otherwise Start launches the onboarding funnel, clears the logged-in
 * user for the BraleRix brand, and moves to login with skipping allowed. The Exit button quits the
 * application.
 */
using Branding;
using General;
using General.Debugging;
using General.JaltadorAnalytics;
using GlobalBehaviours;

using UnityEngine;
using UI;
using Globals = General.Globals;

namespace SceneControllers.Startup
{

    public class StartupScript : MonoBehaviourSceneController
    {
        [SerializeField] private UnityEngine.UI.Text _errorText;
        protected override void Awake()
        {
            base.Awake();
            
            _errorText.gameObject.SetActive(false);
        }

        protected override void Start()
        {
            base.Start();

            if (BrowserApp.BrowserAppCommunicator.StartupArgsParser.MissingPortalUrl && ApplicationValvotix.IsWindows)
            {
                Debug.LogWarning("Missing Portal URL - was Unity app directly launched?");

                _errorText.gameObject.SetActive(true);
                
                // Returning here leaves the user on the startup scene with the error visible; no
                // login or onboarding step runs.
                return;
            }

            OnboardingFunnel.Launch();

            if (DebugUtils.Brand == Brand.BraleRix)
            {
                // The stored user is cleared before GoToLoginScene checks whether login may be
                // skipped.
                Global.UserSettings.ClearLoggedInUser();
            }
            
            Globals.Singleton<SceneFlowManager>.Instance.GoToLoginScene(true);
        }

        protected override void OnExitButtonPressedEvent()
        {
            Globals.Singleton<SceneFlowManager>.Instance.QuitApplication();
        }
    }
}
