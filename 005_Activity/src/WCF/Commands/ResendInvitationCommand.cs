using General.Debugging;
using OBTENEX.Portal.Contract.WCFModels;
using OBTENEX.Portal.Lib;

// ReSharper disable once CheckNamespace
namespace WCF.Commands
{
    /// <summary>
    /// Command to send an invitation again to a patient profile.
    /// </summary>
    public class ResendInvitationCommand : WebCommand<WCFResendInvitationRequest, WCFPingResponse>
    {
        /// <summary>
        /// This command kicks off a request for the account owner patient to resend an invitation to another profile
        /// </summary>
        /// <param name="patientUserId">The ID of the user of the patient profile that is currently logged in</param>
        public ResendInvitationCommand(int patientUserId)
        {
            Request = new WCFResendInvitationRequest
            {
                ForUserId = patientUserId
            };
            // The request is built for the given patient ID rather than the default user in the
            // common setup.
            SetUpRequestCommonItems(Request, patientUserId);
        }

        protected override Result ProcessItem()
        {
            Response = Request.ResendInvitation();
            return new Result(Response);
        }

        public override string ToString()
        {
            string errorCode = Response != null ? Response.ErrorCode.ToString() : string.Empty;
            // ErrorCode is empty before a response arrives, so the log can be written before the
            // command has run.
            return $"{GetType().Name} | {Request.ForUserId} | {errorCode}";
        }
    }
}
