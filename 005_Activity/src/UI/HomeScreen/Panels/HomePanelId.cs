namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// The home screen's panels, in dock order: a later panel sits further right in the dock.
    /// </summary>
    public enum HomePanelId
    {
        Activity,
        Mountain,
        Core,
        Legs,
        Arms,
        Cognitive,
    }

    /// <summary>
    /// A page opened inside a panel; <see cref="None"/> is the panel itself.
    /// </summary>
    public enum HomeSubPageId
    {
        None,
        ActivityExerciseHistory,
        ActivityCalendar,
        BadgeStats,
    }
}
