/*
 * Queue record carrying one WCFLogPainDataRequest plus the base fields.
 */
using System;
using OBTENEX.Portal.Contract.WCFModels;

namespace WCF.QueueItems
{
    [Serializable]
    public class WCFLogPainDataQueueItem : WCFQueueItem
    {
        public WCFLogPainDataRequest Request;
    }
}
