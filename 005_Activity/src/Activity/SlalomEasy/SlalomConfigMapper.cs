/*
 * Turns the values from a SlalomConfigProvider into gameplay numbers: a forward speed, the play
 * time, the distances between weight-shift and squat events, the shift amount and a squat depth
 * ratio. The public ratio constants are also read by the seated lean-forward input.
 */
using System;
using Activity.Configs;
using UnityEngine;

namespace Activity.SlalomEasy
{
    public class SlalomConfigMapper
    {
        private const float SpeedPerSecond = 2.5f;
        private const float MaxSpeed = 20f;

        public const float MinSquatRatio = 0.3f;
        public const float MaxSquatRatio = 0.8f;
        
        public const float MinLeanForwardWidthRatio = 1.1f;
        public const float MaxLeanForwardWidthRatio = 1.15f;

        public const float EasyLeanForwardNoseToShoulderRatio = 0.7f;
        public const float HardLeanForwardNoseToShoulderRatio = 0.6f;


        public float Speed { get; }
        public TimeSpan TimeOfPlay { get; }
        public float DistBetweenWeightShifts { get; }
        public float DistBetweenSquats { get; }
        public float WeightShiftAmt { get; }
        public float SquatDepthRatio { get; }

        public SlalomConfigMapper(SlalomConfigProvider configs)
        {
            Speed = CalculateSpeed(configs);
            TimeOfPlay = configs.TimeOfPlay;
            // Speed must be set before this line, because each time gap becomes a distance at that
            // speed. For example, 4 seconds at speed 15 gives 60.
            DistBetweenWeightShifts = configs.TimeBetweenWeightShifts * Speed;
            DistBetweenSquats = configs.TimeBetweenSquats * Speed;
            WeightShiftAmt = configs.WeightShiftAmount;
            SquatDepthRatio = GetSquatDepthRatio(configs);
        }

        /// <summary>
        /// Each second of reaction time above 1 takes 2.5 off the top speed of 20. A reaction time
        /// of 1 gives 20, 3 gives 20 - 2 * 2.5 = 15, and 9 gives 0.
        /// </summary>
        private float CalculateSpeed(SlalomConfigProvider configs)
        {
            var reactionTime = (float) configs.ReactionTime;
            reactionTime--;

            return MaxSpeed - (reactionTime * SpeedPerSecond);
        }
        private float GetSquatDepthRatio(SlalomConfigProvider configs)
        {
            // Difficulty is divided by 9, and Mathf.Lerp clamps the result to 0..1. So 0 gives
            // 0.3, 4.5 gives 0.55, and 9 or more gives 0.8.
            var normalizedDifficulty = configs.SquatDifficulty / 9f;
            return Mathf.Lerp(MinSquatRatio, MaxSquatRatio, normalizedDifficulty);
        }
    }
}
