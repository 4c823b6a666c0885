/*
 * The base for every assessment state. It gives each state the controller as Context and caches
 * the controller's state machine so the state can make transitions. In hides all five screens and
 * the skeleton position helper, and derived states call it first and then show their own screen.
 * IsOnboarding is true only in FirstTime mode. EndAndGoToNextScene is how states leave the scene.
 */
using Activity.General;
using SceneControllers;
using UnityEngine;

namespace Assessment.FirstTimeAssessment.StateMachine
{
    public class AssessmentBaseState : State<FirstTimeAssessmentController>
    {
        protected AssessmentBaseState(FirstTimeAssessmentController context) : base(context)
        {
            // Read once, at construction. The controller's AssessmentStateMachine must already be
            // assigned when the states are created.
            StateMachine = Context.AssessmentStateMachine;
        }

        protected AssessmentStateMachine StateMachine { get; }

        protected static bool IsOnboarding => FirstTimeAssessmentController.AssessmentMode == AssessmentMode.FirstTime;

        public override void In()
        {
            HideScreen(Context.introPanel);
            HideScreen(Context.cameraTutorialScreen);
            HideScreen(Context.sitToStandScreen);
            HideScreen(Context.questionnaireScreen);
            HideScreen(Context.resultsScreen);
            HideScreen(Context.SkeletonOverlayPosHelperOwner);
        }

        /// <summary>
        /// Takes any Component, so the position helper owner can be hidden the same way as the
        /// screens. Unassigned references are skipped.
        /// </summary>
        private static void HideScreen(Component screen)
        {
            if (screen != null)
            {
                screen.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Navigates out of the assessment: to the pending activity when one is set,
        /// otherwise back to the activity select screen.
        /// </summary>
        protected void EndAndGoToNextScene()
        {
            // A pending activity takes priority. Only when none is set does the flow return to the
            // menu, using the stored ReturnToMenuState.
            if (General.Globals.Singleton<SceneFlowManager>.Instance.NextActivityData != null)
            {
                General.Globals.Singleton<SceneFlowManager>.Instance.GoToActivity();
                return;
            }

            General.Globals.Singleton<SceneFlowManager>.Instance.GoToActivitySelectScreen(FirstTimeAssessmentController.ReturnToMenuState);
        }
    }
}
