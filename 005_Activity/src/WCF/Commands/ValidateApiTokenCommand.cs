/*
 * Command that asks the portal to validate the current API token and, on a successful response,
 * hands the result to AppSettings. Failures are only logged: at error level for invalid or failed
 * responses and at warning level for transient failures.
 */
using System;
using General;
using OBTENEX.Portal.Contract.WCFModels;
using UnityEngine;
using Globals = General.Globals;

namespace WCF.Commands
{
    public class ValidateApiTokenCommand : WebCommand<WCFRequest, WCFPingResponse>
    {
        public ValidateApiTokenCommand()
        {
            Request = new WCFRequest();

            SetUpRequestCommonItems(Request);

            // Anything we need to do on response
            OnComplete += ProcessResult;
        }

        protected override Result ProcessItem()
        {
            Response = Request.ValidateToken();

            return new Result(Response);
        }

        public override string ToString()
        {
            return "Validate Api Token";
        }

        private void ProcessResult(Status status, WCFPingResponse response)
        {
            if (status == Status.Success && response != null && response.Success)
            {
                // Invoked through OnComplete from the base class's main-thread completion, which
                // returns before reaching OnComplete when the playing user changed since the
                // request was built.
                Globals.Singleton<AppSettings>.Instance.ProcessValidatedToken(response, false);
            }
            else
            {
                switch (status)
                {
                    case Status.Success:
                        Debug.LogErrorFormat("ValidateApiToken - successful response but invalid response?: {0}", response);
                        break;
                    case Status.Failure:
                        // A failure without a response logs "-" as the error code.
                        string errorCode = response != null ? response.ErrorCode.ToString() : "-";
                        Debug.LogErrorFormat("ValidateApiToken - Token Validation error: {0}", errorCode);
                        break;
                    case Status.TransientFailure:
                        Debug.LogWarning("ValidateApiToken - transient failure, will retry");
                        break;
                    default:
                        // Reached only for a Status value outside the three handled here.
                        throw new ArgumentOutOfRangeException("status", status, null);
                }
            }
        }
    }
}
