using OBTENEX.Portal.Contract.WCFModels;
namespace WCF.Commands
{
    /// <summary>
    /// Deactivating Independent Access will log you out of the current Independent Access account and delete all Independent Access data.
    /// This option is only visible for independent account logged in users.
    /// </summary>
    public class DeactivateIndependentAccessCommand : WebCommand<WCFRequest, WCFPingResponse>
    {
        public DeactivateIndependentAccessCommand(int patientUserId)
        {
            // ForUserId is not set in the initializer here; only the common setup receives the
            // patient id.
            Request = new WCFRequest();
            SetUpRequestCommonItems(Request, patientUserId);
        }

        protected override Result ProcessItem()
        {
            Response = Request.DeactivateIndependentAccess();
            return new Result(Response);
        }

        public override string ToString()
        {
            var responseError = Response != null ? Response.ErrorCode.ToString() : string.Empty;
            
            return $"{GetType().Name} | {Request.ForUserId} | {responseError}";
        }   
    }
}
