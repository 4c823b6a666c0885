/*
 * Fills one plan card for a monthly or annual choice. The localization terms are chosen by
 * isAnnual, the price comes from Pricing.GetPrice, and a struck original price is shown only for
 * discounted plans. The original price is always the undiscounted price for the same term.
 */
using InAppPurchase;
using UnityEngine;
using OBTENEX.Portal.Lib;
using I2.Loc;

namespace UI.ActivitySelection.UserPanel.SubscriptionInfo
{
    public class PlanDisplay : MonoBehaviour
    {
        [SerializeField] private Localize _planTerm;
        [SerializeField] private Localize _planPrice;
        [SerializeField] private Localize _billingPeriod;
        [SerializeField] private LocalizationParamsManager _priceParams;
        [SerializeField] private Localize _originalPrice;
        [SerializeField] private LocalizationParamsManager _originalPriceParams;

        private const string MonthlyPlanKey = "Options/Subscription/Monthly";
        private const string AnnualPlanKey = "Options/Subscription/Annual";
        private const string MonthlyPriceKey = "Options/Subscription/MonthlyPrice";
        private const string AnnualPriceKey = "Options/Subscription/AnnualPrice";
        private const string MonthlyOriginalPriceKey = "Options/Subscription/MonthlyOriginalPrice";
        private const string AnnualOriginalPriceKey = "Options/Subscription/AnnualOriginalPrice";
        private const string MonthlyBillingKey = "Options/Subscription/BilledMonthly";
        private const string AnnualBillingKey = "Options/Subscription/BilledAnnually";

        public void PopulatePlanInfo(bool isAnnual, bool isDiscounted)
        {
            _planTerm.Term = isAnnual ? AnnualPlanKey : MonthlyPlanKey;
            _planPrice.Term = isAnnual ? AnnualPriceKey : MonthlyPriceKey;
            _billingPeriod.Term = isAnnual ? AnnualBillingKey : MonthlyBillingKey;

            // The discount flag is passed to the pricing lookup, so a discounted card shows the
            // reduced price here.
            var price = Pricing.GetPrice(isAnnual, isDiscounted);
            _priceParams.SetParameterValue("PRICE", price, true);

            var isDiscounting = isDiscounted;
            // The original-price element is visible only for discounted plans, but its term and
            // value are still filled in below.
            _originalPrice.gameObject.SetActive(isDiscounting);
            _originalPrice.Term = isAnnual ? AnnualOriginalPriceKey : MonthlyOriginalPriceKey;

            // The same lookup with the discount turned off gives the comparison price.
            var originalPrice = Pricing.GetPrice(isAnnual, false);
            _originalPriceParams.SetParameterValue("PRICE", originalPrice, true);
        }
    }
}
