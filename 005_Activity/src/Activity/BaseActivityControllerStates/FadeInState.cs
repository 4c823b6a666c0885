/*
 * First state of a round. It fades the transition screen in with 0.25, hides the game UI, and
 * moves to LoadRoundState once the fade stops.
 */
using UnityEngine;

namespace Activity.BaseActivityControllerStates
{
	public class FadeInState : BaseActivityState
	{
		public FadeInState(BaseActivityController context) : base(context)
		{
		}

		public override void In()
		{
			base.In();
			Context.TransitionScreen.FadeIn(0.25f);
			Context.FadeInState_InHook();
			ShowHideGameUI(false);
		}

		public override void Update()
		{
			base.Update();

			// Checked every frame, so the switch happens on the first frame where no fade is
			// running.
			if (!Context.TransitionScreen.IsFading())
			{
				StateMachine.SetState(StateMachine.LoadRoundState);
			}
		}
		
		/// <summary>
		/// These are the same four objects that IntroState turns back on.
		/// </summary>
		private void ShowHideGameUI(bool show)
		{
			Context.TransitionOverlay.gameObject.SetActive(show);
			Context.OptionsMenu.gameObject.SetActive(show);
			Context.PauseOverlay.gameObject.SetActive(show);
			Context.CameraDisplay.gameObject.SetActive(show);
		}
	}
}
