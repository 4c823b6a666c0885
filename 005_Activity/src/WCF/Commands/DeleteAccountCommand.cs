using OBTENEX.Portal.Contract.WCFModels;
namespace WCF.Commands
{
    /// <summary>
    /// This will cancel Independent Access on all Independent Access codes associated with the Client's email address, all user data.
    /// Please note this is a permanent action, and will remove everything about the logged in user from our database. If you wish to create a new account the Client's email address will need to be a new address that has not been used before.
    /// Best practice with WS5Portal is to use Deactivate instead and this option should generally be reserved for removal of test accounts
    /// </summary>
    public class DeleteAccountCommand : WebCommand<WCFRequest, WCFPingResponse>
    {
        public DeleteAccountCommand(int patientUserId)
        {
            Request = new WCFRequest
            {
                ForUserId = patientUserId
            };
            // Permanent removal, so the target id is set both in the request and in the common
            // setup.
            SetUpRequestCommonItems(Request, patientUserId);
        }

        protected override Result ProcessItem()
        {
            Response = Request.DeleteAccount();
            return new Result(Response);
        }

        public override string ToString()
        {
            var responseError = Response != null ? Response.ErrorCode.ToString() : string.Empty;
            
            return $"{GetType().Name} | {Request.ForUserId} | {responseError}";
        }   
    }
}
