/*
 * Tells the portal that the getting-started content has been shown for the logged-in user. The
 * flag is always sent as true, and the reply is wrapped in a Result.
 */
using General.Debugging;
using GlobalBehaviours;
using OBTENEX.Portal.Contract.WCFModels;
using OBTENEX.Portal.Lib;

namespace WCF.Commands
{
    public class SetGettingStartedShownCommand:WebCommand<WCFSetGettingStartedShownRequest , WCFPingResponse>
    {
        public SetGettingStartedShownCommand()
        {
            Request = new WCFSetGettingStartedShownRequest
            {
                GettingStartedShown = true
            };
            // Global.UserSettings.LoggedInUser.ID is read at construction, so a user must be
            // logged in when the command is created. That ID goes to SetUpRequestCommonItems.
            SetUpRequestCommonItems(Request,Global.UserSettings.LoggedInUser.ID);
        }
        
        protected override Result ProcessItem()
        {
            Response = Request.SetGettingStartedShown();
            return new Result(Response);
        }

        public override string ToString()
        {
            var requestAsXmlString = DebugUtils.GetSerializableClassAsXml_sensitive(Request);
            return Name + ":" + System.Environment.NewLine + requestAsXmlString;
        }
    }
}
