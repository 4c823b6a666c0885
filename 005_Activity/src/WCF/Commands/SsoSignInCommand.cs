using General.Debugging;
using OBTENEX.Portal.Contract.WCFModels;
using OBTENEX.Portal.Lib;
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace WCF.Commands
{
    /// <summary>
    /// Command to Sign-in and existing account or create a new account via the ID provider
    /// </summary>
    public class SsoSignInCommand : WebCommand<WCFSSOLoginRequest, WCFLoginResponse>
    {
        /// <summary>
        /// Command to Sign-in and existing account or create a new account via the ID provider
        /// </summary>
        public SsoSignInCommand(LoginMode loginMode, string idToken, string nonce, string firstName, string lastName)
        {
            Request = new WCFSSOLoginRequest
            {
                LoginMode = loginMode,
                FirstName = firstName,
                LastName = lastName,
                Nonce = nonce,
                Token = idToken
            };
            SetUpRequestCommonItems(Request);
            // SSO sign-in retries at once, a single time, on failure.
            EnableImmediateRetry();
        }

        public SsoSignInCommand(WCFSSOLoginRequest request)
        {
            // The prebuilt request does not go through the common setup, so the caller must fill
            // those fields.
            Request = request;
            EnableImmediateRetry();
        }

        private void EnableImmediateRetry()
        {
            ShouldRetry = true;
            RetryImmediately = true;
            MaxImmediateRetries = 1;
        }

        protected override Result ProcessItem()
        {
            Response = Request.SsoSignIn();
            return new Result(Response);
        }

        public override string ToString()
        {
            string errorCode = Response != null ? Response.ErrorCode.ToString() : string.Empty;
            string responseCode = Response != null ? Response.ResponseCode.ToString() : string.Empty;
            return $"SsoSignInCommand | {errorCode} | {responseCode}";
        }
    }
}
