/*
 * Filter outcome for a debug message: send, send flagged as duplicate, or suppress.
 */
namespace General.Debugging
{
    public enum FilterVerdict
    {
        Send,
        SendWithDupWarning,
        Suppress
    }
}
