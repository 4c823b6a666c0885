using System;
using OBTENEX.Portal.Contract.WCFModels;
namespace WCF.Commands
{
    /// <summary>
    /// Command which sends a request to get the snapshot of the competition(if any), does not process response
    /// </summary>
    public class GetCompetitionSnapshotCommand : WebCommand<WCFRequest, WCFCompetitionSnapshotResponse>
    {
        public GetCompetitionSnapshotCommand(Action<Status, WCFCompetitionSnapshotResponse> onComplete)
        {
            Request = new WCFRequest();
            SetUpRequestCommonItems(Request);
            // Caller is notified through OnComplete, since the response is not processed here.
            OnComplete += onComplete;
        }
        
        /// <summary>
        /// Turned off so this request does not handle the token the way the other commands do.
        /// </summary>
        protected override bool ProcessValidatedToken { get { return false; } }

        protected override Result ProcessItem()
        {
            Response = Request.GetCompetitionSnapshot();
            return new Result(Response);
        }

        public override string ToString()
        {
            return $"Get Competition Snapshot";
        }
    }
}
