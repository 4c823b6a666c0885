/*
 * Base queue record: user id, defaulting to -1, and the time queued.
 */
using System;

namespace WCF.QueueItems
{
    [Serializable]
    public class WCFQueueItem
    {
        public int LoggedInUserId = -1;
        public DateTime QueuedTime;
    }
}
