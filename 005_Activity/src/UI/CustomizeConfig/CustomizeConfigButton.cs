/*
 * A toggle button that opens and closes a config customization panel built from a prefab.
 * SetConfigProvider supplies the activity level and config provider. Both are passed to each new
 * panel and used for the "Level N" label. Opening the panel places it under the nearest parent
 * Canvas and pauses game time under the "CustomizeConfigButton" key. Confirm or cancel destroys
 * the panel and resumes time under that same key. Confirm also refreshes the label and raises
 * OnConfigsChanged.
 */
using System;
using Activity;
using Activity.Configs;
using UI.General;
using General;
using General.Globals;
using UnityEngine;
using UnityEngine.UI;

namespace UI.CustomizeConfig
{
    // Attached to a GameObject that represents the button and text under the Form UI on the activity page
    // The button delegates button click to show the panel
    public class CustomizeConfigButton : ActivityUIComponent
    {
        [SerializeField]
        private Button _button;
        [SerializeField]
        private CustomizeConfigPanel _panelPrefab;
        [SerializeField]
        private Text _levelText;
        
        private CustomizeConfigPanel _panel;
        private IConfigProvider _configProvider;
        private ActivityLevel _activityLevel;

        /// <summary>
        /// Starts with an empty handler so it can be invoked without a null check.
        /// </summary>
        public event Action OnConfigsChanged = () => { };

        protected override void Awake()
        {
            base.Awake();
            
            _button.onClick.AddListener (OnClick);
            gameObject.AddComponent<VisibleOnlyInDebug> ();
            // The button stays active for every user type except Clinician.
            gameObject.SetActive (GlobalBehaviours.Global.UserSettings.LoggedInUser.Type != global::General.Configuration.UserType.Clinician);
        }

        public void SetConfigProvider (ActivityLevel activityLevel, IConfigProvider configProvider)
        {
            _configProvider = configProvider;
            _activityLevel = activityLevel;

            UpdateCurrentLevelText ();
        }

        private void OnClick ()
        {
            if (IsPanelVisible ())
            {
                HidePanel ();
            }
            else
            {
                ShowPanel ();
            }
        }

        private bool IsPanelVisible ()
        {
            // The panel reference is the only visibility state; HidePanel clears it right after
            // destroying the panel.
            return _panel != null;
        }

        private void ShowPanel ()
        {
            // Guards against creating a second panel and pausing twice.
            if (_panel != null)
            {
                return;
            }

            // Passing worldPositionStays false puts the panel in the canvas's own layout space.
            var canvas = GetComponentInParent<Canvas> ();
            _panel = Instantiate (_panelPrefab, canvas.transform, false);
            _panel.InstantiateBasedOnConfigs (_activityLevel, _configProvider);
            _panel.OnConfirmButtonClicked += OnPanelConfirmButtonClicked;
            _panel.OnCancelButtonClicked += OnPanelCancelButtonClicked;
            
            // Pause while Customize Config is visible
            Singleton<GameTimeHelper>.Instance.Pause ("CustomizeConfigButton");
        }

        private void HidePanel ()
        {
            // Destroy only takes effect at the end of the frame, but nulling _panel makes
            // IsPanelVisible false immediately.
            Destroy (_panel.gameObject);
            _panel = null;
            
            // resume after Customize Config panel is no longer visible
            Singleton<GameTimeHelper>.Instance.Resume ("CustomizeConfigButton");
        }

        private void OnPanelConfirmButtonClicked ()
        {
            // The panel is hidden and time resumed before OnConfigsChanged listeners run.
            HidePanel ();
            UpdateCurrentLevelText ();
            OnConfigsChanged ();
        }

        private void OnPanelCancelButtonClicked ()
        {
            HidePanel ();
        }

        private void UpdateCurrentLevelText ()
        {
            // Without a provider the label is cleared.
            if (_configProvider == null)
            {
                _levelText.text = string.Empty;
                return;
            }

            // A provider with no config names leaves the label exactly as it was, rather than
            // clearing it.
            if (_configProvider.GetAllConfigNames ().Count == 0)
            {
                return;
            }

            // A difficulty level of 3 shows "Level 3".
            var difficulty = _activityLevel.GetDifficultyLevel ();
            _levelText.text = $"Level {difficulty}";
        }
    }
}
