/*
 * Enables independent access for an email by sending the assessment settings, stance and playing
 * side in a V3 request. ToString reports any email validation errors.
 */
using OBTENEX.Portal.Contract.WCFModels;
using OBTENEX.Portal.Lib;

namespace WCF.Commands
{
    /// <summary>
    /// Allows a user to enable an independent access session
    /// </summary>
    public class EnableIndependentAccessCommand : WebCommand<WCFEnableIndependentAccessRequestV3, WCFEnableIndependentAccessResponse>
    {
        /// <summary>
        /// assessmentRequired maps to InitialAssessmentRequired and side maps to PlayingSide.
        /// </summary>
        public EnableIndependentAccessCommand(string email, int patientUserId, bool assessmentRequired, int assessmentFrequency, SimpleStance stance, SimpleSide side)
        {
            // patientUserId is not placed on the request here; it is used only in the
            // SetUpRequestCommonItems call, so ToString's ForUserId shows whatever that call
            // leaves.
            Request = new WCFEnableIndependentAccessRequestV3()
            {
                Email = email,
                AssessmentFrequency = assessmentFrequency,
                InitialAssessmentRequired = assessmentRequired,
                Stance = stance,
                PlayingSide = side
            };
            
            SetUpRequestCommonItems(Request, patientUserId);
        }

        protected override Result ProcessItem()
        {
            Response = Request.EnableIndependentAccess();
            return new Result(Response);
        }

        public override string ToString()
        {
            var responseError = Response != null ? Response.ErrorCode.ToString() : string.Empty;
            var result = ValidationErrorLogFormatter.Format(("Email", Response?.EmailErrors));

            return $"{GetType().Name} | {Request.ForUserId} | {responseError}{result}";
        }
    }
}
