/*
 * Account settings panel with close, privacy-policy and terms-of-use buttons and two toggle-driven
 * tabs. Awake wires the buttons and hides the subscription tab when in-app purchases are
 * unsupported. It starts on the account tab and keeps each panel's visibility equal to its
 * toggle's state. Close hides the panel and raises OnClose; enabling and disabling time the screen
 * for analytics.
 */
using System;

using General;
using General.Debugging;
using General.JaltadorAnalytics;

using UnityEngine;
using UnityEngine.UI;
using Globals = General.Globals;

namespace UI.ActivitySelection.UserPanel {
    public class AccountSettings : MonoBehaviour
    {
        [SerializeField] private Button _closeButton;
        [SerializeField] private Button _privacyPolicyButton;
        [SerializeField] private Button _termsOfUseButton;
        [SerializeField] private Tab _accountTab;
        [SerializeField] private Tab _subscriptionTab;

        /// <summary>
        /// activeSelf reflects only this object's own flag, not whether its parents are active.
        /// </summary>
        public bool IsOpen => gameObject.activeSelf;

        public event Action OnClose;

        public void Open() => gameObject.SetActive(true);

        public void Close()
        {
            gameObject.SetActive(false);
            OnClose?.Invoke();
        }

        private void Awake()
        {
            _closeButton.onClick.AddListener(HandleClose);
            _privacyPolicyButton.onClick.AddListener(() => Application.OpenURL(DebugUtils.PrivacyPolicyUrl));
            _termsOfUseButton.onClick.AddListener(() => Application.OpenURL(AppSettings.SubscriptionTermsOfServiceUrl));

            // hide tab for apps without IAP integration
            if (!DebugUtils.IAPSupported)
            {
                _subscriptionTab.Toggle.gameObject.SetActive(false);
            }

            // update internal references
            _accountTab.Toggle.SetIsOnWithoutNotify(true);
            // SetIsOnWithoutNotify fires no event, so the panels are synced by hand here before
            // the listeners are added.
            UpdateTabs(true);

            _accountTab.Toggle.onValueChanged.AddListener(UpdateTabs);
            _subscriptionTab.Toggle.onValueChanged.AddListener(UpdateTabs);
        }

        /// <summary>
        /// Ignores its argument and reads both toggles, so one handler serves whichever toggle
        /// changed.
        /// </summary>
        private void UpdateTabs(bool active)
        {
            _accountTab.Panel.gameObject.SetActive(_accountTab.Toggle.isOn);
            _subscriptionTab.Panel.gameObject.SetActive(_subscriptionTab.Toggle.isOn);
        }

        private void HandleClose() => Close();

        private void OnEnable()
        {
            Globals.Singleton<AnalyticsManager>.Instance.StartTimer(AnalyticsManager.ScreenName.AccountSettings);
        }

        private void OnDisable()
        {
            Globals.Singleton<AnalyticsManager>.Instance?.StopTimer(AnalyticsManager.ScreenName.AccountSettings);
        }

        /// <summary>
        /// Pairs a tab's toggle with the panel it shows; both are set in the inspector.
        /// </summary>
        [Serializable]
        public class Tab
        {
            public Toggle Toggle;
            public GameObject Panel;
        }
    }
}
