using OBTENEX.Portal.Contract.WCFModels;
using System;
namespace WCF.Commands
{
    /// <summary>
    /// Command which sends a request to get the TelmeVia Master Prompt Guidelines, does not process response
    /// </summary>
    public class GetTelmeViaMasterPromptCommand : WebCommand<WCFRequest, WCFTelmeViaMasterPromptResponse>
    {
        public GetTelmeViaMasterPromptCommand(bool skipAuth = false)
        {
            Request = new WCFRequest();
            SetUpRequestCommonItems(Request);

            // Clearing the token makes this request go without authentication, for use before
            // sign-in.
            if (skipAuth)
            {
                Request.ApiToken = String.Empty;
            }
        }

        protected override Result ProcessItem()
        {
            Response = Request.GetTelmeViaMasterPrompt();
            return new Result(Response);
        }

        public override string ToString()
        {
            return $"{Name} - ForUserId:{Request.ForUserId}";
        }
    }
}
