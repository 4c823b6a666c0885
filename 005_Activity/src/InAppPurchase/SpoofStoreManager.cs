using System;

namespace InAppPurchase
{
    /// <summary>
    /// Store manager whose purchase, manage and restore calls only invoke the completion callback
    /// at once, skipping a null callback.
    /// </summary>
    public class SpoofStoreManager : Store.StoreManager
    {
        public override void InitiatePurchase(SubscriptionPeriod period, bool isDiscounted, Action onComplete)
        {
            onComplete?.Invoke();
        }

        public override void ManageSubscription(Action onComplete)
        {
            onComplete?.Invoke();
        }

        public override void RestorePurchases(Action onComplete)
        {
            onComplete?.Invoke();
        }
    }
}
