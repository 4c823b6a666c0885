/*
 * Serializable WCFQueueItem subclass holding one WCFSetAIFeaturePreferenceRequest in its public
 * Request field.
 */
using OBTENEX.Portal.Contract.WCFModels;
using System;
namespace WCF.QueueItems
{
    [Serializable]
    public class WCFSetAIFeaturePreferenceQueueItem : WCFQueueItem
    {
        public WCFSetAIFeaturePreferenceRequest Request;
    }
}
