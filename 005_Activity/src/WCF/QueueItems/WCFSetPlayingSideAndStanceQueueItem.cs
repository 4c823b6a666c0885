/*
 * Serializable WCFQueueItem subclass holding one WCFSetPlayingSideAndStanceRequest in its Request
 * field.
 */
using OBTENEX.Portal.Contract.WCFModels;
using System;
namespace WCF.QueueItems
{
    [Serializable]
    public class WCFSetPlayingSideAndStanceQueueItem : WCFQueueItem
    {
        public WCFSetPlayingSideAndStanceRequest Request;
    }
}
