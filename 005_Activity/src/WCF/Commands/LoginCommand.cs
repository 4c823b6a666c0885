/*
 * Exchanges an email or username and a password for a portal login response. ProcessItem calls
 * Login, logs the outcome and picks the Result. ToString reports the identifier with the error and
 * response codes, leaving out the password.
 */
using General.Debugging;
using OBTENEX.Portal.Contract.WCFModels;
using OBTENEX.Portal.Lib;
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace WCF.Commands
{
    /// <summary>
    /// Command to get an auth token from the online patient portal.
    /// </summary>
    public class LoginCommand : WebCommand<WCFLoginRequest, WCFLoginResponse>
    {
        public LoginCommand(string email, string password)
        {
            Request = new WCFLoginRequest
            {
                UsernameOrEmail = email,
                Password = password
            };
            SetUpRequestCommonItems(Request);
        }

        protected override Result ProcessItem()
        {
            Response = Request.Login();

            // A refused login whose code is anything other than LoginResponseCodes.Error still
            // returns Status.Success, so callers must read Response.ResponseCode to tell a refused
            // login from a granted one. A successful reply, or one coded Error, passes Response
            // into the Result instead.
            if (Response is {Success: true})
            {
                Debug.LogFormat("Login Success {0}", Request.UsernameOrEmail);
            }
            else if (Response != null && Response.ResponseCode != LoginResponseCodes.Error)
            {
                Debug.LogFormat("Login failed: {0}", Response.ResponseCode);
                return new Result(Status.Success);
            }
            else
            {
                Debug.LogFormat("Login command failed: {0}", Response.ErrorCode);
            }

            return new Result(Response);
            
        }

        public override string ToString()
        {
            // When Response is null, before the command has run, both code fields are empty
            // strings.
            var errorCode = Response != null ? Response.ErrorCode.ToString() : string.Empty;
            var responseCode = Response != null ? Response.ResponseCode.ToString() : string.Empty;
            return $"Login {Request.UsernameOrEmail} | {errorCode} | {responseCode}";
        }
    }
}
