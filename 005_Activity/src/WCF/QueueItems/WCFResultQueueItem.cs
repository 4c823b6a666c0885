/*
 * Serializable WCFQueueItem subclass that adds one public WCFHomeResult field.
 */
using OBTENEX.Portal.Contract.WCFModels;
using System;
namespace WCF.QueueItems
{
    [Serializable]
    public class WCFResultQueueItem : WCFQueueItem
    {
        public WCFHomeResult Result;
    }
}
