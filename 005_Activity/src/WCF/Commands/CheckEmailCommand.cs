/*
 * Asks the portal to validate an email address and returns the WCFCheckEmailResponse unchanged in
 * a Result. ToString reports the email, the error code and any validation errors.
 */
using OBTENEX.Portal.Contract.WCFModels;
using OBTENEX.Portal.Lib;
namespace WCF.Commands
{
    /// <summary>
    /// Command which sends a request to validate an email, does not process response
    /// </summary>
    public class CheckEmailCommand : WebCommand<WCFCheckEmailRequest, WCFCheckEmailResponse>
    {
        public CheckEmailCommand(string email)
        {
            Request = new WCFCheckEmailRequest
            {
                Email = email
            };
            
            SetUpRequestCommonItems(Request);
        }

        protected override Result ProcessItem()
        {
            Response = Request.CheckEmail();
            return new Result(Response);
        }

        public override string ToString()
        {
            var responseError = Response != null ? Response.ErrorCode.ToString() : string.Empty;
            // Response?.ValidationErrors passes null to the formatter when no response is set. The
            // formatted text is appended straight after the error code, with no separator added
            // here.
            var resultStr = ValidationErrorLogFormatter.Format(("Email", Response?.ValidationErrors));

            return $"CheckEmail {Request.Email} | {responseError}{resultStr}";
        }
    }
}
