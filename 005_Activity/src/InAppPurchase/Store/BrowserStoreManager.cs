/*
 * Store manager that runs the subscription flow in an embedded browser view. Opening, managing and
 * purchasing all load the same subscription page, differing only in an optional plan parameter.
 * Each stores the caller's callback to fire once, on the first page-loaded event. Closing the
 * browser re-validates the API token, and a completed purchase raises the base success event
 * before re-validating.
 */
using System;
using General;
using General.Debugging;
using General.Globals;
using General.JaltadorAnalytics;
using GlobalBehaviours;
using UnityEngine;
using WCF;

namespace InAppPurchase.Store
{
    public class BrowserStoreManager : StoreManager
    {
        private readonly BrowserUI _browserUi;
        /// <summary>
        /// Holds at most one pending callback; a new open, manage or purchase call made before the
        /// first page load replaces it, and the earlier one never runs.
        /// </summary>
        private Action _onInitialLoad;

        private const string JsFunctionOnPurchaseComplete = "__Unity_OnPurchaseComplete";

        public BrowserStoreManager(BrowserUI browserUi)
        {
            _browserUi = browserUi;
            // The view starts hidden, and all four browser events are wired here.
            _browserUi.gameObject.SetActive(false);
            _browserUi.OnClose += HandleBrowserClose;
            _browserUi.OnPageLoaded += HandlePageLoaded;
            _browserUi.OnPurchaseComplete += HandlePurchaseComplete;
            _browserUi.OnSubscriptionFlowFinished += HandleSubscriptionFlowFinished;
        }

        public override void Preload() => _browserUi.Preload();
        public override void Close() => _browserUi.Close();

        

        public override void OpenBrowser(Action onComplete)
        {
            _onInitialLoad = onComplete;
            LoadSubscriptionPage();
        }
        

        public override void InitiatePurchase(SubscriptionPeriod period, bool isDiscounted, Action onComplete)
        {
            Debug.Log($"BrowserStoreManager::InitiatePurchase {period} {isDiscounted}");
            // Any period other than Annual maps to monthly.
            string periodText = period == SubscriptionPeriod.Annual ? "annual" : "monthly";
            
            _onInitialLoad = onComplete;
            LoadSubscriptionPage(periodText);
        }

        public override void ManageSubscription(Action onComplete)
        {
            _onInitialLoad = onComplete;
            LoadSubscriptionPage();
        }
        
        public override void RestorePurchases(Action onComplete)
        {
            throw new NotImplementedException();
        }

        private void LoadSubscriptionPage(string plan = null)
        {
            string url = DebugUtils.PortalUrl;
            string deviceGUID = SystemInfo.deviceUniqueIdentifier;
            string langCode = GetLanguageCode();

            // Example: French, annual, with an active promo period gives
            // fr/subscription?installationId=<device id>&plan=annual followed by the promocode
            // parameter; with no plan and no promo, only installationId remains.
            string promoCodeText = (Global.UserSettings.HasActivePromoPeriod()) ? "&promocode=PromoPeriod12" : "";
            string planText = string.IsNullOrEmpty(plan) ? "" : $"&plan={plan}";
            
            var urlPath = $"{langCode}/subscription?installationId={deviceGUID}{planText}{promoCodeText}";
            BrowserExchangeAddress.OpenPage(url, urlPath, s =>
            {
                // The string handed to the callback is what gets loaded, and the analytics timer
                // starts at that moment.
                _browserUi.LoadURL(s);
                AnalyticsManager.Instance.StartTimer("Windows Stripe Subscription Flow");
            });
        }

        private void HandleBrowserClose()
        {
            // Skips validation silently when either service is missing or the token is not valid.
            if ((PortalService.Instance == null) || (AppSettings.Instance == null) || !AppSettings.Instance.HasValidApiToken) return;
            PortalService.Instance.ValidateApiToken();
        }


        //onComplete triggers only the first time we get a page loaded event
        private void HandlePageLoaded(ZenFulcrum.EmbeddedBrowser.JSONNode obj)
        {
            if (_onInitialLoad != null)
            {
                // Cleared after invoking, so later page-loaded events do not call it again.
                _onInitialLoad?.Invoke();
                _onInitialLoad = null;
            }
        }
        
        private void HandlePurchaseComplete()
        {
            Debug.Log("HandlePurchaseComplete");
            
            // Subscribers to OnPurchaseSuccess run before token validation is requested.
            PurchaseSuccess();
            PortalService.Instance.ValidateApiToken();
        }

        private void HandleSubscriptionFlowFinished()
        {
        }

        private string GetLanguageCode()
        {
            var curLang = General.Localization.LanguageSaveData.CurrentLanguage;
            string langCode;
            switch (curLang)
            {
                case General.Localization.Language.English:
                    langCode = "en";
                    break;
                case General.Localization.Language.French:
                    langCode = "fr";
                    break;
                // Languages other than English and French log an error and fall back to en.
                default:
                    langCode = "en";
                    Debug.LogError($"Invalid {curLang}");
                    break;
            }

            return langCode;
        }
    }
}
