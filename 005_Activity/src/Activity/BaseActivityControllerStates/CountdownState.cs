/*
 * Runs the countdown before play. Entering starts a countdown and pauses it, or in debug
 * skip-intro mode only flags it to skip. Update unpauses it every frame and moves to InGameState
 * once it reports finished. Leaving resets it. RestartState resets and restarts the countdown
 * without leaving the state.
 */
using GlobalBehaviours;
using General.Globals;

namespace Activity.BaseActivityControllerStates
{
	public class CountdownState : BaseActivityState
	{
		public CountdownState(BaseActivityController context) : base(context)
		{
		}

		public override void In()
		{
			base.In();
			
			// In skip mode the In hook does not fire, but Update still waits for Finished.
			if (Singleton<GlobalBehaviour>.Instance.DebugHelper.SkipIntro)
			{
				Context.CountdownManager.Skip = true;
			}
			else
			{
				In_Helper();
				Context.CountdownState_InHook();
			}
		}

		public override void Update()
		{
			base.Update();

			if (Context.CountdownManager.Finished)
			{
				StateMachine.SetState(StateMachine.InGameState);
			}
				
			// This also runs on the frame that requests InGameState, so the update hook fires once
			// more before leaving.
			Context.CountdownManager.Paused = false;
			Context.CountdownState_UpdateHook();
		}

		public override void Out()
		{
			base.Out();
			Out_Helper();
			Context.CountdownState_OutHook();
		}

		private void In_Helper()
		{
			Context.CountdownManager.BeginCountdown();
			Context.CountdownManager.Paused = true;
		}

		private void Out_Helper()
		{
			Context.CountdownManager.Reset();
		}
		
		public void RestartState()
		{
			Out_Helper();
			In_Helper();
		}
	}
}
