using OBTENEX.Portal.Contract.WCFModels;
namespace WCF.Commands
{
    /// <summary>
    /// Command which sends a request to get the pain data for a patient, does not process response
    /// </summary>
    public class GetPainDataCommand : WebCommand<WCFRequest, WCFPainDataResponse>
    {
        public GetPainDataCommand()
        {
            Request = new WCFRequest();
            SetUpRequestCommonItems(Request);
        }

        protected override Result ProcessItem()
        {
            Response = Request.GetPainData();
            return new Result(Response);
        }

        public override string ToString()
        {
            return $"{Name} - ForUserId:{Request.ForUserId}";
        }
    }
}
