/*
 * Chooses which subscription panels to show from the IAP manager's subscription details and
 * refreshes them when the details change or the tab is enabled. Non-subscribers see the trial
 * length and the subscribe panel. Subscribers see the subscription title and either the modify
 * panel or, for an unlimited subscription, the unlimited panel. The tab also times how long the
 * subscription page is visible for analytics, and on platforms other than Windows it shows a
 * thank-you screen after a purchase.
 */
using General;
using General.JaltadorAnalytics;
using General.Globals;
using GlobalBehaviours;
using OBTENEX.Portal.Lib;
using UnityEngine;
using InAppPurchase;
using UI.ActivitySelection.UserPanel.SubscriptionInfo;
using SubscriptionDetails = InAppPurchase.SubscriptionDetails;

namespace UI.ActivitySelection.UserPanel
{
    public class SubscriptionTab : ValvotixMonoBehaviour
    {
        [Header("Title Bars")]
        [SerializeField] private TrialLengthDisplay _trialLengthDisplay;
        [SerializeField] private GameObject _yourSubscriptionTitle;
        [Header("Contents")]
        [SerializeField] private SubscribeNowPanel _subscribePanel;
        [SerializeField] private ModifySubscriptionPanel _modifyPanel;
        [SerializeField] private GameObject _unlimitedPanel;

        private IAPManager IAPManager => Singleton<GlobalBehaviour>.Instance.IAPManager;
        /// <summary>
        /// Read again from the IAP manager on every access, so each refresh uses the current
        /// details.
        /// </summary>
        private SubscriptionDetails SubscriptionDetails => IAPManager.SubscriptionDetails;

        protected override void Awake()
        {
            base.Awake();

            // Subscribed in Awake and removed in OnDestroy, so the tab keeps updating while it is
            // disabled.
            IAPManager.OnSubscriptionDetailsChange += RefreshUI;
            IAPManager.Store.OnPurchaseSuccess += ShowSuccessPage;
        }

        private void OnDestroy()
        {
            // If the global singleton is gone, unsubscribing is skipped because reaching the IAP
            // manager needs that singleton.
            if (Singleton<GlobalBehaviour>.Instance == null) return;
            IAPManager.OnSubscriptionDetailsChange -= RefreshUI;
            IAPManager.Store.OnPurchaseSuccess -= ShowSuccessPage;
        }

        protected void OnEnable()
        {
            // Refreshes on every enable, because details may have changed while the tab was
            // hidden.
            RefreshUI();
            Singleton<AnalyticsManager>.Instance.StartTimer(AnalyticsManager.ScreenName.SubscriptionPage);
        }

        protected void OnDisable()
        {
            Singleton<AnalyticsManager>.Instance.StopTimer(AnalyticsManager.ScreenName.SubscriptionPage);
        }

        public void RefreshUI()
        {
            SetActiveUI(SubscriptionDetails);
            // Non-subscribers get trial info only; the modify panel is not populated for them.
            if(!SubscriptionDetails.IsSubscribed)
            {
                _trialLengthDisplay.PopulateTrialInfo(SubscriptionDetails);
                return;
            }
            // Also runs for unlimited subscriptions, even though SetActiveUI has hidden the modify
            // panel in that case.
            _modifyPanel.PopulateSubscriptionDetails(SubscriptionDetails);
        }

        private void SetActiveUI(SubscriptionDetails subDetails)
        {
            var isActiveSub = subDetails.IsSubscribed;
            var isIndefinite = subDetails.Type == ActiveSubscriptionType.Unlimited;
            _yourSubscriptionTitle.SetActive(isActiveSub);
            _trialLengthDisplay.gameObject.SetActive(!isActiveSub);
            // Example: an unlimited subscriber sees the title and the unlimited panel, but no
            // modify, trial or subscribe panel.
            _modifyPanel.gameObject.SetActive(isActiveSub && !isIndefinite);
            _subscribePanel.gameObject.SetActive(!isActiveSub);
            _unlimitedPanel.gameObject.SetActive(isIndefinite);
        }

        private void ShowSuccessPage()
        {
            // No thank-you screen is shown on Windows.
            if (ApplicationValvotix.IsWindows) return;
            // Includes inactive objects because the thank-you screen is looked up while hidden and
            // then activated.
            StandaloneThankYouScreen screen = FindAnyObjectByType<StandaloneThankYouScreen>(FindObjectsInactive.Include);
            if (screen == null) return;
            screen.SetScreenActive();
        }
    }
}
