/*
 * A month's play status: played, no activity, before start, or to come.
 */
namespace General.PlayHistory
{
    public enum MonthStanding
    {
        Played,
        NoActivity,
        BeforeStart,
        ToCome
    }
}
