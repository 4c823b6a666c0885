/*
 * Progress of a save sync: started, succeeded or failed.
 */
namespace General.Save
{
    public enum SyncStatus
    {
        Started,
        Succeeded,
        Failed
    }
}
