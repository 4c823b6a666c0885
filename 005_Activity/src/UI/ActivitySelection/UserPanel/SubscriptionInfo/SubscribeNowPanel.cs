/*
 * Subscription offer panel. While enabled, it fills the monthly and annual plan displays and the
 * promo code button from the playing user's settings, and repeats this whenever that user's data
 * changes. The Next button starts a store purchase for the plan chosen by the annual toggle. The
 * button shows a loading state until the store's callback clears it.
 */
using General.Globals;

using UnityEngine;
using UnityEngine.Events;

using InAppPurchase;

using I2.Loc;
using General.Localization;
using General.Extensions;

namespace UI.ActivitySelection.UserPanel.SubscriptionInfo
{
    public class SubscribeNowPanel : MonoBehaviour
    {
        [SerializeField] PlanDisplay _monthlyPlan = default;
        [SerializeField] PlanDisplay _annualPlan = default;
        [SerializeField] UI.General.OutlineToggle _annualPlanToggle = default;

        [SerializeField] UI.General.TelmeViaButton _nextButton = default;
        [SerializeField] UI.General.TelmeViaButton _promoCodeButton = default;
        [SerializeField] UI.General.Modal.Modal _promoCodeModal = default;

        private void Awake()
        {
            _nextButton.onClick.AddListener(GoToSubscription);
            _promoCodeButton.onClick.AddListener(OpenPromoModal);
        }

        private void OnEnable()
        {
            PopulatePlans();

            GlobalBehaviours.Global.UserSettings.PlayingUserDataChangedEvent
                += PopulatePlans;
        }

        private void OnDisable()
        {
            if (!GlobalBehaviours.Global.HasUserSettings) return;

            GlobalBehaviours.Global.UserSettings.PlayingUserDataChangedEvent
                -= PopulatePlans;
        }

        private void PopulatePlans()
        {
            // The promo code button appears only when the user has no discount promo code and a
            // modal has been assigned for it to open.
            _promoCodeButton.gameObject.SetActive(
                !GlobalBehaviours.Global.UserSettings.PlayingUser.HasDiscountPromoCode
                && _promoCodeModal != null);

            // Both plans receive the same discounted-pricing flag; the first argument is false for
            // the monthly plan and true for the annual one.
            var useFirstMonthDiscountPrice = GlobalBehaviours.Global.UserSettings.HasDiscountedPricing();
            _monthlyPlan.PopulatePlanInfo(false, useFirstMonthDiscountPrice);
            _annualPlan.PopulatePlanInfo(true, useFirstMonthDiscountPrice);
        }

        private void GoToSubscription()
        {
            SubscriptionPeriod newSubscriptionPeriod = _annualPlanToggle.isOn ? SubscriptionPeriod.Annual : SubscriptionPeriod.Monthly;

            // Loading stays on until the callback passed to InitiatePurchase runs.
            _nextButton.Loading = true;

            // The discount flag is read again at purchase time rather than reused from the
            // displayed plans.
            var useFirstMonthDiscountPrice = GlobalBehaviours.Global.UserSettings.HasDiscountedPricing();

            Singleton<GlobalBehaviours.GlobalBehaviour>.Instance.IAPManager.Store.InitiatePurchase(
                newSubscriptionPeriod,
                useFirstMonthDiscountPrice,
                () => _nextButton.Loading = false);
        }

        private void OpenPromoModal()
        {
            _promoCodeModal.Open();
        }

    }
}
