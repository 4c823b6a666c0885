/*
 * Shows the plan-choice screen. It reflects the current subscription from IAPManager and lets an
 * unsubscribed user pick the monthly or annual card and start a purchase through the store
 * manager. It also offers manage and restore actions, and swaps in a completion screen when a
 * purchase succeeds. Enabling the object hooks the manager's change event and the store's success
 * event, then refreshes the view. Disabling unhooks them and closes the store, so Open and Close
 * drive the whole lifecycle.
 */
using General;
using General.Debugging;
using General.JaltadorAnalytics;
using UI.General;
using UnityEngine;
using UnityEngine.UI;
using GlobalBehaviours;
using I2.Loc;
using OBTENEX.Portal.Lib;
using static OBTENEX.Portal.Lib.ActiveSubscriptionType;
using static OBTENEX.Portal.Lib.PaidSubscriptionPlan;
using TMPro;
using System;

namespace InAppPurchase
{
    public class SubscriptionPanel : MonoBehaviour
    {
        [Header("Buttons")]
        [SerializeField] private TelmeViaButton _backButton;
        [SerializeField] private PlanButton _monthlyPlanButton;
        [SerializeField] private PlanButton _annualPlanButton;
        [SerializeField] private GameObject _appStoreExtraButtons;
        [SerializeField] private Button _privacyPolicyButton;
        [SerializeField] private Button _termsOfServiceButton;

        [Header("Titles")]
        [SerializeField] private Localize _titleText;
        [SerializeField] private LocalizedString _titleUnsubscribedTerm;
        [SerializeField] private LocalizedString _titleSubscribedTerm;
        [SerializeField] private TelmeViaButton _nextButton;
        [SerializeField] private TelmeViaButton _manageButton;
        [SerializeField] private Button _restoreButton;
        [SerializeField] private Localize _subtitleText;
        [SerializeField] private LocalizedString _subtitleUnsubscribedTerm;
        [SerializeField] private LocalizedString _subtitleUnlimitedTerm;
        [SerializeField] private LocalizedString _subtitleMonthlyTerm;
        [SerializeField] private LocalizedString _subtitleAnnualTerm;
        
        [Header("Info")]
        [SerializeField] private GameObject _expiryRenewal;
        [SerializeField] private Localize _expiryRenewalText;
        [SerializeField] private LocalizationParamsManager _expiryRenewalParams;
        [SerializeField] private LocalizedString _willExpireTerm;
        [SerializeField] private LocalizedString _willRenewTerm;
        [SerializeField] private GameObject _wrongOsWarning;
        [SerializeField] private Localize _wrongOsText;
        [SerializeField] private LocalizedString _useAppleTerm;
        [SerializeField] private LocalizedString _useWindowsTerm;
        
        [Header("Completion Screen")]
        [SerializeField] private GameObject _layoutObject;
        [SerializeField] private GameObject _completionScreen;
        [SerializeField] private TMP_Text _completionScreenName;
        [SerializeField] private Localize _completionScreenEmailText;       
        [SerializeField] private LocalizationParamsManager _completionScreenParams; 
        [SerializeField] private Button _completionScreenBackButton;
        [SerializeField] private LocalizedString _weSentAnEmailTerm;
        [SerializeField] private LocalizedString _weSentAnEmailAnonymousTerm;

        /// <summary>
        /// Null means no card is chosen. ResetPlanButtons restores null together with the card
        /// visuals and a disabled Next button.
        /// </summary>
        private SubscriptionPeriod? _selectedPlan;
        
        /// <summary>
        /// Looked up on each use rather than cached, which lets OnDisable check the singleton
        /// before touching it.
        /// </summary>
        private IAPManager IAPManager => General.Globals.Singleton<GlobalBehaviour>.Instance.IAPManager;

        private void Awake()
        {
            _backButton.onClick.AddListener(HandleBack);
            _monthlyPlanButton.OnClick += SelectMonthly;
            _annualPlanButton.OnClick += SelectAnnual;
            _nextButton.onClick.AddListener(HandleNext);
            _manageButton.onClick.AddListener(HandleManage);
            _restoreButton.onClick.AddListener(HandleRestore);
            _completionScreenBackButton.onClick.AddListener(HandleCompletionScreenBack);
            _privacyPolicyButton.onClick.AddListener(HandlePrivacyPolicy);
            _termsOfServiceButton.onClick.AddListener(HandleTos);
            // The extra store buttons are shown only on Apple platforms; elsewhere the object
            // stays hidden.
            _appStoreExtraButtons.SetActive(ApplicationValvotix.IsApple);
        }

        private void OnEnable()
        {
            AnalyticsManager.Instance.StartTimer("Apple Select Plan Page");
            // The store is asked to preload each time the panel opens, before the first refresh.
            IAPManager.Store.Preload();
            IAPManager.OnSubscriptionDetailsChange += UpdateSubscriptionDetails;
            IAPManager.Store.OnPurchaseSuccess += HandlePurchaseSuccess;
            // Refreshing right away covers changes made while the panel was closed, because the
            // change event was unhooked then.
            UpdateSubscriptionDetails();
        }

        private void OnDisable()
        {
            // The analytics timer stops before the singleton guard, so it is stopped even during
            // shutdown.
            AnalyticsManager.Instance.StopTimer("Apple Select Plan Page");
            if (General.Globals.Singleton<GlobalBehaviour>.Instance == null) return; // Called during OnApplicationQuit, so instance may be gone
            IAPManager.OnSubscriptionDetailsChange -= UpdateSubscriptionDetails;
            // Without a store there is nothing to unhook or close.
            if (IAPManager.Store == null) return;
            IAPManager.Store.OnPurchaseSuccess -= HandlePurchaseSuccess;
            IAPManager.Store.Close();
        }

        /// <summary>
        /// Reads the object's own active flag, so the panel still reports open while a parent is
        /// inactive.
        /// </summary>
        public bool IsOpen => gameObject.activeSelf;

        public void Open()
        {
            // Activating runs OnEnable, which subscribes and refreshes; Close runs the reverse
            // through OnDisable.
            gameObject.SetActive(true);
        }

        public void Close()
        {
            gameObject.SetActive(false);
        }

        private void HandleBack()
        {
            Close();
        }

        private void ResetPlanButtons()
        {
            _selectedPlan = null;
            _monthlyPlanButton.Deselect();
            _annualPlanButton.Deselect();
            _nextButton.interactable = false;
        }

        private void UpdateSubscriptionDetails()
        {
            // Every refresh starts from a cleared selection and default visibility, so each branch
            // below adds only what its case needs. For example, a monthly subscriber ends up with
            // both cards disabled, the monthly card highlighted and the manage button shown.
            ResetPlanButtons();
            SubscriptionDetails subscriptionDetails = IAPManager.SubscriptionDetails;
            _titleText.Term = subscriptionDetails.IsSubscribed ? _titleSubscribedTerm.mTerm : _titleUnsubscribedTerm.mTerm;
            
            _monthlyPlanButton.SetInteractable(!subscriptionDetails.IsSubscribed);
            _annualPlanButton.SetInteractable(!subscriptionDetails.IsSubscribed);
            _nextButton.gameObject.SetActive(!subscriptionDetails.IsSubscribed);
            _manageButton.gameObject.SetActive(subscriptionDetails.IsSubscribed);
            _expiryRenewal.gameObject.SetActive(false);
            _wrongOsWarning.gameObject.SetActive(false);
            
            if (!subscriptionDetails.IsSubscribed)
            {
                _subtitleText.Term = _subtitleUnsubscribedTerm.mTerm;
                return;
            }

            // Unlimited access has no plan or store to manage, so it stops before the plan and
            // renewal handling.
            if (subscriptionDetails.Type == Unlimited)
            {
                _subtitleText.Term = _subtitleUnlimitedTerm.mTerm;
                _manageButton.gameObject.SetActive(false);
                return;
            }
            
            // The plan cards are already non-interactable here, so SetCurrentSubscription only
            // highlights the current plan.
            switch (subscriptionDetails.Plan)
            {
                case Monthly:
                    _subtitleText.Term = _subtitleMonthlyTerm.mTerm;
                    _monthlyPlanButton.SetCurrentSubscription();
                    break;
                case Annual:
                    _subtitleText.Term = _subtitleAnnualTerm.mTerm;
                    _annualPlanButton.SetCurrentSubscription();
                    break;
                default:
                    Debug.LogError($"Invalid subscription plan: {subscriptionDetails.Plan}");
                    break;
            }
            
            // Renewal info appears only with a valid date. WillRenew picks the renew wording, any
            // other status picks the expire wording, and the date uses the current culture's short
            // pattern.
            if (subscriptionDetails.ValidRenewal)
            {
                _expiryRenewal.gameObject.SetActive(true);
                _expiryRenewalText.Term = subscriptionDetails.RenewalStatus == PaidSubscriptionRenewalStatus.WillRenew
                    ? _willRenewTerm.mTerm
                    : _willExpireTerm.mTerm;
                _expiryRenewalParams.SetParameterValue("RENEWAL_DATE", subscriptionDetails.Renewal.ToShortDateString());
            }

            // A subscription from the other platform's store cannot be managed here. The manage
            // button hides, and the warning shows the Apple term on Windows and the Windows term
            // elsewhere.
            if (!subscriptionDetails.SubscriptionMatchesOs)
            {
                _manageButton.gameObject.SetActive(false);
                _wrongOsWarning.gameObject.SetActive(true);
                _wrongOsText.Term = ApplicationValvotix.IsWindows ? _useAppleTerm.mTerm : _useWindowsTerm.mTerm;
            }
        }

        private void SelectMonthly()
        {
            // Clearing both cards first leaves exactly one highlighted, even though PlanButton
            // already selected itself before raising OnClick.
            ResetPlanButtons();
            _monthlyPlanButton.Select();
            _nextButton.interactable = true;
            _selectedPlan = SubscriptionPeriod.Monthly;
        }

        private void SelectAnnual()
        {
            ResetPlanButtons();
            _annualPlanButton.Select();
            _nextButton.interactable = true;
            _selectedPlan = SubscriptionPeriod.Annual;
        }

        private void HandleNext()
        {
            // Next is disabled while nothing is selected, and this guard also covers a direct
            // call.
            if (!_selectedPlan.HasValue) return;
            // The loading state lasts until the store invokes the completion callback.
            _nextButton.Loading = true;
            // This is the same discount flag PlanButton used for the price shown on the card.
            bool isDiscountedPricing = Global.UserSettings.HasDiscountedPricing();
            IAPManager.Store.InitiatePurchase(_selectedPlan.Value, isDiscountedPricing,
                () => { _nextButton.Loading = false; });
        }

        private void HandleManage()
        {
            _manageButton.Loading = true;
            IAPManager.Store.ManageSubscription(
                () => { _manageButton.Loading = false; });
        }

        private void HandleRestore()
        {
            // No loading state is shown, and the completion callback does nothing.
            IAPManager.Store.RestorePurchases(() => { });
        }

        private void HandlePurchaseSuccess()
        {
            // Windows purchases go through the browser and get no completion screen here.
            if (ApplicationValvotix.IsWindows) return;
            _layoutObject.gameObject.SetActive(false);
            _completionScreen.gameObject.SetActive(true);
            // The name and email come from the playing user; with no email, the anonymous wording
            // is used and no parameter is set.
            _completionScreenName.text = AppSettings.Instance.UserSettings.PlayingUser.FirstName;
            string email = AppSettings.Instance.UserSettings.PlayingUser.Email;
            if (!string.IsNullOrEmpty(email))
            {
                _completionScreenEmailText.Term = _weSentAnEmailTerm.mTerm;
                _completionScreenParams.SetParameterValue("EMAIL", email);
                return;
            }
            _completionScreenEmailText.Term = _weSentAnEmailAnonymousTerm.mTerm;
        }

        private void HandleCompletionScreenBack()
        {
            // Undoes the swap made in HandlePurchaseSuccess; the panel itself stays open.
            _layoutObject.gameObject.SetActive(true);
            _completionScreen.gameObject.SetActive(false);
        }

        private void HandlePrivacyPolicy()
        {
            Application.OpenURL(DebugUtils.PrivacyPolicyUrl);
        }

        private void HandleTos()
        {
            Application.OpenURL(AppSettings.SubscriptionTermsOfServiceUrl);
        }
    }
}
