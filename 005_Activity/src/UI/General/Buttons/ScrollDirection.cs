namespace UI.General.Buttons
{
    /// <summary>
    /// Which way a scroll bar button moves its bar.
    /// </summary>
    public enum ScrollDirection
    {
        Up,
        Down,
    }
}
