/*
 * Maps plan length and discount flag to one of four fixed price strings, which PlanButton inserts
 * into its localized price text.
 */
using GlobalBehaviours;

namespace InAppPurchase
{
    public static class Pricing
    {
        private const string MonthlyPlan = "15";
        private const string AnnualPlan = "130";
        private const string MonthlyPlanDiscounted = "12";
        private const string AnnualPlanDiscounted = "104";
    
        public static string GetPrice(bool isAnnual, bool isDiscounted)
        {
            // The discount is checked first, so an annual discounted plan yields the "104" string.
            if (isDiscounted)
            {
                return isAnnual ? AnnualPlanDiscounted : MonthlyPlanDiscounted;
            }
        
            return isAnnual ? AnnualPlan : MonthlyPlan;
        }
    }
}
