/*
 * Fades the transition screen out with 0.25 and moves to IntroState once fading stops. The Out
 * hook fires as the state is left.
 */
namespace Activity.BaseActivityControllerStates
{
	public class FadeOutState : BaseActivityState
	{
		public FadeOutState(BaseActivityController context) : base(context)
		{
		}

		public override void In()
		{
			base.In();
			Context.TransitionScreen.FadeOut(0.25f);
		}

		public override void Update()
		{
			base.Update();

			if (!Context.TransitionScreen.IsFading())
			{
				StateMachine.SetState(StateMachine.IntroState);
			}
		}

		public override void Out()
		{
			base.Out();
			Context.FadeOutState_OutHook();
		}
	}
} 
