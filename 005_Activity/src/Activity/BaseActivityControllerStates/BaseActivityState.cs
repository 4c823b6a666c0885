/*
 * Base class for every controller state; it keeps the controller's state machine so subclasses can
 * switch to sibling states through it.
 */
using Activity.General;

namespace Activity.BaseActivityControllerStates
{
	public class BaseActivityState : State<BaseActivityController>
	{
		protected BaseActivityStateMachine StateMachine { get; private set; }

		public BaseActivityState(BaseActivityController context) : base(context)
		{
			StateMachine = context.StateMachine;
		}
	}
}
