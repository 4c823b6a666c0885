/*
 * Fills the play screen's info panel for the selected activity tile. SetContent sets the title,
 * movement and goal terms, and hands the tile to the play button. It also refreshes the trial
 * banner, closes the mode popup and recomputes the mode-select button. A play press goes to the
 * controller's pre-activity setup, and a locked press opens its subscription panel. The
 * mode-select button is visible only for a tile with submodules that is unlocked. Its label is
 * recomputed whenever GameModeManager reports a mode change, and that step also replaces a
 * selected mode that is no longer available.
 */
using System;
using System.Linq;
using General;
using General.Attributes;
using GlobalBehaviours;
using I2.Loc;
using UI.ActivitySelection.GameModes;
using UI.General.Buttons;
using UnityEngine;
using Globals = General.Globals;

namespace UI.ActivitySelection.PlayScreen
{
    public class GameInfoDisplay : ValvotixMonoBehaviour
    {
        [FindInScene]
        private ActivitySelectController _controller;
        
        [SerializeField]
        private TrialBanner _trialBanner;
        
        [SerializeField]
        private Localize _titleText;

        [SerializeField]
        private Localize _movementText;

        [SerializeField]
        private Localize _goalText;

        [SerializeField]
        private PlayScreenPlayButton _playButton;

        [SerializeField]
        private ModeSelectButton _modeSelectButton;

        [SerializeField]
        private ModeSelectPopup _modeSelectPopup;

        private ActivityTileData _data;

        /// <summary>
        /// Starts true and changes only in SetLockedState, which runs only on subscription-detail
        /// events. Until one fires, the mode button treats every tile as unlocked.
        /// </summary>
        private bool _unlocked = true;


        protected override void Awake()
        {
            base.Awake();

            _playButton.PlayButtonEvent += OnPlayButtonPressed;
            // A locked press goes straight to the controller's subscription panel.
            _playButton.UnlockButtonEvent += _controller.OpenSubscriptionPanel;
            _modeSelectButton.OnButtonPressed += ShowModeSelectPopup;
            // Subscribed in Awake and removed in OnDestroy, so mode changes are tracked even while
            // this panel is disabled.
            SingletonC<GameModeManager>.Instance.OnModeChanged += UpdateOptionalUIVisibility;
            // _data is still null here, so this call hides the mode-select button.
            UpdateOptionalUIVisibility();
        }


        private void OnDestroy()
        {
            SingletonC<GameModeManager>.Instance.OnModeChanged -= UpdateOptionalUIVisibility;
        }


        private void OnEnable()
        {
            _trialBanner.UpdateVisibility();
            Globals.Singleton<GlobalBehaviour>.Instance.IAPManager.OnSubscriptionDetailsChange += SetLockedState;
        }


        private void OnDisable()
        {
            // Unsubscribes only if the global behaviour and its IAP manager still exist.
            if (Globals.Singleton<GlobalBehaviour>.Instance != null && Globals.Singleton<GlobalBehaviour>.Instance.IAPManager != null)
            {
                Globals.Singleton<GlobalBehaviour>.Instance.IAPManager.OnSubscriptionDetailsChange -= SetLockedState;
            }
        }


        public void SetContent(ActivityTileData data)
        {
            _data = data;
            _titleText.Term = data.DisplayNameKey;
            _movementText.Term = data.MovementDescriptorKey;
            _goalText.Term = data.GoalDescriptorKey;
            _playButton.SetContent(data);
            _trialBanner.UpdateVisibility();
            // Closes the popup so it never stays open showing the previous tile's modes.
            _modeSelectPopup.Hide();
            UpdateOptionalUIVisibility();
        }


        private void OnPlayButtonPressed()
        {
            GoToGameScene();
        }


        private void GoToGameScene()
        {
            _controller.GoToPreActivitySetup(_data);
        }


        private void SetLockedState()
        {
            // Unlocked when there is no tile data, the tile is free, or the user is premium; the
            // play button uses the same rule.
            _unlocked = !(bool) _data || _data.IsFreeToPlay || Globals.Singleton<GlobalBehaviour>.Instance.IAPManager.IsPremium;
            UpdateOptionalUIVisibility();
        }


        private void UpdateOptionalUIVisibility()
        {
            bool showModeSelect = _data != null && _data.HasSubmodules && _unlocked;
            _modeSelectButton.gameObject.SetActive(showModeSelect);
            if (showModeSelect)
            {
                // Update mode selection UI in case we switch modules and don't have the mode for it
                SubmoduleData selectedSubmoduleData = SingletonC<GameModeManager>.Instance.GetModeForModule(_data);
                // Looks up the tile's own entry for the globally selected sub-mode type. If that
                // entry is not available, the first available entry in the tile's list is saved as
                // the selection and read back. If the tile has no available entry at all, this
                // throws.
                var selectedSubmoduleAvailable = _data.GetSubmoduleDataForType(selectedSubmoduleData.SubType);
                if (!selectedSubmoduleAvailable.IsAvailable)
                {
                    Debug.LogWarningFormat("Submodule {0} is no longer marked as available, switching to first available default", selectedSubmoduleAvailable.SubType);
                    var anyModeAvailable = _data.SubmoduleData.FirstOrDefault(d => d.IsAvailable);
                    if(anyModeAvailable == null)
                        throw new Exception($"No subdata for {_data.Type} is marked as available!");
                    SingletonC<GameModeManager>.Instance.SetSelectedMode(_data.Type, anyModeAvailable.SubType);
                    selectedSubmoduleData = SingletonC<GameModeManager>.Instance.GetModeForModule(_data);
                }
                _modeSelectButton.SetName(selectedSubmoduleData);
            }
        }


        private void ShowModeSelectPopup()
        {
            _modeSelectPopup.ShowPopupForData(_data);
        }
    }
}
