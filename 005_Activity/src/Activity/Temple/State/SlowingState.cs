/*
 * Slows the player to speed 1 on the way to the next puzzle, blocks sideways input, centres the
 * target x and starts the next puzzle. Once the player is within 5 units it hands over to the
 * block lift.
 */
using UnityEngine;

namespace Activity.Temple.State
{
    public class SlowingState : TempleState
    {
        private const float SlowDownSpeed = 1f;
        private const float StopDistance = 5f;
        
        private const float TimeToDecelerate = 3f;
        private const float XPosSmoothTime = 1f;

        public SlowingState(TempleSceneController context) : base(context)
        {
        }

        public override void In()
        {
            base.In();
            // The slowdown ends short of the stop point; for example, being 25 units away gives 20
            // units to reach speed 1.
            var distanceToSlowDown = DistanceToNextPuzzle() - StopDistance;
            Player.ChangeSpeedOverDistance(SlowDownSpeed, distanceToSlowDown);
            Player.XInputAllowed = false;
            Player.TargetXPos = 0; // Straighten car out for smoother path transition
            Player.XPosSmoothTime = XPosSmoothTime;
            Context.PuzzleController.StartNextPuzzle();
        }

        public override void Update()
        {
            base.Update();

            // Checked every frame as a straight-line distance, not a distance along the path.
            if (DistanceToNextPuzzle() > StopDistance)
            {
                return;
            }
            
            Context.SetBlockLiftState();
        }

        private float DistanceToNextPuzzle()
        {
            return Vector3.Distance(Player.transform.position, Context.NextPuzzle.position);
        }
    }
}
