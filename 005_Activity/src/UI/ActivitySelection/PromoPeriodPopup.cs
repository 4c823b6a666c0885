/*
 * Shows the post-activity promotional-offer popup in one of three variants chosen by PopupIndex,
 * and starts the purchase flow when its button is tapped. Show picks the localized header, body
 * and button terms and fills the DATE or DAYS_LEFT parameter from the promo time left. It also
 * starts an analytics timer keyed by period and whole days left. The same key stops the timer on
 * click and when the popup is disabled.
 */
using System;
using System.Globalization;
using General;
using General.JaltadorAnalytics;
using General.Localization;
using GlobalBehaviours;
using InAppPurchase;
using UI.General;

using I2.Loc;
using UnityEngine;
using Globals = General.Globals;

namespace UI.ActivitySelection
{
    public class PromoPeriodPopup : MonoBehaviour
    {
        [SerializeField] private Localize _headerText;
        [SerializeField] private LocalizedString _specialOfferTerm;
        [SerializeField] private LocalizedString _enjoyingTelmeViaTerm;
        [SerializeField] private LocalizedString _finalCallTerm;
        
        [SerializeField] private Localize _secondaryText;
        [SerializeField] private LocalizationParamsManager _secondaryTextParams;
        [SerializeField] private LocalizedString _subscribeByXTerm;
        [SerializeField] private LocalizedString _xDaysLeftTerm;
        [SerializeField] private LocalizedString _lastDayTerm;

        [SerializeField] private TelmeViaButton _button;
        [SerializeField] private Localize _buttonText;
        [SerializeField] private LocalizedString _getTheDealTerm;
        [SerializeField] private LocalizedString _seeSpecialOfferTerm;
        
        private const string DateParam = "DATE";
        private const string DaysLeftParam = "DAYS_LEFT";

        /// <summary>
        /// Built in Show and reused by OnDisable and HandleClick, so start and stop use identical
        /// timer keys; a TimeLeft of 2.9 days puts "Days Left: 2" in the key.
        /// </summary>
        private string _popUpIdForAnalytics;

        private void OnEnable()
        {
            _button.onClick.AddListener(HandleClick);
        }

        private void OnDisable()
        {
            _button.onClick.RemoveListener(HandleClick);
            
            Globals.Singleton<AnalyticsManager>.Instance.StopTimer($"Special Offer PopUp{_popUpIdForAnalytics}");
        }

        public void Show(PromoPeriod.Output promoPeriodOutput)
        {
            // Activated first, so OnEnable registers the click listener before the content is
            // filled in.
            gameObject.SetActive(true);
            
            _popUpIdForAnalytics = promoPeriodOutput.Period + " | Days Left: " + promoPeriodOutput.TimeLeft.Days;
            
            if (promoPeriodOutput.PopupIndex == 0)
            {
                _headerText.Term = _specialOfferTerm.mTerm;
                _secondaryText.Term = _subscribeByXTerm.mTerm;
                _buttonText.Term = _getTheDealTerm.mTerm;
                
                // The end date is now plus the time left, formatted with the month/day pattern "M"
                // in the selected language's culture.
                var promoPeriodEndDate = DateTime.Now + promoPeriodOutput.TimeLeft;
                var currentCulture = LanguageSaveData.CultureInfoFromLanguage;
                var formattedEndDate = promoPeriodEndDate.ToString("M", currentCulture);
                _secondaryTextParams.SetParameterValue(DateParam, formattedEndDate, true);
            }
            else if (promoPeriodOutput.PopupIndex == 1)
            {
                _headerText.Term = _enjoyingTelmeViaTerm.mTerm;
                _secondaryText.Term = _xDaysLeftTerm.mTerm;
                _buttonText.Term = _seeSpecialOfferTerm.mTerm;
                
                // ceiling value so e.g. "0.5" becomes "1" to avoid a possible "0" which looks strange
                var daysLeftInMonthlyTrial = Math.Ceiling(promoPeriodOutput.TimeLeft.TotalDays);
                // Because of Math.Ceiling, 0.5 days shows as 1 and 2.1 days as 3.
                _secondaryTextParams.SetParameterValue(DaysLeftParam, daysLeftInMonthlyTrial.ToString(CultureInfo.CurrentCulture), true);
            }
            else if (promoPeriodOutput.PopupIndex == 2)
            {
                // This variant sets no parameter; a PopupIndex other than 0, 1 or 2 leaves the
                // terms as they were before.
                _headerText.Term = _finalCallTerm.mTerm;
                _secondaryText.Term = _lastDayTerm.mTerm;
                _buttonText.Term = _seeSpecialOfferTerm.mTerm;
            }

            Globals.Singleton<AnalyticsManager>.Instance.StartTimer($"Special Offer PopUp{_popUpIdForAnalytics}");
        }

        private void HandleClick()
        {
            // Hiding triggers OnDisable, which removes this listener.
            gameObject.SetActive(false);

            Globals.Singleton<AnalyticsManager>.Instance.StopTimer($"Special Offer PopUp{_popUpIdForAnalytics}");
            
            Globals.Singleton<GlobalBehaviour>.Instance.IAPManager.StartPurchaseFlow();
        }

        /// <summary>
        /// Returns 0 when there are no subscription details, no active trial or no valid trial
        /// expiry; otherwise it returns the stored days left.
        /// </summary>
        private int GetDaysLeftInTrial()
        {
            var subscriptionDetails = Globals.Singleton<GlobalBehaviour>.Instance.IAPManager.SubscriptionDetails;

            if (subscriptionDetails is null) return 0;

            if (!subscriptionDetails.IsActiveTrial || !subscriptionDetails.ValidTrialExpiry)
                return 0;
            
            return subscriptionDetails.DaysLeftInTrial;
        }
    }
}
