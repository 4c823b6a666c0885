/*
 * Posts a finished competition play session. The caller supplies a complete request and a
 * callback, the constructor fills the common items, and ProcessItem sends the request through
 * PostCompetitionPlay.
 */
using System;
using General.Debugging;
using OBTENEX.Portal.Contract.WCFModels;
using OBTENEX.Portal.Lib;

// ReSharper disable once CheckNamespace
namespace WCF.Commands
{
    /// <summary>
    /// This command happens when a Competition play is complete.
    /// </summary>
    public class PostCompetitionPlayCommand : WebCommand<WCFCompetitionPlayRequest, WCFCompetitionPlayResponse>
    {
        /// <summary>
        /// Opts this command out of WebCommand's validated-token processing, as
        /// SyrivioHeartbeatCommand also does.
        /// </summary>
        protected override bool ProcessValidatedToken => false;

        public PostCompetitionPlayCommand(WCFCompetitionPlayRequest request,
            Action<Status, WCFCompetitionPlayResponse> onComplete)
        {
            Request = request;
            SetUpRequestCommonItems(Request);
            // The caller's callback is added to OnComplete with +=, and receives a Status and the
            // competition-play response.
            OnComplete += onComplete;
        }

        protected override Result ProcessItem()
        {
            Response = Request.PostCompetitionPlay();
            return new Result(Response);
        }

        public override string ToString()
        {
            return $"Post Competition Play {Request.PlaySessionId}";
        }
    }
}
