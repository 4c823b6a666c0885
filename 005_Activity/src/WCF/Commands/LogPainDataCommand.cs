/*
 * Sends one pain report to the portal. The first constructor builds a WCFPainData from raw values
 * and fills the common request items. The second takes an already-built request as it is.
 * ProcessItem passes the request to LogPainData and wraps the reply in a Result.
 */
using General.Debugging;
using OBTENEX.Portal.Contract.WCFModels;
using OBTENEX.Portal.Lib;
using System;

// ReSharper disable once CheckNamespace
namespace WCF.Commands
{
    /// <summary>
    /// Command to Log a pain amount for an exercise on the online portal
    /// </summary>
    public class LogPainDataCommand : WebCommand<WCFLogPainDataRequest, WCFPingResponse>
    {
        public LogPainDataCommand(int painLevel, string painArea, DateTime dateTimeUtc, string spokenSentence)
        {
            Request = new WCFLogPainDataRequest
            {
                PainData = new WCFPainData
                {
                    PainLevel = painLevel,
                    PainArea = painArea ?? "",           // Prevent null reference
                    DateTimeUTC = dateTimeUtc,
                    SpokenSentence = spokenSentence ?? "", // Prevent null reference
                }
            };
            SetUpRequestCommonItems(Request);
        }

        /// <summary>
        /// The request is used unchanged: neither SetUpRequestCommonItems nor APITokenUsed is
        /// touched here, so it is sent with whatever common fields the caller already set.
        /// </summary>
        public LogPainDataCommand(WCFLogPainDataRequest request)
        {
            Request = request;
        }

        protected override Result ProcessItem()
        {
            Response = Request.LogPainData();
            return new Result(Response);
        }

        public override string ToString()
        {
            // ToString reads Request.PainData, so a request passed to the second constructor needs
            // a non-null PainData before it is logged.
            return $"{Name} - PainLevel:{Request.PainData.PainLevel}, PainArea:{Request.PainData.PainArea}";
        }
    }
}
