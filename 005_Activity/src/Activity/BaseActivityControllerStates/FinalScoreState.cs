/*
 * Chooses what follows a full round. An activity that does not report to patient history goes
 * straight to RoundCompleteState. One with no end-of-game screen goes to the RPE quiz. Otherwise
 * the end-of-game flow is shown, and Update waits for it to finish before moving to the quiz.
 */
namespace Activity.BaseActivityControllerStates
{
	public class FinalScoreState : BaseActivityState
	{
		public FinalScoreState(BaseActivityController context) : base(context)
		{
			
		}

		public override void In()
		{
			base.In();

			if (!Context.ReportsToPatientHistory)
			{
				StateMachine.SetState(StateMachine.RoundCompleteState);
			}
			else
			{
				if(Context.EndOfGameScreen == null)
				{
					StateMachine.SetState(StateMachine.RPEQuizState);
				}
				else
				{
					Context.EndOfGameScreen.ShowEndOfGameFlow();
				}
			}
		}

		public override void Update()
		{
			base.Update();

			if (Context.EndOfGameScreen == null)
			{
				return;
			}

			if (!Context.EndOfGameScreen.IsFinished)
			{
				return;
			}

			StateMachine.SetState(StateMachine.RPEQuizState);
		}
	}
}
