/*
 * Selects the ranking window: today only, or overall.
 */
namespace Activity.Pickleball.Leaderboard
{
    public enum LeaderboardPeriod
    {
        Today,
        Overall
    }
}
