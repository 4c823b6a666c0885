/*
 * Turns a server WCFResponse, or a bare status, into a Status plus error code and message for
 * callers. A null response becomes a logged Failure with error code ERROR. Otherwise the
 * response's Success flag wins, MAINTENANCE maps to TransientFailure, and every other code, listed
 * or not, maps to Failure.
 */
using OBTENEX.Portal.Contract.WCFModels;
using UnityEngine;

namespace WCF
{
    public class Result
    {
        /// <summary>
        /// With no arguments the result starts as a Failure with an empty message and error code
        /// NONE.
        /// </summary>
        public Result():this(Status.Failure)
        {
        }

        public Result(Status status)
        {
            Status = status;
            Message = string.Empty;
            ErrorCode = WCFResponse.ErrorCodes.NONE;
        }

        public Result(WCFResponse response)
        {
            if(response == null)
            {
                Debug.LogError("Null WCFResponse");
                Status = Status.Failure;
                Message = string.Empty;
                ErrorCode = WCFResponse.ErrorCodes.ERROR;
                return;
            }

            Message = response.Message;
            ErrorCode = response.ErrorCode;
            // Message and ErrorCode are copied as they are, even when the response reports
            // success.
            Status = GetStatus(response);
        }

        private static Status GetStatus(WCFResponse response)
        {
            // A successful response counts as Success whatever its ErrorCode says.
            if (response.Success)
                return Status.Success;

            switch (response.ErrorCode)
            {
                case WCFResponse.ErrorCodes.MAINTENANCE:
                    return Status.TransientFailure;
                case WCFResponse.ErrorCodes.NONE:
                case WCFResponse.ErrorCodes.ERROR:
                case WCFResponse.ErrorCodes.AUTHENTICATION:
                case WCFResponse.ErrorCodes.PAYMENT_REQUIRED:
                case WCFResponse.ErrorCodes.ALREADY_UPDATED:
                case WCFResponse.ErrorCodes.NOT_FOUND:
                case WCFResponse.ErrorCodes.ONLY_ONE_STATUS_OVERRIDE_POSSIBLE:
                case WCFResponse.ErrorCodes.PATIENT_ACCOUNT_STATUS_UPDATED:
                    return Status.Failure;
                default:
                    // Unknown codes are logged but still map to Failure, not TransientFailure.
                    Debug.LogWarningFormat(
                        "Unhandled WCFResponse.ErrorCode: {0}; defaulting to Status.Failure", 
                        response.ErrorCode);
                    return Status.Failure;
            }
        }

        public OBTENEX.Portal.Contract.WCFModels.WCFResponse.ErrorCodes ErrorCode { get; private set; }

        /// <summary>
        /// Unlike ErrorCode and Message, Status has a public setter, so callers can change it after
        /// construction.
        /// </summary>
        public Status Status { get; set; }

        public string Message { get; private set; }

        /// <summary>
        /// Example: a null response prints as [Failure | ERROR | ].
        /// </summary>
        public override string ToString()
        {
            return string.Format("[{0} | {1} | {2}]", Status, ErrorCode, Message);
        }
    }
}
