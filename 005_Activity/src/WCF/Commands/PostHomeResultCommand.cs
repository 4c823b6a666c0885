using General.Debugging;
using OBTENEX.Portal.Contract.WCFModels;
using OBTENEX.Portal.Lib;
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace WCF.Commands
{
    /// <summary>
    /// Command to send Home Edition result an exercise on the online portal
    /// </summary>
    public class PostHomeResultCommand : WebCommand<WCFHomeResult, WCFPingResponse>
    {
        public PostHomeResultCommand(WCFHomeResult request)
        {
            Request = request;
            // The request is supplied already filled in, so only its API token is copied to
            // APITokenUsed. Common items are not set up again.
            APITokenUsed = request.ApiToken;
        }

        protected override Result ProcessItem()
        {
            Response = Request.PostHomeResults();
            return new Result(Response);
        }

        public override string ToString()
        {
            // The whole request is written out as XML for logs. The sensitive serializer is used
            // because the request carries the API token.
            var requestAsXmlString = DebugUtils.GetSerializableClassAsXml_sensitive(Request);
            return $"{Name} - Xml:{System.Environment.NewLine}{requestAsXmlString}";
        }
    }
}
