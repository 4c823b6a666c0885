using OBTENEX.Portal.Contract.WCFModels;
namespace WCF.Commands
{
    /// <summary>
    /// If your account is managed by an organisation, Deactivate removes your access to that organisation.
    /// If your account is managed through an independent access code, Deactivate removes your access to that independent account.
    /// </summary>
    public class DeactivateAccountCommand : WebCommand<WCFRequest, WCFPingResponse>
    {
        public DeactivateAccountCommand(int patientUserId)
        {
            Request = new WCFRequest
            {
                ForUserId = patientUserId
            };
            // Acts for the given patient, not the caller, so the id is passed to the common setup
            // too.
            SetUpRequestCommonItems(Request, patientUserId);
        }

        protected override Result ProcessItem()
        {
            Response = Request.DeactivateAccount();
            return new Result(Response);
        }

        public override string ToString()
        {
            var responseError = Response != null ? Response.ErrorCode.ToString() : string.Empty;
            
            return $"{GetType().Name} | {Request.ForUserId} | {responseError}";
        }   
    }
}
