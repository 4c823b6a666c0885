/*
 * Resets the activity on entry, passing true, and moves on to FadeOutState at the next Update.
 */
namespace Activity.BaseActivityControllerStates
{
	public class LoadRoundState : BaseActivityState
	{
		public LoadRoundState(BaseActivityController context) : base(context)
		{
		}

		public override void In()
		{
			base.In();
			Context.ResetActivity(true);
		}

		public override void Update()
		{
			base.Update();
			StateMachine.SetState(StateMachine.FadeOutState);
		}
	}
}
