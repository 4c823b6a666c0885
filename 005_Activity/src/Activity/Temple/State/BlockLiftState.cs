/*
 * Moves the puzzle's block and the player together vertically at one unit per second for two
 * seconds. The same instance alternates direction. Entering with no block stored raises the
 * current puzzle's block and then hands over to the puzzle state. The block is kept on exit, so
 * the next entry lowers it, hands back to the moving state and clears it.
 */
using General.Extensions;
using UnityEngine;

namespace Activity.Temple.State
{
    public class BlockLiftState : TempleState
    {
        private const float LiftDistance = 2f;
        private const float LiftTime = 2f;
        /// <summary>
        /// 2 divided by 2 gives 1 unit per second, so a full pass moves about 2 units.
        /// </summary>
        private const float LiftSpeed = LiftDistance / LiftTime;

        private bool _isRaising;
        private TemplePuzzleBlockRaise _blockToLift;
        private float _timeSpentRaising;

        public BlockLiftState(TempleSceneController context) : base(context)
        {
        }

        public override void In()
        {
            base.In();

            _timeSpentRaising = 0;

            // The stored block decides the direction, which is why Out clears it only after a
            // lowering pass.
            _isRaising = !_blockToLift;
            if (_isRaising)
            {
                _blockToLift = Context.PuzzleController.CurrentPuzzle.Object.BlockToRaise;
                _blockToLift.PlayRaiseEffect();
                // During the lift the player is stopped, centred, made idle and has collision
                // turned off. PuzzleState.Out turns the puzzle camera and collision back on.
                Context.PuzzleCam.enabled = true;
                Player.StopMoving();
                Player.TeleportToCenter();
                Player.CollisionManager.DisableCollision();
                Player.SetIdle(idle: true);
            }
        }

        public override void Out()
        {
            base.Out();

            if (_isRaising)
            {
                _blockToLift.StopRaiseEffect();
            }
            else
            {
                _blockToLift = null;
                // Resetting the local height to 0 removes any drift left by frame-sized steps.
                Context.Player.PlayerMover.SetLocalPositionY(0);
            }
        }

        public override void Update()
        {
            base.Update();
            
            var heightAdjust = LiftSpeed * Time.deltaTime;
            if (!_isRaising)
            {
                heightAdjust = -heightAdjust;
            }
            _blockToLift.transform.SetPositionY(_blockToLift.transform.position.y + heightAdjust);
            Context.Player.PlayerMover.SetPositionY(Context.Player.PlayerMover.position.y + heightAdjust);

            // Time is counted in both directions. The last frame can pass LiftTime by up to one
            // deltaTime, so the move may slightly exceed 2 units.
            _timeSpentRaising += Time.deltaTime;
            if (_timeSpentRaising < LiftTime)
            {
                return;
            }

            if (_isRaising)
            {
                Context.SetPuzzleState();
            }
            else
            {
                Context.SetMovingState();
                Player.SetIdle(idle: false);
            }
        }
    }
}
