namespace Metrics
{
    /// <summary>
    /// How a round ended; MetricManager saves a finished round always and a partial one only after
    /// enough play time.
    /// </summary>
    public enum ResultType
    {
        IsFinished,
        IsPartial,
        IsPartialAssessment,
        Incomplete,
        // A full round is a finished one: the in-game state asks for it under this name.
        IsFullRound = IsFinished
    }
}
