namespace UI.ActivitySelection
{
    /// <summary>
    /// Which menu of the activity selection scene is shown.
    /// </summary>
    public enum ActivitySelectMenuState
    {
        HomeScreen,
        PlayScreen,
        MonthlyRecap,
    }
}
