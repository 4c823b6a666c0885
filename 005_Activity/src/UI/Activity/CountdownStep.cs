namespace UI.Activity
{
    /// <summary>
    /// The messages of the countdown before an activity starts, shown in this order.
    /// </summary>
    public enum CountdownStep
    {
        Ready,
        Go,
    }
}
