/*
 * Grouping unit for play history: day, month or year.
 */
namespace General.PlayHistory
{
    public enum PlayBucketSize
    {
        Day,
        Month,
        Year
    }
}
