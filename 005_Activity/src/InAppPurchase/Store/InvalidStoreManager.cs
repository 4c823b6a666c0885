/*
 * Store manager whose purchase, manage and restore requests all throw NotImplementedException; the
 * inherited Preload, Close and OpenBrowser do nothing.
 */
using System;
using UnityEngine;

namespace InAppPurchase.Store
{
    public class InvalidStoreManager : StoreManager
    {
        public override void InitiatePurchase(SubscriptionPeriod period, bool isDiscounted, Action onComplete)
        {
            throw new NotImplementedException();
        }

        public override void ManageSubscription(Action onComplete)
        {
            throw new NotImplementedException();
        }

        public override void RestorePurchases(Action onComplete)
        {
            throw new NotImplementedException();
        }
    }
}
