/*
 * Holds one instance of each temple state, all built in CreateStates, and starts in MovingState.
 * Because the same instances are exposed as properties, state kept in a field persists between
 * entries when transitions use these properties. BlockLiftState's stored block is one such field.
 */
using Activity.General;

namespace Activity.Temple.State
{
    public class TempleStateMachine : StateMachine<TempleSceneController>
    {
        public MovingState MovingState { get; private set; }
        public SlowingState SlowingState { get; private set; }
        public BlockLiftState BlockLiftState { get; private set; }
        public PuzzleState PuzzleState { get; private set; }
        
        public TempleStateMachine(TempleSceneController context) : base(context)
        {
        }

        protected override void CreateStates()
        {
            MovingState = new MovingState(Context);
            SlowingState = new SlowingState(Context);
            BlockLiftState = new BlockLiftState(Context);
            PuzzleState = new PuzzleState(Context);
        }

        protected override void SetStartState()
        {
            SetState(MovingState);
        }
    }
}
