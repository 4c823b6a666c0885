/*
 * Debug span of play history: today, week, month or year.
 */
namespace General.PlayHistory
{
    public enum DebugPlaySpan
    {
        Today,
        Week,
        Month,
        Year
    }
}
