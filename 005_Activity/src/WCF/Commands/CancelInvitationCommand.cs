/*
 * Cancels an invitation for the given patient. The patient id is set as the request's ForUserId
 * and also passed to SetUpRequestCommonItems. ToString logs the type name, that id and any error
 * code.
 */
using OBTENEX.Portal.Contract.WCFModels;
namespace WCF.Commands
{
    public class CancelInvitationCommand : WebCommand<WCFRequest, WCFPingResponse>
    {
        public CancelInvitationCommand(int patientUserId)
        {
            Request = new WCFRequest
            {
                ForUserId = patientUserId
            };
            SetUpRequestCommonItems(Request, patientUserId);
        }

        protected override Result ProcessItem()
        {
            Response = Request.CancelInvitation();
            return new Result(Response);
        }

        public override string ToString()
        {
            var responseError = Response != null ? Response.ErrorCode.ToString() : string.Empty;
            
            return $"{GetType().Name} | {Request.ForUserId} | {responseError}";
        }
    }
}
