using OBTENEX.Portal.Contract.WCFModels;
namespace WCF.Commands
{
    /// <summary>
    /// Command which sends a request to get the list of valid timezones, does not process response
    /// </summary>
    public class GetTimeZoneListCommand : WebCommand<WCFRequest, WCFTimeZoneResponse>
    {
        public GetTimeZoneListCommand()
        {
            Request = new WCFRequest();
            SetUpRequestCommonItems(Request);
        }

        protected override Result ProcessItem()
        {
            Response = Request.GetTimeZoneList();
            return new Result(Response);
        }

        public override string ToString()
        {
            var responseError = Response != null ? Response.ErrorCode.ToString() : string.Empty;
            
            return $"{GetType().Name} | {Request.ForUserId} | {responseError}";
        }   
    }
}
