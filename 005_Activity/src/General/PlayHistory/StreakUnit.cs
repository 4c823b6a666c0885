/*
 * Unit a play streak is counted in: days or weeks.
 */
namespace General.PlayHistory
{
    public enum StreakUnit
    {
        Days,
        Weeks
    }
}
