/*
 * Queue record for a terms-of-use acceptance, carrying the request.
 */
using System;
using OBTENEX.Portal.Contract.WCFModels;

namespace WCF.QueueItems
{
    [Serializable]
    public class WCFAcceptTermsOfUseQueueItem : WCFQueueItem
    {
        public WCFRequest Request;
    }
}
