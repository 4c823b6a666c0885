/*
 * Enables hand input while a puzzle is answered. On exit it turns hand input and the puzzle camera
 * off and restores the player collision that BlockLiftState switched off.
 */
using General.Globals;
using GlobalBehaviours;
using UnityEngine.Serialization;

namespace Activity.Temple.State
{
    public class PuzzleState : TempleState
    {
        public PuzzleState(TempleSceneController context) : base(context)
        {
        }

        public override void In()
        {
            base.In();
            Player.Input.SetHandsInputActive(true, 1.5f);
        }

        public override void Out()
        {
            base.Out();
            Context.PuzzleCam.enabled = false;
            Player.CollisionManager.EnableCollision();
            Player.Input.SetHandsInputActive(false);
        }
    }
}
