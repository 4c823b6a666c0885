/*
 * Merges the subscription state from the app settings and from the store manager into one answer,
 * and sends the player into a purchase. Awake builds the store manager, then subscribes to both
 * sources and to the debug override. A change in any of them raises this component's single change
 * event, which listeners such as the subscription panel use.
 */
using System;
using General;
using General.Debugging;
using General.Globals;
using General.JaltadorAnalytics;
using GlobalBehaviours;
using OBTENEX.Portal.Contract.WCFModels;
using UnityEngine;

namespace InAppPurchase
{
    public class IAPManager : MonoBehaviour
    {
        public Store.StoreManager Store { get; private set; }
        public SubscriptionDetails SubscriptionDetails
        {
            get
            {
                // With in-app purchase unsupported, every caller gets a fresh unlimited
                // subscription. Otherwise the order is: a subscribed app-settings record, then a
                // subscribed store record, then whichever record is non-null, app settings first.
                // For example, unsubscribed settings with a subscribed store record returns the
                // store's record.
                if (!DebugUtils.IAPSupported) return SubscriptionDetails.UnlimitedSubscription;
                return AppSettings.Instance.SubscriptionDetails?.IsSubscribed == true
                    ? AppSettings.Instance.SubscriptionDetails
                    : Store.SubscriptionDetails?.IsSubscribed == true
                        ? Store.SubscriptionDetails
                        : AppSettings.Instance.SubscriptionDetails ?? Store.SubscriptionDetails;
            }
        }
        public event Action OnSubscriptionDetailsChange;
        
        public bool IsPremium
        {
            get
            {
                // The debug override beats any real state, and a null SubscriptionDetails counts
                // as not premium.
                if (Singleton<GlobalBehaviour>.Instance.DebugHelper.IsSubscribedOverride) return true;
                return SubscriptionDetails?.IsPremium == true;

            }
        }

        protected void Awake()
        {
            // The store must exist before the next line hooks its event.
            Store = MakeStoreManager();
            Store.OnSubscriptionDetailsChange += HandleSubscriptionDetailsChange;
            AppSettings.Instance.OnSubscriptionDetailsChange += HandleSubscriptionDetailsChange;
            Singleton<GlobalBehaviour>.Instance.DebugHelper.OnSubscribedOverrideChange += _ => HandleSubscriptionDetailsChange();
        }
        
        private Store.StoreManager MakeStoreManager()
        {
            if (!DebugUtils.IAPSupported)
                return new Store.InvalidStoreManager();
            // The browser UI prefab is instantiated as a child of this object and handed to the
            // store manager.
            return new Store.BrowserStoreManager(Instantiate(ResourceList.Load<BrowserUI>(ResourceList.Prefab.Prefabs_UI_InAppPurchase_BrowserUI), transform));
        }

        private void HandleSubscriptionDetailsChange()
        {
            OnSubscriptionDetailsChange?.Invoke();
        }

        public void StartPurchaseFlow()
        {
            // On Windows an unsubscribed player goes straight to the store's browser. Everyone
            // else gets the scene's subscription panel, which is found even when inactive.
            if (ApplicationValvotix.IsWindows && !SubscriptionDetails.IsSubscribed)
                Store.OpenBrowser(null);
            else
            {
                SubscriptionPanel subscriptionPanel = FindAnyObjectByType<SubscriptionPanel>(FindObjectsInactive.Include);
                if (subscriptionPanel == null)
                {
                    Debug.LogError("Unable to find Subscription Panel in scene");
                    return;
                }
                subscriptionPanel.Open();
            }
        }
    }
}
