/*
 * Billing period of a subscription: monthly or annual.
 */
namespace InAppPurchase
{
    public enum SubscriptionPeriod
    {
        Monthly,
        Annual
    }
}
