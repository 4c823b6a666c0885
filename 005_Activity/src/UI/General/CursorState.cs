namespace UI.General
{
    /// <summary>
    /// The look <see cref="CursorControl"/> gives the mouse cursor.
    /// </summary>
    public enum CursorState
    {
        Default,
        MouseOver,
        Hidden,
    }
}
