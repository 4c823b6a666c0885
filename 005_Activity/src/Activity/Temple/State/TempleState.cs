/*
 * Shared base for the temple states that adds a Player shortcut to the scene controller's player.
 */
using Activity.General;

namespace Activity.Temple.State
{
    public class TempleState : State<TempleSceneController>
    {
        protected TemplePlayerController Player => Context.Player;
        
        protected TempleState(TempleSceneController context) : base(context)
        {
        }
    }
}
