using System;
using General.Debugging;
using OBTENEX.Portal.Contract.WCFModels;
using OBTENEX.Portal.Lib;

// ReSharper disable once CheckNamespace
namespace WCF.Commands
{
    /// <summary>
    /// Stores which sides and stance the patient is using in the online patient portal.
    /// </summary>
    public class SetExerciseOptionsCommand : WebCommand<WCFSetExerciseOptionsRequest, WCFPingResponse>
    {
        public SetExerciseOptionsCommand(WCFSetExerciseOptionsRequest request)
        {
            Request = request;
            // The options arrive already filled in. Their token is recorded as the token this
            // command used.
            APITokenUsed = request.ApiToken;
        }

        protected override Result ProcessItem()
        {
            Response = Request.PostExerciseOptions();
            return new Result(Response);
        }

        public override string ToString()
        {
            var requestAsXmlString = DebugUtils.GetSerializableClassAsXml_sensitive(Request);
            return Name + ":" + Environment.NewLine + requestAsXmlString;
        }
    }
}
