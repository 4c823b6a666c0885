/*
 * Holds one instance each of the between, serve and volley states, all built on the same
 * controller, and enters the between state first. The constructor calls Start itself, so a new
 * machine needs no separate start call before use.
 */
using Activity.General;
using Activity.Pickleball.States;
using Debug = UnityEngine.Debug;

namespace Activity.Pickleball
{
    public class PickleballStateMachine : StateMachine<PickleballController>
    {
        public BetweenState BetweenState { get; private set; }
        public ServeState ServeState { get; private set; }
        public VolleyState VolleyState { get; private set; }


        public PickleballStateMachine(PickleballController context) : base(context)
        {
            Start();
        }

        protected override void CreateStates()
        {
            BetweenState = new BetweenState(Context);
            ServeState = new ServeState(Context);
            VolleyState = new VolleyState(Context);
        }

        protected override void SetStartState()
        {
            SetState(BetweenState, false);
        }
    }
}
