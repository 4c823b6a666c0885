/*
 * Records the current moment as this patient's last review date on the portal, on behalf of the
 * logged-in user.
 */
using General.Debugging;
using GlobalBehaviours;
using OBTENEX.Portal.Contract.WCFModels;
using OBTENEX.Portal.Lib;

namespace WCF.Commands
{
    /// <summary>
    /// Command to set LastReview for this patient.
    /// </summary>
    public class SetLastReviewCommand : WebCommand<WCFSetLastReviewRequest, WCFPingResponse>
    {
        public SetLastReviewCommand()
        {
            // DateTime.Now is the device's local clock time. It is fixed when the command is
            // constructed, not when it is sent.
            Request = new WCFSetLastReviewRequest
            {
                Date = System.DateTime.Now
            };
            
            // Needs a logged-in user at construction, since LoggedInUser.ID is read here.
            SetUpRequestCommonItems(Request,Global.UserSettings.LoggedInUser.ID);
        }

        protected override Result ProcessItem()
        {
            Response = Request.SetLastReview();
            return new Result(Response);
        }

        public override string ToString()
        {
            var requestAsXmlString = DebugUtils.GetSerializableClassAsXml_sensitive(Request);
            return Name + ":" + System.Environment.NewLine + requestAsXmlString;
        }
    }
}
