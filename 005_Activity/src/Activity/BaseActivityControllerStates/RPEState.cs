/*
 * Asks the player to rate perceived exertion and saves the results with that rating. With no quiz,
 * or a partial round shorter than the valid result time, results are saved with an invalid rating
 * and the state leaves at once. Otherwise the quiz starts, each selection saves results, and
 * RoundCompleteState follows once the quiz is ready to continue.
 */
using Activity.Configs;
using General.PlayHistory;
using Metrics;

namespace Activity.BaseActivityControllerStates
{
	public class RPEState : BaseActivityState
	{
		private global::General.RPEQuiz _rpeQuiz;
		
		public RPEState(BaseActivityController context) : base(context)
		{
		}

		public override void In()
		{
			base.In();
			_rpeQuiz = Context.RPEQuiz;

			var shouldSkipSaveResults =
				(Context.ResultType == ResultType.IsPartial) &&
				(Context.MetricManager.TimeElapsed < PlayHistoryData.ValidResultTime);

			if (_rpeQuiz == null || shouldSkipSaveResults)
			{
				Context.SaveResults(RPEValue.InvalidRPE);
				StateMachine.SetState(StateMachine.RoundCompleteState);
			}
			else
			{
				_rpeQuiz.OnRPESelected += OnRPESelected;
				_rpeQuiz.BeginQuiz(Context.ResultType == ResultType.IsPartial);
			}
		}
		
		public override void Update()
		{
			base.Update();
			if (_rpeQuiz != null && _rpeQuiz.ReadyToContinue)
			{
				StateMachine.SetState(StateMachine.RoundCompleteState);
			}
		}

		public override void Out()
		{
			base.Out();
			if (_rpeQuiz != null)
			{
				_rpeQuiz.OnRPESelected -= OnRPESelected;
			}
		}
		
		private void OnRPESelected(RPEValue rpe)
		{
			Context.SaveResults(rpe);
		}
	}
}
