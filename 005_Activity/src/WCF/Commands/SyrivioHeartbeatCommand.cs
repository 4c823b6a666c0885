/*
 * Notifies the server of client activity through SyrivioHeartbeat. The request is empty apart from
 * the common items, and only the class name is logged.
 */
using General.Debugging;
using OBTENEX.Portal.Contract.WCFModels;
using OBTENEX.Portal.Lib;

// ReSharper disable once CheckNamespace
namespace WCF.Commands
{
    /// <summary>
    /// Command to notify the server of client activity.
    /// </summary>
    public class SyrivioHeartbeatCommand : WebCommand<WCFRequest, WCFPingResponse>
    {
        /// <summary>
        /// Like PostCompetitionPlayCommand, this command skips WebCommand's validated-token
        /// processing.
        /// </summary>
        protected override bool ProcessValidatedToken => false;

        public SyrivioHeartbeatCommand()
        {
            Request = new WCFRequest();
            SetUpRequestCommonItems(Request);
        }

        protected override Result ProcessItem()
        {
            Response = Request.SyrivioHeartbeat();
            return new Result(Response);
        }

        public override string ToString()
        {
            return GetType().Name;
        }
    }
}
