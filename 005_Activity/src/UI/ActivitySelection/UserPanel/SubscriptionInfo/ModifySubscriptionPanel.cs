/*
 * Shows an active subscription's plan details and opens the store's subscription management from
 * the modify and cancel buttons. Both buttons call the same store ManageSubscription method and
 * show loading until its callback runs. When the subscription was not bought on the current OS,
 * the buttons are disabled and a message directs the user to the other platform.
 */
using General;
using General.Globals;
using GlobalBehaviours;
using I2.Loc;
using UI.General;
using UnityEngine;

namespace UI.ActivitySelection.UserPanel.SubscriptionInfo
{
    public class ModifySubscriptionPanel : MonoBehaviour
    {
        [SerializeField] private CurrentPlanDisplay _currentPlanDisplay;

        [SerializeField] private TelmeViaButton _modifyButton;
        [SerializeField] private TelmeViaButton _cancelButton;

        [SerializeField] private Localize _wrongPlatformLoc;

        [SerializeField] private LocalizedString _useAppleTerm;
        [SerializeField] private LocalizedString _useWindowsTerm;

        private void Awake()
        {
            _modifyButton.onClick.AddListener(ModifySubscription);
            _cancelButton.onClick.AddListener(CancelSubscription);
        }

        public void PopulateSubscriptionDetails(InAppPurchase.SubscriptionDetails subDetails)
        {
            _currentPlanDisplay.PopulatePlanInfo(subDetails);

            // The buttons stay visible but disabled when the subscription was not bought on this
            // OS.
            var shouldShowButtons = subDetails.SubscriptionMatchesOs;
            _modifyButton.interactable = shouldShowButtons;
            _cancelButton.interactable = shouldShowButtons;
            _wrongPlatformLoc.gameObject.SetActive(!shouldShowButtons);
            // On Windows the message points to the Apple platform, elsewhere to Windows. The term
            // is set even while the message object is hidden.
            _wrongPlatformLoc.Term = ApplicationValvotix.IsWindows ? 
                _useAppleTerm.mTerm : 
                _useWindowsTerm.mTerm;
        }

        private void ModifySubscription()
        {
            _modifyButton.Loading = true;
            // The callback clears the loading state, whatever the store call's result.
            Singleton<GlobalBehaviour>.Instance.IAPManager.Store.ManageSubscription(() => _modifyButton.Loading = false);
        }

        private void CancelSubscription()
        {
            _cancelButton.Loading = true;
            Singleton<GlobalBehaviour>.Instance.IAPManager.Store.ManageSubscription(() => _cancelButton.Loading = false);
        }
    }
}
