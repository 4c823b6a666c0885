/*
 * Sends a prepared time session to the portal through PostTimeSession and wraps the reply in a
 * Result.
 */
using General.Debugging;
using OBTENEX.Portal.Contract.WCFModels;
using OBTENEX.Portal.Lib;
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace WCF.Commands
{
    /// <summary>
    /// Command to post a time session to the online portal
    /// </summary>
    public class PostTimeSessionCommand : WebCommand<WCFTimeSession, WCFPingResponse>
    {
        public PostTimeSessionCommand(WCFTimeSession timeSession)
        {
            Request = timeSession;
            // The session's own ApiToken is recorded as the token used, and no common request
            // items are added.
            APITokenUsed = timeSession.ApiToken;
        }

        protected override Result ProcessItem()
        {
            var response = Request.PostTimeSession();
            return new Result(response);
        }

        public override string ToString()
        {
            // Logs the class name, a line break and the full session serialized as XML.
            var requestAsXmlString = DebugUtils.GetSerializableClassAsXml_sensitive(Request);
            return $"{Name} - XML:{System.Environment.NewLine}{requestAsXmlString}";
        }
    }
}
