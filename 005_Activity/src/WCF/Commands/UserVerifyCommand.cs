/*
 * Command that sends an SSO code to the portal for user verification and stores the response,
 * whose error code and user match flag then appear in its log text.
 */
using OBTENEX.Portal.Contract.WCFModels;

namespace WCF.Commands
{
    public class UserVerifyCommand : WebCommand<WCFSSOUserVerifyRequest, WCFSSOUserVerifyResponse>
    {
        public UserVerifyCommand(string code)
        {
            base.Request = new WCFSSOUserVerifyRequest
            {
                SSOToken = code
            };

            SetUpRequestCommonItems(base.Request);
        }

        protected override Result ProcessItem()
        {
            Response = Request.UserVerify();

            return new Result(Response);
        }

        public override string ToString()
        {
            // Null until ProcessItem stores a response, as when exception logging calls this after
            // a failed request.
            if (Response == null)
            {
                return GetType().Name;
            }

            return $"{GetType().Name} | {Response.ErrorCode} | MatchesUser:{Response.MatchesUser}";
        }
    }
}
