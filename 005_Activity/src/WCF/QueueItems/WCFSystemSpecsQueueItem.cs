using OBTENEX.Portal.Contract.WCFModels;
using System;
namespace WCF.QueueItems
{
    /// <summary>
    /// Queueitem which stores system info
    /// </summary>
    [Serializable]
    public class WCFSystemSpecsQueueItem : WCFQueueItem
    {
        /// <summary>
        /// Serializable snapshot of the device's system details, held until upload.
        /// </summary>
        public WCFSystemSpecs SystemSpecs;
    }
}
