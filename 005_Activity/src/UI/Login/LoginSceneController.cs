/*
 * Controls the login scene. On wake it sends any AI agent to the background. The exit button stops
 * the login, sign-up and terms-of-service analytics timers before quitting.
 */
using AIAgent;
using General;
using General.JaltadorAnalytics;
using SceneControllers;
using Globals = General.Globals;

namespace UI.Login
{
    public class LoginSceneController : MonoBehaviourSceneController
    {
        protected override void Awake()
        {
            base.Awake();
            // The null-conditional skips dismissal when no AI agent manager instance exists.
            Globals.Singleton<AIAgentManager>.Instance?.DismissAndEnterBackground();
        }

        protected override void OnExitButtonPressedEvent()
        {
            Globals.Singleton<AnalyticsManager>.Instance.StopTimer(AnalyticsManager.ScreenName.Login);
            Globals.Singleton<AnalyticsManager>.Instance.StopTimer(AnalyticsManager.ScreenName.SignUp);
            Globals.Singleton<AnalyticsManager>.Instance.StopTimer(AnalyticsManager.ScreenName.TermsOfService);
            Globals.Singleton<SceneFlowManager>.Instance.QuitApplication();
        }
    }
}
