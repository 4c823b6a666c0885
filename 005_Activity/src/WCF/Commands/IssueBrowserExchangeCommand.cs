using System;
using OBTENEX.Portal.Contract.WCFModels;
using UnityEngine;

namespace WCF.Commands
{
    /// <summary>
    /// Asks the portal for a one-shot token exchange token. The portal mints
    /// it from the caller's authenticated session and names exactly which
    /// area the browser will be offered, so the credential in the request
    /// must be preserved for the whole mint, including any retries.
    /// </summary>
    public class IssueBrowserExchangeCommand : WebCommand<WCFRequest, WCFBrowserExchangeResponse>
    {
        private readonly Action<string> _onToken;
        private readonly Action _onFailure;

        /// <summary>
        /// Like the other account-management commands, the token in the
        /// request is the caller's session token. WebCommand's processing
        /// treat as a rolling API token would consume the portal's sliding
        /// session while the account page is open, which is too
        /// surprising.
        /// </summary>
        protected override bool ProcessValidatedToken => false;

        public IssueBrowserExchangeCommand(Action<string> onToken, Action onFailure)
        {
            _onToken = onToken;
            _onFailure = onFailure;
            
            Request = new WCFRequest();
            SetUpRequestCommonItems(Request);

            OnComplete += ProcessResult;
        }

        protected override Result ProcessItem()
        {
            Response = Request.IssueBrowserExchange();
            return new Result(Response);
        }

        /// <summary>
        /// Never prints the token, so logs do not hold a usable credential.
        /// </summary>
        public override string ToString()
        {
            return "Issue Browser Exchange";
        }

        /// <summary>
        /// Exchange token in if one was minted, otherwise the caller's
        /// fallback. The page opens either way, a portal that refuses the
        /// mint, or is simply not there, must not cost the patient their way
        /// into the page.
        /// </summary>
        private void ProcessResult(Status status, WCFBrowserExchangeResponse response)
        {
            // Needs success at both levels and a non-empty token; anything else opens the page
            // without one.
            if (status == Status.Success && response is { Success: true } && !string.IsNullOrEmpty(response.ExchangeToken))
            {
                _onToken?.Invoke(response.ExchangeToken);
                return;
            }

            switch (status)
            {
                case Status.Success:
                    Debug.LogErrorFormat("IssueBrowserExchange - successful response but no exchange token?: {0}", response);
                    break;
                case Status.Failure:
                    var errorCode = response != null ? response.ErrorCode.ToString() : "-";
                    Debug.LogWarningFormat("IssueBrowserExchange - mint refused: {0}, opening the page without a credential", errorCode);
                    break;
                case Status.TransientFailure:
                    Debug.LogWarning("IssueBrowserExchange - portal unreachable, opening the page without a credential");
                    break;
                // Any new status value throws here, so adding a status forces this switch to be
                // updated.
                default:
                    throw new ArgumentOutOfRangeException(nameof(status), status, null);
            }

            // Fallback runs for every non-token outcome, so the caller always gets exactly one
            // callback.
            _onFailure?.Invoke();
        }
    }
}
