/*
 * Builds a playing side and stance request from two values, fills the common items, and posts it
 * through PostPlayingSideAndStanceSetting. SetPlayingSideAndStanceCommand sends the same request
 * type but takes a prebuilt request with its own token.
 */
using General.Debugging;
using OBTENEX.Portal.Contract.WCFModels;
using OBTENEX.Portal.Lib;

// ReSharper disable once CheckNamespace
namespace WCF.Commands
{
    public class SetPlayingSideAndStanceOnlineCommand : WebCommand<WCFSetPlayingSideAndStanceRequest, WCFPingResponse>
    {
        public SetPlayingSideAndStanceOnlineCommand(SimpleSide playingSide,
            SimpleStance stance)
        {
            Request = new WCFSetPlayingSideAndStanceRequest
            {
                PlayingSide = playingSide,
                Stance = stance
            };
            SetUpRequestCommonItems(Request);
        }

        protected override Result ProcessItem()
        {
            Response = Request.PostPlayingSideAndStanceSetting();
            return new Result(Response);
        }

        public override string ToString()
        {
            var requestAsXmlString = DebugUtils.GetSerializableClassAsXml_sensitive(Request);
            // Logs the name and stance first, then the full request as XML.
            return $"{Name}: {Request.Stance}{System.Environment.NewLine}{requestAsXmlString}";
        }
    }
}
