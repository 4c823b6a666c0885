using System;
using System.Collections;
using General.Avatars.Options;
using UI.General;
using UI.General.Modal;
using UnityEngine;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;

namespace General.Avatars
{
    /// <summary>
    /// The AvatarSelectMenu is responsible for displaying and updating the user's chosen avatar settings by modifying
    /// UI and relaying back to an AvatarModifier
    /// </summary>
    public class AvatarSelectMenu : Modal
    {
        /// <summary>
        /// Provides a consistent group toggle binding for avatar options
        /// </summary>
        [SerializeField] private AvatarOptionToggleGroup _bodyTypeToggleGroup;

        /// <summary>
        /// Provides a consistent group toggle binding for avatar options
        /// </summary>
        [SerializeField] private AvatarOptionToggleGroup _skinToneToggleGroup;
        
        /// <summary>
        /// Reference to confirm button which listens to Button events
        /// </summary>
        [SerializeField] private Button _confirmButton;

        /// <summary>
        /// Options model which contains data for options which the user can choose from,
        /// and the bounds of the settings the user can choose from.
        /// </summary>
        [SerializeField] private AvatarOptions _avatarOptions;

        /// <summary>
        /// Action to invoke when the avatar settings have changed through user input.
        /// Does not invoke the Action when somewhere else in the code sets the avatar settings.
        /// </summary>
        public Action<AvatarSettings> OnChange;
        
        /// <summary>
        /// Action to invoke when confirm was clicked.
        /// </summary>
        public Action<AvatarSettings> OnConfirm;
        
        /// <summary>
        /// A modifier which holds data about the state of the AvatarSelectMenu, and
        /// which handles setting valid settings
        /// </summary>
        private AvatarModifier _avatarModifier;

        protected override void Awake()
        {
            base.Awake();
            
            _confirmButton.onClick.AddListener(Confirm);
        }

        protected override void Update()
        {
            base.Update();
            // Enter is checked against interactable, so once Confirm disables the button, holding
            // Enter cannot confirm twice.
            if (InputHelper.IsEnterPressed() && _confirmButton.interactable)
            {
                _confirmButton.onClick.Invoke();
            }
        }

        protected void OnEnable()
        {
            // Re-enabled on every open, because Confirm leaves the button disabled.
            _confirmButton.interactable = true;
            
            // The saved settings, or the default when none exist, become the starting state each
            // time the menu opens.
            var avatarSettings = AvatarSaveData.GetAvatarSettings(_avatarOptions);

            // Create the modifier which will hold the current state of the menu
            _avatarModifier = new AvatarModifier(_avatarOptions);
            
            // Modify the current state of the modifier to use the saved or default avatar settings
            _avatarModifier.SetAvatarSettings(avatarSettings);
            
            StartCoroutine(DelayedInit());
        }

        // The ToggleGroup listens to the OnEnable event to update itself based on the child toggles.
        // If we want to modify the state of the group based on a previously chosen set of avatar settings,
        // we need to force the ToggleGroup to ignore the first update, otherwise it will reset the group based on
        // its first child toggle.https://forum.unity.com/threads/toggle-group-ignoring-isonvalue-in-constructor.644821/#post-4496236
        private IEnumerator DelayedInit()
        {
            // Waits one frame so the ToggleGroup's own OnEnable pass runs first and does not
            // override the restored selection.
            yield return null;
            InitializeBodyTypeToggles();
            InitializeSkinTones();
            UpdateAvatarPreviews();
        }
        
        /// <summary>
        /// Bind each BodyTypeToggle to body types that are configured in the AvatarOptions
        /// </summary>
        private void InitializeBodyTypeToggles()
        {
            foreach (var optionToggle in _bodyTypeToggleGroup.OptionToggles)
            {
                var bodyTypeToggle = optionToggle.GetComponent<BodyTypeToggle>();
                if (bodyTypeToggle == null)
                {
                    throw new Exception("Toggle in body type ToggleGroup is not a BodyTypeToggle");
                }

                // Clears earlier listeners, because this runs on every enable and would otherwise
                // stack duplicate handlers.
                optionToggle.Toggle.onValueChanged.RemoveAllListeners();
                optionToggle.Toggle.onValueChanged.AddListener(value =>
                {
                    // Only the toggle being switched on reacts; the one switched off in the group
                    // is ignored.
                    if (value)
                    {
                        OnBodyTypeToggleChange(bodyTypeToggle.BodyType);
                    }
                });
                
                // If the modifier currently holds settings with the body type, toggle this option.
                if (_avatarModifier.Settings.BodyType == bodyTypeToggle.BodyType)
                {
                    // Setting isOn fires the listener added just above, which rebuilds the skin
                    // tone toggles and invokes OnChange.
                    optionToggle.Toggle.isOn = true;
                }
            }
        }

        private void OnBodyTypeToggleChange(AvatarBodyType bodyType)
        {
            _avatarModifier.SetBodyType(bodyType);
            // A new body type brings a different tone list, so the skin tone toggles are rebuilt.
            InitializeSkinTones();
            OnChange?.Invoke(_avatarModifier.Settings);
        }

        /// <summary>
        /// Based on the currently selected body type, instantiate toggles for each skin-tone the user can choose from
        /// </summary>
        private void InitializeSkinTones()
        {
            // Old toggles are destroyed so that the tone lists of different body types never mix.
            _skinToneToggleGroup.DeleteAllToggles();

            foreach (var skinTone in _avatarModifier.SelectedBodyType.SkinTones)
            {
                var toggle = _skinToneToggleGroup.CreateToggle(value =>
                {
                    if (value)
                    {
                        OnSkinToneToggleChange(skinTone);
                    }
                });

                toggle.Image.color = skinTone.Color;

                if (skinTone.Color == _avatarModifier.SelectedSkinTone.Color)
                {
                    // This fires OnSkinToneToggleChange during the rebuild, which refreshes the
                    // previews and invokes OnChange again.
                    toggle.Toggle.isOn = true;
                }
            }
            
            // Covers the case where no tone matched the current color exactly.
            _skinToneToggleGroup.EnsureOneSelected();
        }

        private void OnSkinToneToggleChange(SkinToneOption skinToneOption)
        {
            _avatarModifier.SetSkinToneColor(skinToneOption.Color);
            UpdateAvatarPreviews();
            OnChange?.Invoke(_avatarModifier.Settings);
        }
        
        /// <summary>
        /// Based on the currently selected skin tone, update the image of the BodyTypeToggles using the nearest
        /// matching skin tone model.
        /// </summary>
        private void UpdateAvatarPreviews()
        {
            foreach (var toggle in _bodyTypeToggleGroup.OptionToggles)
            {
                var bodyTypeToggle = toggle.GetComponent<BodyTypeToggle>();
                if (bodyTypeToggle == null)
                {
                    throw new Exception("Toggle in body type ToggleGroup is not a BodyTypeToggle");
                }

                // Each preview shows the given body type in the tone nearest to the current
                // selection.
                bodyTypeToggle.Image.sprite = _avatarModifier.GetAvatarPreviewForBodyType(bodyTypeToggle.BodyType);
            }
        }

        private void Confirm()
        {
            // Blocks repeat confirms until the menu is enabled again.
            _confirmButton.interactable = false;
            OnConfirm?.Invoke(_avatarModifier.Settings);
        }
    }
}
