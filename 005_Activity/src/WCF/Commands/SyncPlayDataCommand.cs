/*
 * Command that sends the portal the play session ids already known locally, and passes returned
 * play data to the play history manager. The constructor builds the request from local results,
 * excluding test results, and subscribes ProcessResult to completion. When the server reports more
 * data, ProcessResult asks the portal service for another sync. A static list of every id received
 * in the chain stops the chain when a page repeats an id. Constructing with the default false
 * clears that list, so ids carry over only into commands built with true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using General;
using General.PlayHistory;
using OBTENEX.Portal.Contract.WCFModels;
using Jaltador.Serializable;
using UnityEngine;
using Globals = General.Globals;

namespace WCF.Commands
{
    public class SyncPlayDataCommand : WebCommand<WCFPlayDataRequest, WCFPlayDataResponse>
    {
        public SyncPlayDataCommand(bool isChainedRequest = false)
        {
            // The received-id list is static: a fresh sync starts it empty, while a chained page
            // keeps ids from earlier pages for the repeat check.
            if (!isChainedRequest)
            {
                _allReceivedIds = new List<string>();
            }

            Request = new WCFPlayDataRequest
            {
                KnownPlaySessionIds = KnownPlaySessionIds(Globals.Singleton<PlayHistoryManager>.Instance.GetResults()),
            };

            SetUpRequestCommonItems(Request);

            // Anything we need to do on response
            OnComplete += ProcessResult;
        }

        public static string[] KnownPlaySessionIds(IEnumerable<HomeResult> results)
        {
            // Drops results of type TestResult and returns the remaining ids in their original
            // order; an empty history yields an empty array.
            return results.Where(result => result.ModuleType != HomeResult.HomeResultType.TestResult).Select(result => result.Id).ToArray();
        }

        protected override Result ProcessItem()
        {
            Response = Request.SyncPlayData();

            return new Result(Response);
        }

        public override string ToString()
        {
            return Name;
        }

        private void ProcessResult(Status status, WCFPlayDataResponse response)
        {
            if (status == Status.Success && response != null && response.Success)
            {
                PlayHistoryManager playHistoryManager = Globals.Singleton<PlayHistoryManager>.Instance;

                playHistoryManager.OnRemoteData(response.Data);

                List<string> thisResultIds = response.Data.Select(result => result.PlaySessionId).ToList();

                if (response.HasMoreData)
                {
                    // Example: page one returns a,b with more data, so the list becomes a,b; if
                    // page two returns b,c with more data, b is already known, so the chain stops
                    // here without recording c.
                    if (thisResultIds.Intersect(_allReceivedIds).Any())
                    {
                        Debug.LogError("SyncPlayData returned the same result id twice. Something is wrong, not syncing again to avoid an infinite loop.");
                        return;
                    }
                    else
                    {
                        PortalService portalService = Globals.Singleton<PortalService>.Instance;
                        portalService.SyncPlayData(true);
                    }
                }

                // Recorded after the next sync is requested; a repeated page returns above and
                // leaves the list unchanged.
                _allReceivedIds.AddRange(thisResultIds);
            }
            else
            {
                switch (status)
                {
                    case Status.Success:
                        Debug.LogErrorFormat("SyncPlayData - successful response but invalid response?: {0}", response);
                        break;
                    case Status.Failure:
                        string errorCode = response != null ? response.ErrorCode.ToString() : "-";
                        Debug.LogErrorFormat("SyncPlayData - error: {0}", errorCode);
                        break;
                    case Status.TransientFailure:
                        Debug.LogWarning("SyncPlayData - transient failure, will retry");
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("status", status, null);
                }
            }
        }

        private static List<string> _allReceivedIds = new List<string>();
    }
}
