/*
 * Uploads a prepared WCFSystemSpecs object to the portal through SaveSystemSpecs and wraps the
 * reply in a Result.
 */
using General.Debugging;
using OBTENEX.Portal.Contract.WCFModels;
using OBTENEX.Portal.Lib;
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace WCF.Commands
{
    /// <summary>
    /// Command to set the system specs on the online portal
    /// </summary>
    public class PostSystemSpecsCommand : WebCommand<WCFSystemSpecs, WCFPingResponse>
    {
        public PostSystemSpecsCommand(WCFSystemSpecs specs)
        {
            Request = specs;
            // SetUpRequestCommonItems is not called. Instead, the specs object's own ApiToken is
            // recorded in APITokenUsed, so the object must already carry its token.
            APITokenUsed = specs.ApiToken;
        }
        
        protected override Result ProcessItem()
        {
            Response = Request.SaveSystemSpecs();
            return new Result(Response);
        }

        public override string ToString()
        {
            // The log line is the class name followed by the whole request serialized as XML.
            var requestAsXmlString = DebugUtils.GetSerializableClassAsXml_sensitive(Request);
            return $"{Name} - Xml:{System.Environment.NewLine}{requestAsXmlString}";
        }
    }
}
