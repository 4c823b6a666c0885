/*
 * Serializable WCFQueueItem subclass holding one WCFSetAIMemoryRequest in Request.
 */
using OBTENEX.Portal.Contract.WCFModels;
using System;
namespace WCF.QueueItems
{
    [Serializable]
    public class WCFSetAIMemoryQueueItem : WCFQueueItem
    {
        public WCFSetAIMemoryRequest Request;
    }
}
