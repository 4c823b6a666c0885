/*
 * Sets the patient's first and last name, along with referral source and promo code, on the
 * portal. ToString folds the portal's per-field validation errors into the log line.
 */
using General.Debugging;
using OBTENEX.Portal.Contract.WCFModels;
using OBTENEX.Portal.Lib;

// ReSharper disable once CheckNamespace
namespace WCF.Commands
{
    /// <summary>
    /// Command to set the name of the current patient.
    /// </summary>
    public class SetNameCommand : WebCommand<WCFSetNameRequest, WCFSetNameResponse>
    {
        public SetNameCommand(string firstName, string lastName, string referralSource, string promoCode)
        {
            // TimeZone is not a parameter: every request sends the fixed string "Eastern Standard
            // Time".
            Request = new WCFSetNameRequest
            {
                FirstName = firstName,
                LastName = lastName,
                ReferralSource = referralSource,
                PromoCode = promoCode,
                TimeZone = "Eastern Standard Time",
            };
            SetUpRequestCommonItems(Request);
        }

        protected override Result ProcessItem()
        {
            Response = Request.SetName();
            return new Result(Response);
        }

        public override string ToString()
        {
            string errorCode = Response != null ? Response.ErrorCode.ToString() : string.Empty;
            // Each field name is paired with that field's error list from the reply. Before a
            // reply arrives, every list is null. ForUserId is logged rather than the names.
            string validationErrors = ValidationErrorLogFormatter.Format(
                ("FirstName", Response?.FirstNameErrors),
                ("LastName", Response?.LastNameErrors),
                ("ReferralSource", Response?.ReferralSourceErrors),
                ("TimeZone", Response?.TimeZoneErrors),
                ("PromoCode", Response?.PromoCodeErrors));
            return $"SetName {Request.ForUserId} | {errorCode}{validationErrors}";
        }
    }
}
