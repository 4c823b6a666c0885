namespace WCF
{
    /// <summary>
    /// How a portal command ended: TransientFailure is worth a retry (offline, timeout,
    /// maintenance), Failure is not.
    /// </summary>
    public enum Status
    {
        Success,
        Failure,
        TransientFailure
    }
}
