namespace AIAgent
{
    /// <summary>
    /// Ids of the manager's turn and speech trackers: each new task takes the next number, and
    /// None means no task is active.
    /// </summary>
    internal static class ActiveTaskType
    {
        public const int None = 0;
    }
}
