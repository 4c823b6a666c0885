/*
 * Wraps the portal's accept-terms-of-use call as a WebCommand: the request carries no extra
 * fields, and the WCFPingResponse is handed back as the command's Result.
 */
using OBTENEX.Portal.Contract.WCFModels;
namespace WCF.Commands
{
    /// <summary>
    /// Sends a request to accept the terms of use
    /// </summary>
    public class AcceptTermsOfUseCommand : WebCommand<WCFRequest, WCFPingResponse>
    {
        public AcceptTermsOfUseCommand()
        {
            Request = new WCFRequest();
            SetUpRequestCommonItems(Request);
        }

        /// <summary>
        /// Takes a request the caller has already built and does not call SetUpRequestCommonItems.
        /// It only copies the request's ApiToken into APITokenUsed.
        /// </summary>
        public AcceptTermsOfUseCommand(WCFRequest request)
        {
            Request = request;
            APITokenUsed = request.ApiToken;
        }

        protected override Result ProcessItem()
        {
            Response = Request.AcceptTermsOfUse();
            return new Result(Response);
        }

        public override string ToString()
        {
            return $"AcceptTermsOfUseCommand";
        }   
    }
}
