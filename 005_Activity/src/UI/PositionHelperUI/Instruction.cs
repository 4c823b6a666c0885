namespace UI.PositionHelperUI
{
    /// <summary>
    /// What the position helper tells the player to do. The standing names are the plain
    /// instructions under the name the stance-aware rules use, so the banner and the audio cues
    /// need only one case for each.
    /// </summary>
    public enum Instruction
    {
        Invalid,
        InPosition,
        InPosition_Sitting,
        FailedWidth,
        FailedWidth_FirstTime,
        FailedWidth_Sitting,
        FailedHeadX,
        FailedHeadX_Sitting,
        FailedPassableHeadMaxY,
        FailedHeadY_Sitting,
        FailedPassableHeadMinY,
        FailedOptimalHeadMinY,
        FailedOptimalHeadMaxY,
        FailedOptimalKneesVisible,
        FailedOptimalHipsVisible,
        IpadLowHeight,
        IpadLowHeightToMarch,
        IpadNormalHeight,

        InPosition_Standing = InPosition,
        FailedWidth_Standing = FailedWidth,
        FailedWidth_Standing_FirstTime = FailedWidth_FirstTime,
        FailedHeadX_Standing = FailedHeadX,
        FailedHeadY_Standing = FailedPassableHeadMaxY,
        FailedHeadY_StandingTooLow = FailedPassableHeadMinY,
        FailedHeadY_StandingTooHigh = FailedOptimalHeadMinY,
    }

    /// <summary>
    /// How far the player is from being in position, from not seen at all to optimally placed.
    /// </summary>
    public enum InPositionState
    {
        NoPlayer,
        UserNotFound,
        InitializingCenter,
        CenterJoints,
        InitializingJoints,
        OutOfPosition,
        AllButHeadInPosition,
        AllInPosition,
        InPosition_Passable,
        InPosition_OptimalButUnstable,
        InPosition_Optimal,
    }
}
