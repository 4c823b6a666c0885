/*
 * Sends a prepared AI feature preference request through SetAIFeaturePreference, using the token
 * already inside the request.
 */
using General.Debugging;
using OBTENEX.Portal.Contract.WCFModels;
using OBTENEX.Portal.Lib;
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace WCF.Commands
{
    public class SetAIFeaturePreferenceCommand : WebCommand<WCFSetAIFeaturePreferenceRequest, WCFPingResponse>
    {
        public SetAIFeaturePreferenceCommand(WCFSetAIFeaturePreferenceRequest request)
        {
            Request = request;
            // APITokenUsed is taken from the request rather than set by SetUpRequestCommonItems,
            // so callers must set ApiToken before constructing.
            APITokenUsed = request.ApiToken;
        }

        protected override Result ProcessItem()
        {
            Response = Request.SetAIFeaturePreference();
            return new Result(Response);
        }

        public override string ToString()
        {
            var requestAsXmlString = DebugUtils.GetSerializableClassAsXml_sensitive(Request);
            // Logs the name, a line break and the request as XML.
            return Name + ":" + System.Environment.NewLine + requestAsXmlString;
        }
    }
}
