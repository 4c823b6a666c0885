/*
 * Saves one AI memory slot from a caller-built request and returns the portal's memory response,
 * authenticated with the request's own ApiToken.
 */
using General.Debugging;
using OBTENEX.Portal.Contract.WCFModels;
using OBTENEX.Portal.Lib;
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace WCF.Commands
{
    /// <summary>
    /// Save one memory slot.
    /// </summary>
    public class SetAIMemoryCommand : WebCommand<WCFSetAIMemoryRequest, WCFAIMemoryResponse>
    {
        public SetAIMemoryCommand(WCFSetAIMemoryRequest request)
        {
            Request = request;
            APITokenUsed = request.ApiToken;
        }

        protected override Result ProcessItem()
        {
            Response = Request.SetAIMemory();
            return new Result(Response);
        }

        public override string ToString()
        {
            // Logs the slot, the memory id and the length of Data, which is 0 when Data is null,
            // but never the memory text.
            return $"{Name} - Slot:{Request.SlotId}, MemoryId:{Request.MemoryId}, Len:{Request.Data?.Length ?? 0}";
        }
    }
}
