using OBTENEX.Portal.Contract.WCFModels;
namespace WCF.Commands
{
    /// <summary>
    /// Command which sends a request to get the list of AI Memories for a patient, does not process response
    /// </summary>
    public class GetAIMemoriesCommand : WebCommand<WCFRequest, WCFAIMemoryListResponse>
    {
        public GetAIMemoriesCommand()
        {
            Request = new WCFRequest();
            SetUpRequestCommonItems(Request);
        }

        protected override Result ProcessItem()
        {
            Response = Request.GetAIMemories();
            return new Result(Response);
        }

        public override string ToString()
        {
            return $"{Name} - ForUserId:{Request.ForUserId}";
        }
    }
}
