using OBTENEX.Portal.Contract.WCFModels;
using System;
namespace WCF.QueueItems
{
    /// <summary>
    /// Queueitem which stores a time session to be sent to the server
    /// </summary>
    [Serializable]
    public class WCFTimeSessionQueueItem : WCFQueueItem
    {
        /// <summary>
        /// Serializable time session, held in the upload queue until it reaches the server.
        /// </summary>
        public WCFTimeSession TimeSession;
    }
}
