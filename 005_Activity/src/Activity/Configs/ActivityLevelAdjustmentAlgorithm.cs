/*
 * Turns a perceived-exertion rating into a level delta. Easier ratings raise the level (VeryEasy
 * +2, Easy +1), harder ones lower it (Hard -1, VeryHard -2), and JustRight or InvalidRPE leaves it
 * unchanged.
 */
using UnityEngine;

namespace Activity.Configs
{
    public class ActivityLevelAdjustmentAlgorithm
    {
        public int GetLevelAdjustment(RPEValue ratePerceivedExertion)
        {
            switch (ratePerceivedExertion)
            {
                case RPEValue.InvalidRPE:
                    return 0;
                case RPEValue.VeryEasy:
                    return 2;
                case RPEValue.Easy:
                    return 1;
                case RPEValue.JustRight:
                    return 0;
                case RPEValue.Hard:
                    return -1;
                case RPEValue.VeryHard:
                    return -2;
                // Uninitialised and unknown ratings are logged as errors but still yield 0, so no
                // level changes.
                case RPEValue.Unintialized:
                    Debug.LogErrorFormat("Unintialized RPE {0}", ratePerceivedExertion);
                    return 0;
                default:
                    Debug.LogErrorFormat("Unexpected RPE {0}", ratePerceivedExertion);
                    return 0;
            }
        }
    }
}
