/*
 * Creates one instance of each activity state, all bound to the same controller, and exposes them
 * as properties so that a state can move to another by name. Play starts in FadeInState. The
 * states pass control in this order: fade in, load round, fade out, intro, countdown and in game.
 * After that comes the final score or the RPE quiz, and then round complete. RPEQuizState is the
 * property name for the RPEState instance.
 */
using Activity.General;
using UI.ActivitySelection;

namespace Activity.BaseActivityControllerStates
{
	/// <summary>
	/// StateMachine for this class -- do not hold any persistent state, and share data with the state machine
	/// </summary>
	public class BaseActivityStateMachine : StateMachine<BaseActivityController>
	{
		protected override bool LogStateChange => true;

		public FadeInState FadeInState { get; private set; }
		public LoadRoundState LoadRoundState { get; private set; }
		public FadeOutState FadeOutState { get; private set; }
		
		public IntroState IntroState { get; private set; }
		public CountdownState CountdownState { get; private set; }
		public InGameState InGameState { get; private set; }
		public FinalScoreState FinalScoreState { get; private set; }
		public RPEState RPEQuizState { get; private set; }
		public RoundCompleteState RoundCompleteState { get; private set; }

		public BaseActivityStateMachine(BaseActivityController context) : base(context)
		{
		}

		protected override void CreateStates()
		{
			FadeInState = new FadeInState(Context);
			LoadRoundState = new LoadRoundState(Context);
			FadeOutState = new FadeOutState(Context);
			
			IntroState = new IntroState(Context);
			CountdownState = new CountdownState(Context);
			InGameState = new InGameState(Context);
			FinalScoreState = new FinalScoreState(Context);
			RPEQuizState = new RPEState(Context);
			RoundCompleteState = new RoundCompleteState(Context);
		}

		/// <summary>
		/// Each round begins here, where the game UI is hidden and the screen fades in.
		/// </summary>
		protected override void SetStartState()
		{
			SetState(FadeInState);
		}
	}
}
