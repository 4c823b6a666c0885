/*
 * Plays the intro before the countdown. Normally it hides the game UI and plays the initial
 * camera's establishing shot if there is a camera. The tutorial video follows, either when the
 * shot completes or at once. Closing the tutorial shows the UI again. When the position helper
 * reports that it is no longer visible, the state moves to CountdownState. In debug skip-intro
 * mode the UI is shown with the position helper actions hidden, the camera intro is skipped, and
 * the state goes straight to the countdown. Out removes every handler that In subscribed.
 */
using GlobalBehaviours;
using General.Globals;
using UnityEngine;

namespace Activity.BaseActivityControllerStates
{
	public class IntroState : BaseActivityState
	{
		public IntroState(BaseActivityController context) : base(context)
		{
		}

		public override void In()
		{
			base.In();

			if (Singleton<GlobalBehaviour>.Instance.DebugHelper.SkipIntro)
			{
				SetGameUIVisible(true, true);
				if (Context.InitialCamera != null)
					Context.InitialCamera.SkipIntro();
				GoToNextState(false);
			}
			else
			{
				SetGameUIVisible(false);
				Context.TutorialVideoDisplay.OnTutorialPopUpClosed += ShowGameUI;
				Context.SkeletonOverlayPosHelper.OnPosHelperVisibleChangeTo += GoToNextState;
				if (Context.InitialCamera != null)
				{
					Context.InitialCamera.OnEstablishingShotComplete += ShowTutorial;
					Context.InitialCamera.ShowIntro();
				}
				else
				{
					ShowTutorial();
				}
			}
		}

		private void ShowGameUI()
		{
			SetGameUIVisible(true);
		}

		private void SetGameUIVisible(bool visible, bool skipPositionHelper = false)
		{
			Context.TransitionOverlay.gameObject.SetActive(visible);
			Context.OptionsMenu.gameObject.SetActive(visible);
			Context.PauseOverlay.gameObject.SetActive(visible);
			Context.CameraDisplay.gameObject.SetActive(visible);

			if (visible)
			{
				Context.SkeletonOverlayPosHelper.ShowPositionHelperActions();
				if (skipPositionHelper)
				{
					Context.SkeletonOverlayPosHelper.HidePositionHelperActions(false);
				}
			}
		}
		
		private void ShowTutorial()
		{
			Context.TutorialVideoDisplay.SetVisible(true);
		}

		/// <summary>
		/// Receives the helper's new visibility. Only a change to hidden moves the round on.
		/// </summary>
		private void GoToNextState(bool positionHelperOpen)
		{
			if (positionHelperOpen)
			{
				return;
			}
			StateMachine.SetState(StateMachine.CountdownState);
		}

		public override void Out()
		{
			base.Out();
			if (Context.InitialCamera != null)
				Context.InitialCamera.OnEstablishingShotComplete -= ShowTutorial;
			Context.SkeletonOverlayPosHelper.OnPosHelperVisibleChangeTo -= GoToNextState;
			Context.TutorialVideoDisplay.OnTutorialPopUpClosed -= ShowGameUI;
		}
	}
}
