using General.Debugging;
using OBTENEX.Portal.Contract.WCFModels;
using OBTENEX.Portal.Lib;

// ReSharper disable once CheckNamespace
namespace WCF.Commands
{
    /// <summary>
    /// Command to fetch the users most recent save data.
    /// </summary>
    public class LoadUserDataCommand : WebCommand<WCFRequest, WCFUserDataResponse>
    {
        public LoadUserDataCommand()
        {
            Request = new WCFRequest();
            // Fills the shared request fields before the command is queued, so the request carries
            // the current session details when it is sent.
            SetUpRequestCommonItems(Request);
        }

        protected override Result ProcessItem()
        {
            // The response is stored on the command as well as wrapped in the result, so ToString
            // and listeners can read it later.
            Response = Request.LoadUserData();
            return new Result(Response);
        }

        public override string ToString()
        {
            return GetType().Name;
        }
    }
}
