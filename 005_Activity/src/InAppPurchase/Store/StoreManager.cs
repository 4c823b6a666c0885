/*
 * Abstract base for store backends. Subclasses must implement purchase, subscription management
 * and restore, may override the no-op Preload, Close and OpenBrowser, and report results through
 * two events.
 */
using System;
using General.Save;
using UnityEngine;
using General.Globals;

namespace InAppPurchase.Store
{
    public abstract class StoreManager
    {
        public event Action OnSubscriptionDetailsChange;
        public event Action OnPurchaseSuccess;

        private SubscriptionDetails _subscriptionDetails;
        public SubscriptionDetails SubscriptionDetails
        {
            get => _subscriptionDetails;
            // Only subclasses can set the details, and every set raises
            // OnSubscriptionDetailsChange, even when the value is unchanged.
            protected set
            {
                _subscriptionDetails = value;
                OnSubscriptionDetailsChange?.Invoke();
            }
        }

        public virtual void Preload()
        {
        }


        public virtual void Close()
        {
        }

        public virtual void OpenBrowser(Action onComplete)
        {
        }

        public abstract void InitiatePurchase(SubscriptionPeriod period, bool isDiscounted, Action onComplete);

        public abstract void ManageSubscription(Action onComplete);

        public abstract void RestorePurchases(Action onComplete);

        /// <summary>
        /// Lets subclasses raise OnPurchaseSuccess, since a C# event can only be invoked from its
        /// declaring class.
        /// </summary>
        protected void PurchaseSuccess()
        {
            OnPurchaseSuccess?.Invoke();
        }
    }
}
