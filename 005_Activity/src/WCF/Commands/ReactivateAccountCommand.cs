using General.Debugging;
using OBTENEX.Portal.Contract.WCFModels;
using OBTENEX.Portal.Lib;

// ReSharper disable once CheckNamespace
namespace WCF.Commands
{
    /// <summary>
    /// Command to reactivate an account.
    /// </summary>
    public class ReactivateAccountCommand : WebCommand<WCFRequest, WCFPingResponse>
    {
        /// <summary>
        /// This command kicks off a request to reactivate an account for a patient
        /// </summary>
        /// <param name="patientUserId">The ID of the user of the patient profile that is currently logged in</param>
        public ReactivateAccountCommand(int patientUserId)
        {
            // The patient ID is set both as ForUserId and as the user passed to the common setup,
            // so the request targets that patient.
            Request = new WCFRequest
            {
                ForUserId = patientUserId
            };
            SetUpRequestCommonItems(Request, patientUserId);
        }

        protected override Result ProcessItem()
        {
            Response = Request.ReactivateAccount();
            return new Result(Response);
        }

        public override string ToString()

        {
            var errorCode = Response != null ? Response.ErrorCode.ToString() : string.Empty;
            return $"{GetType().Name} | {Request.ForUserId} | {errorCode}";
        }
    }
}
