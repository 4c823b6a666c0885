/*
 * Runs active play. Entering starts the activity timer and fades in the score display when each
 * exists. Each unpaused frame advances the metrics, the timer and the timer messages by that
 * frame's delta time. Once the controller reports the round finished, a full round moves to
 * FinalScoreState and any other result type moves directly to RPEQuizState.
 */
using General;
using General.Globals;
using Metrics;
using UI;

namespace Activity.BaseActivityControllerStates
{
	public class InGameState : BaseActivityState
	{
		public InGameState(BaseActivityController context) : base(context)
		{
		}

		public override void In()
		{
			base.In();

			if (Context.ActivityTimer != null)
			{
				Context.ActivityTimer.StartTimer();
			}

			if (Context.ScoreAndTimeDisplay != null)
			{
				Context.ScoreAndTimeDisplay.FadeIn();
			}
		}

		public override void Update()
		{
			base.Update();

			// On paused frames time stops building up, but the update hook and the end-of-round
			// check still run.
			if (!Singleton<GameTimeHelper>.Instance.Paused)
			{
				var deltaTime = UnityEngine.Time.deltaTime;
				Context.MetricManager.Update(deltaTime);
				Context.ActivityTimer.UpdateTimer(deltaTime);
				Context.TimerMessageManager.Update(deltaTime);
			}

			Context.InGameState_UpdateHook();

			if (Context.GetFinishedRound())
			{
				if (Context.ResultType == ResultType.IsFullRound)
				{
					StateMachine.SetState(StateMachine.FinalScoreState);
				}
				else
				{
					StateMachine.SetState(StateMachine.RPEQuizState);
				}
			}
		}

		public override void Out()
		{
			base.Out();
			Context.InGameState_OutHook();
		}
	}
}
