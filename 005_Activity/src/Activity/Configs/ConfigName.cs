/*
 * Names each adjustable activity setting, used as the key when asking IActivityLevel for a level.
 */
namespace Activity.Configs
{
    public enum ConfigName
    {
        /// <summary>
        /// None is 0, so an unset value selects no setting.
        /// </summary>
        None = 0,
        AllConfigs,
        BaseOfSupportHandHold,
        ExertionDifficulty,
        PuzzleDifficulty,
        SquatDifficulty,
        RangeOfMotion,
        ReactionTime,
        StepFrequency,
        StepRate,
        TimeBetweenSquats,
        TimeBetweenWeightShifts,
        TimeOfPlay,
        TrainingVolumeMultiplier,
        TrunkFlexionDifficulty,
        WeightShiftAmount
    }
}
