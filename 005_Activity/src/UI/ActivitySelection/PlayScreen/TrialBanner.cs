/*
 * Shows a banner with the days left in a free trial, or that the trial has expired; tapping it
 * starts the purchase flow. UpdateVisibility decides whether the banner shows, refreshes the text
 * when it does, and runs on subscription changes while the banner is enabled. GameInfoDisplay also
 * calls it. Because the banner deactivates its own GameObject, and OnDisable then drops the
 * subscription listener, a hidden banner returns only when another caller invokes
 * UpdateVisibility.
 */
using System;
using General;
using General.Extensions;
using GlobalBehaviours;
using I2.Loc;
using InAppPurchase;
using OBTENEX.Portal.Lib;
using UI.General;
using UnityEngine;
using Globals = General.Globals;

namespace UI.ActivitySelection.PlayScreen
{
    public class TrialBanner : MonoBehaviour
    {
        [SerializeField]
        private Localize _text;

        [SerializeField]
        private LocalizedString _daysLeftTerm;

        [SerializeField]
        private LocalizedString _trialExpiredTerm;
        
        [SerializeField]
        private LocalizationParamsManager _textParams;

        [SerializeField]
        private string _daysParam;

        [SerializeField]
        private TelmeViaButton _button;


        private void OnEnable()
        {
            RefreshText();
            // Added here and removed in OnDisable, so each enable holds exactly one click
            // listener.
            _button.onClick.AddListener(HandleClick);
            Globals.Singleton<GlobalBehaviour>.Instance.IAPManager.OnSubscriptionDetailsChange += UpdateVisibility;
        }


        private void OnDisable()
        {
            _button.onClick.RemoveListener(HandleClick);
            // Skips unsubscribing when the global behaviour is already gone.
            if (Globals.Singleton<GlobalBehaviour>.Instance != null)
            {
                Globals.Singleton<GlobalBehaviour>.Instance.IAPManager.OnSubscriptionDetailsChange -= UpdateVisibility;
            }
        }

        private void HandleClick()
        {
            Globals.Singleton<GlobalBehaviour>.Instance.IAPManager.StartPurchaseFlow();
        }
        
        private int GetDaysLeftInTrial()
        {
            SubscriptionDetails subDetails = Globals.Singleton<GlobalBehaviour>.Instance.IAPManager.SubscriptionDetails;
            if (subDetails == null)
                return 0;
            // Returns 0 unless an active trial has a valid expiry, which makes the banner show the
            // expired term.
            if (!subDetails.IsActiveTrial || !subDetails.ValidTrialExpiry)
                return 0;
            return subDetails.DaysLeftInTrial;
        }
        
        
        private void RefreshText()
        {
            var daysLeftInTrial = GetDaysLeftInTrial();
            // For example, 5 days left selects the days-left term with its parameter set to "5". A
            // result of 0 selects the expired term, with the parameter still set to "0".
            _text.Term = daysLeftInTrial > 0 ? _daysLeftTerm.mTerm : _trialExpiredTerm.mTerm;
            _textParams.SetParameterValue(_daysParam, daysLeftInTrial.ToString(), true);
        }


        public void UpdateVisibility()
        {
            SubscriptionDetails subDetails = Globals.Singleton<GlobalBehaviour>.Instance.IAPManager.SubscriptionDetails;
            if (subDetails == null)
            {
                gameObject.SetActive(false);
                return;
            }

            // Compares the saved first-login date with local time.
            DateTime firstLoginDate = new UserAppStateSaveData().GetFirstLoginDate();
            // For example, a user who first logged in ten hours ago with 7 trial days left sees no
            // banner. With 3 days left, the checks below go on.
            if (DateTime.Now - firstLoginDate < TimeSpan.FromDays(1) && subDetails.DaysLeftInTrial > 3)
            {
                // Don't show trial notification until day 4 on first login day
                gameObject.SetActive(false);
                return;
            }
            
            // Shown only for the free-trial subscription type; every other type hides the banner.
            var shouldShow = subDetails.Type == ActiveSubscriptionType.FreeTrial;
            gameObject.SetActive(shouldShow);
            if (shouldShow)
            {
                RefreshText();
            }
        }
    }
}
