namespace UI.HomeScreen.Panels
{
    /// <summary>Which figure an Activity tile stat shows.</summary>
    public enum ActivityStatKind
    {
        ThisWeek,
        ThisMonth,
        Lifetime,
        Streak,
    }

    /// <summary>Which figure a calendar stat shows.</summary>
    public enum CalendarStatKind
    {
        ActiveDays,
        TotalTime,
        TypicalSession,
        BestSpan,
    }

    /// <summary>The span a badge statistics graph covers.</summary>
    public enum BadgeStatRange
    {
        Month,
        Year,
        AllTime,
    }

    /// <summary>What a badge statistics graph measures: time played, or one movement's count.</summary>
    public enum BadgeStatMeasure
    {
        Time,
        Movement,
    }
}
