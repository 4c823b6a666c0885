namespace Metrics
{
    /// <summary>
    /// The name a metric is stored and sent under; the portal reads the member name as text.
    /// </summary>
    public enum MetricID
    {
        None,
        timeToSuccess,
        isFinished,
        pointScore,
        fiveStarScore,
        ratePerceivedExertionV2,
        distSidestepped,
        numArmRaises,
        numArmLateralExtensions,
        numKneeRaises,
        numSquats,
        numSitToStands,
        numTrunkFlexions,
        numWeightShifts,
        numShots,
        numPuzzlesSolved,
        pointsScored,
        armRaiseSuccess,
        lateralReachSuccess,
        squatSuccess,
        weightShiftSuccess,
        puzzleSuccess,
        questionHowStandUpFromChair,
        questionWalkAmountPerDay,
        questionWalkFrequency
    }
}
