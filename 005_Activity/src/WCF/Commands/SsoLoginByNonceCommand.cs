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
    public class SsoLoginByNonceCommand : WebCommand<WCFSSOLoginRequest, WCFLoginResponse>
    {
        /// <summary>
        /// Command to Sign-in and existing account or create a new account via the ID provider
        /// </summary>
        public SsoLoginByNonceCommand(LoginMode loginMode, string nonce)
        {
            Request = new WCFSSOLoginRequest
            {
                LoginMode = loginMode,
                Nonce = nonce,
            };
            // The nonce alone identifies the SSO session here. No ID token or name is sent.
            SetUpRequestCommonItems(Request);
        }

        protected override Result ProcessItem()
        {
            Response = Request.SsoLoginByNonce();
            return new Result(Response);
        }

        public override string ToString()
        {
            string errorCode = Response != null ? Response.ErrorCode.ToString() : string.Empty;
            string responseCode = Response != null ? Response.ResponseCode.ToString() : string.Empty;
            return $"{Name} | {errorCode} | {responseCode}";
        }
    }
}
