/*
 * Sends an asynchronous SSO sign-in for a login mode and nonce, passing the command's cancellation
 * token into the call so it can be cancelled. A response saying the async token was not found is
 * reported as a transient failure.
 */
using OBTENEX.Portal.Contract.WCFModels;
using OBTENEX.Portal.Lib;
namespace WCF.Commands
{
    public class AsyncSsoLoginCommand : WebCommand<WCFSSOLoginRequest, WCFLoginResponse>
    {
        public AsyncSsoLoginCommand(LoginMode loginMode, string nonce)
        {
            // Token is explicitly null here; the request carries only the login mode and nonce.
            Request = new WCFSSOLoginRequest()
            {
                LoginMode = loginMode,
                Nonce = nonce,
                Token = null
            };
            
            SetUpRequestCommonItems(Request);

            ShouldRetry = true;
            RetryImmediately = true;
            MaxImmediateRetries = 2;
        }

        protected override Result ProcessItem()
        {
            Response = Request.AsyncSsoSignIn(CancellationTokenSource.Token);
            var result = new Result(Response);
            
            // For AsyncTokenNotFound, the status the Result constructor chose is replaced with
            // TransientFailure.
            if (Response.ResponseCode == LoginResponseCodes.AsyncTokenNotFound)
            {
                result.Status = Status.TransientFailure;
            }

            return result;
        }

        public override string ToString()
        {
            var responseError = Response != null ? Response.ErrorCode.ToString() : string.Empty;
            var responseCode = Response != null ? Response.ResponseCode.ToString() : string.Empty;
            
            return "AsyncSsoLoginCommand | " + responseError + " | " + responseCode;
        }
    }
}
