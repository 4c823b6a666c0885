namespace UI.HomeScreen.Panels
{
    /// <summary>The beats the Activity tile can tell.</summary>
    public enum ActivityStoryType
    {
        NothingYet,
        JustGettingStarted,
        DaysActive,
        DayAdded,
        PlayedToday,
        RunPrompt,
        WeekStarted,
        DayAhead,
        LastPush,
        LastDay,
        MonthDays,
        ActivitySessions,
    }

    /// <summary>The beats a badge (Movement) tile can tell.</summary>
    public enum BadgeStoryType
    {
        Climbing,
        Halfway,
        BadgeEarned,
        MaxLevel,
        MinutesThisMonth,
        AboveAverage,
        Neglected,
        MovementMilestone,
        MovementNews,
    }

    /// <summary>The beats the Mountain tile can tell.</summary>
    public enum MountainStoryType
    {
        NextMilestone,
        ClimbBegins,
        CampReached,
        AllPeaksClimbed,
    }

    /// <summary>What a piece of <see cref="MovementNews"/> is about.</summary>
    public enum MovementNewsType
    {
        MonthSoFar,
        BestDay,
        AboveAverage,
        AboveAverageBy,
        AverageUp,
        MonthRecord,
    }

    /// <summary>
    /// How much a plain Activity beat stands out; its value is part of <see cref="ActivityStoryScore.Total"/>.
    /// </summary>
    public enum ActivitySalience
    {
        PlainCount = 10,
    }

    /// <summary>
    /// The time a plain Activity beat speaks of; its value is part of <see cref="ActivityStoryScore.Total"/>.
    /// </summary>
    public enum ActivityWindow
    {
        None = 0,
        ThisWeek = 5,
    }
}
