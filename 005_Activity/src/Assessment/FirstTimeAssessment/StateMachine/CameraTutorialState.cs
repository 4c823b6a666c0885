/*
 * Plays the shared camera-basics tutorial on the camera tutorial screen. The tutorial is created
 * on first entry and reused on later entries, and its Finished handler is subscribed only once.
 * When it finishes, any pending activity is cleared and the flow returns to the activity select
 * screen. Leaving the state aborts the tutorial.
 */
using Assessment.FirstTimeAssessment.Screens;
using GlobalBehaviours;
using SceneControllers;
using UnityEngine;

namespace Assessment.FirstTimeAssessment.StateMachine
{
    /// <summary>
    /// Wrapper around the shared <see cref="CameraBasicsTutorial"/> player. On completion
    /// it returns to the activity select screen.
    /// </summary>
    public class CameraTutorialState : AssessmentBaseState
    {
        private CameraBasicsTutorial _tutorial;

        public CameraTutorialState(FirstTimeAssessmentController context) : base(context)
        {
        }

        public override void In()
        {
            base.In();

            // Created only once, so Finished is subscribed once. Re-entering this state calls
            // Begin again on the same tutorial.
            if (_tutorial == null)
            {
                _tutorial = new CameraBasicsTutorial(
                    Context,
                    Context.cameraTutorialScreen,
                    Context.audioSource,
                    IsOnboarding,
                    forceAgentOff: false);
                _tutorial.Finished += HandleTutorialFinished;
            }

            _tutorial.Begin();
        }

        public override void Out()
        {
            // Abort is skipped if In never ran, because the tutorial does not exist yet.
            _tutorial?.Abort();
        }

        private void HandleTutorialFinished()
        {
            // Clearing the pending activity means this path always lands on activity select,
            // unlike EndAndGoToNextScene.
            General.Globals.Singleton<SceneFlowManager>.Instance.NextActivityData = null;
            General.Globals.Singleton<SceneFlowManager>.Instance.GoToActivitySelectScreen(FirstTimeAssessmentController.ReturnToMenuState);
        }
    }
}
