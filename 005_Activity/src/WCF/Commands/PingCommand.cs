using General.Debugging;
using OBTENEX.Portal.Contract.WCFModels;
using OBTENEX.Portal.Lib;

// ReSharper disable once CheckNamespace
namespace WCF.Commands
{
    /// <summary>
    /// Command to check the online server is available.
    /// </summary>
    public class PingCommand : WebCommand<WCFRequest, WCFResponse>
    {
        protected override Result ProcessItem()
        {
            // Ping uses the static extension and sends no request object, so Request is never set.
            Response = PortalServiceHandlerExtensions.Ping();
            return new Result(Response);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
