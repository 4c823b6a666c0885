/*
 * Drives the player during free running. On entry it accelerates over two seconds with quick
 * sideways smoothing and leaves idle. Each frame it maps the stance-based sideways input and the
 * squat value onto the player. On exit it re-centres the player and clears the squat.
 */
using General.Globals;
using GlobalBehaviours;
using InputValvotix;
using UnityEngine.Serialization;

namespace Activity.Temple.State
{
    public class MovingState : TempleState
    {
        private readonly SimpleStance _stance;
        
        public const float MinGameX = -1.9f;
        public const float MaxGameX = 1.9f;
        private const float WidthOfAvatar = 0.2f;
        /// <summary>
        /// 1.9 minus 0.2 gives 1.7, which keeps the avatar's edge inside the play area.
        /// </summary>
        public const float MaxPlayerX = MaxGameX - WidthOfAvatar;
        private const float MinPlayerX = MinGameX + WidthOfAvatar;
        
        private const float TimeToAccelerate = 2f;
        private const float XPosSmoothTime = 0.1f;

        public MovingState(TempleSceneController context) : base(context)
        {
            _stance = Global.UserSettings.Stance;
        }

        public override void In()
        {
            base.In();
            Player.AccelerateOverTime(TimeToAccelerate);
            Player.XPosSmoothTime = XPosSmoothTime;
            Player.SetIdle(idle: false);
        }

        public override void Out()
        {
            base.Out();
            Player.TargetXPos = 0; // Set the car back to the center for the start of the next puzzle
            Player.SquatValue = 0;
        }

        public override void Update()
        {
            base.Update();

            UpdateSideInput();
            UpdateSquat();
        }

        private void UpdateSideInput()
        {
            // The avatar only moves sideways while a pose is detected.
            if (!InputManager.Instance.Sensor.HasActivePose)
            {
                return;
            }

            if (!Player.XInputAllowed)
            {
                // SlowingState turns this off while approaching a puzzle.
                return;
            }

            var ratio = Player.Input.GetXInputRatio(_stance);
            // The ratio is scaled by 1.7; for example, 0.5 becomes a target of 0.85.
            Player.TargetXPos = ratio * MaxPlayerX;
        }

        private void UpdateSquat()
        {
            Player.SquatValue = Player.Input.SquatValue;
        }
    }
}
