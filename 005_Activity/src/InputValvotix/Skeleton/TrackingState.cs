/*
 * How reliably a joint is tracked: not tracked, inferred or tracked.
 */
namespace InputValvotix.Skeleton
{
    public enum TrackingState
    {
        NotTracked,
        Inferred,
        Tracked
    }
}
