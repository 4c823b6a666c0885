/*
 * Shows the number of days left in the subscription trial. It refreshes on enable and whenever the
 * IAP manager reports changed subscription details.
 */
using General.Globals;

using UnityEngine;
using TMPro;

using InAppPurchase;

namespace UI.ActivitySelection.UserPanel.SubscriptionInfo
{

    public class TrialLengthDisplay : MonoBehaviour
    {
        [SerializeField] TextMeshProUGUI _daysLeftDisplay = default;
        
        private void OnEnable()
        {
            RefreshTrialInfo();

            Singleton<GlobalBehaviours.GlobalBehaviour>.Instance.IAPManager.OnSubscriptionDetailsChange
                += RefreshTrialInfo;
        }

        private void OnDisable()
        {
            // Unsubscribes only while the global singleton still exists.
            if (Singleton<GlobalBehaviours.GlobalBehaviour>.Instance != null)
                Singleton<GlobalBehaviours.GlobalBehaviour>.Instance.IAPManager.OnSubscriptionDetailsChange
                    -= RefreshTrialInfo;
        }


        /// <summary>
        /// Writes the days from details supplied by the caller instead of the IAP manager's current
        /// ones.
        /// </summary>
        public void PopulateTrialInfo(SubscriptionDetails subDetails)
        {
            _daysLeftDisplay.text = subDetails.DaysLeftInTrial.ToString();
        }


        private void RefreshTrialInfo()
        {
            var details = Singleton<GlobalBehaviours.GlobalBehaviour>.Instance.IAPManager.SubscriptionDetails;

            // With no subscription details, the previous text is left in place.
            if (details != null)
            {
                _daysLeftDisplay.text = details.DaysLeftInTrial.ToString();
            }
        }
    }
}
