/*
 * Fills in the description of the user's current paid plan: localized plan name, billing-period
 * label and renewal date. The annual terms are used only for the Annual plan, and any other plan
 * value gets the monthly terms.
 */
using InAppPurchase;
using UnityEngine;
using OBTENEX.Portal.Lib;
using I2.Loc;

namespace UI.ActivitySelection.UserPanel.SubscriptionInfo
{
    public class CurrentPlanDisplay : MonoBehaviour
    {
        [SerializeField] private Localize _planTerm;
        [SerializeField] private Localize _billingPeriod;
        [SerializeField] private LocalizationParamsManager _renewalParams;

        private const string MonthlyPlanKey = "Options/Subscription/MonthlyPlan";
        private const string AnnualPlanKey = "Options/Subscription/AnnualPlan";
        private const string MonthlyPriceKey = "Options/Subscription/MonthlyPrice";
        private const string AnnualPriceKey = "Options/Subscription/AnnualPrice";
        private const string MonthlyBillingKey = "Options/Subscription/BilledMonthly";
        private const string AnnualBillingKey = "Options/Subscription/BilledAnnually";

        public void PopulatePlanInfo(SubscriptionDetails subDetails)
        {
            // Any plan other than Annual is shown as monthly.
            var isAnnual = subDetails.Plan == PaidSubscriptionPlan.Annual;
            _planTerm.Term = isAnnual ? AnnualPlanKey : MonthlyPlanKey;
            _billingPeriod.Term = isAnnual ? AnnualBillingKey : MonthlyBillingKey;
            // Fills the RENEWAL_DATE placeholder with ToShortDateString, which formats the date
            // for the current thread culture.
            _renewalParams.SetParameterValue("RENEWAL_DATE", subDetails.Renewal.ToShortDateString(), true);
        }
    }
}
