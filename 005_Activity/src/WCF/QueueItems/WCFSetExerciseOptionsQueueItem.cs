/*
 * Serializable WCFQueueItem subclass holding one WCFSetExerciseOptionsRequest in Request.
 */
using OBTENEX.Portal.Contract.WCFModels;
using System;
namespace WCF.QueueItems
{
    [Serializable]
    public class WCFSetExerciseOptionsQueueItem : WCFQueueItem
    {
        public WCFSetExerciseOptionsRequest Request;
    }
}
