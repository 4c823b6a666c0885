namespace UI.ActivitySelection.PlayScreen
{
    /// <summary>
    /// How a challenge level button is drawn: the chosen level, a level that can be chosen, or a
    /// locked one (with the lock icon on the first locked level).
    /// </summary>
    public enum ChallengeButtonState
    {
        Unselected,
        Selected,
        Locked,
        LockedWithIcon,
    }
}
